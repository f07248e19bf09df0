/*
 * Shows and edits a macOS entitlements property list: iCloud key-value store and containers, app
 * sandboxing with per-permission checkboxes and folder-access combos, and maps. Build creates the
 * widgets, and Initialize sorts the table's children by name into an entitlement group and a
 * sandbox group and hooks their handlers. The Settings setter loads a dictionary into the widgets
 * through OnSettingsChanged, and each widget handler writes its value back into Settings and saves
 * it to SettingsPath. The changeLock counter keeps these two directions from feeding each other.
 * With a project, turning entitlements on or off also adds or removes the file in the project and
 * points build configurations at it or away from it.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Gtk;
using Mono.Unix;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui.Dialogs;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	[System.ComponentModel.ToolboxItem(true)]
	public class MacEntitlementPropertiesWidget : Gtk.Bin
	{
		/// <summary>
		/// Null when built from the settings-only constructor; project-only code paths are then
		/// never wired up.
		/// </summary>
		readonly DotNetProject Project;
		/// <summary>
		/// Supplies the bundle identifier used to seed a new entitlements file.
		/// </summary>
		readonly PDictionary InfoPlist;
	
		/// <summary>
		/// Filled by Initialize with table children whose names are in EntitlementOptionNames;
		/// greyed out together when entitlements are off.
		/// </summary>
		Widget[] EntitlementOptions = null;
		/// <summary>
		/// Filled by Initialize from SandboxingOptionNames; enabled only while both entitlements
		/// and sandboxing are on.
		/// </summary>
		Widget[] SandboxingOptions = null;

		/// <summary>
		/// Matched against each widget's Name, so these strings must equal the names given in
		/// Build.
		/// </summary>
		static readonly string[] EntitlementOptionNames = new string [] {
			"iCloudKeyValueStoreLabel", "iCloudKeyValueStoreEntry",
			"iCloudContainersLabel", "iCloudContainersScrolledWindow",
			"AppSandboxLabel", "EnableAppSandboxingCheckbox",
			"MapsLabel", "EnableMapsCheckbox"
		};

		/// <summary>
		/// Labels here are only greyed out, while the checkboxes and combos also get change
		/// handlers and a key from GetKeyForWidget.
		/// </summary>
		static readonly string[] SandboxingOptionNames = new string[] {
			"NetworkLabel", "AllowIncomingNetworkConnectionsCheckbox",
			"AllowOutgoingNetworkConnectionsCheckbox",
			"HardwareLabel", "AllowCameraAccessCheckbox",
			"AllowMicrophoneAccessCheckbox", "AllowUSBAccessCheckbox", "AllowPrintingCheckbox",
			"AppsLabel", "AllowAddressBookDataAccessCheckbox", "AllowLocationServicesAccessCheckbox",
			"AllowCalendarDataAccessCheckbox",
			"UserSelectedFileAccessLabel", "UserSelectedFileAccessCombo",
			"DownloadsFolderAccessLabel", "DownloadsFolderAccessCombo",
			"MusicFolderAccessLabel", "MusicFolderAccessCombo",
			"MoviesFolderAccessLabel", "MoviesFolderAccessCombo",
			"PicturesFolderAccessLabel", "PicturesFolderAccessCombo",
		};

		/// <summary>
		/// True until a constructor finishes, so the initial toggle handling does not rewrite build
		/// configurations or remove the project file.
		/// </summary>
		bool initializing = true;
		/// <summary>
		/// Backing field for Settings; after the setter has run it is never null.
		/// </summary>
		PDictionary settings = null;
		/// <summary>
		/// The container array currently bound to iCloudContainersList; its Changed handler is
		/// moved whenever Settings is reloaded.
		/// </summary>
		PArray iCloudContainers;

		const string EntitlementsFileName = "Entitlements.plist";

		//this should prevent our string prefix from becoming part of the app ID or iClout container identifier
		const string iCloudKeyValueStorePrefix = "$(TeamIdentifierPrefix)";
		/// <summary>
		/// Stripped from the stored value for display and put back on save, so the entry shows only
		/// the part after it.
		/// </summary>
		const string iCloudContainerPrefix = "$(TeamIdentifierPrefix)";

		/// <summary>
		/// Where SaveSettings writes; null means edits stay in memory only, as in the settings-only
		/// constructor or while entitlements are off.
		/// </summary>
		string SettingsPath;

		/// <summary>
		/// All created in Build, each given a Name that the name arrays and GetKeyForWidget rely
		/// on.
		/// </summary>
		Alignment alignment1;
		Table table1;
		CheckButton AllowAddressBookDataAccessCheckbox;
		CheckButton AllowCalendarDataAccessCheckbox;
		CheckButton AllowCameraAccessCheckbox;
		CheckButton AllowIncomingNetworkConnectionsCheckbox;
		CheckButton AllowLocationServicesAccessCheckbox;
		CheckButton AllowMicrophoneAccessCheckbox;
		CheckButton AllowOutgoingNetworkConnectionsCheckbox;
		CheckButton AllowPrintingCheckbox;
		CheckButton AllowUSBAccessCheckbox;
		Label AppSandboxLabel;
		Label AppsLabel;
		ComboBox DownloadsFolderAccessCombo;
		Label DownloadsFolderAccessLabel;
		CheckButton EnableAppSandboxingCheckbox;
		CheckButton EnableEntitlementsCheckbox;
		Label EnableEntitlementsLabel;
		CheckButton EnableMapsCheckbox;
		Label HardwareLabel;
		Label iCloudContainersLabel;
		ScrolledWindow iCloudContainersScrolledWindow;
		StringListWidget iCloudContainersList;
		Entry iCloudKeyValueStoreEntry;
		Label iCloudKeyValueStoreLabel;
		Label MapsLabel;
		ComboBox MoviesFolderAccessCombo;
		Label MoviesFolderAccessLabel;
		ComboBox MusicFolderAccessCombo;
		Label MusicFolderAccessLabel;
		Label NetworkLabel;
		ComboBox PicturesFolderAccessCombo;
		Label PicturesFolderAccessLabel;
		ComboBox UserSelectedFileAccessCombo;
		Label UserSelectedFileAccessLabel;

		public MacEntitlementPropertiesWidget (XamMacProjectFlavorBase project, PDictionary info)
		{
			this.Build ();
			Initialize ();
			this.Project = project.Project;
			this.InfoPlist = info;

			// The entitlements file counts as enabled if any configuration already signs with this
			// exact path.
			var plPath = Project.BaseDirectory.Combine (EntitlementsFileName);

			var hasEntitlements = false;
			foreach (MonoMacProjectConfiguration conf in this.Project.Configurations) {
				if (conf.CodeSignEntitlements == plPath) {
					hasEntitlements = true;
					break;
				}
			}

			this.EnableEntitlementsCheckbox.Active = hasEntitlements;
			// Hooked after setting Active, then called directly once so the current state is
			// applied without a toggle event.
			EnableEntitlementsCheckbox.Toggled += OnEnableEntitlementsToggled;
			OnEnableEntitlementsToggled (null, null);
			
			initializing = false;

			this.ShowAll ();
		}

		/// <summary>
		/// Edits a dictionary owned elsewhere; SettingsPath stays null, so nothing is saved to disk
		/// here.
		/// </summary>
		public MacEntitlementPropertiesWidget (PDictionary settings)
		{
			this.Build ();
			Initialize ();

			// The entitlements switch is forced on and locked, and no Toggled handler is attached,
			// so no project code runs.
			EnableEntitlementsLabel.Sensitive = false;
			EnableEntitlementsCheckbox.Sensitive = false;
			EnableEntitlementsCheckbox.Active = true;

			Settings = settings;
			// Greys the sandbox options to match the sandboxing flag just loaded by the Settings
			// setter.
			OnEnableAppSandboxingToggled (null, null);
			initializing = false;
			this.ShowAll ();
		}
		
		/// <summary>
		/// Maps a sandbox checkbox or combo to its entitlement key; labels and any other widget
		/// give null.
		/// </summary>
		static string GetKeyForWidget (Widget widget)
		{
			switch (widget.Name) {
				case "AllowIncomingNetworkConnectionsCheckbox": return "com.apple.security.network.server";
				case "AllowOutgoingNetworkConnectionsCheckbox": return "com.apple.security.network.client";
				case "AllowCameraAccessCheckbox": return "com.apple.security.device.camera";
				case "AllowMicrophoneAccessCheckbox": return "com.apple.security.device.microphone";
				case "AllowUSBAccessCheckbox": return "com.apple.security.device.usb";
				case "AllowPrintingCheckbox": return "com.apple.security.print";
				case "AllowAddressBookDataAccessCheckbox": return "com.apple.security.personal-information.addressbook";
				case "AllowLocationServicesAccessCheckbox": return "com.apple.security.personal-information.location";
				case "AllowCalendarDataAccessCheckbox": return "com.apple.security.personal-information.calendars";
				case "UserSelectedFileAccessCombo": return "com.apple.security.files.user-selected";
				case "DownloadsFolderAccessCombo": return "com.apple.security.files.downloads";
				case "MusicFolderAccessCombo": return "com.apple.security.assets.music";
				case "MoviesFolderAccessCombo": return "com.apple.security.assets.movies";
				case "PicturesFolderAccessCombo": return "com.apple.security.assets.pictures";
				default: return null;
			}
		}

		/// <summary>
		/// Must run after Build, because it reads table1's children and attaches handlers to
		/// widgets Build created.
		/// </summary>
		void Initialize ()
		{
			var entitlements = new List<Widget> ();
			var sandboxOptions = new List<Widget> ();
			// Only direct children of table1 are matched, since only those are listed in
			// table1.Children.
			foreach (var child in table1.Children) {
				bool done = false;
				for (int i = 0; i < EntitlementOptionNames.Length; i++) {
					if (child.Name == EntitlementOptionNames [i]) {
						entitlements.Add (child);
						done = true;
						break;
					}
				}
				if (done)
					continue;
				for (int i = 0; i < SandboxingOptionNames.Length; i++) {
					if (child.Name == SandboxingOptionNames [i]) {
						// Handlers are attached after Build set each combo to index 0, so that
						// initial value writes nothing.
						if (child is CheckButton)
							((CheckButton)child).Toggled += OnSandboxOptionToggled;
						else if (child is ComboBox)
							((ComboBox)child).Changed += OnFileSystemAccessChanged;
						sandboxOptions.Add (child);
						break;
					}
				}
			}
			EntitlementOptions = entitlements.ToArray ();
			SandboxingOptions = sandboxOptions.ToArray ();

			// The key-value store is written when the entry loses focus, not on each keystroke.
			iCloudKeyValueStoreEntry.FocusOutEvent += OniCloudKeyValueStoreChanged;
			iCloudContainersList.ValuePrefix = iCloudContainerPrefix;
			EnableAppSandboxingCheckbox.Toggled += OnEnableAppSandboxingToggled;
			EnableMapsCheckbox.Toggled += OnEnableMapsToggled;
		}

		PDictionary Settings {
			get { return settings; }
			// Unhooks the old dictionary first so its later changes no longer drive these widgets.
			set {
				if (settings != null) {
					settings.Changed -= OnSettingsChanged;
				}
				
				// A null value becomes an empty dictionary, so handlers can always call methods on
				// Settings.
				settings = value ?? new PDictionary ();
				// The widgets are refreshed before subscribing, and the refresh may also save to
				// SettingsPath.
				OnSettingsChanged (null, null);
				
				Settings.Changed += OnSettingsChanged;
			}
		}

		/// <summary>
		/// Saves without writing anything when there is no path.
		/// </summary>
		void SaveSettings ()
		{
			if (SettingsPath == null)
				return;
			Settings.Save (SettingsPath, false, false);
		}

		/// <summary>
		/// Counts handlers in progress; while above zero, OnSettingsChanged and the iCloud handlers
		/// return at once, so writes made by one direction do not re-trigger the other.
		/// </summary>
		int changeLock = 0;

		/// <summary>
		/// Pushes every stored value into the widgets; setting Active on the widgets fires their
		/// own handlers, which write the same values back while changeLock is raised.
		/// </summary>
		void OnSettingsChanged (object sender, EventArgs args)
		{
			if (changeLock > 0)
				return;
			
			try {
				changeLock++;
				
				// For example "$(TeamIdentifierPrefix)com.example.app" is shown as
				// "com.example.app"; a value without the prefix is shown unchanged.
				var iCloudKVS = Settings.GetiCloudKeyValueStore () ?? "";
				if (iCloudKVS.StartsWith (iCloudKeyValueStorePrefix, StringComparison.Ordinal)) {
					iCloudKVS = iCloudKVS.Substring (iCloudKeyValueStorePrefix.Length);
				}
				iCloudKeyValueStoreEntry.Text = iCloudKVS;

				if (iCloudContainers != null)
					iCloudContainers.Changed -= OniCloudContainersChanged;
				iCloudContainers = Settings.GetiCloudContainers ();
				// A missing array is replaced by a new empty one for the list to edit; an existing
				// empty array is removed from the settings while still bound to the list.
				if (iCloudContainers == null) {
					iCloudContainers = new PArray ();
				} else if (iCloudContainers.Count == 0) {
					Settings.SetiCloudContainers (null);
				}
				iCloudContainersList.SetPListContainer (iCloudContainers);
				iCloudContainers.Changed += OniCloudContainersChanged;

				EnableAppSandboxingCheckbox.Active = Settings.GetEnableAppSandboxing ();
				EnableMapsCheckbox.Active = Settings.GetEnableMaps ();
				foreach (var child in SandboxingOptions) {
					if (child is CheckButton)
						((CheckButton)child).Active = Settings.GetBoolean (GetKeyForWidget (child));
					else if (child is ComboBox)
						((ComboBox)child).Active = (int) Settings.GetFolderAccess (GetKeyForWidget (child));
				}

				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// Stores the list's array when it has items and removes the key when it is empty.
		/// </summary>
		void OniCloudContainersChanged (object sender, EventArgs e)
		{
			if (changeLock > 0)
				return;
			
			try {
				changeLock++;
				
				if (iCloudContainers.Count > 0) {
					Settings.SetiCloudContainers (iCloudContainers);
				} else {
					Settings.SetiCloudContainers (null);
				}

				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// Adds the prefix back: "com.example.app" is saved as
		/// "$(TeamIdentifierPrefix)com.example.app"; empty text removes the key.
		/// </summary>
		void OniCloudKeyValueStoreChanged (object sender, EventArgs args)
		{
			if (changeLock > 0)
				return;

			try {
				changeLock++;

				var text = iCloudKeyValueStoreEntry.Text;
				if (!string.IsNullOrEmpty (text)) {
					Settings.SetiCloudKeyValueStore (iCloudKeyValueStorePrefix + text);
				} else {
					Settings.SetiCloudKeyValueStore (null);
				}

				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// Sandbox options follow both switches, so they stay greyed out while entitlements are off
		/// even if sandboxing is checked.
		/// </summary>
		void UpdateEntitlementsSensitivity (bool sensitive)
		{
			foreach (var w in EntitlementOptions) {
				w.Sensitive = sensitive;
			}
			UpdateSandboxingSensitivity (sensitive && EnableAppSandboxingCheckbox.Active);
		}
		
		void UpdateSandboxingSensitivity (bool sensitive)
		{
			foreach (var w in SandboxingOptions) {
				w.Sensitive = sensitive;
			}
		}

		/// <summary>
		/// Walks up the parents to an options dialog and uses its configuration set; without one it
		/// falls back to the project's own configurations.
		/// </summary>
		ICollection<ItemConfiguration> GetConfigurations ()
		{
			for (Widget p = Parent; p != null; p = p.Parent) {
				if (p is MultiConfigItemOptionsDialog) {
					return ((MultiConfigItemOptionsDialog)p).Configurations;
				}
			}

			return Project.Configurations;
		}
		
		/// <summary>
		/// Enabling fills only configurations with no entitlements file, so another file already
		/// set is kept; disabling clears only those pointing at this path.
		/// </summary>
		void UpdateConfigurations (string entitlements, bool enable)
		{
			var configurations = GetConfigurations ();
			if (configurations == null)
				return;
			foreach (MonoMacProjectConfiguration conf in configurations) {
				if (enable) {
					if (conf.CodeSignEntitlements.IsNullOrEmpty) {
						conf.CodeSignEntitlements = (FilePath)entitlements;
					}
				} else {
					if (conf.CodeSignEntitlements == (FilePath)entitlements) {
						conf.CodeSignEntitlements = null;
					}
				}
			}
		}

		void OnEnableEntitlementsToggled (object sender, EventArgs args)
		{
			if (EnableEntitlementsCheckbox.Active) {
				UpdateEntitlementsSensitivity (true);
				var plPath = Project.BaseDirectory.Combine (EntitlementsFileName);
				PDictionary plist;
				bool unreadable = false;
				try {
					// A missing file ends up as null and is replaced by a default. A file that
					// exists but cannot be read is reported and kept: the default is then shown
					// but not saved over it.
					plist = PDictionary.FromFile (plPath);
				} catch (Exception ex) {
					plist = null;
					unreadable = File.Exists (plPath);
					if (unreadable)
						MessageService.ShowError (Catalog.GetString ("The entitlements file could not be read."), ex);
				}

				if (plist == null) {
					// With bundle identifier "com.example.app" the default gets key-value store
					// "$(TeamIdentifierPrefix)com.example.app" and one container with the same
					// value; with no identifier the containers array stays empty and
					// OnSettingsChanged then removes it.
					string bundleId = InfoPlist.GetCFBundleIdentifier ();
					var containers = new PArray ();
					plist = new PDictionary ();
					if (!string.IsNullOrEmpty (bundleId)) {
						plist.SetiCloudKeyValueStore (iCloudKeyValueStorePrefix + bundleId);
						containers.Add (new PString (iCloudKeyValueStorePrefix + bundleId));
					}
					plist.SetiCloudContainers (containers);
					// The path is set before Settings, so the setter's refresh writes the new
					// default file to disk.
					SettingsPath = unreadable ? null : plPath;
					Settings = plist;
				} else {
					// Settings is set before the path here, so loading an existing file does not
					// immediately rewrite it.
					Settings = plist;
					SettingsPath = plPath;
				}

				// Adds the file to the project with build action "None" when no project file has
				// that virtual path; this also happens during construction.
				if (Project.Files.GetFileWithVirtualPath (EntitlementsFileName) == null) {
					Project.AddFile (plPath, "None");
				}

				if (!initializing)
					UpdateConfigurations (plPath, true);
			} else {
				UpdateEntitlementsSensitivity (false);
				// The path is cleared before Settings, so the empty replacement dictionary is not
				// saved over the file.
				SettingsPath = null;
				Settings = null;

				if (!initializing) {
					var file = Project.Files.GetFileWithVirtualPath (EntitlementsFileName);
					if (file != null) {
						Project.Files.Remove (file);
					}
					var plPath = Project.BaseDirectory.Combine (EntitlementsFileName);
					UpdateConfigurations (plPath, false);
				}
			}
		}

		/// <summary>
		/// Greys the sandbox options and writes the flag; the raised lock stops the resulting
		/// Settings change from reloading every widget.
		/// </summary>
		void OnEnableAppSandboxingToggled (object sender, EventArgs args)
		{
			var enabled = EnableAppSandboxingCheckbox.Active;
			UpdateSandboxingSensitivity (enabled);
			try {
				changeLock++;
				Settings.SetEnableAppSandboxing (enabled);
				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		void OnEnableMapsToggled (object sender, EventArgs e)
		{
			var enabled = EnableMapsCheckbox.Active;
			try {
				changeLock++;
				Settings.SetEnableMaps (enabled);
				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// Writes the checkbox state under the key from GetKeyForWidget, with the lock raised.
		/// </summary>
		void OnSandboxOptionToggled (object sender, EventArgs args)
		{
			var key = GetKeyForWidget ((Widget) sender);
			bool val = ((CheckButton) sender).Active;
			try {
				changeLock++;
				Settings.SetBooleanOrRemove (key, val);
				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// The combo's item index is used directly as the MacFileSystemAccess value, and
		/// OnSettingsChanged casts the other way, so the item order in CreateAccessCombo must match
		/// that enum's numeric order.
		/// </summary>
		void OnFileSystemAccessChanged (object sender, EventArgs args)
		{
			var key = GetKeyForWidget ((Widget) sender);
			int val = ((ComboBox) sender).Active;
			try {
				changeLock++;
				Settings.SetFolderAccess (key, (MacFileSystemAccess) val);
				SaveSettings ();
			} finally {
				changeLock--;
			}
		}

		/// <summary>
		/// Left alignment is used for the checkboxes that start a group row.
		/// </summary>
		static CheckButton CreateCheckbox (string name, string label, bool alignLeft)
		{
			var checkbox = new CheckButton ();
			checkbox.CanFocus = true;
			checkbox.Name = name;
			checkbox.Label = label;
			checkbox.DrawIndicator = true;
			checkbox.UseUnderline = true;
			if (alignLeft)
				checkbox.Xalign = 0f;
			return checkbox;
		}

		static Label CreateLabel (string name, string text)
		{
			var label = new Label ();
			label.Name = name;
			// Right-aligned, so labels in column 0 sit against the controls in columns 1 and 2.
			label.Xalign = 1f;
			label.LabelProp = text;
			return label;
		}

		static ComboBox CreateAccessCombo (string name)
		{
			// Items at indexes 0, 1 and 2 stand for no access, read access and read/write access;
			// index 0 is selected by default.
			var combo = ComboBox.NewText ();
			combo.AppendText (Catalog.GetString ("None"));
			combo.AppendText (Catalog.GetString ("Read Access"));
			combo.AppendText (Catalog.GetString ("Read/Write Access"));
			combo.Name = name;
			combo.Active = 0;
			return combo;
		}

		/// <summary>
		/// Places a widget in one row spanning columns left up to right, filling its cell in both
		/// directions.
		/// </summary>
		void AttachToTable (Widget widget, uint row, uint left, uint right)
		{
			table1.Add (widget);
			var child = (Table.TableChild) table1 [widget];
			child.TopAttach = row;
			child.BottomAttach = row + 1;
			child.LeftAttach = left;
			child.RightAttach = right;
			child.XOptions = AttachOptions.Fill;
			child.YOptions = AttachOptions.Fill;
		}

		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			Name = "MonoDevelop.MonoMac.PlistEditor.MacEntitlementPropertiesWidget";

			alignment1 = new Alignment (0f, 0.5f, 0f, 0f);
			alignment1.Name = "alignment1";
			alignment1.LeftPadding = 12;

			// Rows run 0 entitlements switch, 1 key-value store, 2 to 4 containers, 5 sandbox
			// switch, 6 to 7 network, 8 to 11 hardware, 12 to 14 apps, 15 to 19 folder access, 20
			// maps; column 0 holds labels.
			table1 = new Table (21, 3, false);
			table1.Name = "table1";
			table1.RowSpacing = 3;
			table1.ColumnSpacing = 6;

			AllowAddressBookDataAccessCheckbox = CreateCheckbox ("AllowAddressBookDataAccessCheckbox", Catalog.GetString ("Allow Address Book Data Access"), false);
			AttachToTable (AllowAddressBookDataAccessCheckbox, 12, 1, 3);

			AllowCalendarDataAccessCheckbox = CreateCheckbox ("AllowCalendarDataAccessCheckbox", Catalog.GetString ("Allow Calendar Access"), false);
			AttachToTable (AllowCalendarDataAccessCheckbox, 14, 1, 3);

			AllowCameraAccessCheckbox = CreateCheckbox ("AllowCameraAccessCheckbox", Catalog.GetString ("Allow Camera Access"), false);
			AttachToTable (AllowCameraAccessCheckbox, 8, 1, 3);

			AllowIncomingNetworkConnectionsCheckbox = CreateCheckbox ("AllowIncomingNetworkConnectionsCheckbox", Catalog.GetString ("Allow Incoming Network Connections (Server)"), true);
			AttachToTable (AllowIncomingNetworkConnectionsCheckbox, 6, 1, 3);

			AllowLocationServicesAccessCheckbox = CreateCheckbox ("AllowLocationServicesAccessCheckbox", Catalog.GetString ("Allow Location Services"), false);
			AttachToTable (AllowLocationServicesAccessCheckbox, 13, 1, 3);

			AllowMicrophoneAccessCheckbox = CreateCheckbox ("AllowMicrophoneAccessCheckbox", Catalog.GetString ("Allow Microphone Access"), false);
			AttachToTable (AllowMicrophoneAccessCheckbox, 9, 1, 3);

			AllowOutgoingNetworkConnectionsCheckbox = CreateCheckbox ("AllowOutgoingNetworkConnectionsCheckbox", Catalog.GetString ("Allow Outgoing Network Connections (Client)"), true);
			AttachToTable (AllowOutgoingNetworkConnectionsCheckbox, 7, 1, 3);

			AllowPrintingCheckbox = CreateCheckbox ("AllowPrintingCheckbox", Catalog.GetString ("Allow Printing"), false);
			AttachToTable (AllowPrintingCheckbox, 11, 1, 3);

			AllowUSBAccessCheckbox = CreateCheckbox ("AllowUSBAccessCheckbox", Catalog.GetString ("Allow USB Access"), false);
			AttachToTable (AllowUSBAccessCheckbox, 10, 1, 3);

			AppSandboxLabel = CreateLabel ("AppSandboxLabel", Catalog.GetString ("App Sandbox:"));
			AttachToTable (AppSandboxLabel, 5, 0, 1);

			AppsLabel = CreateLabel ("AppsLabel", Catalog.GetString ("Apps:"));
			AttachToTable (AppsLabel, 12, 0, 1);

			DownloadsFolderAccessCombo = CreateAccessCombo ("DownloadsFolderAccessCombo");
			// Folder-access combos span only column 1, unlike the checkboxes that span columns 1
			// and 2.
			AttachToTable (DownloadsFolderAccessCombo, 16, 1, 2);

			DownloadsFolderAccessLabel = CreateLabel ("DownloadsFolderAccessLabel", Catalog.GetString ("Downloads Folder Access:"));
			AttachToTable (DownloadsFolderAccessLabel, 16, 0, 1);

			EnableAppSandboxingCheckbox = CreateCheckbox ("EnableAppSandboxingCheckbox", Catalog.GetString ("Enable App Sandboxing"), false);
			AttachToTable (EnableAppSandboxingCheckbox, 5, 1, 3);

			EnableEntitlementsCheckbox = CreateCheckbox ("EnableEntitlementsCheckbox", Catalog.GetString ("Enable Entitlements"), true);
			AttachToTable (EnableEntitlementsCheckbox, 0, 1, 3);

			EnableEntitlementsLabel = CreateLabel ("EnableEntitlementsLabel", Catalog.GetString ("Entitlements:"));
			AttachToTable (EnableEntitlementsLabel, 0, 0, 1);

			EnableMapsCheckbox = CreateCheckbox ("EnableMapsCheckbox", Catalog.GetString ("Enable Maps"), false);
			AttachToTable (EnableMapsCheckbox, 20, 1, 3);

			HardwareLabel = CreateLabel ("HardwareLabel", Catalog.GetString ("Hardware:"));
			AttachToTable (HardwareLabel, 8, 0, 1);

			iCloudContainersLabel = CreateLabel ("iCloudContainersLabel", Catalog.GetString ("iCloud Containers:"));
			AttachToTable (iCloudContainersLabel, 2, 0, 1);

			// The container list sits in a viewport inside this scrolled window, so the list
			// itself is not a direct child of table1.
			iCloudContainersScrolledWindow = new ScrolledWindow ();
			iCloudContainersScrolledWindow.HeightRequest = 72;
			iCloudContainersScrolledWindow.CanFocus = true;
			iCloudContainersScrolledWindow.Name = "iCloudContainersScrolledWindow";
			iCloudContainersScrolledWindow.ShadowType = ShadowType.In;
			var viewport = new Viewport ();
			viewport.ShadowType = ShadowType.None;
			iCloudContainersList = new StringListWidget ();
			iCloudContainersList.Name = "iCloudContainersList";
			viewport.Add (iCloudContainersList);
			iCloudContainersScrolledWindow.Add (viewport);
			table1.Add (iCloudContainersScrolledWindow);
			var containersChild = (Table.TableChild) table1 [iCloudContainersScrolledWindow];
			containersChild.TopAttach = 2;
			containersChild.BottomAttach = 5;
			containersChild.LeftAttach = 1;
			containersChild.RightAttach = 3;
			// Only the vertical option is set here; the horizontal one keeps the table's default.
			containersChild.YOptions = AttachOptions.Fill;

			iCloudKeyValueStoreEntry = new Entry ();
			iCloudKeyValueStoreEntry.WidthRequest = 480;
			iCloudKeyValueStoreEntry.CanFocus = true;
			iCloudKeyValueStoreEntry.Name = "iCloudKeyValueStoreEntry";
			iCloudKeyValueStoreEntry.IsEditable = true;
			iCloudKeyValueStoreEntry.InvisibleChar = '●';
			AttachToTable (iCloudKeyValueStoreEntry, 1, 1, 3);

			iCloudKeyValueStoreLabel = CreateLabel ("iCloudKeyValueStoreLabel", Catalog.GetString ("iCloud Key-Value Store:"));
			AttachToTable (iCloudKeyValueStoreLabel, 1, 0, 1);

			MapsLabel = CreateLabel ("MapsLabel", Catalog.GetString ("Maps:"));
			AttachToTable (MapsLabel, 20, 0, 1);

			MoviesFolderAccessCombo = CreateAccessCombo ("MoviesFolderAccessCombo");
			AttachToTable (MoviesFolderAccessCombo, 18, 1, 2);

			MoviesFolderAccessLabel = CreateLabel ("MoviesFolderAccessLabel", Catalog.GetString ("Movies Folder Access:"));
			AttachToTable (MoviesFolderAccessLabel, 18, 0, 1);

			MusicFolderAccessCombo = CreateAccessCombo ("MusicFolderAccessCombo");
			AttachToTable (MusicFolderAccessCombo, 17, 1, 2);

			MusicFolderAccessLabel = CreateLabel ("MusicFolderAccessLabel", Catalog.GetString ("Music Folder Access:"));
			AttachToTable (MusicFolderAccessLabel, 17, 0, 1);

			NetworkLabel = CreateLabel ("NetworkLabel", Catalog.GetString ("Network:"));
			AttachToTable (NetworkLabel, 6, 0, 1);

			PicturesFolderAccessCombo = CreateAccessCombo ("PicturesFolderAccessCombo");
			AttachToTable (PicturesFolderAccessCombo, 19, 1, 2);

			PicturesFolderAccessLabel = CreateLabel ("PicturesFolderAccessLabel", Catalog.GetString ("Pictures Folder Access:"));
			AttachToTable (PicturesFolderAccessLabel, 19, 0, 1);

			UserSelectedFileAccessCombo = CreateAccessCombo ("UserSelectedFileAccessCombo");
			AttachToTable (UserSelectedFileAccessCombo, 15, 1, 2);

			UserSelectedFileAccessLabel = CreateLabel ("UserSelectedFileAccessLabel", Catalog.GetString ("User Selected File Access:"));
			AttachToTable (UserSelectedFileAccessLabel, 15, 0, 1);

			alignment1.Add (table1);
			Add (alignment1);
			if (Child != null)
				Child.ShowAll ();
			// Left hidden here; both constructors call ShowAll once setup is done.
			Hide ();
		}
	}
}
