// Stand-in for the IDE host's plist string-list editor: called members only, so the add-in's code can run.
using System;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// Edits a plist array of strings: one entry per item with a remove button, and an add button.
	/// ValuePrefix is hidden from the entries and written back in front of each value.
	/// </summary>
	public class StringListWidget : VBox
	{
		PArray array;
		readonly VBox rows;

		public StringListWidget () : base (false, 4)
		{
			rows = new VBox (false, 4);
			rows.Show ();
			PackStart (rows, false, true, 0);

			var add = new Button ("Add");
			add.Clicked += (sender, e) => {
				if (array == null)
					return;
				array.Add (new PString (ValuePrefix ?? ""));
				Refresh ();
			};
			add.Show ();
			var addBox = new HBox (false, 0);
			addBox.PackStart (add, false, false, 0);
			addBox.Show ();
			PackEnd (addBox, false, false, 0);
		}

		public string ValuePrefix { get; set; }

		public void SetPListContainer (PArray container)
		{
			array = container;
			Refresh ();
		}

		string Strip (string value)
		{
			value = value ?? "";
			if (!string.IsNullOrEmpty (ValuePrefix) && value.StartsWith (ValuePrefix, StringComparison.Ordinal))
				return value.Substring (ValuePrefix.Length);
			return value;
		}

		void Refresh ()
		{
			foreach (var child in rows.Children) {
				rows.Remove (child);
				child.Destroy ();
			}

			if (array == null)
				return;

			for (int i = 0; i < array.Count; i++) {
				var index = i;
				var str = array [i] as PString;
				var entry = new Entry (Strip (str != null ? str.Value : ""));
				entry.Changed += (sender, e) => {
					if (index < array.Count)
						array [index] = new PString ((ValuePrefix ?? "") + entry.Text);
				};
				entry.Show ();

				var remove = new Button ("Remove");
				remove.Clicked += (sender, e) => {
					if (index < array.Count)
						array.Remove (array [index]);
					Refresh ();
				};
				remove.Show ();

				var row = new HBox (false, 4);
				row.PackStart (entry, true, true, 0);
				row.PackStart (remove, false, false, 0);
				row.Show ();
				rows.PackStart (row, false, true, 0);
			}
		}
	}
}
