/*
 * Offers a command on MonoMac projects that clears the migration-suppression properties from the
 * project file and reloads the project, so the migration prompt can appear again. The menu text
 * depends on whether the XamMac SDK is installed.
 */
using MonoDevelop.Components.Commands;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.Projects;
using MonoDevelop.Ide;
using MonoDevelop.Core;

namespace MonoDevelop.MonoMac
{
	public class MigrateToXamMacCommandHandler : CommandHandler
	{
		protected override void Update (CommandInfo info)
		{
			info.Visible = info.Enabled = (XamMacProjectFlavorBase.CurrentSelectedProject is MonoMacProjectFlavor);
			info.Text = MacOSXSdks.XamMac.IsInstalled ? GettextCatalog.GetString ("Migrate to Xamarin.Mac") : GettextCatalog.GetString ("Upgrade to Xamarin.Mac");
		}
		
		protected override void Run ()
		{
			var project = XamMacProjectFlavorBase.CurrentSelectedProject as MonoMacProjectFlavor;
			if (project == null) {
				return;
			}
			// The file is edited through a fresh MSBuildProject and saved before the reload, so
			// the reloaded project no longer carries the suppression flags.
			var msbuildProject = new MSBuildProject ();
			msbuildProject.Load (project.Project.FileName);
			MonoMacToXamMacProjectMigrationHandler.RemoveAllNagProperties (msbuildProject);
			msbuildProject.Save (project.Project.FileName);

			using (var pm = IdeApp.Workbench.ProgressMonitors.GetProjectLoadProgressMonitor (true)) {
				// The flag is reset even when ReloadItem throws.
				MonoMacToXamMacProjectMigrationHandler.SkipNagTimeCheck = true;
				try {
					project.Project.ParentFolder.ReloadItem (pm, project.Project);
				} finally {
					MonoMacToXamMacProjectMigrationHandler.SkipNagTimeCheck = false;
				}
			}
		}
	}
}
