// Stand-in for the IDE host's assembly and framework model (MonoDevelop.Core.Assemblies,
// MonoDevelop.Core.Runtime): called members only, so the add-in's code can run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MonoDevelop.Core.Assemblies
{
	public class TargetFrameworkMoniker : IEquatable<TargetFrameworkMoniker>
	{
		public const string ID_NET_FRAMEWORK = ".NETFramework";
		public static readonly TargetFrameworkMoniker NET_3_5 = new TargetFrameworkMoniker ("v3.5");
		public static readonly TargetFrameworkMoniker NET_4_0 = new TargetFrameworkMoniker ("v4.0");
		public static readonly TargetFrameworkMoniker NET_4_5 = new TargetFrameworkMoniker ("v4.5");

		public TargetFrameworkMoniker (string version) : this (ID_NET_FRAMEWORK, version)
		{
		}

		public TargetFrameworkMoniker (string identifier, string version, string profile = null)
		{
			Identifier = identifier;
			Version = version;
			Profile = profile;
		}

		public string Identifier { get; }
		public string Version { get; }
		public string Profile { get; }

		/// <summary>Reads "Identifier,Version=vX.Y[,Profile=P]", or a bare "vX.Y" as .NET Framework.</summary>
		public static TargetFrameworkMoniker Parse (string value)
		{
			var parts = value.Split (',');
			if (parts.Length == 1)
				return new TargetFrameworkMoniker (ID_NET_FRAMEWORK, value.Trim ());
			string version = null, profile = null;
			foreach (var p in parts.Skip (1)) {
				var kv = p.Split (new [] { '=' }, 2);
				if (kv [0].Trim () == "Version")
					version = kv [1].Trim ();
				else if (kv [0].Trim () == "Profile")
					profile = kv [1].Trim ();
			}
			return new TargetFrameworkMoniker (parts [0].Trim (), version, profile);
		}

		public bool Equals (TargetFrameworkMoniker other) => other is object && Identifier == other.Identifier && Version == other.Version && Profile == other.Profile;
		public override bool Equals (object obj) => Equals (obj as TargetFrameworkMoniker);
		public override int GetHashCode () => (Identifier + Version + Profile).GetHashCode ();
		public static bool operator == (TargetFrameworkMoniker a, TargetFrameworkMoniker b) => a is null ? b is null : a.Equals (b);
		public static bool operator != (TargetFrameworkMoniker a, TargetFrameworkMoniker b) => !(a == b);
		public override string ToString () => Identifier + ",Version=" + Version + (Profile != null ? ",Profile=" + Profile : "");
	}

	public class TargetFramework
	{
		public TargetFramework (TargetFrameworkMoniker id)
		{
			Id = id;
		}

		public TargetFrameworkMoniker Id { get; }
		public string Name => Id.Identifier + " " + Id.Version;
		public FilePath FrameworkDirectory { get; private set; }

		public static TargetFramework FromFrameworkDirectory (TargetFrameworkMoniker id, FilePath dir) => new TargetFramework (id) { FrameworkDirectory = dir };

		/// <summary>Same identifier and a version at least the other's.</summary>
		public bool CanReferenceAssembliesTargetingFramework (TargetFrameworkMoniker fxId)
		{
			if (Id.Identifier != fxId.Identifier)
				return false;
			return ParseVersion (Id.Version) >= ParseVersion (fxId.Version);
		}

		static Version ParseVersion (string v) => System.Version.TryParse ((v ?? "").TrimStart ('v'), out var r) ? r : new Version (0, 0);
		public override string ToString () => Name;
	}

	public interface IAssemblyContext
	{
		IEnumerable<SystemAssembly> GetAssemblies ();
	}

	public class SystemAssembly
	{
		public SystemAssembly (string location, SystemPackage package = null)
		{
			Location = location;
			Package = package;
		}

		public string Location { get; }
		public string Name => Path.GetFileNameWithoutExtension (Location);
		public SystemPackage Package { get; }
	}

	public class SystemPackage
	{
		public SystemPackage (string name, params string[] assemblyFiles)
		{
			Name = name;
			Assemblies = assemblyFiles.Select (a => new SystemAssembly (a, this)).ToList ();
		}

		public string Name { get; }
		public List<SystemAssembly> Assemblies { get; }
	}

	/// <summary>Assemblies found in one folder.</summary>
	public class DirectoryAssemblyContext : IAssemblyContext
	{
		public DirectoryAssemblyContext (FilePath dir)
		{
			Directory = dir;
		}

		public FilePath Directory { get; }

		public IEnumerable<SystemAssembly> GetAssemblies () =>
			System.IO.Directory.Exists (Directory) ? System.IO.Directory.GetFiles (Directory, "*.dll").Select (f => new SystemAssembly (f)) : Enumerable.Empty<SystemAssembly> ();
	}

	public class ComposedAssemblyContext : IAssemblyContext
	{
		readonly List<IAssemblyContext> contexts = new List<IAssemblyContext> ();

		public IList<IAssemblyContext> Contexts => contexts;

		public void Add (IAssemblyContext context)
		{
			if (context != null)
				contexts.Add (context);
		}

		public void Remove (IAssemblyContext context) => contexts.Remove (context);

		public IEnumerable<SystemAssembly> GetAssemblies () => contexts.SelectMany (c => c.GetAssemblies ());
	}

	public class TargetRuntime
	{
		/// <summary>
		/// The assembly context is one fixed folder in this stub, whereas MonoDevelop's
		/// TargetRuntime builds its context from the runtime that is actually installed.
		/// </summary>
		public IAssemblyContext AssemblyContext { get; } = new DirectoryAssemblyContext ("/usr/lib/mono/4.5");

		public string GetAssemblyDebugInfoFile (string assemblyPath) => assemblyPath + ".mdb";
	}
}

namespace MonoDevelop.Core.Runtime
{
	using MonoDevelop.Core.Assemblies;

	public static class SystemAssemblyService
	{
		static readonly Dictionary<TargetFrameworkMoniker, TargetFramework> frameworks = new Dictionary<TargetFrameworkMoniker, TargetFramework> ();

		public static TargetRuntime DefaultRuntime { get; } = new TargetRuntime ();

		public static event EventHandler DefaultRuntimeChanged;

		public static TargetFramework GetTargetFramework (TargetFrameworkMoniker id)
		{
			lock (frameworks) {
				if (!frameworks.TryGetValue (id, out var fx))
					frameworks [id] = fx = new TargetFramework (id);
				return fx;
			}
		}

		internal static void OnDefaultRuntimeChanged () => DefaultRuntimeChanged?.Invoke (null, EventArgs.Empty);
	}
}

namespace MonoDevelop.Core.Instrumentation
{
	public class Counter
	{
		public Counter (string name, string category)
		{
			Name = name;
			Category = category;
		}

		public string Name { get; }
		public string Category { get; }
		public int Count { get; private set; }
		public List<IDictionary<string, object>> Events { get; } = new List<IDictionary<string, object>> ();

		public void Inc (int n, string message, IDictionary<string, object> metadata)
		{
			Count += n;
			Events.Add (metadata);
		}
	}

	public static class InstrumentationService
	{
		public static Counter CreateCounter (string name, string category) => new Counter (name, category);
	}
}

namespace MonoDevelop.Core.Serialization
{
	/// <summary>Marks a field or property that is read from and written to the project file as an MSBuild property.</summary>
	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
	public class ItemPropertyAttribute : Attribute
	{
		public ItemPropertyAttribute ()
		{
		}

		public ItemPropertyAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public object DefaultValue { get; set; }
	}
}
