/*
 * Builds the new-project configuration form for a macOS app template and keeps it in sync with a
 * MonoMacProjectTemplateWizardPage. Build creates the widget tree, and the constructor then styles
 * it, attaches change handlers and sets accessibility titles. Nothing talks to the page until the
 * WizardPage setter runs: it copies the page's values into the controls, then removes the document
 * rows when the page lacks NSDocument support. After that each edit is written straight back to
 * the page, and the bundle identifier label and the preview are refreshed from the values the page
 * derives. The nested preview view paints the page's app-icon and dock labels over a background
 * picture.
 */
using System;
using System.Collections.Generic;
using Xamarin.Ide;
using MonoDevelop.Ide;
using MonoDevelop.Ide.CodeTemplates;
using Xwt.Drawing;
using Pango;
using static MonoDevelop.Ide.Gui.Styles;
using MonoDevelop.Components;
using MonoDevelop.Components.AtkCocoaHelper;
using MonoDevelop.Ide.Tasks;
using MonoDevelop.Core;
using Atk;

namespace MonoDevelop.MonoMac.Templating
{
	[System.ComponentModel.ToolboxItem (true)]
	internal class GtkMonoMacProjectConfigurationWidget : Gtk.Bin, IMonoMacProjectConfigurationViewBackend
	{
		/// <summary>
		/// Preview shown to the right of the form. It receives the wizard page in
		/// LoadWizardPageInfo so it can draw the labels the page reports.
		/// </summary>
		DeviceLargeBackgroundImageView backgroundImageView;
		/// <summary>
		/// Null until the WizardPage setter runs. Every change handler below reads or writes it
		/// without a null check, so the page has to be assigned before the controls are edited.
		/// </summary>
		MonoMacProjectTemplateWizardPage wizardPage;
		Xwt.Drawing.Image backgroundImage;
		/// <summary>
		/// The three tooltips are kept in fields so Dispose can release them.
		/// </summary>
		EventBoxTooltip organizationTooltip;
		EventBoxTooltip assemblyNameTooltip;
		EventBoxTooltip nsdocumentTooltip;
		/// <summary>
		/// The widgets below are all created and placed in Build, which lists the table row each
		/// one occupies.
		/// </summary>
		Gtk.HBox mainHBox;
		Gtk.EventBox leftBorderEventBox;
		Gtk.VBox configurationVBox;
		Gtk.EventBox configurationTopEventBox;
		Gtk.EventBox configurationTableEventBox;
		Gtk.Table configurationTable;
		Gtk.Label appNameLabel;
		Gtk.Entry appNameTextBox;
		Gtk.HBox assemblyNameCheckBoxesHBox;
		Gtk.CheckButton assemblyNameCheckButton;
		Gtk.EventBox assemblyNameInfoEventBox;
		Gtk.Label assemblyNameLabel;
		Gtk.DrawingArea assemblyNameSeparator;
		Gtk.Entry assemblyNameTextBox;
		Gtk.Label generatedIdentifierLabel;
		Gtk.Label identifierLabel;
		Gtk.HBox nsdocumentCheckBoxesHBox;
		Gtk.CheckButton nsdocumentCheckButton;
		Gtk.EventBox nsdocumentInfoEventBox;
		Gtk.Label nsdocumentLabel;
		Gtk.DrawingArea nsdocumentSeparator;
		Gtk.Entry nsdocumentTextBox;
		Gtk.EventBox organizationInfoEventBox;
		Gtk.Label organizationLabel;
		Gtk.Entry organizationTextBox;
		Gtk.Label paddingLabel;
		Gtk.HBox targetHBox;
		Gtk.ComboBox targetComboBox;
		Gtk.Label targetInfoLabel;
		Gtk.Label targetLabel;
		Gtk.DrawingArea targetSeparator;
		Gtk.EventBox configurationBottomEventBox;
		Gtk.EventBox deviceLargeImageEventBox;
		Gtk.VBox deviceLargeImageVBox;
		/// <summary>
		/// Shared background colour for the left border, the form, the preview box and the
		/// info-icon boxes, so they paint as one surface. It is a field initialised before the
		/// constructor body runs because CreateTooltip reads it as well.
		/// </summary>
		Gdk.Color backgroundColor = NewProjectDialog.ProjectConfigurationLeftHandBackgroundColor.ToGdkColor ();

