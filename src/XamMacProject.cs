/*
 * Adds a Mac project type whose loading first adds the legacy Xamarin.Mac framework assembly to
 * the assembly context, then checks that the Xamarin.Mac SDK is installed. When it is missing,
 * ThrowIfNotCheckInstalled only sets a flag: without creation info, it flags the project to be
 * closed with an upsell dialog once loading ends, and with creation info, it flags a rewrite to
 * MonoMac after the next save. Builds and solution binding check license entitlements before
 * anything else.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Ide;
using MonoDevelop.Projects;
using MonoDevelop.Projects.Formats.MSBuild;

using Xamarin.Ide;
using Xamarin.Components.Ide.Activation;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Represents an Xamarin.Mac project
	/// </summary>
	public sealed class XamMacProject : XamMacProjectBase
	{
		/// <summary>
		/// Set by ThrowIfNotCheckInstalled and consumed once by OnSaved.
		/// </summary>
		bool downgradeToMonoMac;
		/// <summary>
		/// Set by ThrowIfNotCheckInstalled and consumed once by the callback queued in OnEndLoad.
		/// </summary>
		bool showUpsellAndCloseProject;
		bool referenceAssemblyAddedToAssemblyContext;

		public XamMacProject ()
		{
		}

		public XamMacProject (string languageName)
			: base (languageName)
		{
		}

		public XamMacProject (string languageName, ProjectCreateInformation info, XmlElement projectOptions)
			: base (languageName, info, projectOptions)
		{
		}

		internal void PatchAssemblyContext ()
		{
			// The guard keeps repeated loads from adding the assembly to the context a second
			// time.
			if (!referenceAssemblyAddedToAssemblyContext) {
				((ComposedAssemblyContext) AssemblyContext).Add (new XamMacAssemblyContext (MacOSXSdks.XamMac.LegacyFrameworkAssembly));
				referenceAssemblyAddedToAssemblyContext = true;
			}
		}

		protected override void OnBeginLoad ()
		{
			base.OnBeginLoad ();
			PatchAssemblyContext ();
		}

		protected override void OnEndLoad ()
		{
			base.OnEndLoad ();
			// Queued on the GTK main loop so that the dialog and the workspace close run after
			// loading has returned, not in the middle of it.
			Gtk.Application.Invoke ((o, args) => {
				if (showUpsellAndCloseProject) {
					showUpsellAndCloseProject = false;
					MonoMacToXamMacProjectMigrationHandler.ShowUpsellDialog (null, false, false);
					IdeApp.Workspace.Close ();
				}
			});
		}

		protected override void OnSaved (SolutionItemEventArgs args)
		{
			base.OnSaved (args);

			if (!downgradeToMonoMac)
				return;

			// The flag is cleared first, so the rewrite happens only once for each time the flag
			// is set.
			downgradeToMonoMac = false;
			DowngradeToMonoMacAndReload ();
		}

		void DowngradeToMonoMacAndReload ()
		{
			// Works on the file just saved to disk, not on this in-memory object.
			MSBuildProject proj = new MSBuildProject ();
			proj.Load (FileName);
			MonoMacToXamMacProjectMigrationHandler.MigrateReferences (proj, "XamMac", "MonoMac");
			var globalGroup = proj.GetGlobalPropertyGroup ();
			var ptg = globalGroup.Properties.FirstOrDefault (p => p.Name == "ProjectTypeGuids");
			// Replaces only the Xamarin.Mac type GUID and leaves any other GUIDs in the list as
			// they are.
			if (ptg != null && ptg.GetValue (false) != null) {
				//swap the ProjectTypeGuids back to MonoMac
				ptg.SetValue (ptg.GetValue (false).Replace ("42C0BBD9-55CE-4FC1-8D90-A7348ABAFB23", "948B3504-5B70-4649-8FE4-BDE1FB46EC69"), false);
			}

			//don't show the nag for autoconversion
			MonoMacToXamMacProjectMigrationHandler.SkipNagTimeCheck = true;
			// The nag check is skipped only for the length of this save.
			proj.Save (FileName);
			MonoMacToXamMacProjectMigrationHandler.SkipNagTimeCheck = false;
		}

		protected override void ThrowIfNotCheckInstalled (ProjectCreateInformation info)
		{
			base.ThrowIfNotCheckInstalled (info);

			if (MacOSXSdks.XamMac.IsInstalled)
				return;

			// With no creation info, an IDE that is running gets the deferred upsell, while a
			// headless caller gets an exception.
			if (info == null)  {
				if (MonoDevelop.Ide.IdeApp.IsInitialized)
					showUpsellAndCloseProject = true;
				else
					throw new Exception ("Cannot open project without Xamarin.Mac installed");
			} else {
				LoggingService.LogInfo ("Downgrading XamMac project to MonoMac project for trial support");
				downgradeToMonoMac = true;
			}
		}

		#region App bundling
		/// <summary>
		/// Bundling the runtime needs the SDK, so the trial downgrade path cannot do it.
		/// </summary>
		public override bool CanBundleMonoRuntime {
			get { return MacOSXSdks.XamMac.IsInstalled; }
		}
		#endregion

		#region Validation
		protected override void OnBoundToSolution ()
		{
			base.OnBoundToSolution ();
			// The result is dropped here, and any error is shown through HandleToolErrors.
			EnforceIndieEdition ();
		}


		protected override BuildResult OnBuild (Core.IProgressMonitor monitor, ConfigurationSelector configuration)
		{
			//Check if Business is Installed or not
			//and don't allow build if Business was not previously installed
			var result = CheckForBusinessLicenseIfNotIDEBuild ();
			if (result != null)
				return result;
			
			//Check if really need Indie license, for none v2 features no need to check
			result = EnforceIndieEdition ();
			if (result != null)
				return result;
			
			return base.OnBuild (monitor, configuration);
		}

		BuildResult EnforceIndieEdition ()
		{
			// The Indie check applies only when the SDK supports v2 features, and otherwise it
			// returns null.
			if (MacOSXSdks.XamMac.SupportsV2Features) {
				if (!Xamarin.Components.Ide.Activation.ActivationService.XamMacEntitlements.SupportsIndieFeatures) {
					var result = new BuildResult ();
					result.AddError (String.Empty, 0, 0, "MM9030", "Building Xamarin.Mac Classic projects requires\u00A0Indie\u00A0edition or higher.");
					ActivationHelper.HandleToolErrors (result, false);
					return result;
				}
			}

			return null;
		}
		#endregion

		public override IEnumerable<string> GetProjectTypes ()
		{
			// Passes on the base types unchanged.
			foreach (var t in base.GetProjectTypes ())
				yield return t;
		}
	}
}
