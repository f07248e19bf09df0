/*
 * Contract for a project panel widget that loads a project, then loads or stores one
 * configuration's settings.
 */
namespace MonoDevelop.MonoMac
{
	internal interface IXamMacProjectPanelWidget
	{
		void LoadProject (XamMacProjectFlavorBase project);

		void LoadPanelContents (MonoMacProjectConfiguration config);

		void StorePanelContents (MonoMacProjectConfiguration config);
	}
	}
