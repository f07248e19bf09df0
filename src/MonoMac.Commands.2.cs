/*
 * Shows and enables a command only during a Xamarin.Mac trial; running it opens the purchase flow
 * over the IDE's main window.
 */
using MonoDevelop.Components.Commands;
using Xamarin.Components.Ide.Activation;
using MonoDevelop.Ide;

namespace MonoDevelop.MonoMac
{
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
