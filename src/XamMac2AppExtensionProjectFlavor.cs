using System.Collections.Generic;
using MonoDevelop.Core;
using MonoDevelop.Projects;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Xamarin.Mac app extension flavor; it imports extension targets for C# only and cannot be run
	/// from the IDE.
	/// </summary>
	public class XamMac2AppExtensionProjectFlavor : XamMac2ProjectFlavor
	{
		public override bool IsAppExtension {
			get {
				return true;
			}
		}

		/// <summary>
		/// Languages other than C# get no extension targets imported.
		/// </summary>
		protected override void OnGetDefaultImports (List<string> imports)
		{
			switch (Project.LanguageName)
			{
			case "C#":
				imports.Add ("$(MSBuildExtensionsPath)\\Xamarin\\Mac\\Xamarin.Mac.AppExtension.CSharp.targets");
				break;
			default:
				break;
			}
		}

		protected override bool OnGetCanExecute (ExecutionContext context, ConfigurationSelector configuration)
		{
			// App extensions are not really executed ever. At some point we could consider allowing debugging of app extensions,
			// but that would require tons of work in a host container in order to get the app extension set up.
			return false;
		}
	}
}
