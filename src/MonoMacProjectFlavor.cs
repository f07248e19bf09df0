/*
 * Marks projects with the MonoMac type tag and, once the project item is ready, attaches a
 * MonoMacXcodeProjectTracker for Xcode syncing.
 */
using System.Collections.Generic;

namespace MonoDevelop.MonoMac
{
	public sealed class MonoMacProjectFlavor : MonoMacBuildExtension
	{
		protected override void OnGetTypeTags (HashSet<string> types)
		{
			base.OnGetTypeTags (types);
			types.Add ("MonoMac");
		}

		protected override void OnItemReady ()
		{
			base.OnItemReady ();
			XcodeProjectTracker = new MonoMacXcodeProjectTracker (Project);
		}
	}
}
