// Stand-in for the IDE host's option-panel widgets (MonoDevelop.MacDev.Gui, MonoDevelop.Ide.Gui.Dialogs,
// MonoDevelop.Ide.Gui.Components, MonoDevelop.Components): called members only, as plain Gtk# 2 widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using MonoDevelop.Core;
using MonoDevelop.Projects;

namespace MonoDevelop.MacDev.Gui
{
	public enum TooltipKind { Tooltip, Info, Warning }

	public interface IOption { }

	/// <summary>One labelled widget of an options page.</summary>
	public class Option : IOption
	{
		public Widget Widget { get; set; }
		public string Label { get; set; }
		public string Tooltip { get; set; }
		public TooltipKind TooltipKind { get; set; }
		public AttachOptions HorizontalAttachOptions { get; set; } = AttachOptions.Fill;

		public bool Sensitive {
			get => Widget.Sensitive;
			set => Widget.Sensitive = value;
		}

		internal Widget CreateRow ()
		{
			var row = new HBox (false, 6);
			if (Label != null)
				row.PackStart (new Label { Markup = Label, Xalign = 0 }, false, false, 0);
			if (Widget != null) {
				Widget.TooltipMarkup = Tooltip;
				row.PackStart (Widget, (HorizontalAttachOptions & AttachOptions.Expand) != 0, true, 0);
			}
			return row;
		}
	}

	public class SectionHeader : IOption
	{
		public SectionHeader (string markup) => Markup = markup;
		public string Markup { get; }
	}

	/// <summary>A column of options (and nested groups), indented by the given amount.</summary>
	public class OptionGroup : VBox, IOption
	{
		public OptionGroup (uint? indent = null) : base (false, 6)
		{
			BorderWidth = indent ?? 12;
		}

		public void Add (IOption option)
		{
			switch (option) {
			case null:
				return;
			case Option o:
				PackStart (o.CreateRow (), false, false, 0);
				break;
			case SectionHeader h:
				PackStart (new Label { Markup = "<b>" + h.Markup + "</b>", Xalign = 0 }, false, false, 0);
				break;
			case Widget w:
				PackStart (w, false, false, 0);
				break;
			}
		}

		public void Add (params IOption[] options) => Add ((IEnumerable<IOption>) options);

		public void Add (IEnumerable<IOption> options)
		{
			foreach (var o in options)
				Add (o);
		}
	}

	public class SectionOptionGroup : OptionGroup
	{
		public SectionOptionGroup () : base (0) { }
	}

	public class RootOptionGroup : OptionGroup
	{
		public RootOptionGroup () : base (6) { }
	}

	/// <summary>A combo box of signing identities or profiles: a shown text, a stored name and an item per row.</summary>
	public class SigningIdentityCombo : ComboBox
	{
		readonly ListStore store = new ListStore (typeof (string), typeof (string), typeof (object));

		public SigningIdentityCombo ()
		{
			Model = store;
			var cell = new CellRendererText ();
			PackStart (cell, true);
			AddAttribute (cell, "markup", 0);
			RowSeparatorFunc = (model, iter) => model.GetValue (iter, 0) == null;
		}

		public void AddSeparator () => store.AppendValues (null, null, null);

		public void AddItem (string label, string name, object item) => store.AppendValues (GLib.Markup.EscapeText (label ?? ""), name, item);
		public void AddItemWithMarkup (string markup, string name, object item) => store.AppendValues (markup, name, item);
		public void ClearList () => store.Clear ();

		IEnumerable<(TreeIter iter, string name, object item)> Rows () {
			if (!store.GetIterFirst (out var iter))
				yield break;
			do
				yield return (iter, (string) store.GetValue (iter, 1), store.GetValue (iter, 2));
			while (store.IterNext (ref iter));
		}

		public object SelectedItem => GetActiveIter (out var iter) ? store.GetValue (iter, 2) : null;

		/// <summary>The stored name of the active row; setting an unknown name adds a row for it.</summary>
		public string SelectedName {
			get => GetActiveIter (out var iter) ? (string) store.GetValue (iter, 1) : null;
			set {
				if (string.IsNullOrEmpty (value)) {
					Active = Rows ().Any () ? 0 : -1;
					return;
				}
				var row = Rows ().FirstOrDefault (r => r.name == value);
				if (row.name == null) {
					AddItem (value, value, null);
					row = Rows ().Last ();
				}
				SetActiveIter (row.iter);
			}
		}
	}

