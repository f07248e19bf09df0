/*
 * Edits one document-type dictionary of a Mac property list through an icon preview and a
 * four-column table of labelled fields. Data flows both ways. Each control's change handler writes
 * its key into the dictionary while PlistCollectionChanged is unsubscribed, so that listener does
 * not see the write. In the other direction, PlistCollectionChanged reloads only the control whose
 * key changed, or all of them on Clear, and each Load method detaches that control's own handler
 * while it sets the value, so a reload is not written back. The constructor must call Build before
 * Load, because the Load methods read and set the control fields that Build creates. The icon is
 * shown by two linked controls, a file entry and an image chooser, and their handlers keep each
 * other in step.
 */
using System;
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui.Components;
using MonoDevelop.Projects;

using Gtk;

using Xamarin.MacDev;
using Xamarin.MacDev.PlistEditor;
using Xamarin.MacDev.Projects;

using PList = Xamarin.MacDev.PDictionary;
using PObject = Xamarin.MacDev.PObject;
using PString = Xamarin.MacDev.PString;
using PValueObject = Xamarin.MacDev.PValueObject<string>;
using PArray = Xamarin.MacDev.PArray;
using PContainerEvent = Xamarin.MacDev.PObjectContainerEventArgs;
using PContainerAction = Xamarin.MacDev.PObjectContainerAction;
using MonoDevelop.Components.AtkCocoaHelper;
using MonoDevelop.MacDev.PlistEditor;

namespace MonoDevelop.MonoMac.PlistEditor {
	public sealed class MacDocumentTypeWidget : DocumentTypeWidget {
		/// <summary>
		/// Choices offered by the role combo, in this order. The combo row index and the enum value
		/// are used interchangeably (Editor=0, Viewer=1, None=2), so reordering the members changes
		/// which string each row writes.
		/// </summary>
		enum Role {
			Editor,
			Viewer,
			None
		}
		
		/// <summary>
		/// Keys in the document-type dictionary that this widget edits; PlistCollectionChanged
		/// compares each event's key against these to pick the control to reload.
		/// </summary>
		const string CFBundleTypeExtensions  = "CFBundleTypeExtensions";
		const string CFBundleTypeMIMETypes   = "CFBundleTypeMIMETypes";
		const string CFBundleTypeIconFile    = "CFBundleTypeIconFile";
		const string CFBundleTypeRole        = "CFBundleTypeRole";
		const string LSTypeIsPackage         = "LSTypeIsPackage";
		const string NSDocumentClass         = "NSDocumentClass";

		/// <summary>
		/// Controls created during Build. The change handlers and Load methods dereference them, so
		/// they are null until Build has run.
		/// </summary>
		Gtk.Entry mimeTypesEntry;
		Gtk.Entry extensionsEntry;
		ComboBoxEntry documentClassCombo;
		ProjectFileEntry iconEntry;
		CheckButton bundleCheckbox;
		IconChooser imagechooser;
		Gtk.ComboBox roleCombo;

		public MacDocumentTypeWidget (MonoDevelop.Projects.Project project, PList plist) : 
			base (project, plist)
		{
			this.Build ();
			this.Load ();
		}
		
		/// <summary>
		/// Builds the 72x72 icon preview. Picking a file in it raises IconChanged, which resolves
		/// the file in the project and updates both the plist and the icon entry. The chooser is
		/// wrapped in a VBox, which is what Build packs.
		/// </summary>
		Widget CreateImageChooser ()
		{
			imagechooser = new IconChooser ();
			imagechooser.DialogTitle = GettextCatalog.GetString ("Select Icon");
			imagechooser.DisplaySize = new Gdk.Size (72, 72);
			imagechooser.Changed += IconChanged;
			imagechooser.Show ();
			
			var bin = new VBox ();
			bin.PackStart (imagechooser, false, true, 0);
			bin.Show ();
			
			return bin;
		}

