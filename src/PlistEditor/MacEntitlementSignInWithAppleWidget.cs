/*
 * Mac variant of the Sign in with Apple entitlement widget; it adds nothing but Platform returning
 * "Mac".
 */
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementSignInWithAppleWidget : BaseEntitlementSignInWithAppleWidget
	{
		protected override string Platform => "Mac";

		public MacEntitlementSignInWithAppleWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
		{		
		}
	}
}
