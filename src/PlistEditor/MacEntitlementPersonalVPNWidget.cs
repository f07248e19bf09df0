/*
 * Supplies the "Mac" platform string to the shared personal VPN entitlement widget and passes the
 * project flavor and entitlements to its base.
 */
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementPersonalVPNWidget : BaseEntitlementPersonalVPNWidget
	{
		public MacEntitlementPersonalVPNWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
		}
		
		protected override string Platform {
			get { return "Mac"; }
		}
	}
}