		/// <summary>
		/// The table is four columns wide: columns 0 and 2 hold labels, and columns 1 and 3 hold
		/// the matching editors, so each row carries two properties. Name sits top-left, and its
		/// entry comes from the inherited CreateNameEntry.
		/// </summary>
		void AttachNameProperty (Gtk.Table table)
		{
			Gtk.Label label;
			table.Attach (label = CreateLabel ("Name:"), 0, 1, 0, 1, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (CreateNameEntry (label), 1, 2, 0, 1, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		void AttachIdentifierProperty (Gtk.Table table)
		{
			Gtk.Label label;
			// Identifier takes the right half of row 0; its editor comes from the inherited
			// CreateContentTypesEntry.
			table.Attach (label = CreateLabel ("Identifier:"), 2, 3, 0, 1, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (CreateContentTypesEntry (label), 3, 4, 0, 1, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		void AttachDocumentClassProperty (Gtk.Table table)
		{
			Gtk.Label label = CreateLabel ("Class:");
			// The combo suggests three class names, but because it has an entry it also accepts
			// any typed text, and whatever ActiveText holds is written as NSDocumentClass.
			documentClassCombo = new ComboBoxEntry (new string[] {"Document", "NSDocument", "NSPersistentDocument"}) {
				WidthRequest = 216,
			};
			documentClassCombo.Changed += DocumentClassChanged;
			documentClassCombo.Show ();

			documentClassCombo.SetAccessibilityLabelRelationship (label);
			
			table.Attach (label, 0, 1, 1, 2, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (documentClassCombo, 1, 2, 1, 2, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		void AttachRoleProperty (Gtk.Table table)
		{
			Gtk.Label label = CreateLabel ("Role:");
			// The rows are the enum names in declaration order, so a row index converts directly
			// to a Role in RoleChanged and back again in LoadCFBundleTypeRole.
			roleCombo = new Gtk.ComboBox (Enum.GetNames (typeof (Role)));
			roleCombo.Changed += RoleChanged;
			roleCombo.Show ();

			roleCombo.SetAccessibilityLabelRelationship (label);
			
			table.Attach (label, 2, 3, 1, 2, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (roleCombo, 3, 4, 1, 2, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}
		
		void AttachExtensionsProperty (Gtk.Table table)
		{
			Gtk.Label label = CreateLabel ("Extensions:");
			extensionsEntry = new Gtk.Entry () {
				WidthRequest = 216,
			};
			// Gtk.Entry raises Changed on every text change, so the extensions array is rewritten
			// on each keystroke.
			extensionsEntry.Changed += ExtensionsChanged;
			extensionsEntry.Show ();

			extensionsEntry.SetAccessibilityLabelRelationship (label);
			
			table.Attach (label, 0, 1, 2, 3, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (extensionsEntry, 1, 2, 2, 3, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}
		
		void AttachMimeTypesProperty (Gtk.Table table)
		{
			Gtk.Label label = CreateLabel ("Mime Types:");
			mimeTypesEntry = new Gtk.Entry () {
				WidthRequest = 216,
			};
			mimeTypesEntry.Changed += MimeTypesChanged;
			mimeTypesEntry.Show ();

			mimeTypesEntry.SetAccessibilityLabelRelationship (label);
			
			table.Attach (label, 2, 3, 2, 3, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (mimeTypesEntry, 3, 4, 2, 3, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		void AttachIconProperty (Gtk.Table table)
		{
			Gtk.Label label = CreateLabel ("Icon:");
			iconEntry = new ProjectFileEntry () {
				WidthRequest = 216,
			};
			iconEntry.DialogTitle = GettextCatalog.GetString ("Select Icon");
			// Limits the file dialog to .icns files; because the entry is editable, any path can
			// still be typed.
			iconEntry.DefaultFilter = "*.icns";
			iconEntry.EntryIsEditable = true;
			// IconEntryChanged later resolves the chosen path against this same Project.
			iconEntry.Project = Project;
			iconEntry.Changed += IconEntryChanged;
			iconEntry.Show ();

			iconEntry.SetAccessibilityLabelRelationship (label);
			
			table.Attach (label, 0, 1, 3, 4, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
			table.Attach (iconEntry, 1, 2, 3, 4, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		void AttachBundleProperty (Gtk.Table table)
		{
			bundleCheckbox = new CheckButton (GettextCatalog.GetString ("Document is distributed as a bundle")) {
			};
			bundleCheckbox.Toggled += BundleChanged;
			bundleCheckbox.Show ();

			// Sits in column 3 of row 3, under the right-hand fields; column 2 of this row has no
			// label.
			table.Attach (bundleCheckbox, 3, 4, 3, 4, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
		}

		Widget CreatePropertiesTable ()
		{
			// A table of 4 rows by 4 columns, not homogeneous. The Attach methods fill its rows as
			// Name/Identifier, Class/Role, Extensions/Mime Types and Icon/bundle checkbox.
			var table = new Gtk.Table (4, 4, false) {
				ColumnSpacing = 6,
				RowSpacing = 6
			};
			
			AttachNameProperty (table);
			AttachIdentifierProperty (table);
			AttachDocumentClassProperty (table);
			AttachRoleProperty (table);
			AttachExtensionsProperty (table);
			AttachMimeTypesProperty (table);
			AttachIconProperty (table);
			AttachBundleProperty (table);
			
			table.Show ();
			
			return table;
		}
		
		void Build ()
		{
			PackStart (CreateImageChooser (), false, true, 0);
			PackStart (CreatePropertiesTable (), false, true, 0);
		}

		/// <summary>
		/// Every handler below follows the same pattern: unhook PlistCollectionChanged, write, then
		/// re-hook in finally. The finally means a failing write still leaves the widget listening,
		/// and the unhook keeps any collection event raised by the write from reloading the control
		/// being edited.
		/// </summary>
		void BundleChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				Plist.SetBooleanOrRemove (LSTypeIsPackage, bundleCheckbox.Active);
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		void MimeTypesChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				// The whole entry text goes to AssignStringList to fill the array; the Load
				// methods reverse this with ToStringList.
				var array = Plist.GetArray (CFBundleTypeMIMETypes);
				array.AssignStringList (mimeTypesEntry.Text);
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		void ExtensionsChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				var typeExts = Plist.GetArray (CFBundleTypeExtensions);
				typeExts.AssignStringList (extensionsEntry.Text);
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		void DocumentClassChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				// For a combo with an entry, ActiveText holds typed text as well as a picked row,
				// so free-form class names are stored.
				Plist.SetString (NSDocumentClass, documentClassCombo.ActiveText);
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		/// <summary>
		/// Resolves the typed or picked path to a project item. If no project file is found, or its
		/// file is missing on disk, the icon key is removed and both preview fields are cleared.
		/// </summary>
		void IconEntryChanged (object sender, EventArgs e)
		{
			ProjectFile file = null;
			if (iconEntry.SelectedFile.IsNotNull) {
				file = Project.GetProjectFile (iconEntry.SelectedFile);
			}
			
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				// Only an existing file is stored, and the stored value comes from
				// MacProject.GetIconPlistName rather than the raw path.
				if (file != null && System.IO.File.Exists (file.FilePath)) {
					Plist.SetString (CFBundleTypeIconFile, MacProject.GetIconPlistName (file));

					// A file that exists but cannot be decoded as an image keeps its plist entry,
					// because SetString already ran; only the preview is cleared.
					try {
						imagechooser.SetDisplayPixbuf (new Gdk.Pixbuf (file.FilePath));
						imagechooser.SelectedFile = file.FilePath;
					} catch {
						imagechooser.SelectedFile = FilePath.Null;
						imagechooser.SetDisplayPixbuf (null);
					}
				} else {
					imagechooser.SetDisplayPixbuf (null);
					imagechooser.SelectedFile = FilePath.Null;
					Plist.Remove (CFBundleTypeIconFile);
				}
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}
		
		/// <summary>
		/// Runs when a file is picked in the preview. FindOrAddIconResource maps the pick to a
		/// project file; on success the key and the icon entry are both set. If no file comes back,
		/// the plist is left unchanged.
		/// </summary>
		void IconChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				if (imagechooser.SelectedFile.IsNotNull) {
					var file = MacProject.FindOrAddIconResource (imagechooser.SelectedFile);
					
					if (file != null) {
						Plist.SetString (CFBundleTypeIconFile, MacProject.GetIconPlistName (file));
						iconEntry.SelectedFile = file.FilePath;
						// This early return still passes through finally, so the listener is
						// re-attached.
						return;
					}
				} else {
					iconEntry.SelectedFile = FilePath.Null;
					Plist.Remove (CFBundleTypeIconFile);
				}
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		void RoleChanged (object sender, EventArgs e)
		{
			Plist.CollectionChanged -= PlistCollectionChanged;
			try {
				// The cast relies on combo rows matching enum order: row 1 becomes Role.Viewer and
				// is stored as the string "Viewer".
				var role = (Role) roleCombo.Active;
				Plist.SetString (CFBundleTypeRole, role.ToString ());
			} finally {
				Plist.CollectionChanged += PlistCollectionChanged;
			}
		}

		/// <summary>
		/// Detaches the entry's own handler so that filling it does not write back into the plist.
		/// </summary>
		void LoadCFBundleTypeExtensions ()
		{
			extensionsEntry.Changed -= ExtensionsChanged;
			try {
				var typeExts = Plist.Get<PArray> (CFBundleTypeExtensions);
				// A missing key shows an empty field; otherwise the output of ToStringList is
				// shown with its commas removed.
				extensionsEntry.Text = typeExts != null ? typeExts.ToStringList ().Replace (",", "") : "";
			} finally {
				extensionsEntry.Changed += ExtensionsChanged;
			}
		}

		void LoadCFBundleTypeMIMETypes ()
		{
			mimeTypesEntry.Changed -= MimeTypesChanged;
			try {
				var mimeTypes = Plist.Get<PArray> (CFBundleTypeMIMETypes);
				mimeTypesEntry.Text = mimeTypes != null ? mimeTypes.ToStringList ().Replace (",", "") : "";
			} finally {
				mimeTypesEntry.Changed += MimeTypesChanged;
			}
		}

		void LoadCFBundleTypeIconFile ()
		{
			// Both icon controls are detached, because this method sets both of them.
			iconEntry.Changed -= IconEntryChanged;
			imagechooser.Changed -= IconChanged;
			try {
				ProjectFile file = null;
				PString icon;
				// The stored value is an icon name, not a path, so GetIconProjectFileByName turns
				// it back into a project file; the write side uses GetIconPlistName.
				if (Plist.TryGetValue (CFBundleTypeIconFile, out icon)) {
					file = MacProject.GetIconProjectFileByName (icon.Value);
				}
				
				if (file != null) {
					imagechooser.SelectedFile = file.FilePath;
					iconEntry.SelectedFile = file.FilePath;

					// Unlike IconEntryChanged, a stored icon whose file is missing on disk still
					// puts its path in both controls; only the preview image is left as it was.
					if (System.IO.File.Exists (file.FilePath)) {
						try {
							imagechooser.SetDisplayPixbuf (new Gdk.Pixbuf (file.FilePath));
						} catch {
							imagechooser.SetDisplayPixbuf (null);
						}
					}
				} else {
					imagechooser.SelectedFile = FilePath.Null;
					iconEntry.SelectedFile = FilePath.Null;
					imagechooser.SetDisplayPixbuf (null);
				}
			} finally {
				iconEntry.Changed += IconEntryChanged;
				imagechooser.Changed += IconChanged;
			}
		}

		void LoadCFBundleTypeRole ()
		{
			roleCombo.Changed -= RoleChanged;
			try {
				var role = Plist.Get<PString> (CFBundleTypeRole);
				
				Role parsedRole;
				// A value that is absent, empty or not an exact, case-sensitive Role name, for
				// example "Shell" or "editor", selects None.
				if (string.IsNullOrEmpty (role) || !Enum.TryParse (role, out parsedRole)) {
					roleCombo.Active = (int) Role.None;
					return;
				}
				
				roleCombo.Active = (int) parsedRole;
			} finally {
				roleCombo.Changed += RoleChanged;
			}
		}

		void LoadNSDocumentClass ()
		{
			documentClassCombo.Changed -= DocumentClassChanged;
			try {
				var documentClassString = Plist.Get<PString> (NSDocumentClass);
				// A missing class shows as empty text in the combo's entry.
				documentClassCombo.Entry.Text = documentClassString != null ? documentClassString.Value : "";
			} finally {
				documentClassCombo.Changed += DocumentClassChanged;
			}
		}

		void LoadLSTypeIsPackage ()
		{
			bundleCheckbox.Toggled -= BundleChanged;
			try {
				bundleCheckbox.Active = Plist.GetBoolean (LSTypeIsPackage);
			} finally {
				bundleCheckbox.Toggled += BundleChanged;
			}
		}

		/// <summary>
		/// Handles plist collection events. A change to one key reloads just that control, while
		/// Clear reloads all six; the base handler then runs for every event.
		/// </summary>
		protected override void PlistCollectionChanged (object sender, PContainerEvent e)
		{
			if (e.Key == CFBundleTypeExtensions || e.Action == PContainerAction.Clear) {
				LoadCFBundleTypeExtensions ();
			}
			
			if (e.Key == CFBundleTypeMIMETypes || e.Action == PContainerAction.Clear) {
				LoadCFBundleTypeMIMETypes ();
			}

			if (e.Key == CFBundleTypeIconFile || e.Action == PContainerAction.Clear) {
				LoadCFBundleTypeIconFile ();
			}

			if (e.Key == CFBundleTypeRole || e.Action == PContainerAction.Clear) {
				LoadCFBundleTypeRole ();
			}

			if (e.Key == NSDocumentClass || e.Action == PContainerAction.Clear) {
				LoadNSDocumentClass ();
			}

			if (e.Key == LSTypeIsPackage || e.Action == PContainerAction.Clear) {
				LoadLSTypeIsPackage ();
			}

			base.PlistCollectionChanged (sender, e);
		}

		/// <summary>
		/// Fills the six Mac-specific controls, then lets the base load its own state.
		/// </summary>
		protected override void Load ()
		{
			LoadCFBundleTypeExtensions ();
			LoadCFBundleTypeMIMETypes ();
			LoadCFBundleTypeIconFile ();
			LoadCFBundleTypeRole ();
			LoadNSDocumentClass ();
			LoadLSTypeIsPackage ();

			base.Load ();
		}
	}
}
