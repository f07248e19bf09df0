/*
 * Supplies the "Mac" platform string to the shared keychain entitlement widget and passes the
 * project flavor and entitlements to its base.
 */
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementKeychainWidget : BaseEntitlementKeychainWidget
	{
		public MacEntitlementKeychainWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
		}
		
		protected override string Platform {
			get { return "Mac"; }
		}
	}
}