		/// <summary>
		/// Build runs first because every statement after it dereferences the fields Build assigns.
		/// </summary>
		public GtkMonoMacProjectConfigurationWidget ()
		{
			this.Build ();

			// -1 clears the fixed 440-pixel width that Build gives the form column, so the
			// column's width comes from its contents instead, such as the 132-pixel padding label
			// and the entries.
			configurationVBox.WidthRequest = -1;
			
			// Kept in a field so Dispose can release it.
			backgroundImage = Xwt.Drawing.Image.FromResource ("preview-macos-background.png");
			// An alignment of 1,1 pins the picture to the bottom-right corner of the preview area.
			// DrawText relies on this when it works out where the labels go.
			backgroundImageView = new DeviceLargeBackgroundImageView {
				Xalign = 1,
				Yalign = 1,
				Image = backgroundImage,
				MenuImage = Xwt.Drawing.Image.FromResource ("preview-macos-menu.png")
			};
			
			// The preview is decorative, so screen readers skip it.
			backgroundImageView.Accessible.SetShouldIgnore (true);
			deviceLargeImageVBox.PackStart (backgroundImageView, true, true, 0);
			// This call has to come after Build because it fills the empty info event boxes that
			// Build creates.
			AddInfoImagesAndTooltips ();
			
			// Each separator is a 1-pixel DrawingArea, so its background colour is the only thing
			// that makes the line visible.
			Gdk.Color separatorColor = NewProjectDialog.ProjectConfigurationSeparatorColor.ToGdkColor ();
			nsdocumentSeparator.ModifyBg (Gtk.StateType.Normal, separatorColor);
			assemblyNameSeparator.ModifyBg (Gtk.StateType.Normal, separatorColor);
			targetSeparator.ModifyBg (Gtk.StateType.Normal, separatorColor);
			
			leftBorderEventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			configurationTopEventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			configurationTableEventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			configurationBottomEventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			deviceLargeImageEventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			
			// Handlers are attached only after Build has set the checkboxes to active. Build's
			// settings therefore never reach a page that is still null.
			appNameTextBox.TextInserted += AppNameTextInserted;
			appNameTextBox.Changed += new EventHandler (AppNameTextBoxChanged);
			organizationTextBox.Changed += new EventHandler (OrganizationTextBoxChanged);
			assemblyNameCheckButton.Clicked += new EventHandler (AssemblyNameButtonClicked);
			assemblyNameTextBox.Changed += new EventHandler (AssemblyNameTextBoxChanged);
			nsdocumentCheckButton.Clicked += NSDocumentButtonClicked;
			nsdocumentTextBox.Changed += new EventHandler (NSDocumentTextBoxChanged);
			targetComboBox.Changed += new EventHandler (TargetComboBoxChanged);
			
			// Pressing Enter in any entry activates the window's default widget.
			appNameTextBox.ActivatesDefault = true;
			organizationTextBox.ActivatesDefault = true;
			assemblyNameTextBox.ActivatesDefault = true;
			nsdocumentTextBox.ActivatesDefault = true;
			
			// A pasted multi-line text is cut down to its first line.
			appNameTextBox.TruncateMultiline = true;
			organizationTextBox.TruncateMultiline = true;
			assemblyNameTextBox.TruncateMultiline = true;
			nsdocumentTextBox.TruncateMultiline = true;
			
			// The identifier label is display-only and shown greyed out. The two optional entries
			// start disabled even though Build makes their checkboxes active; LoadWizardPageInfo
			// then resyncs each entry with its checkbox.
			generatedIdentifierLabel.Sensitive = false;
			assemblyNameTextBox.Sensitive = false;
			nsdocumentTextBox.Sensitive = false;
			
			// Each label and its control are linked both ways: the label is title for the control,
			// and the control names the label as its title element, so a screen reader announces
			// them together. The Name strings identify the elements and are never displayed.
			appNameLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.AppNameLabel";
			appNameLabel.Accessible.SetTitleFor (new Atk.Object [] { appNameTextBox.Accessible });
			appNameTextBox.Accessible.Name = "GtkMacProjectConfigurationWidget.AppNameTextBox";
			appNameTextBox.Accessible.SetTitle (GettextCatalog.GetString ("App Name"));
			appNameTextBox.Accessible.Description = GettextCatalog.GetString ("Enter the name of the app");
			appNameTextBox.Accessible.SetTitleUIElement (appNameLabel.Accessible);
			
			organizationLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.OrganizationNameLabel";
			organizationLabel.Accessible.SetTitleFor (new Atk.Object [] { organizationTextBox.Accessible });
			organizationTextBox.Accessible.Name = "GtkMacProjectConfigurationWidget.OrganizationTextBox";
			organizationTextBox.Accessible.SetTitle (GettextCatalog.GetString ("Organization Identifier"));
			organizationTextBox.Accessible.Description = GettextCatalog.GetString ("Enter the organisation identifier for this app");
			organizationTextBox.Accessible.SetTitleUIElement (organizationLabel.Accessible);
			
			identifierLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.IdentifierLabel";
			identifierLabel.Accessible.SetTitleFor (new Atk.Object [] { generatedIdentifierLabel.Accessible });
			generatedIdentifierLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.generatedIdentifierLabel";
			generatedIdentifierLabel.Accessible.Description = GettextCatalog.GetString ("The generated bundle identifier for this app");
			generatedIdentifierLabel.Accessible.SetTitleUIElement (identifierLabel.Accessible);
			
			assemblyNameLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.DockNameLabel";
			// The dock label titles both the checkbox and the entry. The checkbox is also linked
			// to the entry whose enabled state it controls.
			assemblyNameLabel.Accessible.SetTitleFor (new Atk.Object [] { assemblyNameCheckButton.Accessible, assemblyNameTextBox.Accessible });
			assemblyNameCheckButton.Accessible.Name = "GtkMacProjectConfigurationWidget.DockNameCheckButton";
			assemblyNameCheckButton.Accessible.Description = GettextCatalog.GetString ("Select whether to use a different app name in the Dock");
			assemblyNameCheckButton.Accessible.AddLinkedUIElement (assemblyNameTextBox.Accessible);
			assemblyNameCheckButton.Accessible.SetTitleUIElement (assemblyNameLabel.Accessible);
			assemblyNameTextBox.Accessible.Name = "GtkMacProjectConfigurationWidget.DockNameTextBox";
			assemblyNameTextBox.Accessible.Description = GettextCatalog.GetString ("Enter the app name that will appear in the Dock");
			assemblyNameTextBox.Accessible.SetTitle ("App Dock Name");
			assemblyNameTextBox.Accessible.SetTitleUIElement (assemblyNameLabel.Accessible);
			
			nsdocumentLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.DocumentLabel";
			// Same pattern as the dock-name row: one label titles both the checkbox and the
			// extension entry it enables.
			nsdocumentLabel.Accessible.SetTitleFor (new Atk.Object [] { nsdocumentCheckButton.Accessible, nsdocumentTextBox.Accessible });
			nsdocumentCheckButton.Accessible.Name = "GtkMacProjectConfigurationWidget.DocumentCheckBox";
			nsdocumentCheckButton.Accessible.Description = GettextCatalog.GetString ("Select whether the app should use NSDocument");
			nsdocumentCheckButton.Accessible.AddLinkedUIElement (nsdocumentTextBox.Accessible);
			nsdocumentCheckButton.Accessible.SetTitleUIElement (nsdocumentLabel.Accessible);
			nsdocumentTextBox.Accessible.Name = "GtkMacProjectConfigurationWidget.DocumentTextBox";
			nsdocumentTextBox.Accessible.Description = GettextCatalog.GetString ("Enter the file extension for your app's documents");
			nsdocumentTextBox.Accessible.SetTitleUIElement (nsdocumentLabel.Accessible);
			
			targetLabel.Accessible.Name = "GtkMacProjectConfigurationWidget.TargetLabel";
			targetLabel.Accessible.SetTitleFor (new Atk.Object [] { targetComboBox.Accessible });
			targetComboBox.Accessible.Name = "GtkMacProjectConfigurationWidget.TargetComboBox";
			targetComboBox.Accessible.SetTitle (GettextCatalog.GetString ("Target"));
			targetComboBox.Accessible.Description = GettextCatalog.GetString ("Select the minimum macOS version you want to support");
			targetComboBox.Accessible.SetTitleUIElement (targetLabel.Accessible);
		}

