using Gtk;

using MonoDevelop.Core.Runtime;
using MonoDevelop.MacDev.Gui;
using MonoDevelop.Projects;

using MonoDevelop.Core;

namespace MonoDevelop.MonoMac.Gui
{
	/// <summary>
	/// The framework choice of a Xamarin.Mac app: Modern (the Xamarin.Mac target framework) or Full
	/// (UseXamMacFullFramework). The choice is also left in the project's extended properties, where
	/// the build panel of the same dialog reads it before the project is saved.
	/// </summary>
	class XamMacFrameworkOptionsWidget : XamMacFrameworkOptionsWidgetBase
	{
		readonly XamMacProjectFlavorBase flavor;

		public XamMacFrameworkOptionsWidget (XamMacProjectFlavorBase flavor)
		{
			this.flavor = flavor;
			AddRadios (this, (flavor as XamMac2ProjectFlavor)?.UseXamMacFullFramework ?? false);
		}

		internal static void AddRadios (XamMacFrameworkOptionsWidgetBase widget, bool full)
		{
			widget.modernFxRadio = new RadioButton (GettextCatalog.GetString ("Modern"));
			var fullFxRadio = new RadioButton (widget.modernFxRadio, GettextCatalog.GetString ("Full"));
			widget.fullFxHBox = new HBox (false, 6);
			widget.fullFxHBox.PackStart (fullFxRadio, false, false, 0);
			fullFxRadio.Active = full;
			widget.modernFxRadio.Active = !full;
			widget.Add (new SectionHeader (GettextCatalog.GetString ("Target Framework")), widget.ModernOption, widget.FullOption);
			widget.ShowAll ();
		}

		internal static void SetSelection (DotNetProject project, bool modern)
		{
			project.ExtendedProperties ["XamMacModernNowSelected"] = modern;
			project.ExtendedProperties ["XamMacFullNowSelected"] = !modern;
		}

		internal override void Store ()
		{
			var xm = flavor as XamMac2ProjectFlavor;
			if (xm == null)
				return;
			xm.UseXamMacFullFramework = !modernFxRadio.Active;
			xm.Project.TargetFramework = SystemAssemblyService.GetTargetFramework (XamMac2ProjectFlavor.DefaultTargetFramework);
			xm.UpdateAssemblyContext (xm.Project.TargetFramework);
			SetSelection (xm.Project, modernFxRadio.Active);
		}
	}

	/// <summary>The framework choice of a Xamarin.Mac binding: the Xamarin.Mac or the full 4.5 target framework.</summary>
	class XamMacBindingProjectFrameworkOptionsWidget : XamMacFrameworkOptionsWidgetBase
	{
		readonly XamMac2BindingProjectFlavor flavor;

		public XamMacBindingProjectFrameworkOptionsWidget (XamMac2BindingProjectFlavor flavor)
		{
			this.flavor = flavor;
			XamMacFrameworkOptionsWidget.AddRadios (this, flavor.UseXamMacFullFramework);
		}

		internal override void Store ()
		{
			flavor.UseXamMacFullFramework = !modernFxRadio.Active;
			flavor.Project.TargetFramework = modernFxRadio.Active
				? SystemAssemblyService.GetTargetFramework (XamMac2ProjectFlavor.DefaultTargetFramework)
				: XamMac2ProjectFlavor.XMProvided45Framework;
			XamMacFrameworkOptionsWidget.SetSelection (flavor.Project, modernFxRadio.Active);
		}
	}
}
