/*
 * Binding project flavor that uses the newer Mac framework family.
 */
using System;
using System.Collections.Generic;

using Mono.Addins;

using MonoDevelop.Core;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Projects;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.BindingProject;
using MonoDevelop.MacDev.NativeReferences;


namespace MonoDevelop.MonoMac
{
	public class XamMac2BindingProjectFlavor : MacBindingProjectFlavor
	{
		protected override string ObjCRuntimeNamespace {
			get { return "ObjCRuntime"; }
		}

		[ItemProperty ("UseXamMacFullFramework", DefaultValue = false)]
		public bool UseXamMacFullFramework { get; set; }

		/// <summary>
		/// The default is the same framework the Mac app flavor defaults to.
		/// </summary>
		protected override TargetFrameworkMoniker OnGetDefaultTargetFrameworkId ()
		{
			return new TargetFrameworkMoniker (
				XamMac2ProjectFlavor.DefaultTargetFramework.Identifier,
				XamMac2ProjectFlavor.DefaultTargetFramework.Version);
		}

		/// <summary>
		/// Allows only the default framework or the full 4.5 framework, compared by identifier
		/// alone.
		/// </summary>
		protected override bool OnGetSupportsFramework (TargetFramework framework)
		{
			return
				framework.Id.Identifier == XamMac2ProjectFlavor.DefaultTargetFramework.Identifier ||
				framework.Id.Identifier == XamMac2ProjectFlavor.XMProvided45Framework.Id.Identifier;
		}

		/// <summary>
		/// Adds the binding build targets for C# or F#. Other languages get no import.
		/// </summary>
		protected override void OnGetDefaultImports (List<string> imports)
		{
			switch (Project.LanguageName)
			{
			case "C#":
				imports.Add ("$(MSBuildExtensionsPath)\\Xamarin\\Mac\\Xamarin.Mac.ObjcBinding.CSharp.targets");
				break;
			case "F#":
				imports.Add ("$(MSBuildExtensionsPath)\\Xamarin\\Mac\\Xamarin.Mac.ObjcBinding.FSharp.targets");
				break;
			default:
				break;
			}
		}
	}

}
