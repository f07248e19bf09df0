/*
 * Edits the App Sandbox entitlements through a table of check buttons for boolean keys and combos
 * for file and folder access. Each control stores its entitlement key in its Name, and one shared
 * handler per control type reads that Name to know which key to write. Plist changes flow back the
 * other way: OnPListCollectionChanged refreshes only the controls whose key changed, or all of
 * them on Clear. Enabling or disabling the feature writes or strips the whole set of keys in one
 * batch. The plist handler is detached during that batch, so the controls keep their values across
 * a disable and enable.
 */
using System;
using MonoDevelop.Core;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.PlistEditor;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementApplicationSandboxWidget : MacCapabilityWidget
	{
		static readonly string [] Actions = new string [] {
			GettextCatalog.GetString ("Add the \"App Sandbox\" entitlement to your Entitlements.plist"),
		};
		
		/// <summary>
		/// Created in the constructor before the controls, because CreateOptionsWidget attaches
		/// them into this table and UpdateSensitive walks its children.
		/// </summary>
		readonly Table table;
		
		// Network Access
		readonly CheckButton allowIncomingNetworkConnections;
		readonly CheckButton allowOutgoingNetworkConnections;
		
		// Hardware Access
		readonly CheckButton allowCameraAccess;
		readonly CheckButton allowMicrophoneAccess;
		readonly CheckButton allowUSBAccess;
		readonly CheckButton allowPrinting;
		
		// App Data Access
		readonly CheckButton allowAddressBookDataAccess;
		readonly CheckButton allowLocationServices;
		readonly CheckButton allowCalendarAccess;
		
		// File System Access
		readonly ComboBox userSelectedFileAccess;
		readonly ComboBox downloadsFolderAccess;
		readonly ComboBox picturesFolderAccess;
		readonly ComboBox musicFolderAccess;
		readonly ComboBox moviesFolderAccess;
		
		public MacEntitlementApplicationSandboxWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
			// Every control below takes its initial state from the plist as it is built, so the
			// plist must already be set by the base constructor.
			table = new Table (19, 2, false) { RowSpacing = 6, ColumnSpacing = 6 };
			
			allowIncomingNetworkConnections = CreateCheckButton (GettextCatalog.GetString ("Incoming Connections (Server)"), "com.apple.security.network.server");
			allowOutgoingNetworkConnections = CreateCheckButton (GettextCatalog.GetString ("Outgoing Connections (Client)"), "com.apple.security.network.client");
			
			allowCameraAccess = CreateCheckButton (GettextCatalog.GetString ("Camera"), "com.apple.security.device.camera");
			allowMicrophoneAccess = CreateCheckButton (GettextCatalog.GetString ("Microphone"), "com.apple.security.device.microphone");
			allowUSBAccess = CreateCheckButton (GettextCatalog.GetString ("USB"), "com.apple.security.device.usb");
			allowPrinting = CreateCheckButton (GettextCatalog.GetString ("Printing"), "com.apple.security.print");

			allowAddressBookDataAccess = CreateCheckButton (GettextCatalog.GetString ("Contacts"), "com.apple.security.personal-information.addressbook");
			allowLocationServices = CreateCheckButton (GettextCatalog.GetString ("Location"), "com.apple.security.personal-information.location");
			allowCalendarAccess = CreateCheckButton (GettextCatalog.GetString ("Calendar"), "com.apple.security.personal-information.calendars");
			
			userSelectedFileAccess = CreateFileSystemAccessCombo ("com.apple.security.files.user-selected");
			downloadsFolderAccess = CreateFileSystemAccessCombo ("com.apple.security.files.downloads");
			picturesFolderAccess = CreateFileSystemAccessCombo ("com.apple.security.assets.pictures");
			musicFolderAccess = CreateFileSystemAccessCombo ("com.apple.security.assets.music");
			moviesFolderAccess = CreateFileSystemAccessCombo ("com.apple.security.assets.movies");
			
			// get our gui state up to date with our current manifest/plist state
			Build ();
			Show ();
		}
		
		public override string FeatureName {
			get {
				return "App Sandbox";
			}
		}
		
		protected override string Description {
			get {
				return GettextCatalog.GetString ("App Sandbox provides a layer of security between the application and user data.");
			}
		}
		
		protected override string [] ToDo {
			get {
				return Actions;
			}
		}
		
		/// <summary>
		/// The checkbox state comes from the plist, not from any field here, so the sandbox key
		/// alone decides whether the feature shows as on.
		/// </summary>
		protected override bool IsEnabled {
			get {
				return PList.GetEnableAppSandbox ();
			}
		}
		
		/// <summary>
		/// The key goes into Name because OnCheckButtonToggled and UpdateCheckButton read it back
		/// from there. Renaming a button would break its binding.
		/// </summary>
		CheckButton CreateCheckButton (string label, string key)
		{
			var check = new CheckButton (label) {
				Name = key,
				WidthRequest = 340,
			};
			
			// Set before Toggled is attached, so the initial load writes nothing back to the
			// plist.
			check.Active = PList.GetBoolean (key);
			check.Toggled += OnCheckButtonToggled;
			check.Show ();
			
			return check;
		}
		
		void OnCheckButtonToggled (object sender, EventArgs e)
		{
			var check = (CheckButton) sender;
			
			// Each toggle is written immediately, one key at a time. The boolean value passed is
			// the button's current Active state.
			PList.SetBooleanOrRemove (check.Name, check.Active);
		}
		
		/// <summary>
		/// The combo index is cast straight to and from MacFileSystemAccess, so the three items
		/// must stay in the enum's numeric order.
		/// </summary>
		ComboBox CreateFileSystemAccessCombo (string key)
		{
			var combo = ComboBox.NewText ();
			combo.Name = key;
			combo.WidthRequest = 340;
			combo.AppendText (GettextCatalog.GetString ("None"));
			combo.AppendText (GettextCatalog.GetString ("Read Access"));
			combo.AppendText (GettextCatalog.GetString ("Read/Write Access"));
			
			// Read before Changed is attached, for the same reason as the check buttons.
			combo.Active = (int) PList.GetFolderAccess (key);
			
			combo.Changed += OnFileSystemAccessChanged;
			combo.Show ();
			
			return combo;
		}
		
		void OnFileSystemAccessChanged (object sender, EventArgs e)
		{
			var combo = (ComboBox) sender;
			
			// For example, choosing "Read Access" gives index 1, which is cast to the enum value 1
			// and stored under the key kept in Name.
			PList.SetFolderAccess (combo.Name, (MacFileSystemAccess) combo.Active);
		}
		
		/// <summary>
		/// Each group label shares a row with the first control of its group. The extra row++ after
		/// a group leaves one blank row. Network uses rows 0 and 1, row 2 is blank, Hardware starts
		/// at row 3, and the last combo lands in row 16.
		/// </summary>
		protected override Widget CreateOptionsWidget ()
		{
			uint row = 0;
			
			// Network Access
			table.Attach (CreateLabel (GettextCatalog.GetString ("Network:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (allowIncomingNetworkConnections, 1, 2, row, row + 1); row++;
			table.Attach (allowOutgoingNetworkConnections, 1, 2, row, row + 1); row++;
			row++;
			
			// Hardware Access
			table.Attach (CreateLabel (GettextCatalog.GetString ("Hardware:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (allowCameraAccess, 1, 2, row, row + 1); row++;
			table.Attach (allowMicrophoneAccess, 1, 2, row, row + 1); row++;
			table.Attach (allowUSBAccess, 1, 2, row, row + 1); row++;
			table.Attach (allowPrinting, 1, 2, row, row + 1); row++;
			row++;
			
			// App Data Access
			table.Attach (CreateLabel (GettextCatalog.GetString ("App Data:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (allowAddressBookDataAccess, 1, 2, row, row + 1); row++;
			table.Attach (allowLocationServices, 1, 2, row, row + 1); row++;
			table.Attach (allowCalendarAccess, 1, 2, row, row + 1); row++;
			row++;
			
			// File System Access
			table.Attach (CreateLabel (GettextCatalog.GetString ("User Selected File:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (userSelectedFileAccess, 1, 2, row, row + 1); row++;
			
			// Edit File Permissions
			table.Attach (CreateLabel (GettextCatalog.GetString ("Downloads Folder:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (downloadsFolderAccess, 1, 2, row, row + 1); row++;
			table.Attach (CreateLabel (GettextCatalog.GetString ("Pictures Folder:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (picturesFolderAccess, 1, 2, row, row + 1); row++;
			table.Attach (CreateLabel (GettextCatalog.GetString ("Music Folder:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (musicFolderAccess, 1, 2, row, row + 1); row++;
			table.Attach (CreateLabel (GettextCatalog.GetString ("Movies Folder:"), 0.5f), 0, 1, row, row + 1);
			table.Attach (moviesFolderAccess, 1, 2, row, row + 1); row++;
			
			table.Show ();
			
			return table;
		}
		
		/// <summary>
		/// AllChildren covers the labels as well as the controls, so the whole table greys out
		/// together.
		/// </summary>
		void UpdateSensitive (bool sensitive)
		{
			foreach (Widget child in table.AllChildren)
				child.Sensitive = sensitive;
		}
		
		/// <summary>
		/// Strips every sandbox key and resets the five access keys to None. The controls are left
		/// untouched, so their state survives for EnableAppSandbox.
		/// </summary>
		void DisableAppSandbox ()
		{
			// Detached so the removals do not refresh the controls through UpdateCheckButton. That
			// refresh would clear the choices the user made.
			PList.CollectionChanged -= OnPListCollectionChanged;
			try {
				PList.Remove ("com.apple.security.app-sandbox");
				PList.Remove ("com.apple.security.network.server");
				PList.Remove ("com.apple.security.network.client");
				PList.Remove ("com.apple.security.device.camera");
				PList.Remove ("com.apple.security.device.microphone");
				PList.Remove ("com.apple.security.device.usb");
				PList.Remove ("com.apple.security.print");
				PList.Remove ("com.apple.security.personal-information.addressbook");
				PList.Remove ("com.apple.security.personal-information.location");
				PList.Remove ("com.apple.security.personal-information.calendars");
				PList.SetFolderAccess ("com.apple.security.files.user-selected", MacFileSystemAccess.None);
				PList.SetFolderAccess ("com.apple.security.files.downloads", MacFileSystemAccess.None);
				PList.SetFolderAccess ("com.apple.security.assets.pictures", MacFileSystemAccess.None);
				PList.SetFolderAccess ("com.apple.security.assets.music", MacFileSystemAccess.None);
				PList.SetFolderAccess ("com.apple.security.assets.movies", MacFileSystemAccess.None);
			} finally {
				PList.CollectionChanged += OnPListCollectionChanged;
			}
		}
		
		/// <summary>
		/// Rebuilds the sandbox keys from the controls' current state. This restores whatever was
		/// chosen before the last disable.
		/// </summary>
		void EnableAppSandbox ()
		{
			PList.CollectionChanged -= OnPListCollectionChanged;
			try {
				// The sandbox key is written first, before the permission keys in the same batch.
				PList.SetEnableAppSandbox (true);
				PList.SetBooleanOrRemove ("com.apple.security.network.server", allowIncomingNetworkConnections.Active);
				PList.SetBooleanOrRemove ("com.apple.security.network.client", allowOutgoingNetworkConnections.Active);
				PList.SetBooleanOrRemove ("com.apple.security.device.camera", allowCameraAccess.Active);
				PList.SetBooleanOrRemove ("com.apple.security.device.microphone", allowMicrophoneAccess.Active);
				PList.SetBooleanOrRemove ("com.apple.security.device.usb", allowUSBAccess.Active);
				PList.SetBooleanOrRemove ("com.apple.security.print", allowPrinting.Active);
				PList.SetBooleanOrRemove ("com.apple.security.personal-information.addressbook", allowAddressBookDataAccess.Active);
				PList.SetBooleanOrRemove ("com.apple.security.personal-information.location", allowLocationServices.Active);
				PList.SetBooleanOrRemove ("com.apple.security.personal-information.calendars", allowCalendarAccess.Active);
				PList.SetFolderAccess ("com.apple.security.files.user-selected", (MacFileSystemAccess) userSelectedFileAccess.Active);
				PList.SetFolderAccess ("com.apple.security.files.downloads", (MacFileSystemAccess) downloadsFolderAccess.Active);
				PList.SetFolderAccess ("com.apple.security.assets.pictures", (MacFileSystemAccess) picturesFolderAccess.Active);
				PList.SetFolderAccess ("com.apple.security.assets.music", (MacFileSystemAccess) musicFolderAccess.Active);
				PList.SetFolderAccess ("com.apple.security.assets.movies", (MacFileSystemAccess) moviesFolderAccess.Active);
			} finally {
				PList.CollectionChanged += OnPListCollectionChanged;
			}
		}
		
		protected override void OnFeatureDisabled ()
		{
			// Sensitivity changes first, so the table is already disabled when the plist is
			// stripped. Base handling runs last.
			UpdateSensitive (false);
			DisableAppSandbox ();
			base.OnFeatureDisabled ();
		}
		
		protected override void OnFeatureEnabled ()
		{
			UpdateSensitive (true);
			EnableAppSandbox ();
			base.OnFeatureEnabled ();
		}
		
		void UpdateCheckButton (CheckButton check)
		{
			// Detached so that syncing from the plist does not run OnCheckButtonToggled and
			// rewrite the same key.
			check.Toggled -= OnCheckButtonToggled;
			try {
				check.Active = PList.GetBoolean (check.Name);
			} finally {
				check.Toggled += OnCheckButtonToggled;
			}
		}
		
		void UpdateFileSystemAccess (ComboBox combo)
		{
			combo.Changed -= OnFileSystemAccessChanged;
			try {
				combo.Active = (int) PList.GetFolderAccess (combo.Name);
			} finally {
				combo.Changed += OnFileSystemAccessChanged;
			}
		}
		
		protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			// make sure our gui state maches our manifest/plist state
			if (e.Key == "com.apple.security.app-sandbox") {
				EnableCheckbox.Active = PList.GetEnableAppSandbox ();
			} else if (e.Action == PObjectContainerAction.Clear) {
				EnableCheckbox.Active = false;
			}
			
			// Boolean keys need an exact match. Every control also refreshes on Clear, so an
			// emptied plist unchecks everything.
			if (e.Key == "com.apple.security.network.server" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowIncomingNetworkConnections);
			
			if (e.Key == "com.apple.security.network.client" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowOutgoingNetworkConnections);
			
			if (e.Key == "com.apple.security.device.camera" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowCameraAccess);
			
			if (e.Key == "com.apple.security.device.microphone" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowMicrophoneAccess);
			
			if (e.Key == "com.apple.security.device.usb" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowUSBAccess);
			
			if (e.Key == "com.apple.security.print" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowPrinting);
			
			if (e.Key == "com.apple.security.personal-information.addressbook" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowAddressBookDataAccess);
			
			if (e.Key == "com.apple.security.personal-information.location" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowLocationServices);
			
			if (e.Key == "com.apple.security.personal-information.calendars" || e.Action == PObjectContainerAction.Clear)
				UpdateCheckButton (allowCalendarAccess);
			
			// Access keys are matched by prefix rather than equality, so any key that begins with
			// the combo's key refreshes it. The null check guards StartsWith for events that carry
			// no key.
			if ((e.Key != null && e.Key.StartsWith ("com.apple.security.files.user-selected", StringComparison.Ordinal)) || e.Action == PObjectContainerAction.Clear)
				UpdateFileSystemAccess (userSelectedFileAccess);
			
			if ((e.Key != null && e.Key.StartsWith ("com.apple.security.files.downloads", StringComparison.Ordinal)) || e.Action == PObjectContainerAction.Clear)
				UpdateFileSystemAccess (downloadsFolderAccess);
			
			if ((e.Key != null && e.Key.StartsWith ("com.apple.security.assets.pictures", StringComparison.Ordinal)) || e.Action == PObjectContainerAction.Clear)
				UpdateFileSystemAccess (picturesFolderAccess);
			
			if ((e.Key != null && e.Key.StartsWith ("com.apple.security.assets.music", StringComparison.Ordinal)) || e.Action == PObjectContainerAction.Clear)
				UpdateFileSystemAccess (musicFolderAccess);
			
			if ((e.Key != null && e.Key.StartsWith ("com.apple.security.assets.movies", StringComparison.Ordinal)) || e.Action == PObjectContainerAction.Clear)
				UpdateFileSystemAccess (moviesFolderAccess);
			
			// Base handling runs after every control here has been synced.
			base.OnPListCollectionChanged (sender, e);
		}
	}
}
