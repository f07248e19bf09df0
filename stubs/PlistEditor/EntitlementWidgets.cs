// Stand-in for the IDE host's entitlement capability pages: called members only, so the add-in's code can run.
using System;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// Shared work of the pages whose entitlement is one array of strings: enabled means the key is
	/// present, enabling writes the default values, disabling removes the key.
	/// </summary>
	public abstract class BaseEntitlementArrayWidget : BaseCapabilityWidget
	{
		StringListWidget list;

		protected BaseEntitlementArrayWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
		}

		protected abstract string Key { get; }

		/// <summary>
		/// Values written when the capability is turned on.
		/// </summary>
		protected virtual string[] DefaultValues {
			get { return new string [0]; }
		}

		/// <summary>
		/// When set, the values are editable in a list, with this prefix hidden; null means no list.
		/// </summary>
		protected virtual string ListPrefix {
			get { return null; }
		}

		protected override bool IsEnabled {
			get { return PList.ContainsKey (Key); }
		}

		protected override Widget CreateOptionsWidget ()
		{
			if (ListPrefix == null)
				return null;

			list = new StringListWidget { ValuePrefix = ListPrefix };
			BindList ();
			list.Show ();
			return CreateTable ("Values:", new Widget [] { list });
		}

		void BindList ()
		{
			if (list == null)
				return;
			PArray array;
			list.SetPListContainer (PList.TryGetValue (Key, out array) ? array : null);
		}

		protected override void OnFeatureEnabled ()
		{
			EditQuietly (() => {
				if (!PList.ContainsKey (Key)) {
					var array = new PArray ();
					foreach (var value in DefaultValues)
						array.Add (new PString (value));
					PList [Key] = array;
				}
			});
			BindList ();
			base.OnFeatureEnabled ();
		}

		protected override void OnFeatureDisabled ()
		{
			EditQuietly (() => {
				PList.Remove (Key);
			});
			BindList ();
			base.OnFeatureDisabled ();
		}

		protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			if (e.Key == null || e.Key == Key) {
				EnableCheckbox.Active = IsEnabled;
				BindList ();
			}
			base.OnPListCollectionChanged (sender, e);
		}
	}

	public abstract class BaseEntitlementApplicationGroupsWidget : BaseEntitlementArrayWidget
	{
		protected BaseEntitlementApplicationGroupsWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "App Groups";
		protected override string Description => "App Groups let apps from the same team share containers.";
		protected override string[] ToDo => new [] {
			"Add the \"App Groups\" feature to your App ID",
			"Add the \"App Groups\" entitlement to your Entitlements.plist",
		};
		protected override string Key => "com.apple.security.application-groups";
		protected override string ListPrefix => "";
	}

	public abstract class BaseEntitlementKeychainWidget : BaseEntitlementArrayWidget
	{
		protected BaseEntitlementKeychainWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "Keychain Sharing";
		protected override string Description => "Keychain Sharing lets apps share passwords in the keychain.";
		protected override string[] ToDo => new [] {
			"Add the \"Keychain Sharing\" entitlement to your Entitlements.plist",
		};
		protected override string Feature => null;
		protected override string Key => "keychain-access-groups";
		protected override string ListPrefix => "$(AppIdentifierPrefix)";
		protected override string[] DefaultValues => new [] { "$(AppIdentifierPrefix)$(CFBundleIdentifier)" };
	}

	public abstract class BaseEntitlementPersonalVPNWidget : BaseEntitlementArrayWidget
	{
		protected BaseEntitlementPersonalVPNWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "Personal VPN";
		protected override string Description => "Personal VPN lets the app create and control a custom system VPN configuration.";
		protected override string[] ToDo => new [] {
			"Add the \"Personal VPN\" feature to your App ID",
			"Add the \"Personal VPN\" entitlement to your Entitlements.plist",
		};
		protected override string Key => "com.apple.developer.networking.vpn.api";
		protected override string[] DefaultValues => new [] { "allow-vpn" };
	}

	public abstract class BaseEntitlementSignInWithAppleWidget : BaseEntitlementArrayWidget
	{
		protected BaseEntitlementSignInWithAppleWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "Sign In with Apple";
		protected override string Description => "Sign In with Apple lets users sign in to the app with their Apple ID.";
		protected override string[] ToDo => new [] {
			"Add the \"Sign In with Apple\" feature to your App ID",
			"Add the \"Sign In with Apple\" entitlement to your Entitlements.plist",
		};
		protected override string Key => "com.apple.developer.applesignin";
		protected override string[] DefaultValues => new [] { "Default" };
	}

	/// <summary>
	/// In-app purchase has no settings of its own; its state is one boolean key.
	/// </summary>
	public abstract class BaseEntitlementInAppPurchaseWidget : BaseCapabilityWidget
	{
		const string Key = "com.apple.developer.in-app-purchase";

		protected BaseEntitlementInAppPurchaseWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "In-App Purchase";
		protected override string Description => "In-App Purchase lets the app sell content and services inside the app.";
		protected override string[] ToDo => new [] {
			"Add the \"In-App Purchase\" feature to your App ID",
		};

		protected override bool IsEnabled {
			get {
				PBoolean value;
				return PList.TryGetValue (Key, out value) && value.Value;
			}
		}

		protected override Widget CreateOptionsWidget ()
		{
			return null;
		}

		protected override void OnFeatureEnabled ()
		{
			EditQuietly (() => {
				PList [Key] = new PBoolean (true);
			});
			base.OnFeatureEnabled ();
		}

		protected override void OnFeatureDisabled ()
		{
			EditQuietly (() => {
				PList.Remove (Key);
			});
			base.OnFeatureDisabled ();
		}

		protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			if (e.Key == null || e.Key == Key)
				EnableCheckbox.Active = IsEnabled;
			base.OnPListCollectionChanged (sender, e);
		}
	}

	/// <summary>
	/// iCloud: the key-value store identifier, the services array and the container list.
	/// Enabled while any of these keys is present.
	/// </summary>
	public abstract class BaseEntitlementiCloudWidget : BaseCapabilityWidget
	{
		const string KeyValueStoreKey = "com.apple.developer.ubiquity-kvstore-identifier";
		const string ServicesKey = "com.apple.developer.icloud-services";
		const string ContainersKey = "com.apple.developer.icloud-container-identifiers";
		const string UbiquityContainersKey = "com.apple.developer.ubiquity-container-identifiers";
		const string KeyValueStoreValue = "$(TeamIdentifierPrefix)$(CFBundleIdentifier)";
		const string ContainerPrefix = "iCloud.";

		static readonly string[] Keys = { KeyValueStoreKey, ServicesKey, ContainersKey, UbiquityContainersKey };

		CheckButton keyValueStore, documents, cloudKit;
		StringListWidget containers;

		protected BaseEntitlementiCloudWidget (MacProjectFlavor project, PDictionary entitlements) : base (project, entitlements)
		{
			Build ();
			Show ();
		}

		public override string FeatureName => "iCloud";
		protected override string Description => "iCloud lets the app keep data and documents in the user's iCloud account.";
		protected override string[] ToDo => new [] {
			"Add the \"iCloud\" feature to your App ID",
			"Add the \"iCloud\" entitlements to your Entitlements.plist",
		};

		protected override bool IsEnabled {
			get {
				foreach (var key in Keys) {
					if (PList.ContainsKey (key))
						return true;
				}
				return false;
			}
		}

		protected override Widget CreateOptionsWidget ()
		{
			keyValueStore = new CheckButton ("Key-value storage");
			documents = new CheckButton ("iCloud Documents");
			cloudKit = new CheckButton ("CloudKit");
			containers = new StringListWidget { ValuePrefix = ContainerPrefix };
			containers.Show ();
			Load ();
			keyValueStore.Toggled += OnKeyValueStoreToggled;
			documents.Toggled += OnServiceToggled;
			cloudKit.Toggled += OnServiceToggled;

			var box = new VBox (false, 6);
			box.PackStart (CreateTable ("Services:", new Widget [] { keyValueStore, documents, cloudKit }), false, true, 0);
			box.PackStart (CreateTable ("Containers:", new Widget [] { containers }), false, true, 0);
			box.Show ();
			return box;
		}

		bool HasService (string service)
		{
			PArray services;
			if (!PList.TryGetValue (ServicesKey, out services))
				return false;
			foreach (var item in services) {
				var str = item as PString;
				if (str != null && str.Value == service)
					return true;
			}
			return false;
		}

		void Load ()
		{
			if (keyValueStore == null)
				return;

			keyValueStore.Toggled -= OnKeyValueStoreToggled;
			documents.Toggled -= OnServiceToggled;
			cloudKit.Toggled -= OnServiceToggled;
			try {
				keyValueStore.Active = PList.ContainsKey (KeyValueStoreKey);
				documents.Active = HasService ("CloudDocuments");
				cloudKit.Active = HasService ("CloudKit");
			} finally {
				keyValueStore.Toggled += OnKeyValueStoreToggled;
				documents.Toggled += OnServiceToggled;
				cloudKit.Toggled += OnServiceToggled;
			}

			PArray array;
			containers.SetPListContainer (PList.TryGetValue (ContainersKey, out array) ? array : null);
		}

		void OnKeyValueStoreToggled (object sender, EventArgs e)
		{
			EditQuietly (() => {
				if (keyValueStore.Active)
					PList [KeyValueStoreKey] = new PString (KeyValueStoreValue);
				else
					PList.Remove (KeyValueStoreKey);
			});
		}

		void OnServiceToggled (object sender, EventArgs e)
		{
			EditQuietly (() => {
				var services = new PArray ();
				if (documents.Active)
					services.Add (new PString ("CloudDocuments"));
				if (cloudKit.Active)
					services.Add (new PString ("CloudKit"));

				if (services.Count > 0) {
					PList [ServicesKey] = services;
					if (!PList.ContainsKey (ContainersKey))
						PList [ContainersKey] = new PArray ();
				} else {
					PList.Remove (ServicesKey);
				}
			});
			Load ();
		}

		protected override void OnFeatureEnabled ()
		{
			EditQuietly (() => {
				if (!PList.ContainsKey (KeyValueStoreKey))
					PList [KeyValueStoreKey] = new PString (KeyValueStoreValue);
				if (!PList.ContainsKey (ContainersKey))
					PList [ContainersKey] = new PArray ();
			});
			Load ();
			base.OnFeatureEnabled ();
		}

		protected override void OnFeatureDisabled ()
		{
			EditQuietly (() => {
				foreach (var key in Keys)
					PList.Remove (key);
			});
			Load ();
			base.OnFeatureDisabled ();
		}

		protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			if (e.Key == null || Array.IndexOf (Keys, e.Key) != -1) {
				EnableCheckbox.Active = IsEnabled;
				Load ();
			}
			base.OnPListCollectionChanged (sender, e);
		}
	}
}
