/*
 * Supplies the "Mac" platform string to the shared in-app purchase entitlement widget, with the
 * project flavor and entitlements passed to its base.
 */
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementInAppPurchaseWidget : BaseEntitlementInAppPurchaseWidget
	{
		public MacEntitlementInAppPurchaseWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
		}
		
		protected override string Platform {
			get { return "Mac"; }
		}
	}
}
