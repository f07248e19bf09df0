/*
 * Binds two combo entries in a deployment pane to an Info.plist dictionary: the minimum system
 * version and the main storyboard or nib file. Edits in either entry are written into the plist.
 * Changes to the plist are read back into the entries. Each direction detaches the opposite
 * handler while it writes, so an update is never echoed back to where it came from. The plist
 * subscription is removed when the widget is destroyed.
 */
using System;
using System.Linq;
using Gtk;
using MonoDevelop.Core;
using Xamarin.MacDev;
using MonoDevelop.MacDev;
using MonoDevelop.Projects;
using MonoDevelop.MacDev.PlistEditor;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacDeploymentInfoWidget : BaseDeploymentInfoWidget
	{
		ComboBoxEntry deploymentTarget, mainInterface;
		
		public XamMacProjectFlavorBase ProjectFlavor {
			get; private set;
		}
		
		public MacDeploymentInfoWidget (XamMacProjectFlavorBase flavor, PDictionary plist)
		{
			ProjectFlavor = flavor;
			PList = plist;
			
			// The entry must exist before PopulateDeploymentTargetCombo and UpdateDeploymentTarget
			// run, because both use the field.
			deploymentTarget = CreateComboBoxEntry (340);
			deploymentTarget.Name = "deploymentTargetComboBox";
			PopulateDeploymentTargetCombo ();
			// The entry's Changed handler is first attached here, so filling the combo above
			// cannot write to the plist. UpdateMainInterface does the same for the second entry.
			UpdateDeploymentTarget ();
			
			mainInterface = CreateComboBoxEntry (340);
			mainInterface.Name = "mainInterfaceComboBox";
			UpdateMainInterface ();
			
			plist.CollectionChanged += PlistCollectionChanged;
			
			var group = CreateGroup (
				ConfigureDeploymentTarget (deploymentTarget),
				ConfigureMainInterface (mainInterface, ProjectFlavor)
			);

			// Sets the initial error state and entry width from the stored value. A missing value
			// is treated as "", which counts as valid.
			CheckValidMinVersion (PList.GetMinimumSystemVersion () ?? "");
			
			var align = new Alignment (0.5f, 0.5f, 0.5f, 0.5f) { RightPadding = 186 };
			align.Child = group;
			
			align.Show ();
			PackStart (align, false, true, 0);
			Show ();
		}
		
		void PopulateDeploymentTargetCombo ()
		{
			// Walks the known versions from last to first and stops at the first one older than
			// Snow Leopard. With an ascending list, the combo gets the newest version first, down
			// to Snow Leopard.
			foreach (var ver in Enumerable.Reverse (MacOSXSdks.Native.KnownOSVersions)) {
				if (ver < MacOSXSdkVersion.SnowLeopard)
					return;
				
				deploymentTarget.AppendText (ver.ToString ());
			}
		}

		/// <summary>
		/// Empty text is valid, and so is text that MacOSXSdkVersion.TryParse accepts. Any other
		/// text shows the error and shrinks the entry from 340 to 316 so the icon fits. For
		/// example, "10.x" is invalid and "" is valid.
		/// </summary>
		bool CheckValidMinVersion (string text)
		{
			MacOSXSdkVersion version;
			bool valid = false;
			if (!String.IsNullOrEmpty (text) && !MacOSXSdkVersion.TryParse (text, out version)) {
				deploymentTarget.WidthRequest = 316;
				ShowError (true);
			} else {
				ShowError (false);
				// For GTK2, we need _both_ to fit the error icon, otherwise the layout gets ugly
				deploymentTarget.WidthRequest = 340;
				valid = true;
			}
			return valid;
		}

		void DeploymentTargetChanged (object sender, EventArgs e)
		{
			var text = deploymentTarget.Entry.Text;

			// Invalid text is never written, so the plist keeps its last valid version while the
			// user types.
			if (!CheckValidMinVersion (text))
				return;
			
			// Detached so this write does not come back through PlistCollectionChanged and reset
			// the entry being edited.
			PList.CollectionChanged -= PlistCollectionChanged;
			try {
				PList.SetMinimumSystemVersion (text);
			} finally {
				PList.CollectionChanged += PlistCollectionChanged;
			}
			
			// Force the project to regenerate the Info.plist, otherwise the build complains
			// that the <CFBundleVersion> entry does not follow the <major>.<minor>.<build> format.
			ProjectFlavor.Project.NotifyModified ("CompilerParameters");
		}
		
		void MainInterfaceChanged (object sender, EventArgs e)
		{
			PList.CollectionChanged -= PlistCollectionChanged;
			try {
				// The text is stored as typed, not as the resolved file name. For example, "Main"
				// resolving to Main.storyboard is stored under NSMainStoryboardFile, and any other
				// resolved file goes under NSMainNibFile.
				var file = GetInterfaceFile (mainInterface.Entry.Text, ProjectFlavor);
				if (!file.IsNullOrEmpty) {
					if (file.Extension == ".storyboard") {
						PList.SetOrChange ("NSMainStoryboardFile", "NSMainNibFile", mainInterface.Entry.Text);
					} else {
						PList.SetOrChange ("NSMainNibFile", "NSMainStoryboardFile", mainInterface.Entry.Text);
					}
				} else {
					// When the text resolves to no file, both keys are dropped, so neither entry
					// is left pointing at a missing interface.
					PList.Remove ("NSMainStoryboardFile");
					PList.Remove ("NSMainNibFile");
				}
			} finally {
				PList.CollectionChanged += PlistCollectionChanged;
			}
		}

		void PlistCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
			// A Clear event carries no single key, so it refreshes both entries.
			if (e.Key == "LSMinimumSystemVersion" || e.Action == PObjectContainerAction.Clear)
				UpdateDeploymentTarget ();
			
			if (e.Key == "NSMainStoryboardFile" || e.Key == "NSMainNibFile" || e.Action == PObjectContainerAction.Clear)
				UpdateMainInterface ();
		}
		
		void UpdateDeploymentTarget ()
		{
			// Detached so that loading the plist value does not run DeploymentTargetChanged and
			// write the same value straight back.
			deploymentTarget.Entry.Changed -= DeploymentTargetChanged;
			deploymentTarget.Entry.Text = PList.GetMinimumSystemVersion () ?? "";
			deploymentTarget.Entry.Changed += DeploymentTargetChanged;
		}
		
		void UpdateMainInterface ()
		{
			PString main;
			
			// The storyboard key wins when both keys are present. When neither is present, main
			// stays null and the entry is cleared.
			if (!PList.TryGetValue ("NSMainStoryboardFile", out main))
				PList.TryGetValue ("NSMainNibFile", out main);
			
			mainInterface.Entry.Changed -= MainInterfaceChanged;
			mainInterface.Entry.Text = main != null ? main.Value : string.Empty;
			mainInterface.Entry.Changed += MainInterfaceChanged;
		}
		
		protected override void OnDestroyed ()
		{
			// The plist can outlive this widget, so its handler is removed here so that later
			// plist edits no longer reach the destroyed entries.
			PList.CollectionChanged -= PlistCollectionChanged;
			
			base.OnDestroyed ();
		}
	}
}
