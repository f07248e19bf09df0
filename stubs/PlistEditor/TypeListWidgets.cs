// Stand-in for the IDE host's Info.plist type-list editors (document types, UTIs, URL types): called members only.
using System;
using Gtk;
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui.Components;
using MonoDevelop.Projects;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// Holds the array under Key of the plist: one item widget per dictionary, a remove button per
	/// item and an add button that appends an empty dictionary.
	/// </summary>
	public abstract class PDictionaryListWidget : VBox
	{
		readonly VBox rows = new VBox (false, 6);
		readonly string key;

		protected PDictionaryListWidget (Project project, PDictionary dictionary, string key) : base (false, 6)
		{
			Project = project;
			PList = dictionary;
			this.key = key;
			rows.Show ();
			PackStart (rows, false, true, 0);
			var add = new Button ("Add");
			add.Clicked += (sender, e) => {
				var array = PList.Get<PArray> (key);
				if (array == null)
					PList [key] = array = new PArray ();
				array.Add (new PDictionary ());
				Refresh ();
			};
			add.Show ();
			var addBox = new HBox (false, 0);
			addBox.PackStart (add, false, false, 0);
			addBox.Show ();
			PackEnd (addBox, false, false, 0);
			Refresh ();
		}

		protected Project Project { get; private set; }

		protected PDictionary PList { get; private set; }

		protected abstract Widget CreateItemWidget (Project project, PDictionary dict);

		void Refresh ()
		{
			foreach (var child in rows.Children) {
				rows.Remove (child);
				child.Destroy ();
			}
			var array = PList.Get<PArray> (key);
			if (array == null)
				return;
			foreach (var item in array) {
				var dict = item as PDictionary;
				if (dict == null)
					continue;
				var widget = CreateItemWidget (Project, dict);
				widget.Show ();
				var remove = new Button ("Remove");
				remove.Clicked += (sender, e) => {
					array.Remove (dict);
					if (array.Count == 0)
						PList.Remove (key);
					Refresh ();
				};
				remove.Show ();
				var row = new HBox (false, 6);
				row.PackStart (widget, true, true, 0);
				row.PackStart (remove, false, false, 0);
				row.Show ();
				rows.PackStart (row, false, true, 0);
			}
		}
	}

	public abstract class DocumentTypeListWidget : PDictionaryListWidget
	{
		protected DocumentTypeListWidget (Project project, PDictionary dictionary, PListScheme scheme) : base (project, dictionary, "CFBundleDocumentTypes")
		{
		}

		protected abstract DocumentTypeWidget CreateDocumentTypeWidget (Project project, PDictionary dict);

		protected override Widget CreateItemWidget (Project project, PDictionary dict) => CreateDocumentTypeWidget (project, dict);
	}

	public abstract class ExportedUtiListWidget : PDictionaryListWidget
	{
		protected ExportedUtiListWidget (Project project, PDictionary dictionary) : base (project, dictionary, "UTExportedTypeDeclarations")
		{
		}

		protected abstract UtiWidget CreateUTIWidget (Project project, PDictionary dict);

		protected override Widget CreateItemWidget (Project project, PDictionary dict) => CreateUTIWidget (project, dict);
	}

	public abstract class ImportedUtiListWidget : PDictionaryListWidget
	{
		protected ImportedUtiListWidget (Project project, PDictionary dictionary) : base (project, dictionary, "UTImportedTypeDeclarations")
		{
		}

		protected abstract UtiWidget CreateUTIWidget (Project project, PDictionary dict);

		protected override Widget CreateItemWidget (Project project, PDictionary dict) => CreateUTIWidget (project, dict);
	}

	public abstract class UrlTypeListWidget : PDictionaryListWidget
	{
		protected UrlTypeListWidget (Project project, PDictionary dictionary) : base (project, dictionary, "CFBundleURLTypes")
		{
		}

		protected abstract UrlTypeWidget CreateURLTypeWidget (Project project, PDictionary dict);

		protected override Widget CreateItemWidget (Project project, PDictionary dict) => CreateURLTypeWidget (project, dict);
	}

	/// <summary>
	/// Base of the item editors: the project, its Mac flavor, the item dictionary, and entries
	/// bound to one string key or one string-array key (written as a space separated list).
	/// </summary>
	public abstract class PlistItemWidget : HBox
	{
		protected PlistItemWidget (Project project, PDictionary plist) : base (false, 6)
		{
			Project = project;
			Plist = plist;
			BorderWidth = 6;
		}

		protected Project Project { get; private set; }

		protected MacProjectFlavor MacProject => Project?.GetFlavor<MacProjectFlavor> ();

		protected PDictionary Plist { get; private set; }

		protected Label CreateLabel (string text)
		{
			var label = new Label (text) { Xalign = 1f };
			label.Show ();
			return label;
		}

		bool busy;

		protected Entry CreateStringEntry (string key)
		{
			var entry = new Entry { WidthRequest = 216 };
			entry.Changed += (sender, e) => Quietly (() => Plist.SetString (key, entry.Text));
			entry.Show ();
			return entry;
		}

		protected Entry CreateArrayEntry (string key)
		{
			var entry = new Entry { WidthRequest = 216 };
			entry.Changed += (sender, e) => Quietly (() => Plist.GetArray (key).AssignStringList (entry.Text));
			entry.Show ();
			return entry;
		}

		/// <summary>
		/// Runs an entry's write or a load of an entry, unless one is running: the reload that a write starts leaves the
		/// entry being typed in alone, and a load writes nothing back.
		/// </summary>
		protected void Quietly (System.Action action)
		{
			if (busy)
				return;
			busy = true;
			try {
				action ();
			} finally {
				busy = false;
			}
		}

		protected void SetText (Entry entry, string text) => Quietly (() => {
			if (entry != null && entry.Text != (text ?? ""))
				entry.Text = text ?? "";
		});

		protected string GetString (string key) => Plist.Get<PString> (key)?.Value;

		protected string GetList (string key) => Plist.Get<PArray> (key)?.ToStringList () ?? "";
	}

	public abstract class DocumentTypeWidget : PlistItemWidget
	{
		Entry nameEntry, contentTypesEntry;

		protected DocumentTypeWidget (Project project, PDictionary plist) : base (project, plist)
		{
			Plist.CollectionChanged += PlistCollectionChanged;
		}

		protected Widget CreateNameEntry (Label label) => nameEntry = CreateStringEntry ("CFBundleTypeName");

		protected Widget CreateContentTypesEntry (Label label) => contentTypesEntry = CreateArrayEntry ("LSItemContentTypes");

		protected virtual void Load ()
		{
			SetText (nameEntry, GetString ("CFBundleTypeName"));
			SetText (contentTypesEntry, GetList ("LSItemContentTypes"));
		}

		protected virtual void PlistCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			if (e.Key == "CFBundleTypeName" || e.Key == "LSItemContentTypes" || e.Action == PObjectContainerAction.Clear)
				Load ();
		}

		protected override void OnDestroyed ()
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			base.OnDestroyed ();
		}
	}

	/// <summary>
	/// Subclasses call Build then Update; any change of the dictionary runs Update again.
	/// </summary>
	public abstract class UtiWidget : PlistItemWidget
	{
		Entry descriptionEntry, nameEntry, conformsToEntry;

		protected UtiWidget (Project project, PDictionary plist) : base (project, plist)
		{
			Plist.Changed += PlistChanged;
		}

		protected abstract void Build ();

		protected Widget CreateDescriptionEntry (Label label) => descriptionEntry = CreateStringEntry ("UTTypeDescription");

		protected Widget CreateNameEntry (Label label) => nameEntry = CreateStringEntry ("UTTypeIdentifier");

		protected Widget CreateConformsToEntry (Label label) => conformsToEntry = CreateArrayEntry ("UTTypeConformsTo");

		protected virtual void Update ()
		{
			SetText (descriptionEntry, GetString ("UTTypeDescription"));
			SetText (nameEntry, GetString ("UTTypeIdentifier"));
			SetText (conformsToEntry, GetList ("UTTypeConformsTo"));
		}

		protected void PlistChanged (object sender, EventArgs e) => Update ();

		protected override void OnDestroyed ()
		{
			Plist.Changed -= PlistChanged;
			base.OnDestroyed ();
		}
	}

	/// <summary>
	/// Identifier, URL schemes and icon of one URL type; the subclass supplies the image chooser
	/// and shows the icon.
	/// </summary>
	public abstract class UrlTypeWidget : PlistItemWidget
	{
		const string IconKey = "CFBundleURLIconFile";
		Entry nameEntry, schemesEntry;

		protected UrlTypeWidget (Project project, PDictionary plist) : base (project, plist)
		{
			Plist.Changed += PlistChanged;
		}

		protected ProjectFileEntry IconEntry { get; private set; }

		protected abstract Widget CreateImageChooser ();

		protected abstract void SetIcon (FilePath path);

		protected virtual ProjectFileEntry CreateIconEntry (Label label)
		{
			var entry = new ProjectFileEntry {
				WidthRequest = 216,
				EntryIsEditable = true,
				Project = Project,
			};
			entry.Changed += (sender, e) => Quietly (() => {
				var file = entry.SelectedFile.IsNull ? null : Project.GetProjectFile (entry.SelectedFile);
				if (file != null && MacProject != null)
					Plist.SetString (IconKey, MacProject.GetIconPlistName (file));
				else
					Plist.Remove (IconKey);
			});
			entry.Show ();
			return entry;
		}

		protected void Build ()
		{
			var table = new Table (3, 2, false) { RowSpacing = 6, ColumnSpacing = 6 };
			Label label;
			table.Attach (label = CreateLabel ("Identifier:"), 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (nameEntry = CreateStringEntry ("CFBundleURLName"), 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (label = CreateLabel ("URL Schemes:"), 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (schemesEntry = CreateArrayEntry ("CFBundleURLSchemes"), 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (label = CreateLabel ("Icon:"), 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Attach (IconEntry = CreateIconEntry (label), 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table.Show ();
			PackStart (CreateImageChooser (), false, true, 0);
			PackStart (table, false, true, 0);
		}

		protected void Update ()
		{
			SetText (nameEntry, GetString ("CFBundleURLName"));
			SetText (schemesEntry, GetList ("CFBundleURLSchemes"));
			var name = GetString (IconKey);
			var file = name != null && MacProject != null ? MacProject.GetIconProjectFileByName (name) : null;
			var path = file != null ? file.FilePath : FilePath.Null;
			Quietly (() => {
				if (IconEntry != null && IconEntry.SelectedFile != path)
					IconEntry.SelectedFile = path;
			});
			try {
				SetIcon (file != null && System.IO.File.Exists (path) ? path : FilePath.Null);
			} catch (GLib.GException) {
				SetIcon (FilePath.Null);
			}
		}

		protected void PlistChanged (object sender, EventArgs e) => Update ();

		protected override void OnDestroyed ()
		{
			Plist.Changed -= PlistChanged;
			base.OnDestroyed ();
		}
	}
}
