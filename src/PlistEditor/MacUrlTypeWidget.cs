/*
 * Adapts the URL-type editor for Mac projects by supplying an .icns-filtered icon entry and a
 * 72x72 preview chooser, and by handling picks in that chooser. The constructor runs the inherited
 * Build and Update, in that order. Picking an icon writes CFBundleURLIconFile while PlistChanged
 * is detached, so the write does not reach that listener, and the inherited IconEntry is kept in
 * step.
 */
using System;
using MonoDevelop.Core;
using MonoDevelop.Ide.Gui.Components;

using Gtk;

using Xamarin.MacDev.PropertyList;
using Xamarin.MacDev.PlistEditor;
using Xamarin.MacDev.Projects;

using PList = Xamarin.MacDev.PDictionary;
using PObject = Xamarin.MacDev.PObject;
using PString = Xamarin.MacDev.PString;
using PValueObject = Xamarin.MacDev.PValueObject<string>;

using PContainerEvent = Xamarin.MacDev.PObjectContainerEventArgs;
using PContainerAction = Xamarin.MacDev.PObjectContainerAction;

using MonoDevelop.MacDev.PlistEditor;

namespace MonoDevelop.MonoMac.PlistEditor {
	public sealed class MacUrlTypeWidget : UrlTypeWidget {
		IconChooser chooser;

		public MacUrlTypeWidget (MonoDevelop.Projects.Project project, PList plist) : 
			base (project, plist)
		{
			Build ();
			Update ();
		}

		/// <summary>
		/// Shows the image at path in the preview and records it as the chooser's selection; a null
		/// path clears the preview.
		/// </summary>
		protected override void SetIcon (FilePath path)
		{
			if (path.IsNotNull) {
				chooser.SetDisplayPixbuf (new Gdk.Pixbuf (path));
			} else {
				chooser.SetDisplayPixbuf (null);
			}
			
			chooser.SelectedFile = path;
		}

		protected override Widget CreateImageChooser ()
		{
			chooser = new IconChooser ();
			chooser.DialogTitle = GettextCatalog.GetString ("Select Icon");
			chooser.DisplaySize = new Gdk.Size (72, 72);
			chooser.Changed += IconChanged;
			chooser.Show ();

			var bin = new VBox ();
			bin.PackStart (chooser, false, true, 0);
			bin.Show ();
			
			return bin;
		}

		/// <summary>
		/// Keeps the inherited entry and only narrows its file dialog to .icns files.
		/// </summary>
		protected override ProjectFileEntry CreateIconEntry (Label label)
		{
			var entry = base.CreateIconEntry (label);
			entry.DefaultFilter = "*.icns";
			return entry;
		}

		/// <summary>
		/// Follows the same flow as the document-type icon chooser, but writes CFBundleURLIconFile
		/// and listens through Plist.Changed. If FindOrAddIconResource returns null, nothing
		/// changes, and the early return on success still re-attaches the listener in finally.
		/// </summary>
		void IconChanged (object sender, EventArgs e)
		{
			Plist.Changed -= PlistChanged;
			try {
				if (chooser.SelectedFile.IsNotNull) {
					var file = MacProject.FindOrAddIconResource (chooser.SelectedFile);
					
					if (file != null) {
						Plist.SetString ("CFBundleURLIconFile", MacProject.GetIconPlistName (file));
						IconEntry.SelectedFile = file.FilePath;
						return;
					}
				} else {
					IconEntry.SelectedFile = FilePath.Null;
					Plist.Remove ("CFBundleURLIconFile");
				}
			} finally {
				Plist.Changed += PlistChanged;
			}
		}
	}
}
