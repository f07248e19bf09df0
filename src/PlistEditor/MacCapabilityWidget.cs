/*
 * Specializes the shared capability widget for Mac projects: it reports the platform name "Mac" to
 * the base class and passes construction straight through.
 */
using MonoDevelop.MacDev.PlistEditor;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public abstract class MacCapabilityWidget : BaseCapabilityWidget
	{
		protected MacCapabilityWidget (XamMacProjectFlavorBase projectFlavor, PDictionary entitlements) : base (projectFlavor, entitlements)
		{
		}

		protected override string Platform {
			get {
				return "Mac";
			}
		}
	}
}
