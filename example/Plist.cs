// Host command: plist <project.csproj> [Info.plist]: the Info.plist editor widgets of the manifest in one window.
using System.Collections.Generic;
using System.IO;
using Mono.Addins;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects;
using Xamarin.MacDev;

public static partial class Program
{
	static bool EditPlist (string[] words)
	{
		var project = Open (words [1]);
		var file = project.BaseDirectory.Combine (words.Length > 2 ? words [2] : "Info.plist");
		var plist = ReadPlist (file);
		var box = new Gtk.VBox (false, 6);
		foreach (var widget in PlistWidgets (project, file, plist))
			box.PackStart (widget, false, true, 0);
		var scroll = new Gtk.ScrolledWindow { WidthRequest = 1000, HeightRequest = 700 };
		scroll.AddWithViewport (box);
		return ShowDialog (file.FileName, scroll);
	}

	/// <summary>The plist in the file, or an empty one when there is no such file yet.</summary>
	static PDictionary ReadPlist (string file) => File.Exists (file) ? PDictionary.FromFile (file) : new PDictionary ();

	/// <summary>
	/// The widgets that the manifest registers for the plist's file name, each in a frame with its caption, as the IDE's
	/// editor shows them; every edit is saved to the file.
	/// </summary>
	public static List<Gtk.Widget> PlistWidgets (DotNetProject project, string file, PDictionary plist)
	{
		InitGtk ();
		plist.Changed += (sender, e) => plist.Save (file, true, false);
		var widgets = new List<Gtk.Widget> ();
		foreach (PlistWidgetNode node in AddinManager.GetExtensionNodes ("/MonoDevelop/Ide/PlistEditor/Widgets")) {
			if (node.File != Path.GetFileName (file))
				continue;
			var frame = new Gtk.Frame (node.Label) { node.CreateWidget (project.GetFlavor<XamMacProjectFlavorBase> (), project, plist, new PListScheme ()) };
			frame.ShowAll ();
			widgets.Add (frame);
		}
		return widgets;
	}
}
