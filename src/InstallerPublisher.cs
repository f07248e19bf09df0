/*
 * Publishes a Mac Xcode archive as a signed installer package saved to disk. The channel accepts
 * only archives typed as XcodeProjectArchive whose Platform is "MacOS", and creates an
 * InstallerPublisher for them. The publisher builds on MacPublisher: it accepts every profile and
 * filters application and installer identities by certificate common-name prefix. PublishAsync
 * asks for a .pkg path, stores it in outputFile and builds the package from the archive. It
 * reports each build error to the progress monitor and returns a completed task that holds the
 * result and its telemetry. After a successful publish, the stored path lets the success action
 * show the package in the file viewer.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using MonoDevelop.Core;
using MonoDevelop.Components;
using MonoDevelop.Components.Extensions;
using MonoDevelop.Ide;
using MonoDevelop.Projects;
using Xamarin.Ide.Publishing;
using Xamarin.MacDev;
using Xamarin.Ide.Mac;
using Xamarin.Ide.Identity;
using Xamarin.Ide;
using Foundation;
using AppKit;
using Xwt.Drawing;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.MacDev;

namespace MonoDevelop.MonoMac
{
	public class InstallerPublisher : MacPublisher
	{
		/// <summary>
		/// Set as soon as the user confirms the dialog, before packaging, so it holds the path even
		/// when the build fails.
		/// </summary>
		string outputFile;

		public InstallerPublisher (XcodeProjectArchive project) : base (project)
		{
		}

		public override bool IsAcceptableProfile (MobileProvision profile)
		{
			// Every profile is accepted, unlike the App Store publisher, which checks the profile
			// type.
			return true;
		}

		protected override bool FilterIdentity (string commonName)
		{
			// An ordinal, case-sensitive prefix test on the application certificate's common name.
			return commonName.StartsWith ("3rd Party Mac Developer Application", StringComparison.Ordinal);
		}

		protected override bool FilterInstallerIdentity (string commonName)
		{
			// The installer certificate is filtered with its own prefix, separate from the
			// application identity.
			return commonName.StartsWith ("3rd Party Mac Developer Installer", StringComparison.Ordinal);
		}

		public override Dictionary<string, object> GetTelemetryCancellationMetadata (string pageTitle)
		{
			// Entries from the base are kept; only PublishMethod is overwritten.
			var propMetadata = base.GetTelemetryCancellationMetadata (pageTitle);
			propMetadata ["XS.Xamarin.Publish.PublishMethod"] = "App Store";
			return propMetadata;
		}

		public override Task<PublishResult> PublishAsync (ProgressMonitor progressMonitor)
		{
			PublishResult result;
			var dialog = new SelectFileDialog (GettextCatalog.GetString ("Output pkg file"), FileChooserAction.Save) {
				InitialFileName = Path.GetFileName (Project.SolutionName + ".pkg")
			};
			// PublishSucceeded starts false and turns true only when packaging reports no errors.
			var analyticsProperties = new Dictionary<string, object> () {
				{ "XS.Xamarin.Publish.PublishMethod", "Installer" },
				{ "XS.Mac.Publish.UsedExistingCodeSignature", UseExistingKey },
				{ "XS.Mac.Publish.NumCodeSigningKeys", NumAppSigningKeys },
				{ "XS.Mac.Publish.NumInstallerSigningKeys", NumInstallerSigningKeys },
				{ "XS.Xamarin.Publish.ProjectId", Project.ProjectId },
				{ "XS.Xamarin.Publish.ProjectTypeGuids", Project.ProjectTypeGuids },
				{ "XS.Xamarin.Publish.PublishSucceeded", false }
			};

			if (dialog.Run ()) {
				// Stored before packaging, so PerformSuccessfulPublicationAction can use the exact
				// path the user chose.
				this.outputFile = dialog.SelectedFile;
				// Both identities are passed as certificate common names and the profile by its
				// UUID, null when no profile is picked (existing signing kept).
				var packageResult = MonoMacBuildExtension.BuildPackageFromXcarchive (progressMonitor,
						Keychain.GetCertificateCommonName (Identity), Profile?.Uuid, Project.Path, dialog.SelectedFile, Keychain.GetCertificateCommonName (InstallerIdentity));

				// A null packageResult, or one with zero errors, counts as success; otherwise each
				// error text goes to the monitor before the Error result is built.
				if (packageResult != null && packageResult.ErrorCount > 0) {
					foreach (var error in packageResult.Errors)
						progressMonitor.ReportError (error.ErrorText, null);
					result = new PublishResult (PublishResultType.Error, "Failed to package application", analyticsProperties);
				} else {
					analyticsProperties ["XS.Xamarin.Publish.PublishSucceeded"] = true;
					result = new PublishResult (PublishResultType.Success, "Successfully packaged application", analyticsProperties);
				}
			} else {
				// On cancel, outputFile stays unset and no build runs.
				result = new PublishResult (PublishResultType.UserCancelled, "User cancelled", analyticsProperties);
			}

			return Task.FromResult(result);
		}

		public override string PublishPageTitle {
			get { return GettextCatalog.GetString ("Publish as Installer"); }
		}

		public override string PublishPageDescription {
			get { return ""; }
		}

		public override string PublishPageButtonText {
			get {
				return GettextCatalog.GetString ("Publish and Save");
			}
		}

		public override string SuccessfulPublicationMessage {
			get {
				return GettextCatalog.GetString ("Your app has been published and saved to disk.");
			}
		}

		public override string SuccessfulPublicationActionLabel {
			get {
				return GettextCatalog.GetString ("Reveal in Finder");
			}
		}

		public override void PerformSuccessfulPublicationAction ()
		{
			// Shows the saved package in the file viewer; this relies on outputFile having been
			// set by a confirmed PublishAsync.
			NSWorkspace.SharedWorkspace.ActivateFileViewer (new NSUrl[] { NSUrl.FromFilename (outputFile) });
		}

		public override string PublishingCommentsText {
			get {
				return string.Empty;
			}
		}
	}

	public class InstallerDistributionChannel : IDistributionChannel
	{
		public bool CanPublish (IProjectArchive project)
		{
			var xcodeProject = project as XcodeProjectArchive;
			if (xcodeProject == null)
				return false;

			return xcodeProject.Platform == "MacOS";
		}

		public IPublisher CreatePublisher (IProjectArchive project)
		{
			// A direct cast, so this throws InvalidCastException unless CanPublish accepted the
			// archive.
			return new InstallerPublisher ((XcodeProjectArchive)project);
		}

		public string Name {
			get {
				return "Mac Installer Package";
			}
		}

		public string Description {
			get {
				return GettextCatalog.GetString ("Save to disk");
			}
		}

		public Image GetIcon ()
		{
			return Image.FromResource (typeof (IdentityService), "channel-adhoc-64.png");
		}
	}
}
