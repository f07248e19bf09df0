/*
 * Makes the URL-type list use the Mac editor: the inherited list gets each per-entry widget from
 * CreateURLTypeWidget, which returns a MacUrlTypeWidget for the same project and dictionary.
 */
using Gtk;

using Xamarin.MacDev.PlistEditor;

using PList = Xamarin.MacDev.PDictionary;

using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Projects;

namespace MonoDevelop.MonoMac.PlistEditor
{
	public class MacUrlTypeListWidget : UrlTypeListWidget
	{
		public MacUrlTypeListWidget (Project project, PList dictionary) : 
			base (project, dictionary)
		{
		}

		protected override UrlTypeWidget CreateURLTypeWidget (Project project, PList dict)
		{
			return new MacUrlTypeWidget (project, dict);
		}
	}
}
