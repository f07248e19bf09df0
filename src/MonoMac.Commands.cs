using System.CodeDom.Compiler;

using Mono.Addins;
using MonoDevelop.Components.Commands;

using MonoDevelop.Core;
using Xamarin.Ide;

using MonoDevelop.MacDev;
using MonoDevelop.Projects;
using MonoDevelop.MacDev.XcodeSyncing;
using MonoDevelop.Ide;
using MonoDevelop.Components.Mac;
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.MacDev.ObjCIntegration;
using System.Xml.XPath;

namespace MonoDevelop.MonoMac
{
	[ExtensionAttribute]
	class MacActivatableProduct : IActivatableProduct
	{
		public void EnsureInitialized ()
		{
			MacOSXSdks.EnsureStaticCtorRun ();
		}
	}


	internal class MonoMacXcodeProjectTracker : XcodeProjectTracker
	{
		/// <summary>
		/// Type info service keyed to "MonoMac" that this tracker passes to its base.
		/// </summary>
		static readonly NSObjectInfoService InfoService = new NSObjectInfoService ("MonoMac");

		static readonly string[] Frameworks = new [] {
			"Cocoa",
			"Foundation",
		};

		public MonoMacXcodeProjectTracker (DotNetProject project) : base (project, InfoService)
		{
		}

		/// <summary>
		/// New Xcode projects get the Cocoa and Foundation frameworks and use the MonoMac flavor.
		/// </summary>
		protected override XcodeProject CreateProject (string name)
		{
			var flavor = ResourceProject.GetFlavor<MonoMacProjectFlavor> ();

			var xproj = new XcodeProject (flavor, name);
			foreach (var fwk in Frameworks)
				xproj.AddFramework (fwk);
			return xproj;
		}
	}
}
