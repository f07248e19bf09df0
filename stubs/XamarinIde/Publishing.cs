// Stand-in for the Xamarin IDE publishing wizard and Xcode archives (Xamarin.Ide.Publishing, .Mac, .Components): called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AppKit;
using MonoDevelop.Core;
using Xamarin.MacDev;

namespace Xamarin.Ide.Publishing
{
	/// <summary>
	/// XcodeProjectArchive loads an archive folder's Info.plist and builds one application entry
	/// from ApplicationProperties. It tells macOS from iOS by whether a Contents folder exists
	/// inside the app. DistributionWizardController takes such an archive and a channel through the
	/// publisher's pages to a PublishResult. When a page refuses, the cancellation metadata comes
	/// from the publisher.
	/// </summary>
	public interface IProjectArchive
	{
		FilePath Path { get; }
	}

	public enum PublishResultType
	{
		Success,
		Error,
		UserCancelled,
	}

	public class PublishResult
	{
		public PublishResult (PublishResultType type, string message, Dictionary<string, object> properties)
		{
			Type = type;
			Message = message;
			Properties = properties;
		}

		public PublishResultType Type { get; }
		public string Message { get; }
		public Dictionary<string, object> Properties { get; }
	}

	public interface IDistributionChannel
	{
		string Name { get; }
		string Description { get; }
		bool CanPublish (IProjectArchive project);
		IPublisher CreatePublisher (IProjectArchive project);
		Xwt.Drawing.Image GetIcon ();
	}

	public interface IPublisher : IDisposable
	{
		string PublishPageTitle { get; }
		string PublishPageDescription { get; }
		string PublishProgressPageDescription { get; }
		string PublishPageButtonText { get; }
		string SuccessfulPublicationMessage { get; }
		string SuccessfulPublicationActionLabel { get; }
		string PublishingCommentsText { get; }
		Dictionary<string, object> GetTelemetryCancellationMetadata (string pageTitle);
		IDistributionWizardPage[] GetPages (DistributionWizardController controller);
		Task PrepareForPublishingAsync ();
		Task<PublishResult> PublishAsync (ProgressMonitor progressMonitor);
		void PerformSuccessfulPublicationAction ();
	}

	public interface IDistributionWizardPage
	{
		string PageTitle { get; }
		string PageDescription { get; }
		bool CanGoNext ();
		Task<bool> HandleNextButton ();
		Task<bool> HandleBackButton ();
		MonoDevelop.Components.Control GetControl ();
	}

	public abstract class AbstractDistributionWizardPage : IDistributionWizardPage
	{
		protected AbstractDistributionWizardPage (DistributionWizardController controller)
		{
			Controller = controller;
		}

		public DistributionWizardController Controller { get; }
		public string PageTitle { get; protected set; }
		public string PageDescription { get; protected set; }
		public event EventHandler ButtonsSensitivityChanged;

		public virtual bool CanGoNext () => true;
		public virtual Task<bool> HandleNextButton () => Task.FromResult (true);
		public virtual Task<bool> HandleBackButton () => Task.FromResult (true);
		public abstract MonoDevelop.Components.Control GetControl ();

		protected void OnButtonsSensitivityChanged () => ButtonsSensitivityChanged?.Invoke (this, EventArgs.Empty);
	}

	// Runs one publish: the channel's publisher, its pages in order (each must allow Next), then the publish step.
	public class DistributionWizardController
	{
		public DistributionWizardController (IProjectArchive archive, IDistributionChannel channel)
		{
			Archive = archive;
			SelectedChannel = channel;
		}

		public IProjectArchive Archive { get; }
		public IDistributionChannel SelectedChannel { get; }

		public async Task<PublishResult> PublishAsync (ProgressMonitor monitor)
		{
			// The using block disposes the publisher on every exit, including the early
			// UserCancelled return and any exception from a page or the publish step.
			using (var publisher = SelectedChannel.CreatePublisher (Archive)) {
				foreach (var page in publisher.GetPages (this)) {
					page.GetControl ();
					if (!page.CanGoNext () || !await page.HandleNextButton ())
						return new PublishResult (PublishResultType.UserCancelled, page.PageTitle, publisher.GetTelemetryCancellationMetadata (page.PageTitle));
				}
				await publisher.PrepareForPublishingAsync ();
				return await publisher.PublishAsync (monitor);
			}
		}
	}
}

namespace Xamarin.Ide.Mac
{
	public class XcodeApplicationArchive
	{
		public XcodeApplicationArchive (FilePath path, string bundleId, string signingIdentity)
		{
			Path = path;
			BundleId = bundleId;
			SigningIdentity = signingIdentity;
		}

		public FilePath Path { get; }
		public string BundleId { get; }
		public string SigningIdentity { get; }
	}

	// An .xcarchive folder as ArchiveAsync writes it: Info.plist with ApplicationProperties, Products/Applications/<app>.
	public class XcodeProjectArchive : Xamarin.Ide.Publishing.IProjectArchive
	{
		public XcodeProjectArchive (FilePath path)
		{
			Path = path;
			var info = PDictionary.FromFile (path.Combine ("Info.plist"));
			var props = info.Get<PDictionary> ("ApplicationProperties");
			SolutionName = info.Get<PString> ("SolutionName")?.Value;
			var appPath = path.Combine ("Products", props.Get<PString> ("ApplicationPath").Value);
			Applications = new[] { new XcodeApplicationArchive (appPath, props.Get<PString> ("CFBundleIdentifier")?.Value, props.Get<PString> ("SigningIdentity")?.Value) };
			Platform = Directory.Exists (appPath.Combine ("Contents")) ? "MacOS" : "iOS";
		}

		public FilePath Path { get; }
		public string Platform { get; }
		public string SolutionName { get; }
		public string ProjectId { get; set; }
		public string ProjectTypeGuids { get; set; }
		public IReadOnlyList<XcodeApplicationArchive> Applications { get; }
		public bool IsSigned => Applications.All (a => !string.IsNullOrEmpty (a.SigningIdentity));
	}

	public class LayoutAttributes
	{
		public double Left { get; set; }
		public double Right { get; set; }
		public double Top { get; set; }
		public double Bottom { get; set; }
		public double CenterX { get; set; }
		public double CenterY { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	// Layout helpers; the Cocoa stand-ins draw nothing, so constraints are created but not solved.
	public static class LayoutExtensions
	{
		public static NSLayoutConstraint ConstraintTo (this NSView view, NSView other, Expression<Func<LayoutAttributes, LayoutAttributes, bool>> rule)
		{
			return new NSLayoutConstraint ();
		}

		public static nfloat GetSizeToFitColumnWidthSimple (this NSTableView tableView, nint column) => default (nfloat);
	}
}

namespace Xamarin.Ide.Components
{
	public class ThemedNSTableRowView : NSTableRowView
	{
	}
}
