// Stand-in for the IDE's accessibility helpers (MonoDevelop.Components.AtkCocoaHelper): sets ATK names and relations on Gtk# widgets.
using Atk;

namespace MonoDevelop.Components.AtkCocoaHelper
{
	public static class AtkCocoaExtensions
	{
		// ATK has no "ignore" flag; the object stays as it is.
		public static void SetShouldIgnore (this Atk.Object o, bool shouldIgnore) { }
		public static void SetTitle (this Atk.Object o, string title) => o.Name = title;
		public static void SetTitleUIElement (this Atk.Object o, Atk.Object title) => o.AddRelationship (RelationType.LabelledBy, title);
		public static void AddLinkedUIElement (this Atk.Object o, Atk.Object linked) => o.AddRelationship (RelationType.ControllerFor, linked);

		public static void SetTitleFor (this Atk.Object o, Atk.Object[] targets)
		{
			foreach (var t in targets)
				o.AddRelationship (RelationType.LabelFor, t);
		}

		public static void SetCommonAccessibilityAttributes (this Gtk.Widget widget, string name, string label, string help)
		{
			widget.Accessible.Name = label;
			widget.Accessible.Description = help;
		}

		public static void SetAccessibilityLabelRelationship (this Gtk.Widget widget, Gtk.Label label)
		{
			label.Accessible.AddRelationship (RelationType.LabelFor, widget.Accessible);
			widget.Accessible.AddRelationship (RelationType.LabelledBy, label.Accessible);
		}
	}
}
