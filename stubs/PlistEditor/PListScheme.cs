// Stand-in for the IDE host's plist key scheme: called members only, so the add-in's code can run.
namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// Describes the known keys of a plist. The add-in only passes it along to the list widgets.
	/// </summary>
	public class PListScheme
	{
	}
}
