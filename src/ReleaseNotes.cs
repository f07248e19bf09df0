/*
 * Release-notes identifiers; MonoMac is the only value.
 */
namespace MonoDevelop.MonoMac
{
	public enum ReleaseNotes {
		MonoMac,
	}
}
