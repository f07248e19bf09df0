/*
 * Base for Mac publishers that choose a signing certificate, an installer certificate and a
 * provisioning profile for the first application in an Xcode archive. Certificate lists come from
 * the default keychain, are filtered by subclass predicates and expiry, sorted by common name and
 * cached on first read. Setting Identity reloads AvailableProfiles for the bundle ID and raises
 * AvailableProvisioningProfilesChanged. The wizard pages and PublishAsync, supplied by subclasses,
 * then work from these selections.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using MonoDevelop.Ide;
using MonoDevelop.Core;

using Xamarin.MacDev;
using Xamarin.Ide;
using Xamarin.Ide.Mac;
using Xamarin.Ide.Publishing;

namespace MonoDevelop.MonoMac
{
	public abstract class MacPublisher : IPublisher, IDisposable
	{
		/// <summary>
		/// Null means not yet loaded; once built the list is kept for the object's lifetime, so
		/// later keychain changes are not seen.
		/// </summary>
		List<X509Certificate2> availableIdentities = null;
		X509Certificate2 identity = null;

		List<X509Certificate2> availableInstallerIdentities = null;
		X509Certificate2 installerIdentity = null;

		public XcodeProjectArchive Project { get; private set; }

		public bool UseExistingKey { get; set; }
		public int NumAppSigningKeys { get; set; }
		public int NumInstallerSigningKeys { get; set; }

		protected MacPublisher (XcodeProjectArchive project)
		{
			Project = project;
			UseExistingKey = true;

			// First throws if the archive has no applications; the installer certificate is
			// matched against this same application signing identity.
			string identity = Project.Applications.First ().SigningIdentity;
			Identity = AvailableIdentities
				.FirstOrDefault (cert => cert.Thumbprint == identity || Keychain.GetCertificateCommonName (cert) == identity) ??
				AvailableIdentities.FirstOrDefault ();

			InstallerIdentity = AvailableInstallerIdentities
				.FirstOrDefault (cert => cert.Thumbprint == identity || Keychain.GetCertificateCommonName (cert) == identity) ??
				AvailableInstallerIdentities.FirstOrDefault ();

			// Needed when no certificate exists: Identity stays null, the setter returns early and
			// would otherwise never fill AvailableProfiles. During construction no handler can be
			// attached yet, so the event is not raised here.
			UpdateProfiles ();

			// Null when no profile matches.
			Profile = AvailableProfiles.FirstOrDefault ();
		}

		protected abstract bool FilterIdentity (string commonName);
		protected abstract bool FilterInstallerIdentity (string commonName);
		public abstract bool IsAcceptableProfile (MobileProvision profile);

		// Sort by the Common Name of the certificate
		static int CertificateComparer (X509Certificate2 cert1, X509Certificate2 cert2)
		{
			// Ordering is by common name under invariant culture, so the fallback "first
			// certificate" is the alphabetically lowest name.
			return string.Compare (Keychain.GetCertificateCommonName (cert1), Keychain.GetCertificateCommonName (cert2), StringComparison.InvariantCulture);
		}

		public List<X509Certificate2> AvailableIdentities {
			get {
				if (availableIdentities == null) {
					// Captured once so every certificate is compared against the same instant;
					// only certificates whose NotAfter is still in the future are kept.
					var now = DateTime.Now;
					availableIdentities = Keychain.Default
						.FindNamedSigningCertificates (FilterIdentity)
						.Where (x => now < x.NotAfter)
						.ToList ();
					availableIdentities.Sort (new Comparison<X509Certificate2> (CertificateComparer));
				}
				return availableIdentities;
			}
		}
		
		public X509Certificate2 Identity {
			get { return identity; }
			set {
				// Assigning the current value does nothing, so profiles are not reloaded and the
				// event is not raised.
				if (identity == value)
					return;
					
				identity = value;
				UpdateProfiles ();
			}
		}

		public List<X509Certificate2> AvailableInstallerIdentities {
			get {
				if (availableInstallerIdentities == null) {
					var now = DateTime.Now;
					availableInstallerIdentities = Keychain.Default
						.FindNamedSigningCertificates (FilterInstallerIdentity)
						.Where (x => now < x.NotAfter)
						.ToList ();
					availableInstallerIdentities.Sort (new Comparison<X509Certificate2> (CertificateComparer));
				}
				return availableInstallerIdentities;
			}
		}

		public X509Certificate2 InstallerIdentity {
			get { return installerIdentity; }
			set {
				if (installerIdentity == value)
					return;

				installerIdentity = value;
			}
		}

		public MobileProvision Profile { get; set; }

		public event Action AvailableProvisioningProfilesChanged;

		/// <summary>
		/// Subclasses override this to narrow which profiles UpdateProfiles fetches.
		/// </summary>
		protected virtual MobileProvisionDistributionType DistributionType {
			get { return MobileProvisionDistributionType.Any; }
		}

		void UpdateProfiles ()
		{
			string appId = Project.Applications.First ().BundleId;
			// With an identity, only profiles that include that certificate are returned; without
			// one, any profile for the bundle ID and distribution type.
			if (Identity != null)
				AvailableProfiles = MobileProvisionIndex.GetMobileProvisions (MobileProvisionPlatform.MacOS, appId, DistributionType, new[] {Identity}, false, true);
			else
				AvailableProfiles = MobileProvisionIndex.GetMobileProvisions (MobileProvisionPlatform.MacOS, appId, DistributionType, false, true);

			if (AvailableProvisioningProfilesChanged != null)
				AvailableProvisioningProfilesChanged ();
		}

		protected static bool IsAdHocProfile (MobileProvision profile)
		{
			// A profile with a device list counts as ad hoc, even if the list is empty.
			return profile.ProvisionedDevices != null;
		}

		protected static bool IsEnterpriseProfile (MobileProvision profile)
		{
			// An unset ProvisionsAllDevices is treated as false, so such a profile counts as App
			// Store unless it has a device list.
			if (profile.ProvisionsAllDevices.HasValue)
				return profile.ProvisionsAllDevices.Value;
			return false;
		}

		protected static bool IsAppStoreProfile (MobileProvision profile)
		{
			// Example: no device list and ProvisionsAllDevices false gives true; either one set
			// gives false.
			return !IsAdHocProfile (profile) && !IsEnterpriseProfile (profile);
		}

		public IList<MobileProvision> AvailableProfiles {
			get; private set;
		}

		public abstract Task<PublishResult> PublishAsync (ProgressMonitor progressMonitor);
		public abstract string PublishPageTitle { get; }
		public abstract string PublishPageDescription { get; }
		public abstract string PublishPageButtonText { get; }
		public abstract string SuccessfulPublicationMessage { get; }
		public abstract string SuccessfulPublicationActionLabel { get; }
		public abstract void PerformSuccessfulPublicationAction ();
		public abstract string PublishingCommentsText { get; }
		public virtual string PublishProgressPageDescription { get { return ""; } }

		/// <summary>
		/// Records that the wizard was cancelled and on which page.
		/// </summary>
		public virtual Dictionary<string, object> GetTelemetryCancellationMetadata (string pageTitle)
		{
			return new Dictionary<string, object> {
				["XS.Xamarin.Publish.DialogResult"] = "Cancelled",
				["XS.Xamarin.Publish.ScreenDuringCancel"] = pageTitle
			};
		}

		public virtual IDistributionWizardPage[] GetPages (DistributionWizardController controller)
		{
			return new IDistributionWizardPage[] {
				new ProvisioningProfileSelectionPage (controller, this)
			};
		}

		/// <summary>
		/// By default there is no preparation work and the returned task is already completed.
		/// </summary>
		public virtual Task PrepareForPublishingAsync () => TaskHelpers.FalseTask;

		#region IDisposable implementation

		public void Dispose ()
		{
		}

		#endregion
	}
}