		/// <summary>
		/// Fills the three info event boxes that Build leaves empty with help icons and tooltip
		/// texts. Called once, from the constructor.
		/// </summary>
		void AddInfoImagesAndTooltips ()
		{
			organizationTooltip = CreateTooltip (organizationInfoEventBox, GettextCatalog.GetString ("This is the organization identifier that will be used to generate the unique bundle identifier for your app. The identifier is typically of the form 'com.companyname.productname'."));
			assemblyNameTooltip = CreateTooltip (assemblyNameInfoEventBox, GettextCatalog.GetString ("This changes the assembly name of the app. OS X identifies the dock item by using the assembly name."));
			nsdocumentTooltip = CreateTooltip (nsdocumentInfoEventBox, GettextCatalog.GetString ("In OS X, a Cocoa subsystem called the document architecture provides support for apps that manage documents, which are containers for user data that can be stored in files locally and in iCloud."));
		}

		/// <summary>
		/// Turns an empty event box into a help icon with a tooltip and returns the tooltip object,
		/// which the caller stores so it can be disposed.
		/// </summary>
		EventBoxTooltip CreateTooltip (Gtk.EventBox eventBox, string tooltipText)
		{
			Xwt.Drawing.Image icon = ImageService.GetIcon ("md-help", Gtk.IconSize.Menu);
			// The box's background matches the form so the icon sits on the same surface.
			eventBox.ModifyBg (Gtk.StateType.Normal, backgroundColor);
			var imageView = new ImageView (icon);
			// The icon is hidden from accessibility. The event box itself carries the name and
			// help text set below.
			imageView.Accessible.SetShouldIgnore (true);
			eventBox.Add (imageView);
			// ShowAll is needed because Build has already shown its tree before this icon is
			// added; without it the new image would stay hidden.
			eventBox.ShowAll ();
			eventBox.SetCommonAccessibilityAttributes("Information", GettextCatalog.GetString ("Information"), tooltipText);
			// Information severity is applied to the tooltip.
			return new EventBoxTooltip (eventBox){ ToolTip = tooltipText, Severity = TaskSeverity.Information };
		}

		/// <summary>
		/// Assigning the page is what loads the form. Values flow from the page into the controls,
		/// then the document rows are dropped if the page has no NSDocument support. A later
		/// assignment runs both steps again.
		/// </summary>
		public MonoMacProjectTemplateWizardPage WizardPage {
			get { return wizardPage; }
			set { 
				wizardPage = value;
				// Loading runs first, while the document controls are still in the table, because
				// RemoveUnsupportedNSDocumentWidgets disposes them.
				LoadWizardPageInfo ();
				RemoveUnsupportedNSDocumentWidgets ();
			}
		}

		/// <summary>
		/// Copies the page's state into the controls. Each assignment can raise a control's change
		/// event, and those handlers write the same value back to the page and refresh the
		/// identifier label. The app name entry is not filled from the page here.
		/// </summary>
		void LoadWizardPageInfo ()
		{
			backgroundImageView.WizardPage = wizardPage;
			// This raises OrganizationTextBoxChanged whenever the text actually changes. That
			// handler stores the value back and shows the page's Identifier in the label.
			organizationTextBox.Text = wizardPage.OrganizationIdentifier;
			// Setting Active fires Clicked only when the value actually changes. Build starts
			// these checkboxes as active, so a true value from the page fires nothing: the text
			// boxes are made to follow their checkbox here.
			assemblyNameCheckButton.Active = wizardPage.IsAssemblyNameChecked;
			// Same rule as the checkbox above: a change fires NSDocumentButtonClicked, which
			// stores the flag again.
			nsdocumentCheckButton.Active = wizardPage.IsNSDocumentChecked;
			// These two lines cover the case where no Clicked fired, so each entry's enabled state
			// still matches its checkbox.
			assemblyNameTextBox.Sensitive = assemblyNameCheckButton.Active;
			nsdocumentTextBox.Sensitive = nsdocumentCheckButton.Active;
			// Set after the checkbox, so the extension is written back to the page through
			// NSDocumentTextBoxChanged whether or not the entry is enabled.
			nsdocumentTextBox.Text = wizardPage.NSDocumentExtensionName;
			LoadTargets ();
		}

		/// <summary>
		/// Appends each target name the page reports, in order, to whatever the combo already
		/// holds, then selects the page's index. Setting Active raises Changed, so
		/// TargetComboBoxChanged writes the index back. An index of -1 leaves nothing selected.
		/// </summary>
		void LoadTargets ()
		{
			foreach (string target in wizardPage.GetTargets ()) {
				targetComboBox.AppendText (target);
			}
			targetComboBox.Active = wizardPage.SelectedTargetIndex;
		}

		/// <summary>
		/// Runs only for pages without NSDocument support. It removes the extension label, entry,
		/// info icon and checkbox row (rows 7 and 8) and the separator under them (row 9). The
		/// row-6 separator stays as the single divider above the target rows.
		/// </summary>
		void RemoveUnsupportedNSDocumentWidgets ()
		{
			if (!wizardPage.HasNSDocument) {
				RemoveWidget (nsdocumentLabel);
				RemoveWidget (targetSeparator);
				RemoveWidget (nsdocumentTextBox);
				RemoveWidget (nsdocumentInfoEventBox);
				RemoveWidget (nsdocumentCheckBoxesHBox);
			}
		}

		/// <summary>
		/// When an insertion contains a carriage return, every carriage return is stripped from the
		/// entry's whole text. Assigning Text raises Changed, which sends the resulting name to the
		/// page.
		/// </summary>
		void AppNameTextInserted (object o, Gtk.TextInsertedArgs args)
		{
			if (args.Text.IndexOf ('\r') >= 0) {
				var entry = (Gtk.Entry) o;
				entry.Text = entry.Text.Replace("\r", string.Empty);
			}
		}

		/// <summary>
		/// Pushes the app name to the page and shows the bundle identifier the page derives from
		/// it. While the dock-name entry is disabled, the assembly name follows the app name. The
		/// preview is redrawn so its labels update.
		/// </summary>
		void AppNameTextBoxChanged (object sender, EventArgs e)
		{
			wizardPage.AppName = appNameTextBox.Text;
			generatedIdentifierLabel.Text = wizardPage.Identifier;
			// Here the entry's Sensitive flag stands in for the dock-name checkbox;
			// AssemblyNameButtonClicked keeps the two equal.
			if (!assemblyNameTextBox.Sensitive) {
				wizardPage.AssemblyName = appNameTextBox.Text;
			}
			// A redraw is queued only once the widget is realized, since DrawText paints into the
			// widget's GdkWindow.
			if (IsRealized) {
				backgroundImageView.QueueDraw();
			}
		}

