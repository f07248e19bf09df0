/*
 * Lets the user pick which app icon set from the project's asset catalogs the plist uses, through
 * a combo box kept in step with project file events. The constructor collects the icon set
 * directories from Contents.json image assets and builds the combo. It then fills the combo with
 * the current plist choice selected, and only afterwards listens for selection changes. Add,
 * remove, rename and build action change handlers edit the shared list of sets and rebuild the
 * combo. They carry over the plist's current choice, or clear it when its set goes away. Picking a
 * row writes the choice back to the plist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MonoDevelop.Core;
using MonoDevelop.MacDev;
using MonoDevelop.Projects;

using Xamarin.MacDev;

using Gtk;
using Gdk;

namespace MonoDevelop.MonoMac
{
	public class MacAppIconsWidget : BasePlistEditorWidget
	{
		/// <summary>
		/// The .appiconset directories, sorted again by each refresh of the combo.
		/// </summary>
		readonly List<FilePath>	catalogs;

		/// <summary>
		/// Filled from a ListStore whose columns follow ModelColumn: row kind, display text and
		/// path.
		/// </summary>
		ComboBox assetCatalogs;

		/// <summary>
		/// Row kinds: AssetCollection rows are greyed headings for each .xcassets folder, and
		/// Separator rows are drawn as dividers. Only AssetCatalog and None rows change the plist
		/// when picked.
		/// </summary>
		enum AssetCatalogItemType
		{
			AssetCollection,
			AssetCatalog,
			Separator,
			None,
		}

		enum ModelColumn
		{
			ItemType,
			DisplayName,
			FilePath
		}

		public XamMacProjectFlavorBase ProjectFlavor { get; private set; }

		public MacAppIconsWidget (XamMacProjectFlavorBase project, PDictionary plist)
		{
			ProjectFlavor = project;
			PList = plist;

			project.Project.FileRemovedFromProject += OnFileRemovedFromProject;
			project.Project.FileRenamedInProject += OnFileRenamedInProject;
			project.Project.FileChangedInProject += OnFileChangedInProject;
			project.Project.FileAddedToProject += OnFileAddedToProject;

			// The list must be filled before the first refresh reads it. Changed is hooked only
			// after that refresh, so setting the initial active row does not write to the plist.
			// The one exception is the explicit call the refresh makes when the saved set is not
			// listed.
			catalogs = GetAssetCatalogs (project);
			assetCatalogs = CreateAssetCatalogsCombo ();
			RefreshAssetCatalogs (GetSelectedAssetCatalog ());
			assetCatalogs.Changed += AssetCatalogChanged;

			var hbox = CreateGroup (CreateHBox (GettextCatalog.GetString ("App Icons:"), assetCatalogs));

			var alignment = new Alignment (0.5f, 0.5f, 0.5f, 0.5f) {
				RightPadding = 186
			};

			alignment.Child = hbox;
			alignment.Show ();
			PackStart (alignment, false, true, 0);

			Show ();
		}

		ComboBox CreateAssetCatalogsCombo ()
		{
			var model = new ListStore (typeof (AssetCatalogItemType), typeof (string), typeof (FilePath));
			var cell = new CellRendererText ();

			var combo = new ComboBox (model) {
				Name = "assetCatalogs",
				WidthRequest = 340
			};

			combo.PackStart (cell, true);
			combo.SetCellDataFunc (cell, AssetCatalogComboRenderCell);
			combo.RowSeparatorFunc = AssetCatalogComboIsSeparator;
			combo.Show ();

			return combo;
		}

		static bool AssetCatalogComboIsSeparator (TreeModel model, TreeIter iter)
		{
			var value = model.GetValue (iter, (int) ModelColumn.ItemType);
			if (value == null)
				return false;

			return (AssetCatalogItemType) value == AssetCatalogItemType.Separator;
		}

		/// <summary>
		/// Headings are made insensitive so they look disabled. Catalog rows get an 18 pixel pad
		/// while the popup is open, so they sit indented under their heading, and a 3 pixel pad in
		/// the closed combo.
		/// </summary>
		void AssetCatalogComboRenderCell (CellLayout layout, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var value = model.GetValue (iter, (int) ModelColumn.ItemType);
			if (value == null)
				return;

			var text = (string) model.GetValue (iter, (int) ModelColumn.DisplayName);
			var type = (AssetCatalogItemType) value;
			bool popup = assetCatalogs.PopupShown && type == AssetCatalogItemType.AssetCatalog;

			var renderer = (CellRendererText) cell;
			renderer.Sensitive = type != AssetCatalogItemType.AssetCollection;
			renderer.Xpad = popup ? 18u : 3u;
			renderer.Text = text;
		}

		/// <summary>
		/// Walks up from the file's parent folder to the nearest ancestor ending in .appiconset. It
		/// returns an empty path when there is none, for example a Contents.json at the top of an
		/// .xcassets folder.
		/// </summary>
		static FilePath GetAssetCatalogDirectory (FilePath asset)
		{
			var dir = asset.ParentDirectory;

			while (!dir.IsNullOrEmpty && !dir.HasExtension (".appiconset"))
				dir = dir.ParentDirectory;

			return dir;
		}

		/// <summary>
		/// Walks up in the same way to the enclosing .xcassets folder, which groups the sets under
		/// one heading.
		/// </summary>
		static FilePath GetAssetsDirectory (FilePath asset)
		{
			var dir = asset.ParentDirectory;

			while (!dir.IsNullOrEmpty && !dir.HasExtension (".xcassets"))
				dir = dir.ParentDirectory;

			return dir;
		}

		/// <summary>
		/// Only ImageAsset files inside an assets folder whose name is Contents.json, matched in
		/// any case, mark a set. The HashSet makes several such files under one set count once, and
		/// the result is sorted so sets of the same .xcassets folder sit next to each other.
		/// </summary>
		static List<FilePath> GetAssetCatalogs (MacProjectFlavor project)
		{
			var policy = project.BuildActionPolicy;
			var catalogs = new HashSet<FilePath> ();

			foreach (var file in project.Project.Files) {
				if (file.BuildAction != "ImageAsset" || !policy.IsInsideAssetsFolder (file.ProjectVirtualPath))
					continue;

				if (file.ProjectVirtualPath.FileName.ToLowerInvariant () != "contents.json")
					continue;

				var dir = GetAssetCatalogDirectory (file.ProjectVirtualPath);
				if (!dir.IsNullOrEmpty)
					catalogs.Add (dir);
			}

			var array = new List<FilePath> (catalogs);
			array.Sort ();

			return array;
		}

		FilePath GetSelectedAssetCatalog ()
		{
			return PList.GetAppIconAssets ();
		}

		/// <summary>
		/// Rebuilds every row and selects the given set, or the None row when it is null or not
		/// listed. Example: with sets X.xcassets/A.appiconset, X.xcassets/B.appiconset and
		/// Y.xcassets/C.appiconset, the rows are heading X (0), A (1), B (2), heading Y (3), C (4),
		/// separator (5) and None (6). Selecting B makes it active at row 2. A heading is added
		/// whenever the .xcassets folder differs from the previous set's, which relies on the sort.
		/// </summary>
		void RefreshAssetCatalogs (FilePath selected)
		{
			var model = (ListStore) assetCatalogs.Model;
			FilePath collectionPath = FilePath.Null;
			int row = 0, active = -1;
			bool separator = false;
			string display;

			model.Clear ();
			catalogs.Sort ();

			foreach (var catalog in catalogs) {
				var collection = GetAssetsDirectory (catalog);

				if (collection != collectionPath) {
					// A heading for Res/Art.xcassets reads Res/Art.
					display = collection.ParentDirectory.Combine (collection.FileNameWithoutExtension);
					model.AppendValues (AssetCatalogItemType.AssetCollection, display, collection);

					collectionPath = collection;
					row++;
				}

				display = catalog.FileNameWithoutExtension;
				model.AppendValues (AssetCatalogItemType.AssetCatalog, display, catalog);

				if (catalog == selected)
					active = row;

				separator = true;
				row++;
			}

			// The separator only appears when at least one set was listed.
			if (separator) {
				model.AppendValues (AssetCatalogItemType.Separator, "-", FilePath.Null);
				row++;
			}

			display = GettextCatalog.GetString ("None");
			model.AppendValues (AssetCatalogItemType.None, display, FilePath.Null);
			if (selected == FilePath.Null)
				active = row;

			// The saved set is not in the list, so None is shown, and the handler is called
			// directly to drop the stale key from the plist.
			if (active == -1) {
				assetCatalogs.Active = row;
				AssetCatalogChanged (null, null);
			} else {
				assetCatalogs.Active = active;
			}
		}

		/// <summary>
		/// Picking a set stores its path in XSAppIconAssets and removes CFBundleIconFiles, so only
		/// the set is used. Picking None removes XSAppIconAssets. Heading and separator rows leave
		/// the plist as it is.
		/// </summary>
		void AssetCatalogChanged (object sender, EventArgs e)
		{
			TreeIter iter;

			if (!assetCatalogs.GetActiveIter (out iter))
				return;

			var model = (ListStore) assetCatalogs.Model;
			var type = (AssetCatalogItemType) model.GetValue (iter, (int) ModelColumn.ItemType);

			switch (type) {
			case AssetCatalogItemType.AssetCatalog:
				var asset = (FilePath) model.GetValue (iter, (int) ModelColumn.FilePath);
				PList.SetString ("XSAppIconAssets", asset);
				PList.Remove ("CFBundleIconFiles");
				break;
			case AssetCatalogItemType.None:
				PList.Remove ("XSAppIconAssets");
				break;
			}
		}

		/// <summary>
		/// Reads the current choice first, so the rebuild keeps it selected. Only sets not yet
		/// listed count as a change.
		/// </summary>
		void OnFileAddedToProject (object sender, ProjectFileEventArgs e)
		{
			var selected = GetSelectedAssetCatalog ();
			var policy = ProjectFlavor.BuildActionPolicy;
			bool changed = false;

			foreach (var file in e.Select (x => x.ProjectFile)) {
				if (file.BuildAction != "ImageAsset" || !policy.IsInsideAssetsFolder (file.ProjectVirtualPath))
					continue;

				if (file.ProjectVirtualPath.FileName.ToLowerInvariant () != "contents.json")
					continue;

				var dir = GetAssetCatalogDirectory (file.ProjectVirtualPath);
				if (!dir.IsNullOrEmpty && !catalogs.Contains (dir)) {
					catalogs.Add (dir);
					changed = true;
				}
			}

			if (changed)
				RefreshAssetCatalogs (selected);
		}

		/// <summary>
		/// If the removed set was the selected one, the rebuild finds no match, selects None and
		/// clears the plist key.
		/// </summary>
		void OnFileRemovedFromProject (object sender, ProjectFileEventArgs e)
		{
			var selected = GetSelectedAssetCatalog ();
			var policy = ProjectFlavor.BuildActionPolicy;
			bool changed = false;

			foreach (var file in e.Select (x => x.ProjectFile)) {
				if (file.BuildAction != "ImageAsset" || !policy.IsInsideAssetsFolder (file.ProjectVirtualPath))
					continue;

				if (file.ProjectVirtualPath.FileName.ToLowerInvariant () != "contents.json")
					continue;

				var dir = GetAssetCatalogDirectory (file.ProjectVirtualPath);
				if (!dir.IsNullOrEmpty && catalogs.Contains (dir)) {
					catalogs.Remove (dir);
					changed = true;
				}
			}

			if (changed)
				RefreshAssetCatalogs (selected);
		}

		/// <summary>
		/// Example: when X.xcassets/A.appiconset/Contents.json becomes
		/// X.xcassets/B.appiconset/Contents.json, A is removed and B is added. If A was selected, B
		/// becomes selected. The new path is only looked at when the old set was listed.
		/// </summary>
		void OnFileRenamedInProject (object sender, ProjectFileRenamedEventArgs e)
		{
			var selected = GetSelectedAssetCatalog ();
			var policy = ProjectFlavor.BuildActionPolicy;
			bool changed = false;

			foreach (ProjectFileRenamedEventInfo args in e) {
				var file = args.ProjectFile;
				bool wasSelected = false;

				if (file.BuildAction != "ImageAsset")
					continue;

				// Only sets already listed under the old name are moved; a renamed file that was
				// not known is ignored. The names are made project-relative like the listed sets.
				var oldName = args.OldName.ToRelative (ProjectFlavor.Project.BaseDirectory);
				var dir = GetAssetCatalogDirectory (oldName);
				if (!dir.IsNullOrEmpty && catalogs.Contains (dir)) {
					if (oldName.FileName.ToLowerInvariant () == "contents.json") {
						if (selected == dir) {
							selected = FilePath.Null;
							wasSelected = true;
						}

						catalogs.Remove (dir);
						changed = true;
					}

					if (policy.IsInsideAssetsFolder (file.ProjectVirtualPath)) {
						dir = GetAssetCatalogDirectory (file.ProjectVirtualPath);
						if (!dir.IsNullOrEmpty && !catalogs.Contains (dir) &&
							file.ProjectVirtualPath.FileName.ToLowerInvariant () == "contents.json") {
							if (wasSelected)
								selected = dir;

							catalogs.Add (dir);
							changed = true;
						}
					}
				}
			}

			if (changed)
				RefreshAssetCatalogs (selected);
		}

		/// <summary>
		/// Reacts only to BuildAction changes. A Contents.json that becomes an ImageAsset adds its
		/// set, and one that stops being an ImageAsset removes the set, clearing the choice if that
		/// set was selected. foundCatalogs is kept in step with catalogs for the lookups.
		/// </summary>
		void OnFileChangedInProject (object sender, ProjectFileEventArgs e)
		{
			var selected = GetSelectedAssetCatalog ();
			var foundCatalogs = new HashSet<FilePath> (catalogs);
			var policy = ProjectFlavor.BuildActionPolicy;
			bool changed = false;

			foreach (ProjectFileEventInfo info in e) {
				var file = info.ProjectFile;

				if (info.Property != "BuildAction" || !policy.IsInsideAssetsFolder (file.ProjectVirtualPath))
					continue;

				if (file.ProjectVirtualPath.FileName.ToLowerInvariant () != "contents.json")
					continue;

				var dir = GetAssetCatalogDirectory (file.ProjectVirtualPath);
				if (dir.IsNullOrEmpty)
					continue;

				if (file.BuildAction == "ImageAsset" && !foundCatalogs.Contains (dir)) {
					catalogs.Add (dir);
					foundCatalogs.Add (dir);
					changed = true;
				} else if (file.BuildAction != "ImageAsset" && foundCatalogs.Contains (dir)) {
					if (selected == dir)
						selected = FilePath.Null;

					catalogs.Remove (dir);
					foundCatalogs.Remove (dir);
					changed = true;
				}
			}

			if (changed)
				RefreshAssetCatalogs (selected);
		}

		/// <summary>
		/// Detaches the four project handlers attached in the constructor, so the project no longer
		/// calls into a destroyed widget.
		/// </summary>
		protected override void OnDestroyed ()
		{
			ProjectFlavor.Project.FileRemovedFromProject -= OnFileRemovedFromProject;
			ProjectFlavor.Project.FileRenamedInProject -= OnFileRenamedInProject;
			ProjectFlavor.Project.FileChangedInProject -= OnFileChangedInProject;
			ProjectFlavor.Project.FileAddedToProject -= OnFileAddedToProject;

			base.OnDestroyed ();
		}
	}
}
