// The example host's new-project dialog with the add-in's template wizard page:
//   wizard <folder> [app name] [organization] [minimum macOS]   the values are typed into the page's fields
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Core;
using MonoDevelop.Ide.Templates;
using MonoDevelop.MacDev;
using MonoDevelop.Projects;
using Xamarin.MacDev;

public static partial class Program
{
	static bool Wizard (string[] words)
	{
		InitGtk ();
		var node = AddinManager.GetExtensionNodes<TypeExtensionNode> ("/MonoDevelop/Ide/ProjectTemplateWizards").First ();
		var wizard = (TemplateWizard) node.CreateInstance ();
		var page = wizard.GetPage (0);
		var view = (Gtk.Widget) page.GetNativeWidget<Gtk.Widget> ();
		if (words.Length > 2)
			((Gtk.Entry) Find (view, "appNameTextBox")).Text = words [2];
		if (words.Length > 3)
			((Gtk.Entry) Find (view, "organizationTextBox")).Text = words [3];
		if (words.Length > 4) {
			var targets = ((MonoDevelop.MonoMac.Templating.MonoMacProjectTemplateWizardPage) page).GetTargets ().ToList ();
			((Gtk.ComboBox) Find (view, "targetComboBox")).Active = targets.FindIndex (t => t.EndsWith (" " + words [4], StringComparison.Ordinal));
		}
		if (!ShowDialog (page.Title, view))
			return false;
		if (!page.CanMoveToNextPage) {
			Console.WriteLine ("wizard: the page is not complete");
			return false;
		}

		// The template's part: the project named by the parameters, its Info.plist filled from them.
		var p = wizard.Parameters;
		var info = new ProjectCreateInformation { ProjectName = p ["ProjectName"], ProjectBasePath = new FilePath (words [1]).FullPath };
		Directory.CreateDirectory (info.ProjectBasePath);
		var project = ProjectService.CreateProject (typeGuids [0], info, null);
		var plist = project.GetFlavor<MacProjectFlavor> ().GetInfoPlistDocument (true);
		plist.SetString ("CFBundleName", p ["AppName"]);
		plist.SetString ("CFBundleIdentifier", p ["AppIdentifier"]);
		plist.SetMinimumSystemVersion (p ["MinimumOSVersion"]);
		plist.Save (project.GetFlavor<MacProjectFlavor> ().InfoPlistFile.FilePath, true, false);
		wizard.ItemsCreated (new [] { project });
		Console.WriteLine ("created {0}: {1}", project.FileName, string.Join (", ", p.Select (kv => kv.Key + "=" + kv.Value)));
		return true;
	}

	/// <summary>The widget of the given name inside a page.</summary>
	public static Gtk.Widget Find (Gtk.Widget widget, string name) => Widgets (widget).FirstOrDefault (w => w.Name == name);
}
