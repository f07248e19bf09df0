/*
 * Asks the questions shown when an old MonoMac project is opened: whether to migrate it, and
 * whether to learn more about Xamarin.Mac. Both go through one helper that shows a Yes/No/Later
 * question and returns the choice as an already completed task.
 */
using System.Threading.Tasks;
using MonoDevelop.Ide;
using MonoDevelop.MacDev.Gui;
using MonoDevelop.Core;

namespace MonoDevelop.MonoMac.Gui
{
	/// <summary>
	/// The questions asked when an old MonoMac project is opened.
	/// </summary>
	public static class XamMacDialog
	{
		public static Task<MacDialogUtils.UserResponse> RunMigrationDialog (string projectName)
		{
			return Ask (GettextCatalog.GetString ("Migrate {0} to Xamarin.Mac?", projectName),
				GettextCatalog.GetString ("MonoMac projects are no longer supported. The project can be migrated to Xamarin.Mac now."));
		}

		/// <summary>
		/// Only isMigration changes the question; it picks which details text is shown.
		/// </summary>
		public static Task<MacDialogUtils.UserResponse> RunUpsellDialog (bool isMigration, bool mainWindowRequired)
		{
			return Ask (GettextCatalog.GetString ("Xamarin.Mac is not installed"),
				isMigration
					? GettextCatalog.GetString ("MonoMac projects need Xamarin.Mac. Would you like to learn more about it?")
					: GettextCatalog.GetString ("Would you like to learn more about Xamarin.Mac?"));
		}

		static Task<MacDialogUtils.UserResponse> Ask (string question, string details)
		{
			var later = new AlertButton (GettextCatalog.GetString ("Later"));
			var answer = MessageService.AskQuestion (question, details, 0, AlertButton.Yes, AlertButton.No, later);
			// Yes and No map directly; any other answer, including the Later button, becomes
			// Later.
			var response = answer == AlertButton.Yes ? MacDialogUtils.UserResponse.Yes
				: answer == AlertButton.No ? MacDialogUtils.UserResponse.No : MacDialogUtils.UserResponse.Later;
			// The answer is known once AskQuestion returns, so the task is already completed.
			return Task.FromResult (response);
		}
	}
}