		/// <summary>
		/// Identifier is read back from the page after the organization changes; the label shows
		/// whatever the page returns.
		/// </summary>
		void OrganizationTextBoxChanged (object sender, EventArgs e)
		{
			wizardPage.OrganizationIdentifier = organizationTextBox.Text;
			generatedIdentifierLabel.Text = wizardPage.Identifier;
		}

		/// <summary>
		/// Stores the checkbox state and enables the dock-name entry to match, then refreshes the
		/// assembly name: checked uses the entry's text, unchecked falls back to the app name.
		/// </summary>
		void AssemblyNameButtonClicked (object sender, EventArgs e)
		{
			wizardPage.IsAssemblyNameChecked = assemblyNameCheckButton.Active;
			// This must come before the calls below, because AppNameTextBoxChanged copies the app
			// name into AssemblyName only while this entry is insensitive.
			assemblyNameTextBox.Sensitive = assemblyNameCheckButton.Active;
			if (assemblyNameCheckButton.Active) {
				// Null arguments are fine: neither handler reads its sender or its event args.
				AssemblyNameTextBoxChanged (null, null);
			} else {
				AppNameTextBoxChanged (null, null);
			}
		}

		/// <summary>
		/// Stores the dock-name text as the page's assembly name and redraws the preview once
		/// realized, so the dock label follows each keystroke.
		/// </summary>
		void AssemblyNameTextBoxChanged (object sender, EventArgs e)
		{
			wizardPage.AssemblyName = assemblyNameTextBox.Text;
			if (IsRealized) {
				backgroundImageView.QueueDraw();
			}
		}

		/// <summary>
		/// Unlike the dock-name toggle, this only stores the flag and enables the entry; the
		/// extension already in the entry stays in the page either way.
		/// </summary>
		void NSDocumentButtonClicked (object sender, EventArgs e)
		{
			wizardPage.IsNSDocumentChecked = nsdocumentCheckButton.Active;
			nsdocumentTextBox.Sensitive = nsdocumentCheckButton.Active;
		}

		void NSDocumentTextBoxChanged (object sender, EventArgs e)
		{
			wizardPage.NSDocumentExtensionName = nsdocumentTextBox.Text;
		}

		/// <summary>
		/// Active is the selected position in the list LoadTargets filled, or -1 when nothing is
		/// selected.
		/// </summary>
		void TargetComboBoxChanged (object sender, EventArgs e)
		{
			wizardPage.SelectedTargetIndex = targetComboBox.Active;
		}

		/// <summary>
		/// Forwards focus to the app name entry, so grabbing focus on this widget lands in the
		/// first field.
		/// </summary>
		protected override void OnFocusGrabbed ()
		{
			appNameTextBox.GrabFocus ();
		}

		/// <summary>
		/// Releases the preview background image and the three tooltips created in the constructor.
		/// </summary>
		public override void Dispose ()
		{
			Dispose (backgroundImage);
			Dispose (organizationTooltip);
			Dispose (assemblyNameTooltip);
			Dispose (nsdocumentTooltip);
		}		
			
		/// <summary>
		/// Null values are skipped, so Dispose does not throw for an image or tooltip that was
		/// never assigned.
		/// </summary>
		void Dispose (IDisposable disposable)
		{
			if (disposable != null) {
				disposable.Dispose ();
			}
		}
		
		/// <summary>
		/// Detaches a widget from configurationTable and disposes it; the widget must be a direct
		/// child of the table. The spacing of its top row is set to 0 first, so a row left empty
		/// adds no gap: removing the rows 7–9 widgets leaves those rows with no height and no
		/// spacing.
		/// </summary>
		void RemoveWidget (Gtk.Widget widget)
		{
			var tableChild = (Gtk.Table.TableChild) configurationTable [widget];
			configurationTable.SetRowSpacing (tableChild.TopAttach, 0);
			configurationTable.Remove (widget);
			widget.Dispose();
		}

		/// <summary>
		/// Creates and lays out the widget tree: a horizontal box holding a 30-pixel left border,
		/// the form column and the preview box. The form is a 12×3 table with labels in column 0,
		/// inputs in column 1 and 16-pixel info icons in column 2. Rows: 0 app name, 1
		/// organization, 2 bundle identifier, 3 separator, 4–5 dock checkbox and entry, 6
		/// separator, 7–8 document checkbox and extension entry, 9 separator, 10 target hint, 11
		/// target combo.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			Name = "MonoDevelop.MonoMac.Templating.GtkMonoMacProjectConfigurationWidget";

			mainHBox = new Gtk.HBox ();
			mainHBox.Name = "mainHBox";

			leftBorderEventBox = new Gtk.EventBox ();
			leftBorderEventBox.WidthRequest = 30;
			leftBorderEventBox.Name = "leftBorderEventBox";
			mainHBox.Add (leftBorderEventBox);
			var leftBorderChild = (Gtk.Box.BoxChild) mainHBox [leftBorderEventBox];
			leftBorderChild.Position = 0;
			leftBorderChild.Expand = false;

			configurationVBox = new Gtk.VBox ();
			configurationVBox.WidthRequest = 440;
			configurationVBox.Name = "configurationVBox";

			configurationTopEventBox = new Gtk.EventBox ();
			configurationTopEventBox.Name = "configurationTopEventBox";
			configurationVBox.Add (configurationTopEventBox);
			var configurationTopChild = (Gtk.Box.BoxChild) configurationVBox [configurationTopEventBox];
			configurationTopChild.Position = 0;

			configurationTableEventBox = new Gtk.EventBox ();
			configurationTableEventBox.Name = "configurationTableEventBox";

			// The table is not homogeneous, so each row and column sizes to its contents.
			// RowSpacing 7 separates the rows until RemoveWidget zeroes some of them.
			configurationTable = new Gtk.Table (12, 3, false);
			configurationTable.Name = "configurationTable";
			configurationTable.RowSpacing = 7;
			configurationTable.ColumnSpacing = 6;

