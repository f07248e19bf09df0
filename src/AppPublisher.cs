/*
 * Publishes a Mac Xcode archive by saving a copy of its application bundle to disk. The channel
 * accepts only archives typed as XcodeProjectArchive whose Platform is "MacOS", and creates an
 * AppPublisher for them. The publisher shows no wizard pages. PublishAsync asks for a save path,
 * copies the archive's first application bundle to that path, and turns the copy's exit status
 * into a result carrying telemetry properties. The chosen path is kept in outputFile, so the
 * success action works only after a publish in which the user confirmed the dialog.
 */
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using MonoDevelop.Components;
using MonoDevelop.Components.Extensions;
using MonoDevelop.Core;
using MonoDevelop.Core.Execution;
using Xamarin.Ide.Publishing;
using Xamarin.MacDev;
using Xamarin.Ide.Mac;
using Xamarin.Ide.Identity;
using Xamarin.Ide;
using MonoDevelop.Ide;
using Foundation;
using AppKit;
using Xwt.Drawing;

namespace MonoDevelop.MonoMac
{
	public class AppDistributionChannel : IDistributionChannel
	{
		public bool CanPublish (IProjectArchive project)
		{
			// The `as` cast makes any other archive type return false instead of throwing.
			var xcodeProject = project as XcodeProjectArchive;
			if (xcodeProject == null)
				return false;

			return xcodeProject.Platform == "MacOS";
		}

		public IPublisher CreatePublisher (IProjectArchive project)
		{
			// A direct cast, so it throws InvalidCastException unless CanPublish accepted this
			// archive first.
			return new AppPublisher ((XcodeProjectArchive)project);
		}

		public string Name {
			get {
				return "Mac Application";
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

	public class AppPublisher : IPublisher
	{
		/// <summary>
		/// Archive set once by the constructor and read by PublishAsync.
		/// </summary>
		XcodeProjectArchive project;

		/// <summary>
		/// Stays null until the user confirms the save dialog; PerformSuccessfulPublicationAction
		/// reveals this path.
		/// </summary>
		string outputFile;

		public AppPublisher (XcodeProjectArchive project)
		{
			this.project = project;
		}

		public virtual Dictionary<string, object> GetTelemetryCancellationMetadata (string pageTitle)
		{
			return new Dictionary<string, object> {
				{ "XS.Xamarin.Publish.PublishMethod", "App Publisher" },
				{ "XS.Xamarin.Publish.DialogResult", "Cancelled" },
				{ "XS.Xamarin.Publish.ScreenDuringCancel", pageTitle }
			};
		}

		/// <summary>
		/// An empty array, so the wizard has no extra pages for this publisher.
		/// </summary>
		public IDistributionWizardPage [] GetPages (DistributionWizardController controller)
		{
			return new IDistributionWizardPage [0];
		}

		public Task<PublishResult> PublishAsync (ProgressMonitor progressMonitor)
		{
			// First() throws InvalidOperationException on an archive with no applications; when
			// there are several, only the first is published.
			var app = project.Applications.First ();
			var dialog = new SelectFileDialog (GettextCatalog.GetString ("Output app file"), FileChooserAction.Save) {
				InitialFileName = Path.GetFileName (app.Path.FileName)
			};
			// PublishSucceeded starts false and changes only after a copy is attempted; a
			// cancelled publish reports false with no error code.
			var analyticsProperties = new Dictionary<string, object> () { 
				{ "XS.Xamarin.Publish.PublishMethod", "App Publisher" },
				{ "XS.Mac.Publish.UsedExistingCodeSignature", true },
				{ "XS.Xamarin.Publish.ProjectId", project.ProjectId },
				{ "XS.Xamarin.Publish.ProjectTypeGuids", project.ProjectTypeGuids },
				{ "XS.Xamarin.Publish.PublishSucceeded", false }
			};
			PublishResult result;

			if (dialog.Run ()) {
				outputFile = dialog.SelectedFile;
				// The copy source is inside the archive, for example
				// <archive>/Products/Applications/Foo.app for a bundle named Foo.app.
				var src = project.Path.Combine ("Products", "Applications", app.Path.FileName).ToString ();
				int exitStatus = MonoDevelop.MacDev.MacUtils.Ditto (src, outputFile);
				// An exit status of 0 counts as success; for example, status 1 records false with
				// error code 1 and produces an Error result.
				analyticsProperties ["XS.Xamarin.Publish.PublishSucceeded"] = exitStatus == 0;
				analyticsProperties ["XS.Xamarin.Publish.PublishErrorCode"] = exitStatus;
				if (exitStatus != 0)
					result = new PublishResult (PublishResultType.Error, "Failed to copy app bundle", analyticsProperties);
				else
					result = new PublishResult (PublishResultType.Success, "Published", analyticsProperties);
			} else {
				result = new PublishResult (PublishResultType.UserCancelled, "Publishing cancelled", analyticsProperties);
			}

			// Everything above, including the modal dialog, runs on the calling thread; the task
			// is already complete when returned.
			return Task.FromResult (result);
		}

		public string PublishPageTitle {
			get { return GettextCatalog.GetString ("Publish as Application"); }
		}

		public string PublishPageDescription {
			get { return ""; }
		}

		public string PublishProgressPageDescription {
			get { return ""; }
		}

		public string PublishPageButtonText {
			get {
				return GettextCatalog.GetString ("Publish and Save");
			}
		}

		public string SuccessfulPublicationMessage {
			get {
				return GettextCatalog.GetString ("Your app has been published and saved to disk.");
			}
		}

		public string SuccessfulPublicationActionLabel {
			get {
				return GettextCatalog.GetString ("Reveal in Finder");

			}
		}

		public void PerformSuccessfulPublicationAction ()
		{
			NSWorkspace.SharedWorkspace.ActivateFileViewer (new NSUrl[] { NSUrl.FromFilename (outputFile) });
		}

		public string PublishingCommentsText {
			get {
				return string.Empty;
			}
		}

		public Task PrepareForPublishingAsync ()
		{
			// No preparation is needed, so a finished task is returned straight away.
			return TaskHelpers.FalseTask;
		}

		public void Dispose ()
		{

		}
	}
}
