// Stand-in for the IDE host's plist editor base widgets: called members only, so the add-in's code can run.
// BasePlistEditorWidget lives in MonoDevelop.MacDev because src/MacAppIconsWidget.cs names it with only
// that namespace imported.
using System;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev
{
	/// <summary>
	/// A vertical box that holds the plist being edited and lays out labelled rows.
	/// </summary>
	public class BasePlistEditorWidget : VBox
	{
		public BasePlistEditorWidget () : base (false, 6)
		{
			BorderWidth = 6;
		}

		public PDictionary PList { get; protected set; }

		/// <summary>
		/// Stacks the given rows in one group.
		/// </summary>
		protected Widget CreateGroup (params Widget[] rows)
		{
			var box = new VBox (false, 6);
			foreach (var row in rows) {
				if (row == null)
					continue;
				box.PackStart (row, false, true, 0);
			}
			box.Show ();
			return box;
		}

		/// <summary>
		/// A row with a right-aligned caption and the given widget.
		/// </summary>
		protected Widget CreateHBox (string label, Widget widget)
		{
			var caption = new Label (label) {
				Xalign = 1f,
				WidthRequest = 160,
			};
			caption.MnemonicWidget = widget;
			caption.Show ();

			var box = new HBox (false, 6);
			box.PackStart (caption, false, false, 0);
			box.PackStart (widget, false, true, 0);
			box.Show ();
			return box;
		}

		protected ComboBoxEntry CreateComboBoxEntry (int width)
		{
			var combo = new ComboBoxEntry (new string [0]) {
				WidthRequest = width,
			};
			combo.Show ();
			return combo;
		}
	}
}
