using MonoDevelop.MacDev;
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacEntitlementSignInWithAppleWidget : BaseEntitlementSignInWithAppleWidget
	{
		protected override string Platform => "Mac";

		/// <summary>
		/// The cast throws InvalidCastException for a project that is not a MacProjectFlavor.
		/// </summary>
		public MacEntitlementSignInWithAppleWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base ((MacProjectFlavor)project, entitlements)
		{		
		}
	}
}
