/*
 * Tracks a .NET project for Xcode syncing, creating each Xcode project from the project's XamMac
 * flavor with the Cocoa and Foundation frameworks added.
 */
using MonoDevelop.Projects;
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.MacDev.XcodeSyncing;
using MonoDevelop.MacDev.ObjCIntegration;
using MonoDevelop.MacDev;

namespace MonoDevelop.MonoMac
{
	class XamMacXcodeProjectTracker : XcodeProjectTracker
	{
		/// <summary>
		/// Being static, this single service instance is shared by every tracker, as each
		/// constructor passes it to the base.
		/// </summary>
		static readonly NSObjectInfoService InfoService = new NSObjectInfoService ("");
		static readonly string[] Frameworks = new[] {
			"Cocoa",
			"Foundation"
		};

		public XamMacXcodeProjectTracker (DotNetProject project) : base (project, InfoService)
		{
		}

		protected override XcodeProject CreateProject (string name)
		{
			var flavor = ResourceProject.GetFlavor<XamMacProjectFlavorBase> ();

			var project = new XcodeProject (flavor, name);
			// Adds the frameworks in array order, Cocoa first, then Foundation.
			foreach (var framework in Frameworks)
				project.AddFramework (framework);

			return project;
		}
	}
}
