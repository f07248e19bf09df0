/*
 * Lists four AOT mode values: None, Core, SDK and All.
 */
namespace MonoDevelop.MonoMac {
public enum MonoMacAOTMode {
		None,
		Core, 
		SDK,
		All,
	}
}