			appNameLabel = new Gtk.Label ();
			appNameLabel.Name = "appNameLabel";
			appNameLabel.Xpad = 5;
			appNameLabel.Xalign = 1f;
			appNameLabel.LabelProp = GettextCatalog.GetString ("App Name:");
			appNameLabel.Justify = Gtk.Justification.Right;
			// No attach values are set, so the label takes the default cell: row 0, column 0.
			configurationTable.Add (appNameLabel);
			var appNameLabelChild = (Gtk.Table.TableChild) configurationTable [appNameLabel];
			appNameLabelChild.XOptions = Gtk.AttachOptions.Fill;
			appNameLabelChild.YOptions = Gtk.AttachOptions.Fill;

			appNameTextBox = new Gtk.Entry ();
			appNameTextBox.CanFocus = true;
			appNameTextBox.Name = "appNameTextBox";
			appNameTextBox.IsEditable = true;
			appNameTextBox.InvisibleChar = '●';
			configurationTable.Add (appNameTextBox);
			var appNameTextBoxChild = (Gtk.Table.TableChild) configurationTable [appNameTextBox];
			appNameTextBoxChild.LeftAttach = 1;
			appNameTextBoxChild.RightAttach = 2;
			appNameTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

			assemblyNameCheckBoxesHBox = new Gtk.HBox ();
			assemblyNameCheckBoxesHBox.Name = "assemblyNameCheckBoxesHBox";

			assemblyNameCheckButton = new Gtk.CheckButton ();
			assemblyNameCheckButton.CanFocus = true;
			assemblyNameCheckButton.Name = "assemblyNameCheckButton";
			assemblyNameCheckButton.Label = GettextCatalog.GetString ("Use a Different App Name in Dock");
			// Starts checked. This runs before any handler is attached, so the initial state never
			// reaches the page.
			assemblyNameCheckButton.Active = true;
			assemblyNameCheckButton.DrawIndicator = true;
			assemblyNameCheckButton.UseUnderline = true;
			assemblyNameCheckBoxesHBox.Add (assemblyNameCheckButton);
			var assemblyNameCheckButtonChild = (Gtk.Box.BoxChild) assemblyNameCheckBoxesHBox [assemblyNameCheckButton];
			assemblyNameCheckButtonChild.Position = 0;
			assemblyNameCheckButtonChild.Expand = false;
			configurationTable.Add (assemblyNameCheckBoxesHBox);
			var assemblyNameCheckBoxesChild = (Gtk.Table.TableChild) configurationTable [assemblyNameCheckBoxesHBox];
			assemblyNameCheckBoxesChild.TopAttach = 4;
			assemblyNameCheckBoxesChild.BottomAttach = 5;
			assemblyNameCheckBoxesChild.LeftAttach = 1;
			assemblyNameCheckBoxesChild.RightAttach = 2;
			assemblyNameCheckBoxesChild.XOptions = Gtk.AttachOptions.Fill;
			assemblyNameCheckBoxesChild.YOptions = Gtk.AttachOptions.Fill;

			assemblyNameInfoEventBox = new Gtk.EventBox ();
			assemblyNameInfoEventBox.WidthRequest = 16;
			assemblyNameInfoEventBox.HeightRequest = 16;
			assemblyNameInfoEventBox.Name = "assemblyNameInfoEventBox";
			// With VisibleWindow false the box still gets pointer events for its tooltip but
			// paints no background of its own.
			assemblyNameInfoEventBox.VisibleWindow = false;
			configurationTable.Add (assemblyNameInfoEventBox);
			var assemblyNameInfoChild = (Gtk.Table.TableChild) configurationTable [assemblyNameInfoEventBox];
			assemblyNameInfoChild.TopAttach = 4;
			assemblyNameInfoChild.BottomAttach = 5;
			assemblyNameInfoChild.LeftAttach = 2;
			assemblyNameInfoChild.RightAttach = 3;
			// Shrink keeps the icon cell at its requested 16×16 instead of stretching with the
			// row.
			assemblyNameInfoChild.XOptions = Gtk.AttachOptions.Shrink;
			assemblyNameInfoChild.YOptions = Gtk.AttachOptions.Shrink;

			assemblyNameLabel = new Gtk.Label ();
			assemblyNameLabel.Name = "assemblyNameLabel";
			assemblyNameLabel.Xpad = 5;
			assemblyNameLabel.Xalign = 1f;
			assemblyNameLabel.LabelProp = GettextCatalog.GetString ("Dock Item:");
			assemblyNameLabel.Justify = Gtk.Justification.Right;
			configurationTable.Add (assemblyNameLabel);
			var assemblyNameLabelChild = (Gtk.Table.TableChild) configurationTable [assemblyNameLabel];
			assemblyNameLabelChild.TopAttach = 4;
			assemblyNameLabelChild.BottomAttach = 5;
			assemblyNameLabelChild.XOptions = Gtk.AttachOptions.Fill;
			assemblyNameLabelChild.YOptions = Gtk.AttachOptions.Fill;

			// Separator: a DrawingArea 1 pixel high that spans all three columns (LeftAttach
			// defaults to 0), with 10 pixels of padding above and below. YOptions of 0 keeps it
			// from filling the row height.
			assemblyNameSeparator = new Gtk.DrawingArea ();
			assemblyNameSeparator.HeightRequest = 1;
			assemblyNameSeparator.Name = "assemblyNameSeparator";
			configurationTable.Add (assemblyNameSeparator);
			var assemblyNameSeparatorChild = (Gtk.Table.TableChild) configurationTable [assemblyNameSeparator];
			assemblyNameSeparatorChild.TopAttach = 3;
			assemblyNameSeparatorChild.BottomAttach = 4;
			assemblyNameSeparatorChild.RightAttach = 3;
			assemblyNameSeparatorChild.YPadding = 10;
			assemblyNameSeparatorChild.XOptions = Gtk.AttachOptions.Fill;
			assemblyNameSeparatorChild.YOptions = default (Gtk.AttachOptions);

			assemblyNameTextBox = new Gtk.Entry ();
			assemblyNameTextBox.CanFocus = true;
			assemblyNameTextBox.Name = "assemblyNameTextBox";
			assemblyNameTextBox.IsEditable = true;
			assemblyNameTextBox.InvisibleChar = '●';
			configurationTable.Add (assemblyNameTextBox);
			var assemblyNameTextBoxChild = (Gtk.Table.TableChild) configurationTable [assemblyNameTextBox];
			assemblyNameTextBoxChild.TopAttach = 5;
			assemblyNameTextBoxChild.BottomAttach = 6;
			assemblyNameTextBoxChild.LeftAttach = 1;
			assemblyNameTextBoxChild.RightAttach = 2;
			assemblyNameTextBoxChild.XOptions = Gtk.AttachOptions.Fill;
			assemblyNameTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

