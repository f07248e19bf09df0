/*
 * Decides when to offer moving a MonoMac project to XamMac, and rewrites the project file when the
 * user agrees. No prompt is shown outside the IDE, for just-created files, or soon after the last
 * upsell. With the XamMac SDK installed, a migration dialog is shown; otherwise an upsell dialog
 * is shown. A No answer is kept as a project property, which RemoveAllNagProperties clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;

using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Projects.Extensions;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.Projects;
using MonoDevelop.MonoMac.Gui;
using MonoDevelop.MacDev.Gui;
#pragma warning disable 618

namespace MonoDevelop.MonoMac
{
	public class MonoMacToXamMacProjectMigrationHandler : ProjectMigrationHandler
	{
		static readonly TimeSpan NAG_SPAN = TimeSpan.FromMinutes (30);
		static readonly TimeSpan NEW_PROJECT_SPAN = TimeSpan.FromSeconds (5);

		const string LAST_XAMMAC_NAG_TIME = "MonoDevelop.MonoMac.LastXamMacNagTime";
		const string SUPPRESS_XAMMAC_UPSELL = "SuppressXamMacUpsell";
		const string SUPPRESS_XAMMAC_MIGRATION = "SuppressXamMacMigration";

		public override IEnumerable<string> FilesToBackup (string filename)
		{
			return new string [] { };
		}

		public static void RemoveAllNagProperties (MSBuildProject project)
		{
			var globalGroup = project.GetGlobalPropertyGroup ();
			globalGroup.RemoveProperty (SUPPRESS_XAMMAC_MIGRATION);
			globalGroup.RemoveProperty (SUPPRESS_XAMMAC_UPSELL);
		}

		public static void MigrateReferences (MSBuildProject project, string fromReference, string toReference)
		{
			// Find the references we need to replace ...
			var refItems = from item in project.GetAllItems ().ToList ()
						   let include = item.Include
						   where item.Name == "Reference" && new AssemblyName (include).Name == fromReference
						   select item;

			// Matching uses the assembly simple name, so an Include carrying version or culture
			// details also matches. The replacement Include is only toReference, and the old
			// item's metadata is dropped. The query is copied to a list because items are removed
			// inside the loop.
			foreach (var oldRef in refItems.ToList ()) {
				var containingGroup = oldRef.ParentGroup;
				project.RemoveItem (oldRef);
				containingGroup.AddNewItem ("Reference", toReference);
			}
		}

		/// <summary>
		/// Set by MigrateToXamMacCommandHandler around a reload so PromptForMigration ignores both
		/// time windows.
		/// </summary>
		public static bool SkipNagTimeCheck { get; set; }

		public override Task<bool> Migrate (ProjectLoadProgressMonitor monitor, MSBuildProject project, string fileName, string language)
		{
			MigrateReferences (project, "MonoMac", "XamMac");
			RemoveAllNagProperties (project);
			FixProjectTypeGuids (project);			
			return Task.FromResult (true);
		}

		static void FixProjectTypeGuids (MSBuildProject project)
		{
			var projectTypeGuids = project.GetGlobalPropertyGroup ().GetProperties ().FirstOrDefault (p => p.Name == "ProjectTypeGuids");
			if (projectTypeGuids != null && projectTypeGuids.Value != null) {
				// string.Replace is ordinal, so only an exact, same-case match is changed; a
				// missing property or value leaves the file as is.
				projectTypeGuids.SetValue (projectTypeGuids.Value.Replace ("948B3504-5B70-4649-8FE4-BDE1FB46EC69", "42C0BBD9-55CE-4FC1-8D90-A7348ABAFB23"));
			}
		}

		public override async Task<MigrationType> PromptForMigration (ProjectLoadProgressMonitor monitor, MSBuildProject project, string fileName, string language)
		{
			if (!IdeApp.IsInitialized) {
				LoggingService.LogInfo ("MonoDevelop.MonoMac: skipping Xamarin.Mac migration (not in IDE)");
				return MigrationType.Ignore;
			}

			string lastUpsellTime = null;
			if (monitor.CurrentSolution != null && !MacOSXSdks.XamMac.IsInstalled) {
				await monitor.CurrentSolution.LoadUserProperties ();
				lastUpsellTime = monitor.CurrentSolution.UserProperties.GetValue<string> (LAST_XAMMAC_NAG_TIME);
			}

			var gp = project.GetGlobalPropertyGroup ();
			var suppressMigration = false;

			bool.TryParse (gp.GetValue (SUPPRESS_XAMMAC_MIGRATION), out suppressMigration);
			var suppressUpsell = false;
			bool.TryParse (gp.GetValue (SUPPRESS_XAMMAC_UPSELL), out suppressUpsell);

			DateTime lastUpsellDt;
			// When no time was stored, TryParse leaves DateTime.MinValue. The elapsed time then
			// far exceeds NAG_SPAN, so that condition never blocks the prompt.
			DateTime.TryParse (lastUpsellTime, out lastUpsellDt);
			var createDate = System.IO.File.GetCreationTimeUtc (fileName);

			// Example: a project file created 3 seconds ago, or an upsell shown 10 minutes ago,
			// gives Ignore without any dialog.
			if (!SkipNagTimeCheck && (DateTime.UtcNow - createDate <= NEW_PROJECT_SPAN || DateTime.UtcNow - lastUpsellDt <= NAG_SPAN)) {
				return MigrationType.Ignore;
			}

			try {
				if (monitor.CurrentSolution != null && !MacOSXSdks.XamMac.IsInstalled) {
					// The nag time is recorded before any dialog is shown and only when the XamMac
					// SDK is absent, so the 30-minute window is tracked only in the upsell case.
					monitor.CurrentSolution.UserProperties.SetValue (LAST_XAMMAC_NAG_TIME, DateTime.UtcNow.ToString ());
					await monitor.CurrentSolution.SaveUserProperties ();
				}

				if (MacOSXSdks.XamMac.IsInstalled) {
					if (suppressMigration)
						return MigrationType.Ignore;

					var response = await XamMacDialog.RunMigrationDialog (Path.GetFileNameWithoutExtension (fileName));
					if (response == MacDialogUtils.UserResponse.No) {
						gp.SetValue (SUPPRESS_XAMMAC_MIGRATION, true);
						return MigrationType.Ignore;
					}

					// Any response other than Yes or No ignores the migration this time without
					// remembering a choice.
					return (response == MacDialogUtils.UserResponse.Yes) ? MigrationType.Migrate : MigrationType.Ignore;
				}

				if (!suppressUpsell) {
					var supressNag = await ShowUpsellDialog (fileName, true) == MacDialogUtils.UserResponse.No;
					if (supressNag) {
						gp.SetValue (SUPPRESS_XAMMAC_UPSELL, true);
					}
				}
			} finally {
				// Runs on every exit from the try, including the early returns, so a suppression
				// flag set above is written to the file.
				await project.SaveAsync (fileName);
			}

			// Without the SDK the project is never migrated, whatever the upsell answer.
			return MigrationType.Ignore;
		}

		public static async Task<MacDialogUtils.UserResponse> ShowUpsellDialog (string projectFileName, bool isMigration, bool mainWindowRequired = false)
		{
			var response = await XamMacDialog.RunUpsellDialog (isMigration, mainWindowRequired);
			// A Yes opens the product page; the response is returned either way.
			if (response == MacDialogUtils.UserResponse.Yes) {
				DesktopService.ShowUrl ("https://product.example/mac/landing");
			}
			return response;
		}

		public override bool CanPromptForMigration { get { return true; } }
	}
}
