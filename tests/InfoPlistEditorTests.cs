// Tests: the Info.plist editor widgets, found through the manifest, show the file's values and save each edit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoDevelop.MonoMac;
using MonoDevelop.MonoMac.PlistEditor;
using Xamarin.MacDev;
using Xunit;

/// <summary>
/// Each test opens a fresh copy of the sample project through OpenEditor, which sets file and
/// project. Saved rereads Info.plist from disk, so every assertion on it checks what the editors
/// wrote, with no save call in between.
/// </summary>
public class InfoPlistEditorTests
{
	string file;
	MonoDevelop.Projects.DotNetProject project;

	/// <summary>The editor widgets for a copy of the sample project's Info.plist (with its icon Resources/Doc.png), or again for the saved file.</summary>
	List<Gtk.Widget> OpenEditor (bool again = false)
	{
		Host.Gtk ();
		// With again set, the folder of the previous call is reused, so the editors load the file
		// that the test saved.
		var dir = again ? Path.GetDirectoryName (file) : Host.Folder ("InfoPlistEditor");
		Directory.CreateDirectory (Path.Combine (dir, "Resources"));
		// A 16 by 16 RGB PNG is written as Resources/Doc.png on each call, so the icon entries
		// have a project image to find.
		new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 16, 16).Save (Path.Combine (dir, "Resources", "Doc.png"), "png");
		file = Path.Combine (dir, "Info.plist");
		project = Program.Open (Path.Combine (dir, "App.csproj"));
		return Program.PlistWidgets (project, file, PDictionary.FromFile (file));
	}

	PDictionary Saved => PDictionary.FromFile (file);

	/// <summary>
	/// Item (plist, "CFBundleDocumentTypes") gives the first dictionary of that array; List gives
	/// an array's string values and skips any other entries.
	/// </summary>
	static PDictionary Item (PDictionary plist, string key) => (PDictionary) plist.Get<PArray> (key) [0];

	static string[] List (PDictionary plist, string key) => plist.Get<PArray> (key).OfType<PString> ().Select (s => s.Value).ToArray ();

	/// <summary>
	/// Searches the descendants of every top-level widget in order and returns the first of type T
	/// whose name matches, or the first of that type when no name is given. First throws when
	/// nothing matches.
	/// </summary>
	static T Find<T> (IEnumerable<Gtk.Widget> widgets, string name = null) where T : Gtk.Widget =>
		widgets.SelectMany (Program.Widgets).OfType<T> ().First (w => name == null || w.Name == name);

	/// <summary>The widget at a column and row of the item editor's table.</summary>
	static T At<T> (Gtk.Widget item, uint left, uint top) where T : Gtk.Widget
	{
		var table = Program.Widgets (item).OfType<Gtk.Table> ().First ();
		// Single throws if there is no child of type T, or more than one, at that column and row.
		return table.Children.OfType<T> ().Single (c => ((Gtk.Table.TableChild) table [c]).LeftAttach == left && ((Gtk.Table.TableChild) table [c]).TopAttach == top);
	}

	/// <summary>
	/// The top-level widgets are all frames, in the listed order. The command is then run once with
	/// HOST_AUTO_ANSWER set to ok, and Host.With restores the variable afterwards.
	/// </summary>
	[Fact]
	public void PlistCommandShowsTheRegisteredEditors ()
	{
		var widgets = OpenEditor ();
		Assert.Equal (new [] { "Deployment Info", "App Icons", "Document Types", "Exported UTIs", "Imported UTIs", "URL Types" },
			widgets.Cast<Gtk.Frame> ().Select (f => f.Label));
		Assert.True (Host.With ("HOST_AUTO_ANSWER", "ok", () => Program.Run (new [] { "plist", Path.Combine (Path.GetDirectoryName (file), "App.csproj") })));
	}

	/// <summary>
	/// Each edit is saved as the text changes. Choosing Main records a storyboard and removes the
	/// nib key.
	/// </summary>
	[Fact]
	public void DeploymentTargetAndMainInterfaceAreSaved ()
	{
		var widgets = OpenEditor ();
		var target = Find<Gtk.ComboBoxEntry> (widgets, "deploymentTargetComboBox");
		var main = Find<Gtk.ComboBoxEntry> (widgets, "mainInterfaceComboBox");
		Assert.Equal ("10.9", target.Entry.Text);
		Assert.Equal ("MainMenu", main.Entry.Text);

		target.Entry.Text = "10.12";
		main.Entry.Text = "Main";
		Assert.Equal ("10.12", Saved.GetMinimumSystemVersion ());
		Assert.Equal ("Main", Saved.Get<PString> ("NSMainStoryboardFile").Value);
		Assert.False (Saved.ContainsKey ("NSMainNibFile"));
	}

	/// <summary>
	/// The test takes a width request of 316 as the error showing and 340 as the error cleared.
	/// While the error shows, the file keeps 10.9.
	/// </summary>
	[Fact]
	public void InvalidDeploymentTargetShowsTheErrorAndIsNotSaved ()
	{
		var target = Find<Gtk.ComboBoxEntry> (OpenEditor (), "deploymentTargetComboBox");
		target.Entry.Text = "10.x";
		Assert.Equal (316, target.WidthRequest);
		Assert.Equal ("10.9", Saved.GetMinimumSystemVersion ());

		target.Entry.Text = "10.10";
		Assert.Equal (340, target.WidthRequest);
		Assert.Equal ("10.10", Saved.GetMinimumSystemVersion ());
	}

	/// <summary>
	/// Column 1 of the combo's model holds the shown name, and row 0 is None. Picking row 1 stores
	/// the asset catalog path and drops CFBundleIconFiles. Renaming the set's Contents.json must
	/// then update both the saved path and the shown name.
	/// </summary>
	[Fact]
	public void ChosenAppIconSetReplacesTheIconFiles ()
	{
		var combo = Find<Gtk.ComboBox> (OpenEditor (), "assetCatalogs");
		Gtk.TreeIter iter;
		combo.GetActiveIter (out iter);
		Assert.Equal ("None", combo.Model.GetValue (iter, 1));

		combo.Active = 1;
		Assert.Equal ("Assets.xcassets/AppIcon.appiconset", Saved.GetAppIconAssets ());
		Assert.False (Saved.ContainsKey ("CFBundleIconFiles"));

		// renaming the chosen set moves the choice with it
		var contents = project.Files.Single (f => f.BuildAction == "ImageAsset");
		project.RenameFile (contents, project.BaseDirectory.Combine ("Assets.xcassets", "Sky.appiconset", "Contents.json"));
		Assert.Equal ("Assets.xcassets/Sky.appiconset", Saved.GetAppIconAssets ());
		combo.GetActiveIter (out iter);
		Assert.Equal ("Sky", combo.Model.GetValue (iter, 1));
	}

	/// <summary>
	/// In the item table, column 1 row 3 holds the icon, column 1 row 2 the extensions and column 3
	/// row 1 the role. "sample smp" becomes two extensions, role row 1 is Viewer, and an empty icon
	/// removes the key. Resources/Doc.png is saved without its folder or extension, as Doc.
	/// </summary>
	[Fact]
	public void DocumentTypeEditsAreSavedWithTheProjectIcon ()
	{
		var item = Find<MacDocumentTypeWidget> (OpenEditor ());
		var icon = At<MonoDevelop.Ide.Gui.Components.ProjectFileEntry> (item, 1, 3);
		Assert.Equal ("Doc.png", icon.SelectedFile.FileName);

		At<Gtk.Entry> (item, 1, 2).Text = "sample smp";
		At<Gtk.ComboBox> (item, 3, 1).Active = 1;
		icon.SelectedFile = "";
		Assert.False (Item (Saved, "CFBundleDocumentTypes").ContainsKey ("CFBundleTypeIconFile"));
		icon.SelectedFile = "Resources/Doc.png";

		var saved = Item (Saved, "CFBundleDocumentTypes");
		Assert.Equal (new [] { "sample", "smp" }, List (saved, "CFBundleTypeExtensions"));
		Assert.Equal ("Viewer", saved.Get<PString> ("CFBundleTypeRole").Value);
		Assert.Equal ("Doc", saved.Get<PString> ("CFBundleTypeIconFile").Value);
	}

	/// <summary>
	/// Finds the first descendant of the given list type, then the single MacUtiWidget inside it.
	/// </summary>
	static MacUtiWidget Uti (List<Gtk.Widget> widgets, Type list) => Program.Widgets (widgets.SelectMany (Program.Widgets).First (list.IsInstanceOfType)).OfType<MacUtiWidget> ().Single ();

	/// <summary>
	/// Runs once for each list type with its key. Reopening with again: true must show the icon
	/// saved as Doc as Doc.png again.
	/// </summary>
	[Theory]
	[InlineData (typeof (MacExportedUtiListWidget), "UTExportedTypeDeclarations")]
	[InlineData (typeof (MacImportedUtiListWidget), "UTImportedTypeDeclarations")]
	public void UtiEditsAreSavedAndTheIconIsFoundAgain (Type list, string key)
	{
		var item = Uti (OpenEditor (), list);
		At<Gtk.Entry> (item, 3, 0).Text = "smp";
		At<MonoDevelop.Ide.Gui.Components.ProjectFileEntry> (item, 1, 2).SelectedFile = "Resources/Doc.png";

		var saved = Item (Saved, key);
		Assert.Equal (new [] { "smp" }, List (saved.Get<PDictionary> ("UTTypeTagSpecification"), "public.filename-extension"));
		Assert.Equal ("Doc", saved.Get<PString> ("UTTypeIconFile").Value);
		item = Uti (OpenEditor (again: true), list);
		Assert.Equal ("Doc.png", At<MonoDevelop.Ide.Gui.Components.ProjectFileEntry> (item, 1, 2).SelectedFile.FileName);
	}

	[Fact]
	public void UrlTypeEditsAreSaved ()
	{
		var item = Find<MacUrlTypeWidget> (OpenEditor ());
		var schemes = At<Gtk.Entry> (item, 1, 1);
		Assert.Equal ("sample", schemes.Text);
		schemes.Text = "";
		// Sets the text one character at a time, so the entry sees each partial text. The final
		// "sample, other" must be saved as two schemes, split at the comma without the space.
		foreach (var c in "sample, other")
			schemes.Text += c;
		At<MonoDevelop.Ide.Gui.Components.ProjectFileEntry> (item, 1, 2).SelectedFile = "Resources/Doc.png";

		var saved = Item (Saved, "CFBundleURLTypes");
		Assert.Equal (new [] { "sample", "other" }, List (saved, "CFBundleURLSchemes"));
		Assert.Equal ("Doc", saved.Get<PString> ("CFBundleURLIconFile").Value);
	}
}
