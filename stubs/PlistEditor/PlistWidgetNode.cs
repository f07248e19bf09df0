// Stand-in for the IDE host's plist-editor manifest node: <Widget type="..." file="Info.plist" _label="..." />.
using System;
using System.Linq;
using Mono.Addins;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// A widget of the plist editor: its class, the plist file it edits and its caption.
	/// </summary>
	public class PlistWidgetNode : ExtensionNode
	{
		[NodeAttribute ("type", true)]
		public string TypeName { get; set; }

		[NodeAttribute ("file")]
		public string File { get; set; }

		[NodeAttribute ("_label")]
		public string Label { get; set; }

		/// <summary>
		/// Builds the widget with the first public constructor whose parameters all take one of the values.
		/// </summary>
		public Gtk.Widget CreateWidget (params object[] values)
		{
			foreach (var ctor in Addin.GetType (TypeName, true).GetConstructors ()) {
				var args = ctor.GetParameters ().Select (p => values.FirstOrDefault (p.ParameterType.IsInstanceOfType)).ToArray ();
				if (!args.Contains (null))
					return (Gtk.Widget) ctor.Invoke (args);
			}
			throw new MissingMethodException (TypeName, ".ctor");
		}
	}
}
