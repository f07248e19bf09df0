/*
 * Builds the distribution wizard page where the user picks an app signing identity, an installer
 * signing identity and a provisioning profile, or keeps the signing already embedded in the built
 * applications. GetControl reads the publisher's available certificates and profiles, copies them
 * into the page's lists and feeds them to three AppKit tables through small data sources. Every
 * table selection is written back to the publisher and followed by OnButtonsSensitivityChanged, so
 * CanGoNext sees the new state. The profile table shows entitlement icons per row and opens a
 * hover popover that names them. Leaving the page through Next or Back clears the static list of
 * entitlement cell views.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using AppKit;
using Xamarin.Ide.Publishing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Xamarin.Ide;
using Xamarin.Ide.Components;
using Xamarin.MacDev;
using CoreGraphics;
using Xamarin.Ide.Mac;
using Foundation;
using ImageKit;
using System.Text;

namespace MonoDevelop.MonoMac
{
	public class ProvisioningProfileSelectionPage : AbstractDistributionWizardPage
	{
		/// <summary>
		/// Source and sink of all choices on this page; the tables only mirror its Available*
		/// collections, and every selection is written back to its Identity, InstallerIdentity and
		/// Profile.
		/// </summary>
		readonly MacPublisher publisher;
		/// <summary>
		/// The scroll views are fields because the Update* methods swap their DocumentView between
		/// the real table and a CenteredMessage when a list is empty.
		/// </summary>
		NSScrollView profilesTableScroll;
		NSScrollView identitiesTableScroll;
		NSScrollView installerIdentetiesTableScroll;

		/// <summary>
		/// Row-for-row copies of the publisher's collections; a table row index is used directly as
		/// an index into these lists, so they must be refilled whenever a table's data source is
		/// replaced.
		/// </summary>
		List<X509Certificate2> identities = new List<X509Certificate2> ();
		List<X509Certificate2> installerIdentities = new List<X509Certificate2> ();
		List<MobileProvision> profiles = new List<MobileProvision> ();
		/// <summary>
		/// Holds the handler currently subscribed to AvailableProvisioningProfilesChanged, so a
		/// later GetControl call can unsubscribe it before attaching a handler bound to its new
		/// table.
		/// </summary>
		Action profilesChanged;

		public ProvisioningProfileSelectionPage (DistributionWizardController controller, MacPublisher publisher) : base (controller)
		{
			this.publisher = publisher;
			PageTitle = MonoDevelop.Core.GettextCatalog.GetString ("Provisioning profile");
			PageDescription = MonoDevelop.Core.GettextCatalog.GetString ("Select signing identity and provisioning profile.");
		}

		/// <summary>
		/// Next is allowed with a chosen profile and installer identity, or when the existing
		/// signing is kept; the app signing identity is not part of this check.
		/// </summary>
		public override bool CanGoNext ()
		{
			return ((publisher.Profile != null && publisher.InstallerIdentity != null) || publisher.UseExistingKey);
		}

		/// <summary>
		/// Orders two certificates by their keychain common name with culture-invariant comparison.
		/// </summary>
		static int CertificateComparer (X509Certificate2 cert1, X509Certificate2 cert2)
		{
			return string.Compare (Keychain.GetCertificateCommonName (cert1), Keychain.GetCertificateCommonName (cert2), StringComparison.InvariantCulture);
		}

		public async override Task<bool> HandleNextButton ()
		{
			// The static list keeps a reference to every entitlements cell view created; it is
			// emptied whenever the page is left so those views are not held across visits.
			EntitlementsCellView.list.Clear ();
			return await base.HandleNextButton ();
		}

		public override async Task<bool> HandleBackButton ()
		{
			EntitlementsCellView.list.Clear ();
			return await base.HandleBackButton ();
		}

		/// <summary>
		/// Turns a text field into a static, non-editable, borderless 11-point label that takes
		/// part in auto layout.
		/// </summary>
		static void UpdateLabel (NSTextField label)
		{
			label.TranslatesAutoresizingMaskIntoConstraints = false;
			label.Bezeled = false;
			label.DrawsBackground = false;
			label.Editable = false;
			label.Selectable = false;
			label.Font = new NSFontManager ().ConvertFont (label.Font, 11);
		}

		public override MonoDevelop.Components.Control GetControl ()
		{
			// With no app signing identities there is nothing to pick, so the existing-key option
			// is forced off, the buttons are refreshed and only the explanatory message view is
			// returned.
			if (publisher.AvailableIdentities.Count == 0) {
				publisher.UseExistingKey = false;
				OnButtonsSensitivityChanged ();
				return NoSigningIdentitiesView ();
			}

			// Starts from the project's own signed flag; the loop below can only clear it, never
			// set it.
			bool isSigned = publisher.Project.IsSigned;
			string name = null;
			string signingIdentity = null;
			const int margin = 20;

			// The existing signing can be kept only if every application carries a
			// Contents/embedded.provisionprofile that the publisher accepts. One missing or
			// rejected profile turns the option off for all of them. The name and identity shown
			// are taken from the last application that has a profile.
			foreach (var application in publisher.Project.Applications) {
				if (File.Exists (application.Path.Combine ("Contents", "embedded.provisionprofile"))) {
					var prof = MobileProvision.LoadFromFile (application.Path.Combine ("Contents", "embedded.provisionprofile"));
					name = prof.Name;
					signingIdentity = application.SigningIdentity;

					if (!publisher.IsAcceptableProfile (prof)) {
						isSigned = false;
					}
				}
				else
				{
					isSigned = false;
				}
			}

			// The tables are created before the radio buttons so the buttons' handlers can capture
			// and enable or disable them.
			var view = new NSView ();
			var useExistingKeyButton = new NSButton ();
			var useNewKeyButton = new NSButton ();
			var identitiesTable = new NSTableView ();
			var installerIdentitiesTable = new NSTableView ();
			var profilesTable = new NSTableViewProfiles ();
			var theName = new NSTextField ();
			var selectTableText = new NSTextField ();

			// The radio pair, the existing identity label and the separator exist only when the
			// existing signing can be kept; otherwise the tables start at the top of the page.
			if (isSigned) {
				useExistingKeyButton.SetButtonType (NSButtonType.Radio);
				useExistingKeyButton.TranslatesAutoresizingMaskIntoConstraints = false;
				useExistingKeyButton.Title = MonoDevelop.Core.GettextCatalog.GetString ("Use Existing Identity and Provisioning Profile");
				useExistingKeyButton.Identifier = "ProvisioningProfileSelectionPage.UseExistingKeyButton";
				// ConvertFont changes one trait at a time, so bold and the 13-point size are
				// applied in two steps.
				useExistingKeyButton.Font = new NSFontManager ().ConvertFont (useExistingKeyButton.Font, NSFontTraitMask.Bold);
				useExistingKeyButton.Font = new NSFontManager ().ConvertFont (useExistingKeyButton.Font, 13);
				// Ignored while the other radio button still reads On; otherwise it turns that
				// button off, disables all three tables and tells the publisher to keep the
				// existing signing.
				useExistingKeyButton.Activated += (a, b) => {
					if (useNewKeyButton.State == NSCellStateValue.On)
						return;

					useNewKeyButton.State = NSCellStateValue.Off;
					identitiesTable.Enabled = false;
					installerIdentitiesTable.Enabled = false;
					profilesTable.Enabled = false;
					publisher.UseExistingKey = true;
					OnButtonsSensitivityChanged ();
				};

				useNewKeyButton.SetButtonType (NSButtonType.Radio);
				useNewKeyButton.TranslatesAutoresizingMaskIntoConstraints = false;
				useNewKeyButton.Title = MonoDevelop.Core.GettextCatalog.GetString ("Re-sign With Another Identity and Provisioning Profile");
				useNewKeyButton.Identifier = "ProvisioningProfileSelectionPage.UseNewKeyButton";
				useNewKeyButton.Font = new NSFontManager ().ConvertFont (useNewKeyButton.Font, NSFontTraitMask.Bold);
				useNewKeyButton.Font = new NSFontManager ().ConvertFont (useNewKeyButton.Font, 13);
				// Mirror of the handler above: it re-enables the tables and switches the publisher
				// back to re-signing with the table selections.
				useNewKeyButton.Activated += (a, b) => {
					if (useExistingKeyButton.State == NSCellStateValue.On)
						return;

					useExistingKeyButton.State = NSCellStateValue.Off;
					identitiesTable.Enabled = true;
					installerIdentitiesTable.Enabled = true;
					profilesTable.Enabled = true;
					publisher.UseExistingKey = false;
					OnButtonsSensitivityChanged ();
				};

				// Restores the radio state and table enabling from the publisher, so revisiting
				// the page shows the earlier choice.
				if (publisher.UseExistingKey) {
					useExistingKeyButton.State = NSCellStateValue.On;
					useNewKeyButton.State = NSCellStateValue.Off;
					identitiesTable.Enabled = false;
					installerIdentitiesTable.Enabled = false;
					profilesTable.Enabled = false;
				} else {
					useExistingKeyButton.State = NSCellStateValue.Off;
					useNewKeyButton.State = NSCellStateValue.On;
					identitiesTable.Enabled = true;
					installerIdentitiesTable.Enabled = true;
					profilesTable.Enabled = true;
				}

				// A one-point-high grey rule drawn with a layer background, spanning the page
				// between the margins below the identity label.
				var dottedLine = new NSView ();
				dottedLine.TranslatesAutoresizingMaskIntoConstraints = false;
				dottedLine.WantsLayer = true;
				dottedLine.Layer.BackgroundColor = new CGColor (176.0f / 255.0f, 178.0f / 255.0f, 181.0f / 255.0f);

				UpdateLabel (theName);
				// Shows the signing identity and profile name of the last application that had an
				// embedded profile, on two lines.
				theName.StringValue = signingIdentity + Environment.NewLine + name;

				UpdateLabel (selectTableText);
				selectTableText.StringValue = MonoDevelop.Core.GettextCatalog.GetString ("Use another key from the table below:");

				view.AddSubview (useExistingKeyButton);
				view.AddSubview (theName);
				view.AddSubview (useNewKeyButton);
				view.AddSubview (selectTableText);
				view.AddSubview (dottedLine);

				// Vertical stack: existing-key button at the top-left margin, identity label
				// indented 20 points beneath it, then 40 points down the new-key button and its
				// caption indented under it.
				new NSLayoutConstraint [] {
					useExistingKeyButton.ConstraintTo (view, (l, r) => l.Left == r.Left + margin),
					useExistingKeyButton.ConstraintTo (view, (l, r) => l.Top == r.Top + margin),
				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					theName.ConstraintTo (useExistingKeyButton, (l, r) => l.Left == r.Left + margin),
					theName.ConstraintTo (useExistingKeyButton, (l, r) => l.Top == r.Bottom + 4),
				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					useNewKeyButton.ConstraintTo (useExistingKeyButton, (l, r) => l.Left == r.Left),
					useNewKeyButton.ConstraintTo (theName, (l, r) => l.Top == r.Bottom + 2 * margin),
				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					selectTableText.ConstraintTo (useNewKeyButton, (l, r) => l.Left == r.Left + margin),
					selectTableText.ConstraintTo (useNewKeyButton, (l, r) => l.Top == r.Bottom + 4),
				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					useNewKeyButton.ConstraintTo (theName, (l, r) => l.Top == r.Bottom + 2 * margin),
				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					dottedLine.ConstraintTo (theName, (l, r) => l.Top == r.Bottom + margin),
					dottedLine.ConstraintTo (view, (l, r) => l.Left == r.Left + margin),
					dottedLine.ConstraintTo (view, (l, r) => l.Right == r.Right - margin),
					dottedLine.ConstraintTo (null, (l, r) => l.Height == 1),
				}.DoConstraints (view);
			} else {
				// Not signed in a reusable way, so re-signing is the only mode and the button
				// state is refreshed for it.
				publisher.UseExistingKey = false;
				OnButtonsSensitivityChanged ();
			}

			// The column identifier "name" is the only one TableSource answers; any other
			// identifier makes it throw.
			var identitiesColumn = new NSTableColumn ("name") { Editable = false };
			identitiesTable.AddColumn (identitiesColumn);
			identitiesColumn.Title = MonoDevelop.Core.GettextCatalog.GetString ("Signing Identity");
			var identitiesDelegate = new TableDelegate ();
			identitiesTable.Delegate = identitiesDelegate;

			identitiesTableScroll = new NSScrollView ();
			identitiesTableScroll.BorderType = NSBorderType.BezelBorder;
			identitiesTable.FocusRingType = NSFocusRingType.None;
			identitiesTableScroll.TranslatesAutoresizingMaskIntoConstraints = false;
			identitiesTableScroll.DocumentView = identitiesTable;

			var installerIdentitiesColumn = new NSTableColumn ("name") { Editable = false };
			installerIdentitiesTable.AddColumn (installerIdentitiesColumn);
			installerIdentitiesColumn.Title = MonoDevelop.Core.GettextCatalog.GetString ("Installer Signing Identity");
			var installerIdentitiesDelegate = new TableDelegate ();
			installerIdentitiesTable.Delegate = installerIdentitiesDelegate;

			installerIdentetiesTableScroll = new NSScrollView ();
			installerIdentetiesTableScroll.BorderType = NSBorderType.BezelBorder;
			installerIdentitiesTable.FocusRingType = NSFocusRingType.None;
			installerIdentetiesTableScroll.TranslatesAutoresizingMaskIntoConstraints = false;
			installerIdentetiesTableScroll.DocumentView = installerIdentitiesTable;

			// These three identifiers must match what ProfileSource and ProfilesTableDelegate test
			// for; ProfileSource throws on any other column, and the popover code reads columns by
			// position 0 and 2, so this add order matters too.
			var nameColumn = new NSTableColumn ("name");
			nameColumn.Title = MonoDevelop.Core.GettextCatalog.GetString ("Provisioning Profile");
			nameColumn.Editable = false;

			profilesTable.AddColumn (nameColumn);

			var expColumn = new NSTableColumn ("expiration");
			expColumn.Title = MonoDevelop.Core.GettextCatalog.GetString ("Expiration");
			expColumn.Editable = false;

			profilesTable.AddColumn (expColumn);

			var entitlementsColumn = new NSTableColumn ("entitlements");
			entitlementsColumn.Title = MonoDevelop.Core.GettextCatalog.GetString ("Entitlements");

			profilesTable.AddColumn (entitlementsColumn);

			var tableDelegate = new ProfilesTableDelegate ();
			profilesTable.Delegate = tableDelegate;

			profilesTableScroll = new NSScrollView ();
			profilesTableScroll.BorderType = NSBorderType.BezelBorder;
			profilesTable.FocusRingType = NSFocusRingType.None;
			profilesTableScroll.TranslatesAutoresizingMaskIntoConstraints = false;
			profilesTableScroll.DocumentView = profilesTable;

			view.AddSubview (identitiesTableScroll);
			view.AddSubview (installerIdentetiesTableScroll);
			view.AddSubview (profilesTableScroll);

			// When signed, the tables sit under the caption and are indented 40 points instead of
			// 20 to line up under the re-sign option. The app identities table has a fixed
			// 100-point height at the top.
			new NSLayoutConstraint [] {
				isSigned ?
					identitiesTableScroll.ConstraintTo (selectTableText, (l, r) => l.Top == r.Bottom + 10) :
					identitiesTableScroll.ConstraintTo (view, (l, r) => l.Top == r.Top + margin),
				identitiesTableScroll.ConstraintTo (view, (l, r) => l.Right == r.Right - margin),
				isSigned ? identitiesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + 2* margin) : identitiesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + margin),
				identitiesTableScroll.ConstraintTo (null, (l,r) => l.Height == 100),
			}.DoConstraints (view);
			// The installer table is pinned 20 points above the bottom with a fixed 100-point
			// height.
			new NSLayoutConstraint [] {
				installerIdentetiesTableScroll.ConstraintTo (view, (l, r) => l.Bottom == r.Bottom - margin),
				installerIdentetiesTableScroll.ConstraintTo (view, (l, r) => l.Right == r.Right - margin),
				isSigned ? installerIdentetiesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + 2* margin) : installerIdentetiesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + margin),
				installerIdentetiesTableScroll.ConstraintTo (null, (l,r) => l.Height == 100),
			}.DoConstraints (view);
			// The profile table has no fixed height; it fills the gap between the identities table
			// and the installer table, 10 points from each.
			new NSLayoutConstraint [] {
				profilesTableScroll.ConstraintTo (identitiesTableScroll, (l, r) => l.Top == r.Bottom + 10),
				profilesTableScroll.ConstraintTo (view, (l, r) => l.Right == r.Right - margin),
				isSigned ? profilesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + 2* margin) : profilesTableScroll.ConstraintTo (view, (l,r) => l.Left == r.Left + margin),
				profilesTableScroll.ConstraintTo (installerIdentetiesTableScroll, (l, r) => l.Bottom == r.Top - 10),
			}.DoConstraints (view);

			// Each Update call must run before SelectRow and ElementAtOrDefault, because it fills
			// the list those indices refer to, in the same order as the publisher's collection. If
			// the stored choice is not found, row 0 is used; with an empty list ElementAtOrDefault
			// yields null.
			UpdateInstallerIdentites (installerIdentitiesTable);
			int installerRow = publisher.AvailableInstallerIdentities.IndexOf (publisher.InstallerIdentity);
			installerIdentitiesTable.SelectRow (installerRow == -1 ? 0 : installerRow, false);
			// The selection handlers are attached below, so the shown row is given to the
			// publisher here.
			publisher.InstallerIdentity = installerIdentities.ElementAtOrDefault (installerRow == -1 ? 0 : installerRow);

			UpdateIdentites (identitiesTable);
			int appRow = publisher.AvailableIdentities.IndexOf (publisher.Identity);
			identitiesTable.SelectRow (appRow == -1 ? 0 : appRow, false);
			publisher.Identity = identities.ElementAtOrDefault (appRow == -1 ? 0 : appRow);

			// Unlike the identity tables, no default row is picked: a profile is selected only if
			// the publisher's current one is still available.
			UpdateProfiles (profilesTable);
			int profilesRow = publisher.AvailableProfiles.IndexOf (publisher.Profile);
			if (profilesRow != -1)
				profilesTable.SelectRow (profilesRow, false);

			// Reload the profile table whenever the publisher's set of available profiles changes;
			// the handler of an earlier visit's table is removed first.
			publisher.AvailableProvisioningProfilesChanged -= profilesChanged;
			profilesChanged = () => UpdateProfiles (profilesTable);
			publisher.AvailableProvisioningProfilesChanged += profilesChanged;

			// Each handler converts the table's selected row (-1 for none) into the matching list
			// entry or null, then refreshes the wizard buttons.
			tableDelegate.SelectionChanged += () => {
				int selectedRow = (int)profilesTable.SelectedRow;

				if (selectedRow != -1)
					publisher.Profile = profiles [selectedRow];
				else
					publisher.Profile = null;

				OnButtonsSensitivityChanged ();
			};

			identitiesDelegate.SelectionChanged += () => {
				int selectedRow = (int)identitiesTable.SelectedRow;

				if (selectedRow != -1)
					publisher.Identity = identities [selectedRow];
				else
					publisher.Identity = null;
				// Changing the app identity also re-reads the profile table's current row into the
				// publisher, so Profile matches whatever row the profile table now shows.
				int selectedProvisioningProfileRow = (int)profilesTable.SelectedRow;

				if (selectedProvisioningProfileRow != -1)
					publisher.Profile = profiles [selectedProvisioningProfileRow];
				else
					publisher.Profile = null;

				OnButtonsSensitivityChanged ();
			};

			installerIdentitiesDelegate.SelectionChanged += () => {
				int selectedRow = (int)installerIdentitiesTable.SelectedRow;

				if (selectedRow != -1)
					publisher.InstallerIdentity = installerIdentities [selectedRow];
				else
					publisher.InstallerIdentity = null;

				OnButtonsSensitivityChanged ();
			};
			
			return view;
		}

		/// <summary>
		/// Fills the field with a sentence followed by a link and a period; editable text
		/// attributes and selectability let the field keep and act on the link attribute.
		/// </summary>
		void SetHyperlinkWithTextField (NSTextField inTextField)
		{
			inTextField.AllowsEditingTextAttributes = true;
			inTextField.Selectable = true;

			var str1 = MonoDevelop.Core.GettextCatalog.GetString ("To learn more provisioning profiles please check the");
			var linkText = MonoDevelop.Core.GettextCatalog.GetString ("Device Provisioning guide");
			var url = NSUrl.FromString ("http://developer.example/guides/mac/deployment,_testing,_and_metrics/publishing_to_the_app_store/");

			var inString = new NSMutableAttributedString(str1 + " ");
			inString.Append (HyperlinkFromStringWithURL (linkText, url));
			inString.Append (new NSAttributedString("."));
			//强制字体大小
			inString.BeginEditing();
			inString.AddAttribute(NSStringAttributeKey.Font, inTextField.Font, new NSRange(0, inString.Length));
			inString.EndEditing();

			inTextField.AttributedStringValue = inString;
		}

		/// <summary>
		/// Returns the whole string marked as a link to the URL, drawn in the IDE's link colour
		/// with a single underline.
		/// </summary>
		static NSAttributedString HyperlinkFromStringWithURL(string inString,  NSUrl aURL) {
			var attrString = new NSMutableAttributedString (inString);
			var range = new NSRange(0, attrString.Length);
			attrString.BeginEditing ();
			attrString.AddAttribute(NSStringAttributeKey.Link, new NSString(aURL.AbsoluteString), range);

			var foregroundColor = MonoDevelop.Ide.Gui.Styles.LinkForegroundColor;
			NSColor linkColor = foregroundColor.ToNSColor ();
			attrString.AddAttribute(NSStringAttributeKey.ForegroundColor, linkColor, range );
			attrString.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32 ((int)NSUnderlineStyle.Single), range );

			attrString.EndEditing ();
			return attrString;
		}

		/// <summary>
		/// Message-only page: the main message's bottom sits on the vertical centre, the title 10
		/// points above it and the linked description 5 points below, all horizontally centred and
		/// wrapped at 590 points.
		/// </summary>
		MonoDevelop.Components.Control NoSigningIdentitiesView ()
		{
			var view = new NSView ();
			var label = new NSTextField { Bezeled = false, DrawsBackground = false, Editable = false, Selectable = false,
				StringValue =
					MonoDevelop.Core.GettextCatalog.GetString (
						 "There isn't any provisioning profile that is valid for {0} distribution.",
						Controller.SelectedChannel.Name),
				PreferredMaxLayoutWidth = 590,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Font = NSFont.SystemFontOfSize (14),
				Alignment = NSTextAlignment.Center,
			};
			view.AddSubview (label);

			new NSLayoutConstraint [] {
				label.ConstraintTo (view, (l,r) => l.CenterX == r.CenterX),
				label.ConstraintTo (view, (l,r) => l.Bottom == r.CenterY),
			}.DoConstraints (view);

			var titleLabel = new NSTextField { Bezeled = false, DrawsBackground = false, Editable = false, Selectable = false,
				StringValue = MonoDevelop.Core.GettextCatalog.GetString ("No valid Provisioning Profile found"),
				PreferredMaxLayoutWidth = 590,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Font = NSFont.SystemFontOfSize (18),
				Alignment = NSTextAlignment.Center
			};
			view.AddSubview (titleLabel);

			new NSLayoutConstraint [] {
				titleLabel.ConstraintTo (view, (l,r) => l.CenterX == r.CenterX),
				titleLabel.ConstraintTo (label, (l,r) => l.Bottom == r.Top - 10),
			}.DoConstraints (view);
			var descriptionLabel = new NSTextField { 
				Bezeled = false, 
				DrawsBackground = false, 
				Editable = false, 
				Selectable = false,
				PreferredMaxLayoutWidth = 590,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Font = NSFont.SystemFontOfSize (14),
				Alignment = NSTextAlignment.Center,
			};

			SetHyperlinkWithTextField (descriptionLabel);
			view.AddSubview (descriptionLabel);

			new NSLayoutConstraint [] {
				descriptionLabel.ConstraintTo (view, (l,r) => l.CenterX == r.CenterX),
				descriptionLabel.ConstraintTo (label, (l,r) => l.Top == r.Bottom + 5),
			}.DoConstraints (view);


			return view;
		}

		/// <summary>
		/// Rebuilds the identity list and the displayed common names from the publisher and reports
		/// the count back to it. With no entries a CenteredMessage replaces the table in the scroll
		/// view; otherwise the table is put back, since an earlier call may have swapped it out.
		/// </summary>
		void UpdateIdentites (NSTableView identitiesTable)
		{
			identities.Clear ();

			var signings = new List<string> ();
			foreach (X509Certificate2 item in publisher.AvailableIdentities) {
				identities.Add (item);
				signings.Add (Keychain.GetCertificateCommonName (item));
			}
			publisher.NumAppSigningKeys = identities.Count;

			if (signings.Count == 0) {
				identitiesTableScroll.DocumentView = new CenteredMessage (new CGRect (0, 0, 1000, 1000)) { Text = MonoDevelop.Core.GettextCatalog.GetString ("No valid Signing Identity found"), } ;
				return;
			}

			identitiesTableScroll.DocumentView = identitiesTable;
			identitiesTable.DataSource = new TableSource (signings.ToArray ());
			identitiesTable.AutosizeColumnsSimple ();

		}

		/// <summary>
		/// Same steps as UpdateIdentites for installer certificates, reporting the count as
		/// NumInstallerSigningKeys.
		/// </summary>
		void UpdateInstallerIdentites (NSTableView installerIdentitesTable)
		{
			installerIdentities.Clear ();

			var signings = new List<string> ();
			foreach (X509Certificate2 item in publisher.AvailableInstallerIdentities) {
				installerIdentities.Add (item);
				signings.Add (Keychain.GetCertificateCommonName (item));
			}
			publisher.NumInstallerSigningKeys = installerIdentities.Count;

			if (signings.Count == 0) {
				installerIdentetiesTableScroll.DocumentView = new CenteredMessage (new CGRect (0, 0, 1000, 1000)) { Text = MonoDevelop.Core.GettextCatalog.GetString ("No valid Installer Signing Identity found"), } ;
				return;
			}

			installerIdentetiesTableScroll.DocumentView = installerIdentitesTable;
			installerIdentitesTable.DataSource = new TableSource (signings.ToArray ());
			installerIdentitesTable.AutosizeColumnsSimple ();
		}

		/// <summary>
		/// Takes a fresh snapshot of the publisher's profiles, so selection handlers index the list
		/// the table is showing. It always ends with no row selected, including when called from
		/// the availability-changed event.
		/// </summary>
		void UpdateProfiles (NSTableView profilesTable)
		{
			profiles = publisher.AvailableProfiles.ToList ();

			if (profiles.Count == 0) {
				profilesTableScroll.DocumentView = new CenteredMessage (new CGRect (0, 0, 1000, 1000)) {
					Text = MonoDevelop.Core.GettextCatalog.GetString ("No valid Provisioning Profile found"),
					DescriptionText = MonoDevelop.Core.GettextCatalog.GetString ("The selected identity doesn't have any provisioning profile that is valid for {0} distribution.", Controller.SelectedChannel.Name),
				};
			} else {

				profilesTableScroll.DocumentView = profilesTable;
				profilesTable.DataSource = new ProfileSource (profiles.ToArray ());
				profilesTable.AutosizeColumnsSimple ();
			}
			profilesTable.DeselectAll (profilesTable);
		}

		/// <summary>
		/// Profile table that, after the mouse rests over a row in the entitlements column, opens a
		/// popover listing that row's entitlement names with their icons.
		/// </summary>
		class NSTableViewProfiles : NSTableView
		{
			NSTrackingArea trackingArea;
			NSPopover popover;
			int counter;
			CGPoint popoverPosition;

			/// <summary>
			/// AppKit calls this when the view's geometry changes; the old tracking area is removed
			/// and a new one covering the current bounds is added, so enter, exit and move events
			/// keep arriving.
			/// </summary>
			public override void UpdateTrackingAreas ()
			{
				if (trackingArea != null) {
					RemoveTrackingArea (trackingArea);
					trackingArea.Dispose ();
				}

				var rect = this.Bounds;
				var trackingOptions = NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved;
				trackingArea = new NSTrackingArea (rect, trackingOptions, this, null);
				AddTrackingArea (trackingArea);
			}

			/// <summary>
			/// Without a popover every move schedules a new delayed show, which cancels the
			/// previous pending one; with a popover open, moving far enough closes it.
			/// </summary>
			public override void MouseMoved (NSEvent theEvent)
			{
				base.MouseMoved (theEvent);

				if (popover == null) {
					ShowPopover (theEvent.LocationInWindow);
				} else {
					if (MovedOutOfRange (theEvent))
						ClosePopover ();
				}
			}

			/// <summary>
			/// Compares the mouse with the point where the popover was opened, in this view's
			/// coordinates. Example: opened at (100, 50), mouse at (104, 56): the Y difference 6
			/// exceeds 5, so it counts as moved away.
			/// </summary>
			bool MovedOutOfRange (NSEvent theEvent)
			{
				var point = this.ConvertPointFromView (theEvent.LocationInWindow, this.Window.ContentView);
				return (Math.Abs (point.X - popoverPosition.X) > 5 || Math.Abs (point.Y - popoverPosition.Y) > 5);
			}

			public override void MouseEntered (NSEvent theEvent)
			{
				base.MouseEntered (theEvent);
				ShowPopover (theEvent.LocationInWindow);
			}

			/// <summary>
			/// Bumping the counter invalidates any show still waiting in ShowPopover before the
			/// popover is closed.
			/// </summary>
			public override void MouseExited (NSEvent theEvent)
			{
				base.MouseExited (theEvent);
				counter ++;
				ClosePopover ();
			}

			/// <summary>
			/// Each item of arrayOfImages is an array whose element 0 is the label and element 1
			/// the icon; entries are stacked top to bottom with 5-point gaps under a bold name that
			/// wraps at 200 points. The 1x1 content size is only a start value, since the view's
			/// constraints define its real size.
			/// </summary>
			NSPopover MakePopover (NSString profileName, NSArray arrayOfImages)
			{
				NSPopover popover = new NSPopover ();

				popover.ContentViewController = new NSViewController ();
				popover.ContentSize = new CGSize (1, 1);

				var view = new NSView ();
				var textFiled = new NSTextField { StringValue = profileName, Bezeled = false, DrawsBackground = false, Editable = false, Selectable = false,
					PreferredMaxLayoutWidth = 200,
					TranslatesAutoresizingMaskIntoConstraints = false,
				};
				textFiled.Font = new NSFontManager ().ConvertFont (textFiled.Font, NSFontTraitMask.Bold);

				var imagesView = new NSView ();
				NSView top = null;

				for (nuint i = 0; i < arrayOfImages.Count; i++) {
					NSArray array = arrayOfImages.GetItem<NSArray> (i);
					var imageView = new NSImageView {
						Image = array.GetItem<NSImage> (1),
						TranslatesAutoresizingMaskIntoConstraints = false
					};
					var imageLabel = new NSTextField { StringValue = array.GetItem <NSString>(0), Bezeled = false, DrawsBackground = false, Editable = false, Selectable = false, TranslatesAutoresizingMaskIntoConstraints = false };
					imageLabel.Font = new NSFontManager ().ConvertFont (imageLabel.Font, 11);

					imagesView.AddSubview (imageView);
					imagesView.AddSubview (imageLabel);

					// The first icon is pinned to the container's top, each later one 5 points
					// below the previous icon; top is then advanced to this icon.
					new NSLayoutConstraint [] {
						top == null ? imageView.ConstraintTo (imagesView, (l,r) => l.Top == r.Top + 5) : imageView.ConstraintTo (top, (l,r) => l.Top == r.Bottom + 5),
						imageView.ConstraintTo (imagesView, (l,r) => l.Left == r.Left + 5),
						imageView.ConstraintTo (null, (l,r) => l.Height == 16), // Retina ready 32x32
						imageView.ConstraintTo (null, (l,r) => l.Width == 16),

					}.DoConstraints (imagesView);

					top = imageView;

					new NSLayoutConstraint [] {
						imageLabel.ConstraintTo (imageView, (l,r) => l.CenterY == r.CenterY),
						imageLabel.ConstraintTo (imageView, (l,r) => l.Left == r.Right + 5),
						imageLabel.ConstraintTo (imagesView, (l,r) => l.Right == r.Right - 5),
					}.DoConstraints (imagesView);
				}

				imagesView.TranslatesAutoresizingMaskIntoConstraints = false;
				// Transient behaviour lets AppKit close the popover when the user interacts
				// outside it.
				popover.Behavior = NSPopoverBehavior.Transient;
				popover.ContentViewController.View = view;
				view.AddSubview (textFiled);
				view.AddSubview (imagesView);

				new NSLayoutConstraint [] {
					textFiled.ConstraintTo (view, (l,r) => l.Top == r.Top + 6),
					textFiled.ConstraintTo (view, (l,r) => l.Left == r.Left + 10),
					textFiled.ConstraintTo (view, (l,r) => l.Right == r.Right - 10),

				}.DoConstraints (view);

				new NSLayoutConstraint [] {
					imagesView.ConstraintTo (textFiled, (l,r) => l.Top == r.Bottom + 5),
					imagesView.ConstraintTo (view, (l,r) => l.Left == r.Left + 5),
					imagesView.ConstraintTo (view, (l,r) => l.Right == r.Right - 5),
					// With no icons the list has no height of its own.
					top == null ? imagesView.ConstraintTo (null, (l,r) => l.Height == 0) : imagesView.ConstraintTo (top, (l,r) => l.Bottom == r.Bottom + 5),

				}.DoConstraints (view);

				// The content view's height ends 5 points below the icon list, and its width is at
				// least 20 points wider than both the name and the list.
				new NSLayoutConstraint [] {
					view.ConstraintTo (imagesView, (l,r) =>  l.Bottom == r.Bottom + 5),
					view.ConstraintTo (textFiled, (l, r) => l.Width >= r.Width + 20),
					view.ConstraintTo (imagesView, (l, r) => l.Width >= r.Width + 20),

				}.DoConstraints (view);

				return popover;
			}

			void ClosePopover ()
			{
				if (popover != null) {
					popover.Close ();
					popover = null;
				}
			}

			/// <summary>
			/// Shows the popover only if nothing else happened for 600 ms: each call takes a new
			/// counter value, and the timer does nothing if a later call or MouseExited has changed
			/// the counter since. Returning false keeps the timer from repeating.
			/// </summary>
			void ShowPopover (CGPoint mousePoint)
			{
				counter++;
				int thisCounter = counter;

				Xwt.Application.TimeoutInvoke (600, delegate { 
					if (thisCounter != counter)
						return false;
				
					if (this.Window == null)
						return false;
				
					// The point arrives in window coordinates and is converted here, after the
					// delay, into this table's coordinates.
					mousePoint = this.ConvertPointFromView (mousePoint, this.Window.ContentView);

					if (popover == null) {
						var column = GetColumn (mousePoint);
						var row = GetRow (mousePoint);
						// Column index 2 is the entitlements column; rows outside the table give
						// -1 and are ignored.
						if (column == 2 && row != -1) {
							popoverPosition = mousePoint;

							var arrayOfImages = (NSArray)DataSource.GetObjectValue (this, TableColumns () [2], row);
							popover = MakePopover ((NSString)DataSource.GetObjectValue (this, TableColumns () [0], row), arrayOfImages);

							var columnRect = RectForColumn (column);

							// The anchor x is at least the mouse x plus 3 and at least 18 points
							// per icon past the column's left edge, but never beyond its right
							// edge. Example: column 300 to 420, 3 icons, mouse at 320: max(354,
							// 323) is 354, min(420, 354) is 354, minus 1 gives 353; a 2x2 rect
							// around the row's middle anchors the popover on its right side.
							popover.Show (new CoreGraphics.CGRect (
								(nfloat)Math.Min ((double)columnRect.Right, Math.Max ((double)(((int)arrayOfImages.Count) * 18 + columnRect.Left), (double)(mousePoint.X + 3))) - 1,
								RectForRow (row).GetMidY () - 1, 2, 2), this, NSRectEdge.MaxXEdge);
						}
					}

					return false;
				});
			}
		}

		/// <summary>
		/// Shared delegate for the three tables: it forwards selection changes as a plain event and
		/// supplies reusable text cells and themed row views.
		/// </summary>
		class TableDelegate : NSTableViewDelegate
		{
			public event Action SelectionChanged;

			public override void SelectionDidChange (NSNotification notification)
			{
				if (SelectionChanged != null)
					SelectionChanged ();
			}

			/// <summary>
			/// Reuses a row view the table already has, otherwise creates a themed one.
			/// </summary>
			[Export ("tableView:rowViewForRow:")]
			public NSTableRowView CoreGetRowView (NSTableView view, nint row)
			{
				var rowView = view.GetRowView (row, false);
				if (rowView == null)
					rowView = new Xamarin.Ide.Components.ThemedNSTableRowView ();
				return rowView;
			}

			[Export ("tableView:viewForTableColumn:row:")]
			public NSView GetViewForItem (NSTableView view, NSTableColumn column, nint row)
			{
				// Text cells are recycled through the "TextField" identifier; a new one is
				// configured as a plain label and tagged with that identifier so later calls can
				// reuse it.
				var result = (NSTextField)view.MakeView ("TextField", this);

				if (result == null) {
					result = new NSTextField ();
					result.Editable = false;
					result.DrawsBackground = false;
					result.Bordered = false;
					result.Bezeled = false;
					result.Selectable = false;
					result.Identifier = "TextField";
				}

				var val = view.DataSource.GetObjectValue (view, column, row);
				// A value that is not an NSString is shown as empty.
				result.StringValue = val as NSString;

				return result;
			}

			public override nfloat GetSizeToFitColumnWidth (NSTableView tableView, nint column)
			{
				return tableView.GetSizeToFitColumnWidthSimple (column);
			}
		}

		/// <summary>
		/// Profile tables use this delegate; exporting the same selector with a hiding method makes
		/// the runtime call this version, which builds icon cells for the entitlements column and
		/// leaves other columns to the base text cells.
		/// </summary>
		class ProfilesTableDelegate : TableDelegate
		{
			[Export ("tableView:viewForTableColumn:row:")]
			public new NSView GetViewForItem (NSTableView view, NSTableColumn column, nint row)
			{
				if (column.Identifier == "entitlements") {
					var result = view.MakeView ("EntitlementsField", this) as EntitlementsCellView;

					if (result == null) {
						result = new EntitlementsCellView ();
						result.Identifier = "EntitlementsField";
					}

					var value = view.DataSource.GetObjectValue (view, column, row);
					// The value is the array of label and icon triples built by ProfileSource for
					// this row.
					result.Entitlements = value as NSArray;
					return result;
				}

				return base.GetViewForItem (view, column, row);
			}
		}

		/// <summary>
		/// Table cell that draws one icon per entitlement side by side and reports the resulting
		/// width as its fitting size. Every instance, however created, is added to the static list.
		/// </summary>
		class EntitlementsCellView : NSTableCellView
		{
			const float padding = 2;
			NSArray entitlements;
			CoreGraphics.CGSize fittingSize = CoreGraphics.CGSize.Empty;
			internal static List<NSObject> list = new List<NSObject> ();

			public EntitlementsCellView ()
			{
				list.Add (this);
			}

			public EntitlementsCellView (IntPtr ptr) : base (ptr)
			{
				list.Add (this);
			}

			/// <summary>
			/// Rebuilds the icons at once only when the cell is already in a view; otherwise
			/// ViewDidMoveToSuperview does it.
			/// </summary>
			public NSArray Entitlements {
				set {
					entitlements = value;
					if (this.Superview != null)
						UpdateEntitlements ();
				}
			}

			/// <summary>
			/// Once icons have been laid out, their measured size replaces the base fitting size.
			/// </summary>
			public override CoreGraphics.CGSize FittingSize {
				get {
					if (!fittingSize.IsEmpty)
						return fittingSize;
					
					return base.FittingSize;
				}
			}

			/// <summary>
			/// Drops the previous icon views and lays the row out again from the left. Element 1 of
			/// each triple is the normal icon, used on a light background, and element 2 the
			/// selected-style icon. Three 16-point icons are placed at x 0, 18 and 36, giving a
			/// width of 54.
			/// </summary>
			void UpdateEntitlements ()
			{
				nfloat width = 0;
				nfloat height = 0;

				foreach (var subview in this.Subviews) {
					subview.RemoveFromSuperview ();
				}

				for (nuint i = 0; i < entitlements.Count; i++) {
					nuint index = (nuint)((BackgroundStyle == NSBackgroundStyle.Light) ? 1 : 2);
					var image = entitlements.GetItem<NSArray> (i).GetItem<NSImage> (index);
					NSImageView imageView = new NSImageView (new CoreGraphics.CGRect (0, 0, 16, 16));
					imageView.Image = image;
					imageView.Bounds = new CGRect (new CGPoint (0, 0), image.Size);
					imageView.SetFrameOrigin (new CGPoint (width, 0));
					width += image.AlignmentRect.Width + padding;
					height = image.Size.Height;
					AddSubview (imageView);
				}

				fittingSize = new CoreGraphics.CGSize (width, 16);
				SetFrameSize (fittingSize);
			}

			public override void ViewDidMoveToSuperview ()
			{
				base.ViewDidMoveToSuperview ();
				UpdateEntitlements ();
			}

			/// <summary>
			/// Selecting or deselecting a row changes the background style, so the icons are
			/// rebuilt to switch between normal and selected variants.
			/// </summary>
			public override NSBackgroundStyle BackgroundStyle {
				get {
					return base.BackgroundStyle;
				}
				set {
					base.BackgroundStyle = value;
					UpdateEntitlements ();
				}
			}
		}

		/// <summary>
		/// Data source for the profile table: name and short expiration date as strings, and the
		/// entitlements column as an array of label, icon and selected-style icon triples.
		/// </summary>
		class ProfileSource : NSTableViewDataSource
		{
			readonly MobileProvision[] data;

			public ProfileSource (MobileProvision[] data)
			{
				this.data = data;
			}

			public override nint GetRowCount (NSTableView tableView)
			{
				return data.Length;
			}

			public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// Row -1 yields an empty string instead of indexing the array.
				if (row == -1)
					return new NSString ("");

				if (tableColumn.Identifier == "name")
					return new NSString (data [row].Name);

				if (tableColumn.Identifier == "expiration")
					return new NSString (data [row].ExpirationDate.ToShortDateString ());

				// One profile entitlement can add zero, one or two entries; entries with an empty
				// icon name are skipped.
				if (tableColumn.Identifier == "entitlements") {
					var list = new List<NSArray> ();
					foreach (var item in data[row].Entitlements) {
						foreach (var entitlement in EntitlementToStockIcon (item)) {
							if (entitlement.Item2 == "")
								continue;

							list.Add (NSArray.FromNSObjects (new NSString (entitlement.Item1),
								MonoDevelop.Ide.ImageService.GetIcon (entitlement.Item2).ToNSImage (),
								MonoDevelop.Ide.ImageService.GetIcon (entitlement.Item2).WithStyles ("sel").ToNSImage ()));
						}
					}

					return NSArray.FromNSObjects (list.ToArray ());
				}

				// Any column identifier other than the three added in GetControl is treated as an
				// error.
				throw new InvalidOperationException ("Unknown Identifier(" + tableColumn.Identifier + ")");
			}

			/// <summary>
			/// Maps an entitlement key to the label and stock icon name pairs shown for it; keys
			/// not listed and many listed ones produce nothing.
			/// </summary>
			static IEnumerable<Tuple <string, string>> EntitlementToStockIcon (KeyValuePair<string, PObject> ent)
			{
				switch (ent.Key) {
				case "com.apple.developer.ubiquity-kvstore-identifier":
					yield break;
				case "com.apple.developer.pass-type-identifiers":
					yield return Tuple.Create ("Passbook", "ios-entitlement-passbook");
					yield break;
				case "com.apple.developer.icloud-services":
					yield return Tuple.Create ("iCloud", "ios-entitlement-icloud");
					yield break;
				case "com.apple.developer.team-identifier":
					yield break;
				case "com.apple.developer.icloud-container-development-container-identifiers":
					yield break;
				case "keychain-access-groups":
					yield return Tuple.Create ("Keychain Sharing", "ios-entitlement-keychain-sharing");
					yield break;
				case "inter-app-audio":
					yield return Tuple.Create ("Inter-App Audio", "ios-entitlement-inter-app-audio");
					yield break;
				case "com.apple.developer.ubiquity-container-identifiers":
					yield break;
				case "application-identifier":
					// An application identifier with exactly one dot that ends in ".*", such as
					// "TEAM.*", yields nothing; an explicit identifier such as
					// "TEAM.org.sample.app" yields two entries.
					var appId = ((PString) ent.Value).Value;
					if (appId.Count (c => c == '.') == 1 && appId.EndsWith (".*"))
						yield break;
					yield return Tuple.Create ("Game Center", "ios-entitlement-game-center");
					yield return Tuple.Create ("In-App Purchase", "ios-entitlement-in-app-purchase");
					yield break;
				case "com.apple.developer.default-data-protection":
					yield return Tuple.Create ("Data Protection", "ios-entitlement-data-protection");
					yield break;
				case "com.apple.developer.icloud-container-identifiers":
					yield break;
				case "get-task-allow":
					yield break;
				case "aps-environment":
					yield break;
				case "com.apple.developer.icloud-container-environment":
					yield break;
				case "com.apple.developer.associated-domains":
					yield return Tuple.Create ("Associated Domains", "ios-entitlement-associated-domains");
					yield break;
				case "com.apple.security.application-groups":
					yield return Tuple.Create ("App Groups", "ios-entitlement-app-groups");
					yield break;
					case "com.apple.developer.healthkit":
					yield return Tuple.Create("HealthKit", "ios-entitlement-healthkit");
					yield break;
				case "com.apple.developer.homekit":
					yield return Tuple.Create ("HomeKit", "ios-entitlement-homekit");
					yield break;
				case "com.apple.developer.networking.vpn.api":
					yield return Tuple.Create ("Personal VPN", "ios-entitlement-personal-vpn");
					yield break;
				case "beta-reports-active":
					yield break;
				default:
					yield break;
				}
			}
		}

		/// <summary>
		/// Single-column data source of display strings for the two identity tables.
		/// </summary>
		class TableSource : NSTableViewDataSource
		{
			readonly string[] data;

			public TableSource (string[] data)
			{
				this.data = data;
			}

			public override nint GetRowCount (NSTableView tableView)
			{
				return data.Length;
			}

			public override NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				if (row == -1)
					return new NSString ("");

				if (tableColumn.Identifier == "name")
					return new NSString (data [row]);

				throw new InvalidOperationException ("Unknown Identifier(" + tableColumn.Identifier + ")");
			}
		}

		/// <summary>
		/// Placeholder view put in a scroll view in place of an empty table; it draws a grey title
		/// and an optional description.
		/// </summary>
		class CenteredMessage : NSView
		{
			public string Text { get; set; }

			public string DescriptionText { get; set; }

			public CenteredMessage (CGRect rect) : base (rect)
			{
			}

			public CenteredMessage (IntPtr ptr) : base (ptr)
			{
			}

			/// <summary>
			/// Positions are computed from the enclosing scroll view's bounds rather than this
			/// view's frame. The 18-point title starts at half the scroll view's height and is
			/// centred horizontally by subtracting half its width.
			/// </summary>
			public override void DrawRect (CGRect dirtyRect)
			{
				var text = new NSAttributedString (Text, new NSStringAttributes () { ForegroundColor = NSColor.Gray, Font = NSFont.SystemFontOfSize (18) });
				var point = new CGPoint (EnclosingScrollView.Bounds.Width / 2, EnclosingScrollView.Bounds.Height / 2);
				point.X -= text.Size.Width / 2;
				text.DrawString (point);

				if (!string.IsNullOrEmpty (DescriptionText)) {
					var str = DescriptionText;

					var attributes = new NSStringAttributes () { ForegroundColor = NSColor.Gray, Font = NSFont.SystemFontOfSize (14) };
					attributes.ParagraphStyle = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center };
					var attrString = new NSAttributedString (str, attributes);

					// The centred 14-point description wraps inside a band inset 40 points on each
					// side, reaching from the origin to half the scroll view's height.
					var rect = new CGRect (40, 0, EnclosingScrollView.Bounds.Width - 80,  EnclosingScrollView.Bounds.Height / 2);
					attrString.DrawString(rect);
				}
			}
		}
	}
}
