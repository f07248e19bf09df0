/*
 * Sets default build actions for Mac binding projects: .storyboard files, and files inside a
 * .storyboardc folder, become BundleResource. All other files use the base Objective-C binding
 * policy.
 */
using MonoDevelop.Projects.Policies;
using MonoDevelop.MacDev.BindingProject;

namespace MonoDevelop.MonoMac
{
	public class MacBindingBuildActionPolicy : ObjcBindingBuildActionPolicy
	{
		public MacBindingBuildActionPolicy (MonoDevelop.Core.FilePath [] resourcePrefixes) : base (resourcePrefixes)
		{
		}

		public override string GetDefaultBuildAction (MonoDevelop.Core.FilePath vpath)
		{
			// The extension is lowercased, so ".Storyboard" also matches.
			var ext = vpath.Extension.ToLowerInvariant ();

			switch (ext) {
			case ".storyboard":
				return "BundleResource";
			}
			
			if (IsInsideSpecialFolder (vpath, ".storyboardc"))
				return "BundleResource";

			return base.GetDefaultBuildAction (vpath);
		}
	}
}
