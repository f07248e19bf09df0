/*
 * A command handler that opens the Mac release notes page through the IDE's desktop service.
 */
using MonoDevelop.Core;
using MonoDevelop.Components.Commands;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Commands;
using MonoDevelop.Ide.Tasks;

namespace MonoDevelop.MonoMac
{
	class ReleaseNotesCommandHandler : CommandHandler
	{
		protected override void Run ()
		{
			IdeServices.DesktopService.ShowUrl (GetUrl ());
		}

		static string GetUrl ()
		{
			return "http://aka.ms/vsmac/releasenotes/xamarin/mac";
		}
	}
}
