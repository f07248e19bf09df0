/*
 * Makes the exported-UTI list use the Mac editor: the inherited list gets each per-entry widget
 * from CreateUTIWidget, which returns a MacUtiWidget for the given project and dictionary.
 */
using Gtk;

using Xamarin.MacDev.PlistEditor;

using PList = Xamarin.MacDev.PDictionary;

using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Projects;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacExportedUtiListWidget : ExportedUtiListWidget
	{
		public MacExportedUtiListWidget (Project project, PList dictionary) : 
			base (project, dictionary)
		{
		}
		
		protected override UtiWidget CreateUTIWidget (Project project, PList dict)
		{
			return new MacUtiWidget (project, dict);
		}
	}
}
