using MonoDevelop.Components;
using MonoDevelop.Ide.Gui.Dialogs;

namespace MonoDevelop.MonoMac.Gui
{
	/// <summary>
	/// Options panel of a Mac project: the widget shows the values of the configuration being
	/// edited and writes them back to it on apply.
	/// </summary>
	class XamMacProjectPanel<T> : ItemOptionsPanel where T : Gtk.Widget, IXamMacProjectPanelWidget, new ()
	{
		/// <summary>
		/// Values offered by the extra-arguments entries: a label and the text inserted.
		/// </summary>
		public static readonly string[,] MenuOptions = {
			{ "Output Directory", "${TargetDir}" },
			{ "Project Directory", "${ProjectDir}" },
			{ "Solution Directory", "${SolutionDir}" },
			{ "App Bundle Directory", "${AppBundleDir}" },
		};

		T widget;

		public T Widget => widget;

		public override Control CreatePanelWidget ()
		{
			widget = new T ();
			widget.LoadProject (ConfiguredProject.GetFlavor<XamMacProjectFlavorBase> ());
			if (CurrentConfiguration is MonoMacProjectConfiguration config)
				widget.LoadPanelContents (config);
			widget.ShowAll ();
			return widget;
		}

		public override void ApplyChanges ()
		{
			if (CurrentConfiguration is MonoMacProjectConfiguration config)
				widget.StorePanelContents (config);
		}
	}
}
