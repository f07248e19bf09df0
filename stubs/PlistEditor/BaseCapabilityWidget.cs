// Stand-in for the IDE host's entitlements capability page base: called members only, so the add-in's code can run.
using System;
using Gtk;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// One capability page: a title, a description, an enable check box, the steps that enabling
	/// takes and an optional options widget. Toggling the box calls OnFeatureEnabled or
	/// OnFeatureDisabled; changes to the entitlements dictionary reach OnPListCollectionChanged.
	/// </summary>
	public abstract class BaseCapabilityWidget : VBox
	{
		Widget options;

		protected BaseCapabilityWidget (MacProjectFlavor projectFlavor, PDictionary entitlements) : base (false, 6)
		{
			ProjectFlavor = projectFlavor;
			PList = entitlements ?? throw new ArgumentNullException (nameof (entitlements));
			BorderWidth = 6;

			EnableCheckbox = new CheckButton ("Enable");
			PList.CollectionChanged += OnPListCollectionChanged;
		}

		protected MacProjectFlavor ProjectFlavor { get; private set; }

		protected PDictionary PList { get; private set; }

		protected CheckButton EnableCheckbox { get; private set; }

		public abstract string FeatureName { get; }

		protected abstract string Platform { get; }

		protected abstract string Description { get; }

		protected abstract string[] ToDo { get; }

		/// <summary>
		/// Name of the App ID feature this capability needs; null when it needs none.
		/// </summary>
		protected virtual string Feature {
			get { return FeatureName; }
		}

		protected abstract bool IsEnabled { get; }

		/// <summary>
		/// Returns null when the capability has nothing to set beyond the enable box.
		/// </summary>
		protected abstract Widget CreateOptionsWidget ();

		/// <summary>
		/// Lays out the page. The check box takes its state from IsEnabled before its Toggled
		/// handler is attached, so building writes nothing.
		/// </summary>
		protected void Build ()
		{
			var title = new Label () {
				Markup = "<b>" + GLib.Markup.EscapeText (FeatureName ?? "") + "</b>",
				Xalign = 0f,
			};
			title.Show ();
			PackStart (title, false, true, 0);

			var description = new Label (Description ?? "") {
				Xalign = 0f,
				Wrap = true,
				WidthRequest = 520,
			};
			description.Show ();
			PackStart (description, false, true, 0);

			EnableCheckbox.Label = "Enable " + FeatureName;
			EnableCheckbox.Active = IsEnabled;
			EnableCheckbox.Toggled += OnEnableToggled;
			EnableCheckbox.Show ();
			PackStart (EnableCheckbox, false, true, 0);

			var steps = ToDo;
			if (steps != null && steps.Length > 0) {
				var list = new VBox (false, 2);
				foreach (var step in steps) {
					var label = new Label ("\u2022 " + step) { Xalign = 0f };
					label.Show ();
					list.PackStart (label, false, true, 0);
				}
				if (Feature != null) {
					var label = new Label (string.Format ("App ID feature: {0} ({1})", Feature, Platform)) { Xalign = 0f };
					label.Show ();
					list.PackStart (label, false, true, 0);
				}
				list.Show ();
				PackStart (CreateTable ("Steps:", new Widget [] { list }), false, true, 0);
			}

			options = CreateOptionsWidget ();
			if (options != null) {
				options.Sensitive = EnableCheckbox.Active;
				options.Show ();
				PackStart (options, false, true, 0);
			}
		}

		void OnEnableToggled (object sender, EventArgs e)
		{
			if (EnableCheckbox.Active)
				OnFeatureEnabled ();
			else
				OnFeatureDisabled ();
		}

		protected virtual void OnFeatureEnabled ()
		{
			if (options != null)
				options.Sensitive = true;
		}

		protected virtual void OnFeatureDisabled ()
		{
			if (options != null)
				options.Sensitive = false;
		}

		/// <summary>
		/// Runs an edit of PList with OnPListCollectionChanged detached, so the page's own writes
		/// are not echoed back to it.
		/// </summary>
		protected void EditQuietly (System.Action edit)
		{
			PList.CollectionChanged -= OnPListCollectionChanged;
			try {
				edit ();
			} finally {
				PList.CollectionChanged += OnPListCollectionChanged;
			}
		}

		protected virtual void OnPListCollectionChanged (object sender, PObjectContainerEventArgs e)
		{
		}

		protected static Label CreateLabel (string text, float yalign)
		{
			var label = new Label (text) {
				Xalign = 1f,
				Yalign = yalign,
			};
			label.Show ();
			return label;
		}

		/// <summary>
		/// A two-column table: the caption in the first row's left cell, one widget per row on the
		/// right.
		/// </summary>
		public static Widget CreateTable (string label, Widget[] rows)
		{
			var count = (uint) Math.Max (1, rows.Length);
			var table = new Table (count, 2, false) {
				RowSpacing = 6,
				ColumnSpacing = 6,
			};
			var caption = new Label (label) {
				Xalign = 1f,
				Yalign = 0f,
				WidthRequest = 160,
			};
			caption.Show ();
			table.Attach (caption, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			for (uint i = 0; i < rows.Length; i++) {
				rows [i].Show ();
				table.Attach (rows [i], 1, 2, i, i + 1, AttachOptions.Fill | AttachOptions.Expand, AttachOptions.Fill, 0, 0);
			}
			table.Show ();
			return table;
		}

		protected override void OnDestroyed ()
		{
			PList.CollectionChanged -= OnPListCollectionChanged;
			base.OnDestroyed ();
		}
	}
}
