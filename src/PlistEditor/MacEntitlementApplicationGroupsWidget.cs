/*
 * Supplies the "Mac" platform string to the shared application groups entitlement widget and
 * passes the project flavor and entitlements straight to its base.
 */
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementApplicationGroupsWidget : BaseEntitlementApplicationGroupsWidget
	{
		public MacEntitlementApplicationGroupsWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{
		}
		
		protected override string Platform {
			get { return "Mac"; }
		}
	}
}
