/*
 * Makes the document-type list use the Mac editor: the inherited list widget gets each per-entry
 * editor from the CreateDocumentTypeWidget override, which builds a MacDocumentTypeWidget bound to
 * the same project and dictionary.
 */
using Gtk;

using Xamarin.MacDev.PlistEditor;

using PList = Xamarin.MacDev.PDictionary;

using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Projects;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacDocumentTypeListWidget : DocumentTypeListWidget
	{
		public MacDocumentTypeListWidget (Project project, PList dictionary, PListScheme scheme) :
			base (project, dictionary, scheme)
		{
		}

		protected override DocumentTypeWidget CreateDocumentTypeWidget (Project project, PList dict)
		{
			return new MacDocumentTypeWidget (project, dict);
		}
	}
}
