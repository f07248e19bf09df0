/*
 * Holds three small IDE hooks: an activation extension that makes MacOSXSdks initialise, an Xcode
 * tracker for MonoMac projects, and a trial-only purchase command. The tracker builds Xcode
 * projects from the MonoMacProjectFlavor and links Cocoa and Foundation.
 */
using System.CodeDom.Compiler;

using Mono.Addins;
using MonoDevelop.Components.Commands;

using MonoDevelop.Core;
using Xamarin.Ide;
using Xamarin.Components.Ide.Activation;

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
	[Extension]
	class MacActivatableProduct : IActivatableProduct
	{
		public void EnsureInitialized ()
		{
			// Touches MacOSXSdks so its static initialisation has run before activation code uses
			// it.
			MacOSXSdks.EnsureStaticCtorRun ();
		}
	}


	internal class MonoMacXcodeProjectTracker : XcodeProjectTracker
	{
		/// <summary>
		/// Shared by every instance of this tracker; unlike MacXcodeProjectTracker, it is built
		/// with the name MonoMac.
		/// </summary>
		static readonly NSObjectInfoService InfoService = new NSObjectInfoService ("MonoMac");

		static readonly string[] Frameworks = new [] {
			"Cocoa",
			"Foundation",
		};

		public MonoMacXcodeProjectTracker (DotNetProject project) : base (project, InfoService)
		{
		}

		protected override XcodeProject CreateProject (string name)
		{
			var flavor = ResourceProject.GetFlavor<MonoMacProjectFlavor> ();

			var xproj = new XcodeProject (flavor, name);
			foreach (var fwk in Frameworks)
				xproj.AddFramework (fwk);
			return xproj;
		}
	}

	/// <summary>
	/// Shows and enables a command only during a Xamarin.Mac trial; running it opens the purchase flow
	/// over the IDE's main window.
	/// </summary>
	public class PurchaseCommandHandler : CommandHandler
	{
		protected override void Update (CommandInfo info)
		{
			info.Visible = info.Enabled = ActivationService.XamMacEntitlements.IsTrial;
		}

		protected override void Run ()
		{
			ActivationService.PurchaseInTrial (IdeApp.Workbench.RootWindow, XamarinProduct.XamarinMac);
		}
	}
}
