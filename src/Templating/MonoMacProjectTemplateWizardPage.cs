/*
 * Holds the state of the Mac project configuration page and mirrors the user's choices into the
 * wizard's Parameters. Most setters trim their input, write the matching parameter, and recompute
 * CanMoveToNextPage. The app name and organization setters also regenerate the app identifier. The
 * constructor must fill the target SDK list before applying defaults, because selecting the
 * default target indexes into that list. The organization is persisted through PropertyService so
 * that later wizard runs start with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.MacDev;
using MonoDevelop.Core;
using Xamarin.Ide.Templating;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Ide.Projects;
using Xamarin.Ide.Insights;

namespace MonoDevelop.MonoMac.Templating
{
	public class MonoMacProjectTemplateWizardPage : WizardPage
	{
		const string organizationKey = "OrganizationIdentifierKey";
		const string placeholderOrganization = "com.companyname";
		/// <summary>
		/// This name serves as both the parameter key for the app name and the fallback name in
		/// GenerateIdentifier.
		/// </summary>
		const string placeholderAppName = "AppName";

		MonoMacProjectTemplateWizard wizard;

		IMonoMacProjectConfigurationViewBackend view;

		public bool HasNSDocument { get; private set; }

		string appName = string.Empty;
		bool isAssemblyNameChecked;
		string assemblyName = string.Empty;
		string organization = string.Empty;
		string identifier = string.Empty;
		bool isNSDocumentChecked;
		string nsDocumentExtensionName = string.Empty;

		public MonoMacProjectTemplateWizardPage (MonoMacProjectTemplateWizard wizard)
		{
			this.wizard = wizard;
			GetTargetSdks ();
			SetDefaultParameters ();
		}

		List<MacOSXSdkVersion> targets;

		void GetTargetSdks ()
		{
			var minVersion = GetMinimumSdkVersionAllowed ();
			var currentVersion = new MacOSXSdkVersion (MacSystemInformation.OsVersion);

			// KnownOSVersions is reversed, so its last entry comes first. It is then limited to
			// versions from the minimum allowed up to the running OS version, both inclusive.
			targets = ((IEnumerable<MacOSXSdkVersion>)MacOSXSdks.Native.KnownOSVersions)
				.Reverse ()
				.Where (sdkVersion => sdkVersion >= minVersion && sdkVersion <= currentVersion)
				.ToList ();
		}

		void SetDefaultParameters ()
		{
			IsAssemblyNameChecked = false;
			IsNSDocumentChecked = false;
			SelectDefaultTargetSdk ();
			RestoreOrganisationIdentifier ();
			NSDocumentExtensionName = "mydoc";
			HasNSDocument = wizard.IsSupportedParameter ("NSDocument");
		}

		void UpdateCanMoveNext ()
		{
			// App name, organization and assembly name must be non-blank; the extension name
			// matters only while the document option is checked. IsAssemblyNameChecked plays no
			// part.
			bool canMove = !string.IsNullOrWhiteSpace (AppName)
				&& !string.IsNullOrWhiteSpace (OrganizationIdentifier)
				&& !string.IsNullOrWhiteSpace (AssemblyName);

			if (isNSDocumentChecked) {
				canMove = canMove && !string.IsNullOrWhiteSpace (NSDocumentExtensionName);
			}

			CanMoveToNextPage = canMove;
		}

		protected override object CreateNativeWidget<T> ()
		{
			// The Gtk widget is created once and reused; the type argument is not consulted.
			if (view == null) {
				view = new GtkMonoMacProjectConfigurationWidget ();

				view.WizardPage = this;
			}

			return view;
		}

		public override string Title {
			get {
				return GettextCatalog.GetString ("Configure your Mac app");
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (view != null) {
				view.Dispose ();
			}
		}

		public string AppName {
			get {
				return appName;
			}
			set {
				// A null value throws at Trim. The trimmed name is written under the AppName key
				// and, converted to a valid project name, under ProjectName.
				appName = value.Trim ();
				wizard.Parameters [placeholderAppName] = appName;
				wizard.Parameters ["ProjectName"] = NewProjectConfiguration.GenerateValidProjectName (appName);

				GenerateIdentifier ();

				UpdateCanMoveNext ();
			}
		}

		public string GetAppIconLabel ()
		{
			var currentAppName = AppName.Trim ();
			if (string.IsNullOrEmpty (currentAppName))
				return GettextCatalog.GetString ("Finder");
			else
				return currentAppName;
		}

		public string GetShortAppName ()
		{
			// For example, Notes gives No; names of two characters or fewer are returned whole.
			if (AppName.Length <= 2)
				return AppName;

			return AppName.Substring (0, 2);
		}

		public string OrganizationIdentifier {
			get {
				return organization;
			}
			set {
				organization = value.Trim ();

				// Stored under OrganizationIdentifierKey so that RestoreOrganisationIdentifier can
				// offer it next time.
				PropertyService.Set (organizationKey, organization);
				GenerateIdentifier ();

				UpdateCanMoveNext ();
			}
		}

		void RestoreOrganisationIdentifier ()
		{
			var orgIdentifier = PropertyService.Get<string> (organizationKey);
			OrganizationIdentifier = string.IsNullOrEmpty (orgIdentifier) ?
				placeholderOrganization :
				orgIdentifier;
		}

		public string Identifier {
			get {
				return identifier;
			}
			set {
				identifier = value;

				wizard.Parameters ["AppIdentifier"] = identifier;
			}
		}

		void GenerateIdentifier ()
		{
			// Empty values fall back to the placeholders, so before an app name is typed the
			// identifier is built from com.companyname and AppName.
			var name = string.IsNullOrEmpty (AppName) ? placeholderAppName : AppName;
			var organization = string.IsNullOrEmpty (OrganizationIdentifier) ? placeholderOrganization : OrganizationIdentifier;

			Identifier = WizardUtils.CanonicalizeIdentifier (organization, name, "-", WizardUtils.Platform.macOS);
		}

		public bool IsAssemblyNameChecked {
			get {
				return isAssemblyNameChecked;
			}
			set {
				isAssemblyNameChecked = value;

				UpdateCanMoveNext ();
			}
		}

		public string AssemblyName {
			get {
				return assemblyName;
			}
			set {
				assemblyName = value.Trim ();
				wizard.Parameters ["AssemblyName"] = assemblyName;

				UpdateCanMoveNext ();
			}
		}

		public string GetAssemblyNameLabel ()
		{
			if (string.IsNullOrEmpty (AssemblyName))
				return GettextCatalog.GetString ("Untitled");
			else
				return AssemblyName;
		}

		public bool IsNSDocumentChecked {
			get {
				return isNSDocumentChecked;
			}
			set {
				isNSDocumentChecked = value;
				wizard.Parameters ["IsDocumentBased"] = isNSDocumentChecked.ToString ();

				UpdateCanMoveNext ();
			}
		}

		public string NSDocumentExtensionName {
			get {
				return nsDocumentExtensionName;
			}
			set {
				nsDocumentExtensionName = value;
				wizard.Parameters ["NSDocumentExtensionName"] = value;

				UpdateCanMoveNext ();
			}
		}

		#region Target versions
		int selectedTargetIndex = -1;

		public IEnumerable<string> GetTargets ()
		{
			// Items match targets by index, so a list position can be passed straight to
			// SelectedTargetIndex. Versions 10.0 to 10.11 are labelled OS X; 10.12 and later are
			// labelled macOS.
			return targets.Select (target => string.Format ("{0} {1} {2}",
				(target.Version[0] == 10 && target.Version[1] < 12 ? "OS X" : "macOS"),
				MacOSXSdkVersion.VersionName (target),
				target));
		}

		public int SelectedTargetIndex {
			get {
				return selectedTargetIndex;
			}
			set {
				selectedTargetIndex = value;
				// An index outside targets throws here. Yosemite records, as True or False,
				// whether the chosen version is at least MacOSXSdkVersion.Yosemite.
				wizard.Parameters ["MinimumOSVersion"] = targets [selectedTargetIndex].ToString ();
				wizard.Parameters ["Yosemite"] = (targets [selectedTargetIndex] >= MacOSXSdkVersion.Yosemite).ToString ();
			}
		}

		void SelectDefaultTargetSdk ()
		{
			// With no targets, the index stays -1 and MinimumOSVersion is left unchanged.
			if (!targets.Any ())
				return;

			SelectedTargetIndex = 0;
		}

		MacOSXSdkVersion GetMinimumSdkVersionAllowed ()
		{
			// GetPage builds a new page on every call, so a MinimumOSVersion chosen on an earlier
			// page becomes the lower bound here. A value matching no known version falls back to
			// the first known version.
			var previousOSVersion = wizard.Parameters ["MinimumOSVersion"];
			if (!string.IsNullOrEmpty (previousOSVersion)) {
				foreach (var knownOSVersion in MacOSXSdks.Native.KnownOSVersions) {
					if (knownOSVersion.ToString () == previousOSVersion)
						return knownOSVersion;
				}
			}
			return MacOSXSdks.Native.KnownOSVersions [0];
		}
		#endregion
	}
}
