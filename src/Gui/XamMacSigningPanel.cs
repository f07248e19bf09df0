/*
 * Builds the code signing page of the Mac project options: an application signing section
 * (identity, provisioning profile, hardened runtime, entitlements, resource rules, extra codesign
 * arguments) and an installer package signing section. LoadProject must run first, because it
 * creates every widget, fills the identity combos from unexpired keychain certificates and hooks
 * the events. LoadPanelContents and StorePanelContents then copy values between those widgets and
 * a configuration. Changing the identity rebuilds the provisioning profile list from profiles read
 * once at construction, filtered by identity and by the bundle identifier in Info.plist.
 * profileSelections remembers the last profile picked for each identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

using Gtk;

using MonoDevelop.Components;
using MonoDevelop.Ide.Gui.Components;
using MonoDevelop.Ide.Gui.Dialogs;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.Gui;

using Xamarin.MacDev;

using MonoDevelop.Core;

#nullable enable

namespace MonoDevelop.MonoMac.Gui
{
	/// <summary>
	/// Adds nothing to its base beyond fixing the hosted widget type to XamMacSigningPanelWidget.
	/// </summary>
	class XamMacSigningPanel : XamMacProjectPanel<XamMacSigningPanelWidget>
	{
		public XamMacSigningPanel ()
		{
		}
	}

	class XamMacSigningPanelWidget : RootOptionGroup, IXamMacProjectPanelWidget
	{
		/// <summary>
		/// Pairs a certificate common-name prefix with the markup label of the automatic entry for
		/// that prefix; the prefix also becomes that automatic entry's name in the identity combo.
		/// </summary>
		struct CertificateName
		{
			public string Prefix, DisplayName;

			public CertificateName (string prefix, string displayName)
			{
				Prefix = prefix;
				DisplayName = displayName;
			}
		}

		/// <summary>
		/// macOS provisioning profiles, loaded once in the constructor and filtered again on every
		/// UpdateProfiles call.
		/// </summary>
		readonly IList<MobileProvision> profiles;

		// Last provision selection per Identity. Populated only from the
		// provision combo's Changed handler, which is gated on
		// !suppressSelectionSnapshot.
		readonly Dictionary<string, string> profileSelections = new Dictionary<string, string> ();

		// True while UpdateProfiles clears the provision combo;
		// its Changed handler skips the selection snapshot during that window.
		bool suppressSelectionSnapshot;

		/// <summary>
		/// Set by LoadProject; UpdateProfiles reads the Info.plist bundle identifier through it.
		/// </summary>
		XamMacProjectFlavorBase project;

		OptionGroup appSigningOptionGroup;
		Option appSigningOption;
		CheckButton appSigningCheckButton;
		CheckButton enableHardenedRuntime;
		SigningIdentityCombo appSigningIdentityCombo;
		ProvisioningProfileCombo appSigningProvisionCombo;
		ProjectFileEntry appSigningEntitlementsEntry;
		ProjectFileEntry appSigningResourceRulesEntry;
		MenuButtonEntry appSigningExtraArgsEntry;
		OptionGroup installerSigningOptionGroup;
		Option installerSigningOption;
		CheckButton installerSigningCheckButton;
		SigningIdentityCombo installerSigningIdentityCombo;

		public XamMacSigningPanelWidget ()
		{
			profiles = MobileProvisionIndex.GetMobileProvisions (MobileProvisionPlatform.MacOS, false, true);
		}

		public void LoadPanelContents (MonoMacProjectConfiguration config)
		{
			// The check box is turned on only while it is sensitive, so a section disabled for
			// lack of signing keys stays unchecked whatever the configuration says.
			appSigningCheckButton.Active = appSigningCheckButton.Sensitive && config.EnableCodeSigning;
			// The identity is set before the profile, so if setting it rebuilds the profile list,
			// the stored profile name is applied to the rebuilt list.
			appSigningIdentityCombo.SelectedName = config.CodeSigningKey;
			appSigningProvisionCombo.SelectedName = config.CodeSignProvision;
			enableHardenedRuntime.Active = config.UseHardenedRuntime;
			appSigningEntitlementsEntry.SelectedFile = config.CodeSignEntitlements;
			appSigningResourceRulesEntry.SelectedFile = config.CodeSignResourceRules;
			// A null extra-arguments value shows as an empty entry; StorePanelContents maps blank
			// or whitespace-only text back to null.
			appSigningExtraArgsEntry.Text = config.CodeSignExtraArgs ?? string.Empty;

			installerSigningCheckButton.Active = installerSigningCheckButton.Sensitive && config.EnablePackageSigning;
			installerSigningIdentityCombo.SelectedName = config.PackageSigningKey;
		}

		public void StorePanelContents (MonoMacProjectConfiguration config)
		{
			// Values are copied even when a section is disabled, so a disabled group still stores
			// whatever its combos and entries hold.
			config.EnableCodeSigning = appSigningCheckButton.Active;
			config.CodeSigningKey = appSigningIdentityCombo.SelectedName;
			config.CodeSignProvision = appSigningProvisionCombo.SelectedName;
			config.UseHardenedRuntime = enableHardenedRuntime.Active;
			config.CodeSignEntitlements = appSigningEntitlementsEntry.SelectedFile;
			config.CodeSignResourceRules = appSigningResourceRulesEntry.SelectedFile;
			config.CodeSignExtraArgs = string.IsNullOrWhiteSpace (appSigningExtraArgsEntry.Text) ? null : appSigningExtraArgsEntry.Text;

			config.EnablePackageSigning = installerSigningCheckButton.Active;
			config.PackageSigningKey = installerSigningIdentityCombo.SelectedName;
		}

		public void LoadProject (XamMacProjectFlavorBase project)
		{
			this.project = project;

			// Adds four rows in order: the app signing check box, its option group, the installer
			// check box and its option group; each check box later gates the group after it.
			Add (
				appSigningOption = new Option {
					Widget = appSigningCheckButton = new CheckButton {
						Label = GettextCatalog.GetString ("Sign the application bundle"),
					},
					Tooltip = GettextCatalog.GetString (
						"If your application is not signed, " +
						"users will get a warning when they try to run it.\n\n" +
						"<i><b>Note:</b> signing is required in order to distribute your application to the Mac App Store.</i>"
					),
					HorizontalAttachOptions = AttachOptions.Fill
				},
				appSigningOptionGroup = new OptionGroup {
					new Option {
						Widget = appSigningIdentityCombo = new SigningIdentityCombo (),
						Label = GettextCatalog.GetString ("Identity:"),
						Tooltip = GettextCatalog.GetString (
							"<b>Mac Developer</b> is used to enable certain app services for a Mac app during development and testing.\n\n" +
							"<b>Mac Distribution</b> is used to sign a Mac app before submitting it to the Mac App Store.\n\n" +
							"<b>Developer ID</b> is used to sign a Mac app before distributing it outside the Mac App Store."
						)
					},
					new Option {
						Widget = appSigningProvisionCombo = new ProvisioningProfileCombo (),
						Label = GettextCatalog.GetString ("Provisioning profile:"),
						Tooltip = GettextCatalog.GetString (
							"Provisioning Profiles are a way of tying together a team of developers with an App ID and potentially a list of test devices.\n\n" +
							"The Provisioning Profile list is filtered to only show Provisioning Profiles that match both the chosen Identity and the App ID (aka Bundle Identifier) set in the Info.plist.\n\n" +
							"If the Provisioning Profile that you are looking for isn't in the list, make sure that you've chosen a compatible Identity and double-check that the Bundle Identifier set in your Info.plist is correct."
						)
					},
					new Option {
						Widget = enableHardenedRuntime = new CheckButton { Label = GettextCatalog.GetString ("Enable Hardened Runtime") },
						Tooltip = GettextCatalog.GetString ("Hardened Runtime defends your application by preventing modifications to its code and provides fine-grained controls over what can run in your process. Hardening the runtime also prevents access to sensitive resources unless your application pre declares its intent to use them, which reduces the attack surface by eliminating unnecessary access. These properties help to prevent exploitation of your application, and this capability is required for your app to be notarized.")
					},
					new Option {
						Widget = appSigningEntitlementsEntry = new ProjectFileEntry {
							DefaultFilter = "*.plist",
							Project = project.Project,
							EntryIsEditable = true,
						},
						Label = GettextCatalog.GetString ("Custom entitlements:"),
						HorizontalAttachOptions = AttachOptions.Expand | AttachOptions.Fill
					},
					new Option {
						Widget = appSigningResourceRulesEntry = new ProjectFileEntry {
							DefaultFilter = "*.plist",
							Project = project.Project,
							EntryIsEditable = true,
						},
						Label = GettextCatalog.GetString ("Custom resource rules:"),
						Tooltip = GettextCatalog.GetString ("Specify the Property List file containing the rules for signing the application resources. See the documentation on Apple's codesign utility for more information.")
					},
					new Option {
						Widget = appSigningExtraArgsEntry = new MenuButtonEntry (),
						Label = GettextCatalog.GetString ("Additional arguments:"),
						Tooltip = GettextCatalog.GetString ("Additional command line arguments to be passed to Apple's code signing tool, <i>codesign</i>.")
					}
				},
				installerSigningOption = new Option {
					Widget = installerSigningCheckButton = new CheckButton {
						Label = GettextCatalog.GetString ("Sign the installer package"),
					},
					Tooltip = GettextCatalog.GetString (
						"Package signing is required in order to distribute your application to the Mac App Store."
					),
					HorizontalAttachOptions = AttachOptions.Fill
				},
				installerSigningOptionGroup = new OptionGroup {
					new Option {
						Widget = installerSigningIdentityCombo = new SigningIdentityCombo (),
						Label = GettextCatalog.GetString ("Identity:"),
						Tooltip = GettextCatalog.GetString (
							"<b>Mac Distribution Installer</b> is used to sign and submit a Mac Installer Package, containing your signed app, to the Mac App Store.\n\n" +
							"<b>Developer ID Installer</b> is used to sign and distribute a Mac Installer Package, containing your signed app, outside the Mac App Store."
						)
					}
				}
			);

			appSigningCheckButton.Name = "appSigningCheckButton";
			appSigningIdentityCombo.Name = "appSigningIdentityComboBox";
			appSigningProvisionCombo.Name = "appSigningProvisionComboBox";
			enableHardenedRuntime.Name = "hardenedRuntimeCheckButton";
			appSigningEntitlementsEntry.Name = "appSigningEntitlementsEntry";
			appSigningResourceRulesEntry.Name = "appSigningResourceRulesEntry";
			appSigningExtraArgsEntry.Name = "appSigningExtraArgsEntry";
			installerSigningCheckButton.Name = "installerSigningCheckButton";
			installerSigningIdentityCombo.Name = "installerSigningIdentityComboBox";

			// Both groups start disabled and from then on follow their check box.
			ConfigureToggleGroup (appSigningCheckButton, appSigningOptionGroup);
			ConfigureToggleGroup (installerSigningCheckButton, installerSigningOptionGroup);

			appSigningExtraArgsEntry.AddOptions (XamMacProjectPanel<XamMacSigningPanelWidget>.MenuOptions);

			// Each combo gets only its own prefix set: appCertificates for the application bundle,
			// installerCertificates for the package.
			PopulateSigningIdentityCombo (appCertificates, appSigningIdentityCombo, appSigningOption,
				GettextCatalog.GetString ("<b>WARNING:</b> No Mac Developer signing keys found."));
			PopulateSigningIdentityCombo (installerCertificates, installerSigningIdentityCombo, installerSigningOption,
				GettextCatalog.GetString ("<b>WARNING:</b> No Mac Installer signing keys found."));

			// The handlers are attached only after the combos are filled, so populating them does
			// not trigger UpdateProfiles or record selections.
			appSigningIdentityCombo.Changed += (o, e) => {
				UpdateProfiles ();
			};
			appSigningProvisionCombo.Changed += (o, e) => {
				// With no identity selected there is no key to record the choice under.
				if (!suppressSelectionSnapshot && appSigningIdentityCombo.SelectedName != null)
					profileSelections[appSigningIdentityCombo.SelectedName] = appSigningProvisionCombo.SelectedName;
			};

			ShowAll ();
		}

		/// <summary>
		/// A group is enabled only when its toggle is both sensitive and active, so a check box
		/// disabled by PopulateSigningIdentityCombo keeps its group disabled.
		/// </summary>
		void ConfigureToggleGroup (CheckButton toggle, OptionGroup group)
		{
			group.Sensitive = false;

			toggle.Toggled += delegate (object sender, EventArgs e) {
				group.Sensitive = toggle.Sensitive && toggle.Active;
			};
		}

		/// <summary>
		/// Orders certificates by common name under the invariant culture, which fixes their order
		/// inside each separator group.
		/// </summary>
		static int CertificateComparer (X509Certificate2 cert1, X509Certificate2 cert2)
		{
			return string.Compare (Keychain.GetCertificateCommonName (cert1), Keychain.GetCertificateCommonName (cert2), StringComparison.InvariantCulture);
		}

		void PopulateSigningIdentityCombo (IEnumerable<CertificateName> certificates, SigningIdentityCombo identityCombo, Option option, string notInstalledTooltip)
		{
			// Keeps only keychain certificates whose name starts with one of the given prefixes
			// and whose NotAfter is later than the current local time.
			var now = DateTime.Now;
			var matching = Keychain.Default.FindNamedSigningCertificates (name => { return certificates.Any (cert => name.StartsWith (cert.Prefix, StringComparison.Ordinal)); })
				.Where (x => now < x.NotAfter).ToList ();

			matching.Sort (CertificateComparer);

			// Automatic entries come first, one per prefix, named by the prefix and carrying no
			// certificate; UpdateProfiles uses that null item to recognise them.
			foreach (var cert in certificates)
				identityCombo.AddItemWithMarkup (cert.DisplayName, cert.Prefix, null);

			int certificateCount = 0;

			// Each prefix scans the whole sorted list, so certificates are grouped in the order of
			// the prefix array and sorted by name within each group.
			foreach (var cert in certificates) {
				certificateCount += AddMatchingCerts (identityCombo, matching, cert);
			}

			// With no matching certificate the whole section is switched off: its check box is
			// disabled and unchecked, and its tooltip becomes a warning with the given text
			// appended.
			if (certificateCount > 0) {
				option.Widget.Sensitive = true;
			} else {
				option.Widget.Sensitive = false;
				((CheckButton) option.Widget).Active = false;

				option.TooltipKind = TooltipKind.Warning;
				option.Tooltip += "\n\n" + notInstalledTooltip;
			}
		}

		static int AddMatchingCerts (SigningIdentityCombo combo, IList<X509Certificate2> certs, CertificateName certName)
		{
			// This flag is true once the separator has been added, so each group
			// gets at most one separator and an empty group gets none.
			bool separatorAdded = false;
			int certificateCount = 0;

			foreach (var cert in certs) {
				var commonName = Keychain.GetCertificateCommonName (cert);
				// A certificate joins this group only when the prefix is followed directly by a
				// colon; a name that starts with the prefix but continues with other text is
				// skipped.
				if (!commonName.StartsWith (certName.Prefix, StringComparison.Ordinal) || commonName [certName.Prefix.Length] != ':')
					continue;

				if (!separatorAdded) {
					combo.AddSeparator ();
					separatorAdded = true;
				}

				// Example: prefix "Developer ID Application" (24 characters) with common name
				// "Developer ID Application: Example Team (TEAM1)" has its colon at index 24.
				// Substring(26) gives "Example Team (TEAM1)". The display name loses its tags and
				// " (Automatic)", so the item shows "Developer ID: Example Team (TEAM1)".
				var displayName = Regex.Replace (certName.DisplayName, "<.*?>", string.Empty);
				var commonPrefix = displayName.Replace (" (Automatic)", string.Empty);
				var matchName = string.Format ("{0}: {1}", commonPrefix, commonName.Substring (certName.Prefix.Length + 2));

				// The item's name is the full common name and its item is the certificate itself,
				// which UpdateProfiles compares by thumbprint.
				combo.AddItem (matchName, commonName, cert);
				certificateCount++;
			}

			return certificateCount;
		}

		/// <summary>
		/// Each display name ends in " (Automatic)" inside its markup, which AddMatchingCerts
		/// removes to form the shorter group label, e.g. "Mac Developer".
		/// </summary>
		static readonly CertificateName[] appCertificates = {
			new CertificateName ("Mac Developer", "<b>Mac Developer (Automatic)</b>"),
			new CertificateName ("3rd Party Mac Developer Application", "<b>Mac Distribution (Automatic)</b>"),
			new CertificateName ("Developer ID Application", "<b>Developer ID (Automatic)</b>"),
		};

		static readonly CertificateName[] installerCertificates = {
			new CertificateName ("3rd Party Mac Developer Installer", "<b>Mac Distribution Installer (Automatic)</b>"),
			new CertificateName ("Developer ID Installer", "<b>Developer ID Installer (Automatic)</b>"),
		};

		// Rebuild the provisioning profile combo for the currently selected
		// identity. Wired to the identity combo's Changed event so profiles
		// from other identities (which don't work with this project) can't
		// be picked.
		void UpdateProfiles ()
		{
			suppressSelectionSnapshot = true;
			appSigningProvisionCombo.ClearList ();
			string name = appSigningIdentityCombo.SelectedName;
			// previous stays null for an identity with no remembered profile and when no identity
			// is selected.
			string previous = null;
			if (name != null)
				profileSelections.TryGetValue (name, out previous);
			suppressSelectionSnapshot = false;

			if (name != null) {
				// Match profiles to the selected identity: by thumbprint when a
				// certificate is selected, otherwise infer the intended prefix
				// from the automatic entry's name and match by common name.
				Func<X509Certificate2, bool> matchIdentity;
				object selectedItem = appSigningIdentityCombo.SelectedItem;
				// Certificate entries carry their X509Certificate2 and automatic entries carry
				// null, which is how these branches tell them apart.
				if (selectedItem is X509Certificate2 selectedCert) {
					matchIdentity = c => c.Thumbprint == selectedCert.Thumbprint;
				} else if (selectedItem != null) {
					// Any other non-certificate item matches no profile.
					matchIdentity = _ => false;
				} else {
					string autoPrefix;
					// An automatic entry's name is its prefix, so a name starting with one of the
					// two longer prefixes picks that prefix; any other name, "Mac Developer"
					// included, falls back to "Mac Developer".
					if (name.StartsWith ("3rd Party Mac Developer Application", StringComparison.Ordinal))
						autoPrefix = "3rd Party Mac Developer Application";
					else if (name.StartsWith ("Developer ID Application", StringComparison.Ordinal))
						autoPrefix = "Developer ID Application";
					else
						autoPrefix = "Mac Developer";

					// For an automatic identity, a profile qualifies when any of its developer
					// certificates has a common name starting with the inferred prefix.
					matchIdentity = c => Keychain.GetCertificateCommonName (c).StartsWith (autoPrefix, StringComparison.Ordinal);
				}

				var doc = project.GetInfoPlistDocument ();
				// A missing Info.plist or bundle identifier leaves bundleId empty or null, which
				// skips the application-identifier check so profiles are filtered by identity
				// alone.
				string bundleId = doc?.GetCFBundleIdentifier ();

				var matching = profiles
					.Where (p => p.DeveloperCertificates.Any (matchIdentity))
					.Where (p => {
						// Profiles without a UUID are logged and dropped from the list.
						if (string.IsNullOrEmpty (p.Uuid)) {
							MonoDevelop.Core.LoggingService.LogWarning ("Provisioning Profile '{0}' has no UUID", p.Name);
							return false;
						}
						if (!string.IsNullOrEmpty (bundleId) && p.Entitlements.ContainsKey ("application-identifier")) {
							var appId = p.Entitlements.GetString ("application-identifier").Value;
							// The team prefix is stripped first, e.g. "ABCDE12345.com.acme.app"
							// with prefix "ABCDE12345." compares as "com.acme.app".
							var prefix = p.ApplicationIdentifierPrefix[0] + ".";
							if (appId.StartsWith (prefix, StringComparison.Ordinal))
								appId = appId.Substring (prefix.Length);

							// projects may have the app-id in profile wildcard format: `com.acme.*` or `*`
							var wildcardIndex = appId.IndexOf ('*');
							// Only text before the first star is compared: "com.acme.*" has its
							// star at index 9, so the bundle id must start with "com.acme.";
							// "com.acme.app" passes and "com.other.app" does not, and a bare "*"
							// accepts any bundle id.
							if (wildcardIndex != -1) {
								if (!bundleId.StartsWith (appId.Substring (0, wildcardIndex), StringComparison.Ordinal))
									return false;
							} else if (bundleId != appId) {
								return false;
							}
						}

						return true;
					})
					.ToList ();

				// A non-empty match list gets a None entry with a null name and an Automatic entry
				// ahead of the profiles, then the remembered choice for this identity is
				// reapplied.
				if (matching.Any ()) {
					appSigningProvisionCombo.AddItemWithMarkup (GettextCatalog.GetString ("<b>None</b>"), null, null);
					appSigningProvisionCombo.AddItemWithMarkup (GettextCatalog.GetString ("<b>Automatic</b>"), "Automatic", "Automatic");
					foreach (var profile in matching)
						appSigningProvisionCombo.AddItem (profile);

					appSigningProvisionCombo.SelectedName = previous;
					return;
				}
			}

			// Reached when no identity is selected or no profile matched; a remembered choice,
			// which exists only for a selected identity, is reapplied and the None entry is not
			// added.
			if (previous != null) {
				appSigningProvisionCombo.SelectedName = previous;
				return;
			}

			// Otherwise the list holds only None, selected by its index.
			appSigningProvisionCombo.AddItemWithMarkup (GettextCatalog.GetString ("<b>None</b>"), null, null);
			appSigningProvisionCombo.Active = 0;
		}
	}
}
