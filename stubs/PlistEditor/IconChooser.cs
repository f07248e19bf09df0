// Stand-in for the IDE host's plist-editor icon picker: called members only, so the add-in's code can run.
using System;
using Gtk;
using MonoDevelop.Core;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// A button showing a preview image; clicking opens a file chooser and raises Changed with the
	/// picked file in SelectedFile.
	/// </summary>
	public class IconChooser : Button
	{
		readonly Image image = new Image ();

		public IconChooser ()
		{
			image.Show ();
			Add (image);
		}

		public string DialogTitle { get; set; }

		public Gdk.Size DisplaySize { get; set; }

		public FilePath SelectedFile { get; set; }

		public event EventHandler Changed;

		public void SetDisplayPixbuf (Gdk.Pixbuf pixbuf)
		{
			if (pixbuf != null && DisplaySize.Width > 0)
				pixbuf = pixbuf.ScaleSimple (DisplaySize.Width, DisplaySize.Height, Gdk.InterpType.Bilinear);
			image.Pixbuf = pixbuf;
		}

		protected override void OnClicked ()
		{
			using (var dialog = new FileChooserDialog (DialogTitle ?? "", Toplevel as Window, FileChooserAction.Open,
				Stock.Cancel, ResponseType.Cancel, Stock.Open, ResponseType.Accept)) {
				if (dialog.Run () == (int) ResponseType.Accept) {
					SelectedFile = dialog.Filename;
					Changed?.Invoke (this, EventArgs.Empty);
				}
				dialog.Destroy ();
			}
		}
	}
}