			generatedIdentifierLabel = new Gtk.Label ();
			generatedIdentifierLabel.HeightRequest = 27;
			generatedIdentifierLabel.Name = "generatedIdentifierLabel";
			generatedIdentifierLabel.Xpad = 5;
			generatedIdentifierLabel.Xalign = 0f;
			// Placeholder text, replaced by the page's Identifier once the app name or
			// organization changes.
			generatedIdentifierLabel.LabelProp = GettextCatalog.GetString ("com.companyname");
			// A long identifier is cut at the end with an ellipsis instead of widening the column.
			generatedIdentifierLabel.Ellipsize = EllipsizeMode.End;
			configurationTable.Add (generatedIdentifierLabel);
			var generatedIdentifierChild = (Gtk.Table.TableChild) configurationTable [generatedIdentifierLabel];
			generatedIdentifierChild.TopAttach = 2;
			generatedIdentifierChild.BottomAttach = 3;
			generatedIdentifierChild.LeftAttach = 1;
			generatedIdentifierChild.RightAttach = 2;
			generatedIdentifierChild.XOptions = Gtk.AttachOptions.Fill;
			generatedIdentifierChild.YOptions = Gtk.AttachOptions.Fill;

			identifierLabel = new Gtk.Label ();
			identifierLabel.Name = "identifierLabel";
			identifierLabel.Xpad = 5;
			identifierLabel.Xalign = 1f;
			identifierLabel.LabelProp = GettextCatalog.GetString ("Bundle Identifier:");
			identifierLabel.Justify = Gtk.Justification.Right;
			configurationTable.Add (identifierLabel);
			var identifierLabelChild = (Gtk.Table.TableChild) configurationTable [identifierLabel];
			identifierLabelChild.TopAttach = 2;
			identifierLabelChild.BottomAttach = 3;
			identifierLabelChild.XOptions = Gtk.AttachOptions.Fill;
			identifierLabelChild.YOptions = Gtk.AttachOptions.Fill;

			nsdocumentCheckBoxesHBox = new Gtk.HBox ();
			nsdocumentCheckBoxesHBox.Name = "nsdocumentCheckBoxesHBox";

			nsdocumentCheckButton = new Gtk.CheckButton ();
			nsdocumentCheckButton.CanFocus = true;
			nsdocumentCheckButton.Name = "nsdocumentCheckButton";
			nsdocumentCheckButton.Label = GettextCatalog.GetString ("Create Document-Based App");
			nsdocumentCheckButton.Active = true;
			nsdocumentCheckButton.DrawIndicator = true;
			nsdocumentCheckButton.UseUnderline = true;
			nsdocumentCheckBoxesHBox.Add (nsdocumentCheckButton);
			var nsdocumentCheckButtonChild = (Gtk.Box.BoxChild) nsdocumentCheckBoxesHBox [nsdocumentCheckButton];
			nsdocumentCheckButtonChild.Position = 0;
			nsdocumentCheckButtonChild.Expand = false;
			configurationTable.Add (nsdocumentCheckBoxesHBox);
			var nsdocumentCheckBoxesChild = (Gtk.Table.TableChild) configurationTable [nsdocumentCheckBoxesHBox];
			nsdocumentCheckBoxesChild.TopAttach = 7;
			nsdocumentCheckBoxesChild.BottomAttach = 8;
			nsdocumentCheckBoxesChild.LeftAttach = 1;
			nsdocumentCheckBoxesChild.RightAttach = 2;
			nsdocumentCheckBoxesChild.XOptions = Gtk.AttachOptions.Fill;
			nsdocumentCheckBoxesChild.YOptions = Gtk.AttachOptions.Fill;

			nsdocumentInfoEventBox = new Gtk.EventBox ();
			nsdocumentInfoEventBox.WidthRequest = 16;
			nsdocumentInfoEventBox.HeightRequest = 16;
			nsdocumentInfoEventBox.Name = "nsdocumentInfoEventBox";
			nsdocumentInfoEventBox.VisibleWindow = false;
			configurationTable.Add (nsdocumentInfoEventBox);
			var nsdocumentInfoChild = (Gtk.Table.TableChild) configurationTable [nsdocumentInfoEventBox];
			nsdocumentInfoChild.TopAttach = 7;
			nsdocumentInfoChild.BottomAttach = 8;
			nsdocumentInfoChild.LeftAttach = 2;
			nsdocumentInfoChild.RightAttach = 3;
			nsdocumentInfoChild.XOptions = Gtk.AttachOptions.Shrink;
			nsdocumentInfoChild.YOptions = Gtk.AttachOptions.Shrink;

			nsdocumentLabel = new Gtk.Label ();
			nsdocumentLabel.Name = "nsdocumentLabel";
			nsdocumentLabel.Xpad = 5;
			nsdocumentLabel.Xalign = 1f;
			nsdocumentLabel.LabelProp = GettextCatalog.GetString ("Extension:");
			nsdocumentLabel.Justify = Gtk.Justification.Right;
			configurationTable.Add (nsdocumentLabel);
			var nsdocumentLabelChild = (Gtk.Table.TableChild) configurationTable [nsdocumentLabel];
			nsdocumentLabelChild.TopAttach = 7;
			nsdocumentLabelChild.BottomAttach = 8;
			nsdocumentLabelChild.XOptions = Gtk.AttachOptions.Fill;
			nsdocumentLabelChild.YOptions = Gtk.AttachOptions.Fill;

			nsdocumentSeparator = new Gtk.DrawingArea ();
			nsdocumentSeparator.HeightRequest = 1;
			nsdocumentSeparator.Name = "nsdocumentSeparator";
			configurationTable.Add (nsdocumentSeparator);
			var nsdocumentSeparatorChild = (Gtk.Table.TableChild) configurationTable [nsdocumentSeparator];
			nsdocumentSeparatorChild.TopAttach = 6;
			nsdocumentSeparatorChild.BottomAttach = 7;
			nsdocumentSeparatorChild.RightAttach = 3;
			nsdocumentSeparatorChild.YPadding = 10;
			nsdocumentSeparatorChild.XOptions = Gtk.AttachOptions.Fill;
			nsdocumentSeparatorChild.YOptions = default (Gtk.AttachOptions);

