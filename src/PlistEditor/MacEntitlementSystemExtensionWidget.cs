/*
 * Capability panel for the system-extension install entitlement, kept as a boolean under one key
 * in the entitlements dictionary. The feature counts as enabled only when that key holds true;
 * enabling writes true and disabling removes the key, each with the panel's change handler
 * detached so its own edit is not handled as an outside change. Later edits to that key, or a
 * Clear, resync the enable checkbox before the base handler runs.
 */
using System;

using Xamarin.MacDev;

using Gtk;

using MonoDevelop.Ide;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Projects;
using MonoDevelop.MacDev;

using MonoDevelop.Core;

namespace MonoDevelop.MonoMac.PlistEditor {
public class MacEntitlementSystemExtensionWidget : MacCapabilityWidget {
	public override string FeatureName => "System Extension";
	protected override string Description => GettextCatalog.GetString ("Enabling System Extension allows your app to install its associated system extensions.");

	protected override string[] ToDo => new string [] {
		GettextCatalog.GetString ("Add the \"System Extension\" entitlement to your App ID"),
		GettextCatalog.GetString ("Add the \"System Extension\" key to your Entitlements.plist"),
	};

	protected override bool IsEnabled => CheckSystemExtensionEnabled ();

	bool CheckSystemExtensionEnabled ()
	{
 		// False when the key is missing or its value is false.
 		return PList.TryGetValue ("com.apple.developer.system-extension.install", out PBoolean value) && value.Value;
	}

	public MacEntitlementSystemExtensionWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
	{
		Build ();
		Show ();
	}

	protected override Widget CreateOptionsWidget ()
	{
		// Null means the capability has no options below its enable checkbox.
		return null;
	}

	protected override void OnFeatureDisabled ()
	{
		PList.CollectionChanged -= OnPListCollectionChanged;
		try {
			PList.Remove ("com.apple.developer.system-extension.install");
		} finally {
			PList.CollectionChanged += OnPListCollectionChanged;
		}
		base.OnFeatureDisabled ();
	}

	protected override void OnFeatureEnabled ()
	{
		PList.CollectionChanged -= OnPListCollectionChanged;
		try {
			PList ["com.apple.developer.system-extension.install"] = new PBoolean (true);
		} finally {
			PList.CollectionChanged += OnPListCollectionChanged;
		}
		base.OnFeatureEnabled ();
	}

	protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
	{
		// A Clear can drop this key as well, so it also triggers a recheck.
		if (e.Key == "com.apple.developer.system-extension.install" || e.Action == PObjectContainerAction.Clear ) {
			EnableCheckbox.Active = CheckSystemExtensionEnabled ();
		}
        base.OnPListCollectionChanged(sender, e);
	}
}
}