	public class ProvisioningProfileCombo : SigningIdentityCombo
	{
		public void AddItem (Xamarin.MacDev.MobileProvision profile) => AddItem (profile.Name, profile.Uuid, profile);
	}

	/// <summary>A text entry with a menu of values to insert.</summary>
	public class MenuButtonEntry : HBox
	{
		readonly Entry entry = new Entry ();
		readonly Menu menu = new Menu ();

		public MenuButtonEntry () : base (false, 2)
		{
			PackStart (entry, true, true, 0);
			var button = new Button ("…");
			button.Clicked += (s, e) => menu.Popup ();
			PackStart (button, false, false, 0);
		}

		public string Text {
			get => entry.Text;
			set => entry.Text = value ?? "";
		}

		public void AddOptions (string[,] options)
		{
			for (int i = 0; i < options.GetLength (0); i++) {
				var value = options [i, 1];
				var item = new MenuItem (options [i, 0]);
				item.Activated += (s, e) => entry.InsertText (value);
				menu.Append (item);
			}
			menu.ShowAll ();
		}
	}
}

namespace MonoDevelop.Ide.Gui.Dialogs
{
	/// <summary>The project options dialog: its pages edit copies of these configurations.</summary>
	public class MultiConfigItemOptionsDialog : Dialog
	{
		public ICollection<ItemConfiguration> Configurations { get; } = new List<ItemConfiguration> ();
	}

	/// <summary>A page of the project options dialog: the host creates the widget, then applies the changes on OK.</summary>
	public abstract class ItemOptionsPanel
	{
		public DotNetProject ConfiguredProject { get; set; }
		public IList<ItemConfiguration> ItemConfigurations { get; set; } = new List<ItemConfiguration> ();
		/// <summary>The configuration being edited.</summary>
		public ItemConfiguration CurrentConfiguration { get; set; }
		public abstract MonoDevelop.Components.Control CreatePanelWidget ();
		public abstract void ApplyChanges ();
	}
}

namespace MonoDevelop.Ide.Gui.Components
{
	/// <summary>A file of the project chosen by path (typed, or picked in a file dialog).</summary>
	public class ProjectFileEntry : HBox
	{
		readonly Entry entry = new Entry ();

		public ProjectFileEntry () : base (false, 2)
		{
			PackStart (entry, true, true, 0);
			var button = new Button ("…");
			button.Clicked += (s, e) => Browse ();
			PackStart (button, false, false, 0);
			entry.Changed += (s, e) => Changed?.Invoke (this, EventArgs.Empty);
		}

		public event EventHandler Changed;
		public string DialogTitle { get; set; }
		public string DefaultFilter { get; set; }
		public Project Project { get; set; }

		public bool EntryIsEditable {
			get => entry.IsEditable;
			set => entry.IsEditable = value;
		}

		/// <summary>The chosen file, relative to the project folder when it lies inside it.</summary>
		public FilePath SelectedFile {
			get => string.IsNullOrEmpty (entry.Text) ? FilePath.Null : new FilePath (entry.Text);
			set => entry.Text = value.IsNullOrEmpty ? "" : (string) value;
		}

		void Browse ()
		{
			using (var dialog = new FileChooserDialog (DialogTitle, Toplevel as Window, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept)) {
				if (DefaultFilter != null) {
					var filter = new FileFilter { Name = DefaultFilter };
					filter.AddPattern (DefaultFilter);
					dialog.AddFilter (filter);
				}
				if (dialog.Run () == (int) ResponseType.Accept)
					SelectedFile = Project == null ? (FilePath) dialog.Filename : new FilePath (dialog.Filename).ToRelative (Project.BaseDirectory);
				dialog.Destroy ();
			}
		}
	}
}

namespace MonoDevelop.Components
{
	public class FileEntry : HBox
	{
		readonly Entry entry = new Entry ();

		public FileEntry () : base (false, 2) => PackStart (entry, true, true, 0);

		public string BrowserTitle { get; set; }

		public string Path {
			get => entry.Text;
			set => entry.Text = value ?? "";
		}
	}

	/// <summary>An event box whose tooltip tells a severity.</summary>
	public class EventBoxTooltip : IDisposable
	{
		readonly EventBox eventBox;

		public EventBoxTooltip (EventBox eventBox) => this.eventBox = eventBox;

		public MonoDevelop.Ide.Tasks.TaskSeverity Severity { get; set; }

		public string ToolTip {
			get => eventBox.TooltipMarkup;
			set => eventBox.TooltipMarkup = value;
		}

		public void Dispose () => eventBox.TooltipMarkup = null;
	}
}
