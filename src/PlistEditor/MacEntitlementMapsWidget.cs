/*
 * Toggles a single maps entitlement key with no extra options. Enabling sets the key to true and
 * disabling removes it. Plist changes to that key, or a Clear, update the enable checkbox.
 */
using System;
using MonoDevelop.Core;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.PlistEditor;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementMapsWidget : MacCapabilityWidget
	{
		static readonly string [] Actions = new string [] {
			GettextCatalog.GetString ("Add the \"Maps\" entitlement to your App ID"),
			GettextCatalog.GetString ("Add the \"Maps\" entitlement to your Entitlements.plist"),
		};
		
		public MacEntitlementMapsWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
			// get our gui state up to date with our current manifest/plist state
			Build ();
			Show ();
		}
		
		public override string FeatureName {
			get {
				return "Maps";
			}
		}
		
		protected override string Description {
			get {
				return GettextCatalog.GetString ("Map Kit provides a way of embedding maps into the views and windows of your app.");
			}
		}
		
		protected override string [] ToDo {
			get {
				return Actions;
			}
		}
		
		/// <summary>
		/// Null here, and CreateOptionsWidget returns null too, so this capability has only its
		/// checkbox and no options panel.
		/// </summary>
		protected override string Feature {
			get {
				return null;
			}
		}
		
		protected override bool IsEnabled {
			get {
				return PList.GetEnableMaps ();
			}
		}
		
		protected override Widget CreateOptionsWidget ()
		{
			return null;
		}
		
		protected override void OnFeatureDisabled ()
		{
			// Detached so removing the key does not run the handler below and reset the checkbox
			// while it is being changed.
			PList.CollectionChanged -= OnPListCollectionChanged;
			try {
				PList.Remove ("com.apple.developer.maps");
			} finally {
				PList.CollectionChanged += OnPListCollectionChanged;
			}
			
			base.OnFeatureDisabled ();
		}
		
		protected override void OnFeatureEnabled ()
		{
			PList.CollectionChanged -= OnPListCollectionChanged;
			try {
				// The indexer adds the key or replaces an existing one with a true value.
				PList["com.apple.developer.maps"] = new PBoolean (true);
			} finally {
				PList.CollectionChanged += OnPListCollectionChanged;
			}
			
			base.OnFeatureEnabled ();
		}
		
		protected override void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			// make sure our gui state maches our manifest/plist state
			if (e.Key == "com.apple.developer.maps" || e.Action == PObjectContainerAction.Clear) {
				EnableCheckbox.Active = PList.GetEnableMaps ();
			}
			
			base.OnPListCollectionChanged (sender, e);
		}
	}
}
