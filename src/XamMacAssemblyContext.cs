using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// The Xamarin.Mac framework assembly, when it is installed.
	/// </summary>
	public class XamMacAssemblyContext : IAssemblyContext
	{
		readonly FilePath assembly;

		public XamMacAssemblyContext (FilePath assembly)
		{
			this.assembly = assembly;
		}

		public IEnumerable<SystemAssembly> GetAssemblies ()
		{
			if (File.Exists (assembly))
				yield return new SystemAssembly (assembly, new SystemPackage ("Xamarin.Mac", assembly));
		}
	}

	/// <summary>
	/// The .NET assemblies that Xamarin.Mac ships for the full profile, in the given folder.
	/// </summary>
	public class XamMacFullFrameworkAssemblyContext : DirectoryAssemblyContext
	{
		public XamMacFullFrameworkAssemblyContext (TargetFramework framework, string location) : base (location)
		{
			Framework = framework;
		}

		public TargetFramework Framework { get; }
	}
}
