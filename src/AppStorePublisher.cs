/*
 * Publishes a Mac Xcode archive as a signed installer package meant for the App Store. The channel
 * accepts only archives typed as XcodeProjectArchive whose Platform is "MacOS", and creates an
 * AppStorePublisher for them. The publisher builds on MacPublisher: it accepts only App Store
 * profiles and filters application and installer signing identities by certificate common-name
 * prefix. PublishAsync asks for a .pkg path and builds the package from the archive with the
 * chosen identities, profile and path. It reports each build error to the progress monitor and
 * returns a completed task that holds the result and its telemetry. No action is offered after a
 * successful publish.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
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
	public class AppStoreDistributionChannel : IDistributionChannel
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
			// A direct cast, so CanPublish must have accepted the archive first or this throws
			// InvalidCastException.
			return new AppStorePublisher ((XcodeProjectArchive)project);
		}

		public string Name {
			get {
				return "App Store";
			}
		}

		public string Description {
			get {
				return GettextCatalog.GetString ("Save to disk");
			}
		}

		public Image GetIcon ()
		{
			return Image.FromResource (typeof (IdentityService), "channel-apple-appstore-64.png");
		}
	}

	public class AppStorePublisher: MacPublisher
	{
		public AppStorePublisher (XcodeProjectArchive project) : base (project)
		{
		}

		protected override MobileProvisionDistributionType DistributionType {
			get { return MobileProvisionDistributionType.AppStore; }
		}

		public override bool IsAcceptableProfile (MobileProvision profile)
		{
			// Any profile that the inherited IsAppStoreProfile check rejects is not acceptable
			// here.
			return IsAppStoreProfile (profile);
		}

		protected override bool FilterIdentity (string commonName)
		{
			// An ordinal, case-sensitive prefix test on the certificate common name; a name that
			// differs only in case is not matched.
			return commonName.StartsWith ("3rd Party Mac Developer Application", StringComparison.Ordinal);
		}

		protected override bool FilterInstallerIdentity (string commonName)
		{
			// The installer certificate is filtered separately from the application certificate,
			// with its own prefix.
			return commonName.StartsWith ("3rd Party Mac Developer Installer", StringComparison.Ordinal);
		}

		public override Dictionary<string, object> GetTelemetryCancellationMetadata (string pageTitle)
		{
			// Whatever entries the base returns are kept; only PublishMethod is replaced.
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
			// The signing facts recorded here are the values at the moment publishing starts;
			// PublishSucceeded is set to true only on a successful build.
			var analyticsProperties = new Dictionary<string, object> () {
				{ "XS.Xamarin.Publish.PublishMethod", "App Store" },
				{ "XS.Mac.Publish.UsedExistingCodeSignature", UseExistingKey },
				{ "XS.Mac.Publish.NumCodeSigningKeys", NumAppSigningKeys },
				{ "XS.Mac.Publish.NumInstallerSigningKeys", NumInstallerSigningKeys },
				{ "XS.Xamarin.Publish.ProjectId", Project.ProjectId },
				{ "XS.Xamarin.Publish.ProjectTypeGuids", Project.ProjectTypeGuids },
				{ "XS.Xamarin.Publish.PublishSucceeded", false }
			};

			if (dialog.Run ()) {
				// When no profile is selected, Profile?.Uuid passes null instead of throwing.
				var packageResult = MonoMacBuildExtension.BuildPackageFromXcarchive (progressMonitor, 
						Keychain.GetCertificateCommonName (Identity), Profile?.Uuid, Project.Path, dialog.SelectedFile, Keychain.GetCertificateCommonName (InstallerIdentity));

				// A null packageResult is treated the same as a build with zero errors and yields
				// Success.
				if (packageResult != null && packageResult.ErrorCount > 0) {
					foreach (var error in packageResult.Errors)
						progressMonitor.ReportError (error.ErrorText, null);
					result = new PublishResult (PublishResultType.Error, "Failed to package application", analyticsProperties);
				} else {
					analyticsProperties ["XS.Xamarin.Publish.PublishSucceeded"] = true;
					result = new PublishResult (PublishResultType.Success, "Successfully packaged application", analyticsProperties);
				}
			} else {
				// On cancel, no package is built and PublishSucceeded stays false.
				result = new PublishResult (PublishResultType.UserCancelled, "User cancelled", analyticsProperties);
			}

			return Task.FromResult(result);
		}

		public override string PublishPageTitle {
			get { return GettextCatalog.GetString ("Publish as App Store Installer"); }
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
				return GettextCatalog.GetString ("Your app has been published and saved to disk. Use Application Loader to upload on App Store.");
			}
		}

		public override string SuccessfulPublicationActionLabel {
			get {
				// No action label is given, and PerformSuccessfulPublicationAction below does
				// nothing.
				return null;
			}
		}

		public override void PerformSuccessfulPublicationAction ()
		{
		}

		public override string PublishingCommentsText {
			get {
				return string.Empty;
			}
		}
	}
}
