/*
 * A configuration for Mac binding projects that adds nothing of its own and passes its id straight
 * to the Objective-C binding base.
 */
using MonoDevelop.Projects;
using MonoDevelop.Core.Execution;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.MacDev.BindingProject;

namespace MonoDevelop.MonoMac
{
	public class MacBindingProjectConfiguration : ObjcBindingProjectConfiguration
	{
		public MacBindingProjectConfiguration (string id) : base (id)
		{
		}
	}
}
