/*
 * Names three command identifiers: MigrateToXamMac2, Profile and ProfileItem.
 */
namespace MonoDevelop.MonoMac
{
	public enum MonoMacCommands {
		MigrateToXamMac2,
		Profile,
		ProfileItem,
	}
}