			nsdocumentTextBox = new Gtk.Entry ();
			nsdocumentTextBox.CanFocus = true;
			nsdocumentTextBox.Name = "nsdocumentTextBox";
			nsdocumentTextBox.IsEditable = true;
			nsdocumentTextBox.InvisibleChar = '●';
			configurationTable.Add (nsdocumentTextBox);
			var nsdocumentTextBoxChild = (Gtk.Table.TableChild) configurationTable [nsdocumentTextBox];
			nsdocumentTextBoxChild.TopAttach = 8;
			nsdocumentTextBoxChild.BottomAttach = 9;
			nsdocumentTextBoxChild.LeftAttach = 1;
			nsdocumentTextBoxChild.RightAttach = 2;
			nsdocumentTextBoxChild.XOptions = Gtk.AttachOptions.Fill;
			nsdocumentTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

			organizationInfoEventBox = new Gtk.EventBox ();
			organizationInfoEventBox.WidthRequest = 16;
			organizationInfoEventBox.HeightRequest = 16;
			organizationInfoEventBox.Name = "organizationInfoEventBox";
			organizationInfoEventBox.VisibleWindow = false;
			configurationTable.Add (organizationInfoEventBox);
			var organizationInfoChild = (Gtk.Table.TableChild) configurationTable [organizationInfoEventBox];
			organizationInfoChild.TopAttach = 1;
			organizationInfoChild.BottomAttach = 2;
			organizationInfoChild.LeftAttach = 2;
			organizationInfoChild.RightAttach = 3;
			organizationInfoChild.XOptions = Gtk.AttachOptions.Shrink;
			organizationInfoChild.YOptions = Gtk.AttachOptions.Shrink;

			organizationLabel = new Gtk.Label ();
			organizationLabel.Name = "organizationLabel";
			organizationLabel.Xpad = 5;
			organizationLabel.Xalign = 1f;
			organizationLabel.LabelProp = GettextCatalog.GetString ("Organization Identifier:");
			organizationLabel.Justify = Gtk.Justification.Right;
			configurationTable.Add (organizationLabel);
			var organizationLabelChild = (Gtk.Table.TableChild) configurationTable [organizationLabel];
			organizationLabelChild.TopAttach = 1;
			organizationLabelChild.BottomAttach = 2;
			organizationLabelChild.XOptions = Gtk.AttachOptions.Fill;
			organizationLabelChild.YOptions = Gtk.AttachOptions.Fill;

			organizationTextBox = new Gtk.Entry ();
			organizationTextBox.CanFocus = true;
			organizationTextBox.Name = "organizationTextBox";
			organizationTextBox.IsEditable = true;
			organizationTextBox.InvisibleChar = '●';
			configurationTable.Add (organizationTextBox);
			var organizationTextBoxChild = (Gtk.Table.TableChild) configurationTable [organizationTextBox];
			organizationTextBoxChild.TopAttach = 1;
			organizationTextBoxChild.BottomAttach = 2;
			organizationTextBoxChild.LeftAttach = 1;
			organizationTextBoxChild.RightAttach = 2;
			organizationTextBoxChild.XOptions = Gtk.AttachOptions.Fill;
			organizationTextBoxChild.YOptions = Gtk.AttachOptions.Fill;

			// Invisible spacer in row 0, column 0, sharing its cell with appNameLabel. Its
			// 132-pixel width sets the minimum width of the label column for every row.
			paddingLabel = new Gtk.Label ();
			paddingLabel.WidthRequest = 132;
			paddingLabel.Name = "paddingLabel";
			configurationTable.Add (paddingLabel);
			var paddingLabelChild = (Gtk.Table.TableChild) configurationTable [paddingLabel];
			paddingLabelChild.XOptions = Gtk.AttachOptions.Fill;
			paddingLabelChild.YOptions = Gtk.AttachOptions.Fill;

			targetHBox = new Gtk.HBox ();
			targetHBox.Name = "targetHBox";
			// Homogeneous packing gives every child of the box the same width.
			targetHBox.Homogeneous = true;

			// A text combo box, so LoadTargets can add plain strings with AppendText.
			targetComboBox = Gtk.ComboBox.NewText ();
			targetComboBox.Name = "targetComboBox";
			targetHBox.Add (targetComboBox);
			var targetComboBoxChild = (Gtk.Box.BoxChild) targetHBox [targetComboBox];
			targetComboBoxChild.Position = 0;
			configurationTable.Add (targetHBox);
			var targetHBoxChild = (Gtk.Table.TableChild) configurationTable [targetHBox];
			targetHBoxChild.TopAttach = 11;
			targetHBoxChild.BottomAttach = 12;
			targetHBoxChild.LeftAttach = 1;
			targetHBoxChild.RightAttach = 2;
			targetHBoxChild.XOptions = Gtk.AttachOptions.Fill;
			targetHBoxChild.YOptions = Gtk.AttachOptions.Fill;

			targetInfoLabel = new Gtk.Label ();
			// With Wrap on, the 265-pixel width request lets the hint break onto several lines.
			targetInfoLabel.WidthRequest = 265;
			targetInfoLabel.Name = "targetInfoLabel";
			targetInfoLabel.Xalign = 0f;
			targetInfoLabel.LabelProp = GettextCatalog.GetString ("Select the minimum Mac version you want to support.");
			targetInfoLabel.Wrap = true;
			configurationTable.Add (targetInfoLabel);
			var targetInfoLabelChild = (Gtk.Table.TableChild) configurationTable [targetInfoLabel];
			targetInfoLabelChild.TopAttach = 10;
			targetInfoLabelChild.BottomAttach = 11;
			targetInfoLabelChild.LeftAttach = 1;
			targetInfoLabelChild.RightAttach = 2;
			targetInfoLabelChild.XOptions = Gtk.AttachOptions.Fill;
			targetInfoLabelChild.YOptions = Gtk.AttachOptions.Fill;

			targetLabel = new Gtk.Label ();
			targetLabel.Name = "targetLabel";
			targetLabel.Xpad = 5;
			targetLabel.Xalign = 1f;
			targetLabel.LabelProp = GettextCatalog.GetString ("Target:");
			targetLabel.Justify = Gtk.Justification.Right;
			configurationTable.Add (targetLabel);
			var targetLabelChild = (Gtk.Table.TableChild) configurationTable [targetLabel];
			targetLabelChild.TopAttach = 11;
			targetLabelChild.BottomAttach = 12;
			targetLabelChild.XOptions = Gtk.AttachOptions.Fill;
			targetLabelChild.YOptions = Gtk.AttachOptions.Fill;

