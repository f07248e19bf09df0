/*
 * Lists four link modes: None, SdkOnly, Full and Platform.
 */
namespace MonoDevelop.MonoMac
{
	public enum MonoMacLinkMode {
		None,
		SdkOnly,
		Full,
		Platform,
	}
}
