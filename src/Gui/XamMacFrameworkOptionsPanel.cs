/*
 * Provides the project options panel for choosing the Xamarin.Mac target framework, with a widget
 * chosen by the project's flavor. CreatePanelWidget builds and keeps that widget. ApplyChanges
 * later has the widget store its choice, then sets linking to None in the configurations when a
 * XamMac2ProjectFlavor project targets a framework other than the default. The shared widget base
 * supplies the Modern and Full framework options and their tooltips.
 */
using System.Linq;

using Gtk;

using MonoDevelop.Components;
using MonoDevelop.Ide.Gui.Dialogs;
using MonoDevelop.MacDev.Gui;
using MonoDevelop.Projects;

using Xamarin.MacDev;

using MonoDevelop.Core;

namespace MonoDevelop.MonoMac.Gui
{
	class XamMacFrameworkOptionsPanel : ItemOptionsPanel
	{
		XamMacFrameworkOptionsWidgetBase widget;

		public override Control CreatePanelWidget ()
		{
			// When the SDK lacks the full profile no panel is shown, and widget stays null so
			// ApplyChanges returns at once.
			if (!MacOSXSdks.XamMac.SupportsFullProfile)
				return null;
			// Projects with the XamMacProjectFlavorBase flavor get the general widget, and any
			// other project is handled as a binding project.
			if (ConfiguredProject.HasFlavor<XamMacProjectFlavorBase> ()) {
				widget = new XamMacFrameworkOptionsWidget (ConfiguredProject.GetFlavor<XamMacProjectFlavorBase> ());
			} else {
				widget = new XamMacBindingProjectFrameworkOptionsWidget (ConfiguredProject.GetFlavor<XamMac2BindingProjectFlavor> ());
			}

			return widget;
		}

		public override void ApplyChanges ()
		{
			if (widget == null)
				return;

			widget.Store ();

			var flavor = ConfiguredProject.GetFlavor<XamMac2ProjectFlavor> ();
			// Only a XamMac2ProjectFlavor project on a non-default target framework gets LinkMode
			// None on each MonoMacProjectConfiguration; otherwise link settings are left as they
			// are.
			if (flavor != null && flavor.Project.TargetFramework.Id != XamMac2ProjectFlavor.DefaultTargetFramework) {
				foreach (var cfg in ItemConfigurations.OfType<MonoMacProjectConfiguration> ())
					cfg.LinkMode = MonoMacLinkMode.None;
			}
		}
	}

	abstract class XamMacFrameworkOptionsWidgetBase : RootOptionGroup
	{
		internal RadioButton modernFxRadio;
		internal HBox fullFxHBox;

		internal Option ModernOption {
			get {
				return new Option {
					Widget = modernFxRadio,
					HorizontalAttachOptions = AttachOptions.Fill,
					TooltipKind = TooltipKind.Info,
					Tooltip = GettextCatalog.GetString ("The Xamarin.Mac Modern Framework is based on the same tuned .NET framework used by Xamarin.iOS and Xamarin.Android. This is a recommended framework." +
						"It provides smaller average binaries due to better linking behavior.")
				};
			}
		}

		internal Option FullOption {
			get {
				return new Option {
					Widget = fullFxHBox,
					HorizontalAttachOptions = AttachOptions.Fill,
					TooltipKind = TooltipKind.Info,
					Tooltip = GettextCatalog.GetString ("The Xamarin.Mac Full Framework is a subset of the desktop .NET framework that Xamarin considers the highest quality and supportable long term. " +
						"This allows you to consume standard desktop assemblies but produces larger application bundles." +
						"This is another recommended framework.")
				};
			}
		}

		/// <summary>
		/// Writes the widget's framework choice back to the project; ApplyChanges calls it before
		/// adjusting link modes.
		/// </summary>
		internal abstract void Store ();
	}
}