			targetSeparator = new Gtk.DrawingArea ();
			targetSeparator.HeightRequest = 1;
			targetSeparator.Name = "targetSeparator";
			configurationTable.Add (targetSeparator);
			var targetSeparatorChild = (Gtk.Table.TableChild) configurationTable [targetSeparator];
			targetSeparatorChild.TopAttach = 9;
			targetSeparatorChild.BottomAttach = 10;
			targetSeparatorChild.RightAttach = 3;
			targetSeparatorChild.YPadding = 10;
			targetSeparatorChild.XOptions = Gtk.AttachOptions.Fill;
			targetSeparatorChild.YOptions = default (Gtk.AttachOptions);

			// The table is neither expanded nor filled inside the column, so it keeps its natural
			// size between the top and bottom event boxes.
			configurationTableEventBox.Add (configurationTable);
			configurationVBox.Add (configurationTableEventBox);
			var configurationTableChild = (Gtk.Box.BoxChild) configurationVBox [configurationTableEventBox];
			configurationTableChild.Position = 1;
			configurationTableChild.Expand = false;
			configurationTableChild.Fill = false;

			configurationBottomEventBox = new Gtk.EventBox ();
			configurationBottomEventBox.Name = "configurationBottomEventBox";
			configurationVBox.Add (configurationBottomEventBox);
			var configurationBottomChild = (Gtk.Box.BoxChild) configurationVBox [configurationBottomEventBox];
			configurationBottomChild.Position = 2;

			mainHBox.Add (configurationVBox);
			var configurationVBoxChild = (Gtk.Box.BoxChild) mainHBox [configurationVBox];
			configurationVBoxChild.Position = 1;
			configurationVBoxChild.Expand = false;
			configurationVBoxChild.Fill = false;

			deviceLargeImageEventBox = new Gtk.EventBox ();
			deviceLargeImageEventBox.Name = "deviceLargeImageEventBox";
			deviceLargeImageVBox = new Gtk.VBox ();
			deviceLargeImageVBox.Name = "deviceLargeImageVBox";
			deviceLargeImageEventBox.Add (deviceLargeImageVBox);
			mainHBox.Add (deviceLargeImageEventBox);
			var deviceLargeImageChild = (Gtk.Box.BoxChild) mainHBox [deviceLargeImageEventBox];
			// The preview box is added with default packing, so it takes the space left beside the
			// form column.
			deviceLargeImageChild.Position = 2;

			// ShowAll makes every child visible, then Hide keeps this Bin itself hidden until its
			// owner shows it.
			Add (mainHBox);
			if (Child != null) {
				Child.ShowAll ();
			}
			Hide ();
		}

		/// <summary>
		/// Preview picture that also paints the page's app-icon label, a menu image and the dock
		/// name over itself. Each item is placed relative to the picture's position inside the
		/// allocation.
		/// </summary>
		class DeviceLargeBackgroundImageView : ImageView
		{
			public MonoMacProjectTemplateWizardPage WizardPage { get; set; }

			public Xwt.Drawing.Image MenuImage { get; set; }

			/// <summary>
			/// The base draws the background first so the text lands on top of it. With no image or
			/// no page there is nothing to place, and only the base drawing happens.
			/// </summary>
			protected override bool OnExposeEvent (Gdk.EventExpose evnt)
			{
				bool result = base.OnExposeEvent (evnt);
				if (Image != null && WizardPage != null) {
					DrawText ();
				}
				return result;
			}

			/// <summary>
			/// Draws three items at fixed pixel positions inside the background picture, each
			/// shifted by the picture's offset within the allocation.
			/// </summary>
			void DrawText ()
			{
				// The first layout's GetSize fills w and h, and the menu-image block below reuses
				// w, so both are declared outside the using blocks.
				int w, h;
				// Both offsets are the full spare size, since the image is aligned to the bottom
				// right corner (Xalign = Yalign = 1): allocation 500 high and image 400 high gives
				// 100, and 600 wide and 450 wide gives 150.
				int offsetHeight = Allocation.Height - (int) Image.Height;
				int offsetWidth = Allocation.Width - (int) Image.Width;
				
				// The app-icon label is black Helvetica Neue Bold 14. letter_spacing is given in
				// 1/1024 of a point, so 430 is about 0.42 point. Its measured width w, in Pango
				// units, is kept for placing the menu image.
				using (var layout = new Pango.Layout (PangoContext)) {
					layout.SetMarkup ($"<span font='Helvetica Neue Bold 14' foreground='#000000' letter_spacing='430'>{WizardPage.GetAppIconLabel ()}</span>");
					layout.GetSize (out w, out h);
					int x = Allocation.X + 127 + offsetWidth;
					int y = Allocation.Y + 88 + offsetHeight;
					GdkWindow.DrawLayout (Style.TextGC (Gtk.StateType.Normal), x, y, layout);
				}

				using (Xwt.Drawing.Context context = MonoDevelop.Components.GtkUtil.CreateXwtContext (this)) {
					// The menu image goes 138 pixels past the label's width. w is in Pango units,
					// 1024 per pixel, so w = 61440 gives 60 and x = 198 + offsetWidth.
					int x = (int)(w / Pango.Scale.PangoScale) + 138 + offsetWidth;
					int y = Allocation.Y + 85 + offsetHeight;
					context.DrawImage (MenuImage, new Xwt.Point (x, y), 1);
				}

				// The dock name is white, centred in a 130-pixel box and ellipsized in the middle,
				// so a long name keeps both its start and its end.
				using (var layout = new Pango.Layout (PangoContext)) {
					layout.Alignment = Pango.Alignment.Center;
					layout.Ellipsize = EllipsizeMode.Middle;
					// The layout width is in Pango units: 130 × 1024 = 133120.
					layout.Width = (int)(130 * Scale.PangoScale);
					// The label text comes from the page each time the preview is drawn, so it
					// reflects the latest AssemblyName written by the handlers.
					layout.SetMarkup ($"<span font='Helvetica Neue Bold 14' foreground='#FFFFFF' letter_spacing='430' weight='normal'>{WizardPage.GetAssemblyNameLabel ()}</span>");
					int x = Allocation.X + 157 + offsetWidth;
					int y = Allocation.Y + 324 + offsetHeight;
					GdkWindow.DrawLayout (Style.TextGC (Gtk.StateType.Normal), x, y, layout);
				}
			}
		}
	}
}
