/*
 * Edits one type declaration dictionary in a property list. It builds an icon chooser above a
 * two-column table of entries, loads plist values into those entries in Update, and writes each
 * edit back from that entry's Changed handler. The extension, MIME, pasteboard and OS type lists
 * are stored as arrays inside a nested tag-specification dictionary, which is created only when a
 * first non-empty value arrives. Every write handler detaches PlistChanged for the duration of its
 * write, so the widget's own edit is not reported back to it. Update in turn detaches the entry
 * handlers while it fills the fields, so loading never writes back.
 */
using System;
using MonoDevelop.Projects;
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;
using MonoDevelop.Components.AtkCocoaHelper;
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui.Components;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public sealed class MacUtiWidget : UtiWidget
	{
		/// <summary>
		/// Top-level keys of the edited dictionary.
		/// </summary>
		const string UTTypeTagSpecification = "UTTypeTagSpecification";
		const string UTTypeReferenceURL     = "UTTypeReferenceURL";
		const string UTTypeIconFile         = "UTTypeIconFile";
		/// <summary>
		/// Keys inside the tag-specification dictionary; each one maps to an array of strings.
		/// </summary>
		const string ExtensionsKey         = "public.filename-extension";
		const string PBoardTypesKey        = "com.apple.nspboard-type";
		const string MimeTypesKey          = "public.mime-type";
		const string OSTypesKey            = "com.apple.ostype";
		/// <summary>
		/// Assigned by the Create methods during Build and dereferenced by Update, so they are null
		/// until Build has run.
		/// </summary>
		Gtk.Entry extensionsEntry, mimeTypesEntry, pboardTypesEntry, osTypesEntry, referenceUrlEntry;
		ProjectFileEntry iconEntry;
		IconChooser chooser;
		
		/// <summary>
		/// Build must run before Update, because Update reads and writes the entry fields.
		/// </summary>
		public MacUtiWidget (Project project, PDictionary plist) : base (project, plist)
		{
			Build ();
			Update ();
		}

		Gtk.Widget CreateReferenceUrlEntry (Gtk.Label label)
		{		
			referenceUrlEntry = new Gtk.Entry () {
				WidthRequest = 216
			};
			referenceUrlEntry.Changed += ReferenceUrlChanged;
			referenceUrlEntry.Show ();
			
			// Links the entry to its visible label for accessibility tools.
			referenceUrlEntry.SetAccessibilityLabelRelationship (label);
			
			return referenceUrlEntry;
		}

		Gtk.Widget CreateImageChooser ()
		{
			chooser = new IconChooser ();
			chooser.DialogTitle = GettextCatalog.GetString ("Select Icon");
			chooser.DisplaySize = new Gdk.Size (72, 72);
			chooser.Changed += IconChanged;
			chooser.Show ();

			Gtk.VBox vbox = new Gtk.VBox ();
			vbox.PackStart (chooser, false, true, 0);
			vbox.Show ();
			return vbox;
		}

		Gtk.Widget CreateIconEntry (Gtk.Label label)
		{
			// The entry accepts typed paths, and its file dialog defaults to .icns files.
			iconEntry = new ProjectFileEntry {
				WidthRequest = 216,
				DialogTitle = GettextCatalog.GetString ("Select Icon"),
				DefaultFilter = "*.icns",
				EntryIsEditable = true,
				Project = this.Project,
			};
			iconEntry.Changed += IconEntryChanged;
			iconEntry.Show ();
			
			iconEntry.SetAccessibilityLabelRelationship (label);
			return iconEntry;
		}

		Gtk.Widget CreateExtensionsEntry (Gtk.Label label)
		{
			extensionsEntry = new Gtk.Entry ();
			extensionsEntry.Changed += ExtensionsChanged;
			extensionsEntry.Show ();
			
			extensionsEntry.SetAccessibilityLabelRelationship (label);
			return extensionsEntry;
		}

		Gtk.Widget CreatePboardTypesEntry (Gtk.Label label)
		{
			pboardTypesEntry = new Gtk.Entry ();
			pboardTypesEntry.Changed += PboardTypesChanged;
			pboardTypesEntry.Show ();
			
			pboardTypesEntry.SetAccessibilityLabelRelationship (label);
			return pboardTypesEntry;
		}

		Gtk.Widget CreateMimeTypesEntry (Gtk.Label label)
		{
			mimeTypesEntry = new Gtk.Entry ();
			mimeTypesEntry.Changed += MimeTypesChanged;
			mimeTypesEntry.Show ();
			
			mimeTypesEntry.SetAccessibilityLabelRelationship (label);
			return mimeTypesEntry;
		}

		Gtk.Widget CreateOSTypesEntry (Gtk.Label label)
		{
			osTypesEntry = new Gtk.Entry ();
			osTypesEntry.Changed += OSTypesChanged;
			osTypesEntry.Show ();
			
			osTypesEntry.SetAccessibilityLabelRelationship (label);
			return osTypesEntry;
		}

		Gtk.Widget CreatePropertyTable ()
		{
			// The table has 5 rows and 4 columns, and Attach takes left, right, top and bottom
			// cell edges. Label/entry pairs fill columns 0–1 on rows 0–4 and columns 2–3 on rows
			// 0–3, so cell (row 4, columns 2–3) stays empty.
			Gtk.Table table = new Gtk.Table (5, 4, false) {
				RowSpacing = 6,
				ColumnSpacing = 6
			};

			// Row 0
			Gtk.Label label;
			
			label = CreateLabel ("Description:");
			table.Attach (label, 0, 1, 0, 1, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateDescriptionEntry (label), 1, 2, 0, 1, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
		
			// Row 1
			label = CreateLabel ("Identifier:");
			table.Attach (label, 0, 1, 1, 2, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateNameEntry (label), 1, 2, 1, 2, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			
			// Row 2
			label = CreateLabel ("Icon:");
			table.Attach (label, 0, 1, 2, 3, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateIconEntry (label), 1, 2, 2, 3, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			
			// Row 3
			label = CreateLabel ("Conforms To:");
			table.Attach (label, 0, 1, 3, 4, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateConformsToEntry (label), 1, 2, 3, 4, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
		
			// Row 4 has only a left-hand pair.
			label = CreateLabel ("Reference URL:");
			table.Attach (label, 0, 1, 4, 5, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateReferenceUrlEntry (label), 1, 2, 4, 5, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);

			// The right-hand pairs begin here, at columns 2–3, with rows starting again at 0.
			label = CreateLabel ("Extensions:");
			table.Attach (label, 2, 3, 0, 1, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateExtensionsEntry (label), 3, 4, 0, 1, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);

			label = CreateLabel ("Mime Types:");
			table.Attach (label, 2, 3, 1, 2, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateMimeTypesEntry (label), 3, 4, 1, 2, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			
			label = CreateLabel ("Pboard Types:");
			table.Attach (label, 2, 3, 2, 3, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreatePboardTypesEntry (label), 3, 4, 2, 3, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);

			label = CreateLabel ("OS Types:");
			table.Attach (label, 2, 3, 3, 4, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			table.Attach (CreateOSTypesEntry (label), 3, 4, 3, 4, Gtk.AttachOptions.Shrink, Gtk.AttachOptions.Shrink, 0, 0);
			
			table.Show ();
			return table;
		}
		
		/// <summary>
		/// Places the image chooser above the property table, and neither one expands.
		/// </summary>
		protected override void Build ()
		{
			PackStart (CreateImageChooser (), false, true, 0);
			PackStart (CreatePropertyTable (), false, true, 0);
		}

		/// <summary>
		/// Stores the text as typed, even when it is empty. This differs from the tag lists, which
		/// are trimmed and have their key removed when empty.
		/// </summary>
		void ReferenceUrlChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				Plist.SetString (UTTypeReferenceURL, referenceUrlEntry.Text);
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		/// <summary>
		/// Creates the nested dictionary and array lazily and drops the key when the value is
		/// empty. Example: with no tag specification and value "txt", a new dictionary and array
		/// are made, the array is added under the key and filled, and the dictionary is then added
		/// to the plist. An empty value with no dictionary, or with no array, returns without
		/// changing anything.
		/// </summary>
		void SetTagSpecification (string key, string value)
		{
			// Marks a dictionary created here, so that it is added to the plist only after it has
			// been filled.
			var appendToPlist = false;
			PDictionary dict;

			if (!Plist.TryGetValue<PDictionary>(UTTypeTagSpecification, out dict)) {
				if (string.IsNullOrEmpty (value))
					return;
				dict = new PDictionary ();
				appendToPlist = true;
			}

			PArray arr;
			if (!dict.TryGetValue<PArray> (key, out arr)) {
				if (string.IsNullOrEmpty (value))
					return;
				arr = new PArray ();
				dict.Add (key, arr);
			}

			// Reached with an empty value only when the array already existed, so the empty list
			// removes its key.
			if (string.IsNullOrEmpty (value)) {
				dict.Remove (key);
				return;
			}

			arr.AssignStringList (value);

			// Only a newly created dictionary needs adding; one found in the plist was not created
			// here.
			if (appendToPlist)
				Plist.Add (UTTypeTagSpecification, dict);
		}

		void ExtensionsChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				// Trimming makes whitespace-only input count as empty, which removes the key.
				SetTagSpecification (ExtensionsKey, extensionsEntry.Text.Trim ());
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		void MimeTypesChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				SetTagSpecification (MimeTypesKey, mimeTypesEntry.Text.Trim ());
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		void PboardTypesChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				SetTagSpecification (PBoardTypesKey, pboardTypesEntry.Text.Trim ());
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		void OSTypesChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				SetTagSpecification (OSTypesKey, osTypesEntry.Text.Trim ());
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		/// <summary>
		/// Runs when the user picks an image in the chooser. If FindOrAddIconResource returns null,
		/// neither the plist nor the icon entry is changed.
		/// </summary>
		void IconChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				if (chooser.SelectedFile != null) {
					var pf = MacProject.FindOrAddIconResource (chooser.SelectedFile);
					if (pf != null) {
						Plist.SetString (UTTypeIconFile, MacProject.GetIconPlistName (pf));
						iconEntry.SelectedFile = pf.FilePath;
					}
				} else {
					// Clearing the chooser clears the path entry and removes the icon key.
					iconEntry.SelectedFile = null;
					Plist.Remove (UTTypeIconFile);
				}
			} finally {
				Plist.Changed += PlistChanged;
			}
		}

		/// <summary>
		/// Shows the image at the path in the chooser, or clears it for null. Creating the Pixbuf
		/// can throw for an unreadable image, which is why Update wraps this call.
		/// </summary>
		void SetIcon (FilePath path)
		{
			if (path != null) {
				chooser.SetDisplayPixbuf (new Gdk.Pixbuf (path));
			} else {
				chooser.SetDisplayPixbuf (null);
			}
			chooser.SelectedFile = path;
		}

		/// <summary>
		/// Resolves a typed or browsed path to a project file. The icon key is set only when that
		/// file belongs to the project and exists on disk; any other case removes the key and
		/// clears the chooser.
		/// </summary>
		void IconEntryChanged (object sender, EventArgs e)
		{
			ProjectFile icon = null;
			if (iconEntry.SelectedFile != null)
				icon = Project.GetProjectFile (iconEntry.SelectedFile);

			Plist.Changed -= PlistChanged;
			try {
				if (icon != null && System.IO.File.Exists (icon.FilePath)) {
					Plist.SetString (UTTypeIconFile, MacProject.GetIconPlistName (icon));
					SetIcon (icon.FilePath);
				} else {
					Plist.Remove (UTTypeIconFile);
					SetIcon (null);
				}
			} finally {
				Plist.Changed += PlistChanged;
			}
		}
		
		/// <summary>
		/// Refreshes every field this class adds from the current plist contents.
		/// </summary>
		protected override void Update ()
		{
			base.Update ();

			// Detached so that setting Text and SelectedFile below does not run the write handlers
			// and rewrite the plist with the loaded values.
			referenceUrlEntry.Changed -= ReferenceUrlChanged;
			pboardTypesEntry.Changed -= PboardTypesChanged;
			extensionsEntry.Changed -= ExtensionsChanged;
			mimeTypesEntry.Changed -= MimeTypesChanged;
			osTypesEntry.Changed -= OSTypesChanged;
			iconEntry.Changed -= IconEntryChanged;
			try {
				PDictionary dict;

				// With no tag-specification dictionary, all four list entries are cleared.
				if (Plist.TryGetValue<PDictionary> (UTTypeTagSpecification, out dict)) {
					var arr = dict.Get<PArray> (PBoardTypesKey);
					// A missing array shows as an empty string.
					pboardTypesEntry.Text = arr != null ? arr.ToStringList () : "";

					arr = dict.Get<PArray> (ExtensionsKey);
					extensionsEntry.Text = arr != null ? arr.ToStringList () : "";

					arr = dict.Get<PArray> (MimeTypesKey);
					mimeTypesEntry.Text = arr != null ? arr.ToStringList () : "";

					arr = dict.Get<PArray> (OSTypesKey);
					osTypesEntry.Text = arr != null ? arr.ToStringList () : "";
				} else {
					pboardTypesEntry.Text = "";
					extensionsEntry.Text = "";
					mimeTypesEntry.Text = "";
					osTypesEntry.Text = "";
				}

				ProjectFile icon_file = null;

				PString icon_file_value;
				// The stored icon name is mapped back to a project file. An absent key or an
				// unmatched name leaves icon_file null.
				if (Plist.TryGetValue<PString> (UTTypeIconFile, out icon_file_value))
					icon_file = MacProject.GetIconProjectFileByName (icon_file_value.Value);

				if (icon_file != null) {
					// The entry shows the path even when the file is missing on disk, but the
					// chooser image is set only for an existing file.
					iconEntry.SelectedFile = icon_file.FilePath;
					if (System.IO.File.Exists (icon_file.FilePath)) {
						try {
							SetIcon (icon_file.FilePath);
						} catch {
							SetIcon (null);
						}
					}
				} else {
					iconEntry.SelectedFile = null;
					SetIcon (null);
				}

				PString url = Plist.Get<PString> (UTTypeReferenceURL);
				// An absent URL key shows as empty.
				referenceUrlEntry.Text = url != null ? url.Value : "";
			} finally {
				// Reattached in finally, so the handlers come back even if loading throws.
				referenceUrlEntry.Changed += ReferenceUrlChanged;
				pboardTypesEntry.Changed += PboardTypesChanged;
				extensionsEntry.Changed += ExtensionsChanged;
				mimeTypesEntry.Changed += MimeTypesChanged;
				osTypesEntry.Changed += OSTypesChanged;
				iconEntry.Changed += IconEntryChanged;
			}
		}
	}
}
