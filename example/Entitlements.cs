// The example host's entitlements command: the entitlements pages the add-in registers in its manifest, shown in Gtk# 2 windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects;
using Xamarin.MacDev;

public static partial class Program
{
	/// <summary>
	/// entitlements &lt;project.csproj&gt; [check box...]: first the all-in-one page (it creates Entitlements.plist and points
	/// the configurations at it; OK saves the project), then the capability pages on that file (OK saves it). Each further
	/// word clicks, in both windows, the sensitive check boxes whose label without spaces is that word, as a user would.
	/// </summary>
	static bool Entitlements (string[] words)
	{
		var project = Open (words [1]);
		var flavor = project.GetFlavor<XamMacProjectFlavorBase> ();
		var file = project.BaseDirectory.Combine ("Entitlements.plist");
		var infoFile = project.BaseDirectory.Combine ("Info.plist");
		var info = ReadPlist (infoFile);
		var clicks = words.Skip (2).ToArray ();
		InitGtk ();

		var nodes = AddinManager.GetExtensionNodes<TypeExtensionNode> ("/MonoDevelop/Ide/PlistEditor/Entitlements");
		foreach (var node in nodes.Where (n => !typeof (BaseCapabilityWidget).IsAssignableFrom (n.Type))) {
			var page = (Gtk.Widget) Activator.CreateInstance (node.Type, flavor, info);
			Click (page, clicks);
			ShowDialog ("Entitlements", page, () => project.SaveAsync ().Wait ());
		}

		var entitlements = ReadPlist (file);
		var book = new Gtk.Notebook ();
		foreach (var node in nodes.Where (n => typeof (BaseCapabilityWidget).IsAssignableFrom (n.Type))) {
			var page = (BaseCapabilityWidget) Activator.CreateInstance (node.Type, flavor, entitlements);
			book.AppendPage (page, new Gtk.Label (page.FeatureName));
		}
		Click (book, clicks);
		var ok = ShowDialog ("Capabilities", book, () => entitlements.Save (file, true, false));

		Console.WriteLine ("{0}: {1}", file.FileName, File.Exists (file) ? string.Join (", ", PDictionary.FromFile (file).Keys) : "none");
		foreach (MonoMacProjectConfiguration conf in Open (words [1]).Configurations)
			Console.WriteLine ("configuration {0}: CodeSignEntitlements={1}, UseHardenedRuntime={2}", conf.Id, conf.CodeSignEntitlements, conf.UseHardenedRuntime);
		return ok;
	}

	/// <summary>Toggles, word by word, every sensitive check box under the widget whose label without spaces is the word.</summary>
	public static void Click (Gtk.Widget root, IEnumerable<string> labels)
	{
		foreach (var label in labels)
			foreach (var check in Widgets (root).OfType<Gtk.CheckButton> ().ToList ())
				if (Sensitive (check) && string.Equals ((check.Label ?? "").Replace (" ", "").Replace ("_", ""), label, StringComparison.OrdinalIgnoreCase)) {
					check.Active = !check.Active;
					Console.WriteLine ("clicked {0}: {1}", check.Label, check.Active ? "on" : "off");
				}
	}

	/// <summary>Whether the widget and all its parents are sensitive (a user can click it).</summary>
	public static bool Sensitive (Gtk.Widget widget) => widget == null || (widget.Sensitive && Sensitive (widget.Parent));

	public static IEnumerable<Gtk.Widget> Widgets (Gtk.Widget widget)
	{
		yield return widget;
		if (widget is Gtk.Container container)
			foreach (Gtk.Widget child in container.AllChildren)
				foreach (var w in Widgets (child))
					yield return w;
	}
}
