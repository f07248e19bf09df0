// Stand-in for the IDE host's Mac development layer (MonoDevelop.MacDev*): the Mac project flavor base, build action
// policies, native-reference filters, Xcode syncing and the binding-project flavor: called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.MacDev.NativeReferences;
using MonoDevelop.MacDev.ProjectType;
using MonoDevelop.MacDev.XcodeSyncing;
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.MacDev.XcodeSyncing.Common;
using MonoDevelop.Projects;
using Xamarin.MacDev;

namespace MonoDevelop.MacDev.ProjectType
{
	public class ConfigurationErrorMessage
	{
		public string Message { get; set; }
	}
}

namespace MonoDevelop.MacDev.XcodeSyncing.Common
{
	public enum XcodeProjectFlavor { MonoMac, XamarinMacFramework, XamarinIOS }
}

namespace MonoDevelop.MacDev.XcodeIntegration
{
	using MonoDevelop.MacDev.XcodeSyncing.Common;

	/// <summary>The Xcode project generated for a .NET project: its name and frameworks.</summary>
	public class XcodeProject
	{
		public XcodeProject (MacProjectFlavor flavor, string name)
		{
			Flavor = flavor;
			Name = name;
		}

		public MacProjectFlavor Flavor { get; }
		public string Name { get; }
		public List<string> Frameworks { get; } = new List<string> ();
		public void AddFramework (string name) => Frameworks.Add (name);
	}
}

namespace MonoDevelop.MacDev.NativeReferences
{
	public class NativeReferenceFileFilter
	{
		public NativeReferenceFileFilter (string name, string extension)
		{
			Name = name;
			Extension = extension;
		}

		public string Name { get; }
		public string Extension { get; }
	}
}

namespace MonoDevelop.MacDev.ObjCIntegration
{
	public class NSObjectInfoService
	{
		public NSObjectInfoService (string wrapperRoot) => WrapperRoot = wrapperRoot;
		public string WrapperRoot { get; }
	}

	public class NSObjectTypeInfo
	{
		/// <summary>
		/// This stub keeps neither isRegisteredInDesigner nor registeredName, while the host's type
		/// also records whether the class is registered in the designer.
		/// </summary>
		public NSObjectTypeInfo (string objcName, string cliName, string objcBaseType, string cliBaseType, bool isModel, bool isUserType, bool isRegisteredInDesigner, string registeredName)
		{
			ObjCName = objcName;
			CliName = cliName;
			BaseObjCType = objcBaseType;
			BaseCliType = cliBaseType;
			IsModel = isModel;
			IsUserType = isUserType;
		}

		public string ObjCName { get; }
		public string CliName { get; }
		public string BaseObjCType { get; }
		public string BaseCliType { get; }
		public bool IsModel { get; }
		public bool IsUserType { get; }
	}
}

namespace MonoDevelop.MacDev.XcodeSyncing
{
	using MonoDevelop.MacDev.ObjCIntegration;

	/// <summary>Keeps an Xcode project for a .NET project and reads the custom types its interface files declare.</summary>
	public abstract class XcodeProjectTracker : IDisposable
	{
		protected XcodeProjectTracker (DotNetProject project, NSObjectInfoService infoService)
		{
			ResourceProject = project;
			InfoService = infoService;
		}

		public DotNetProject ResourceProject { get; }
		public NSObjectInfoService InfoService { get; }

		protected abstract XcodeProject CreateProject (string name);

		public XcodeProject GetXcodeProject () => CreateProject (ResourceProject.Name);

		public virtual bool HasInterfaceDefinitionExtension (FilePath fileName) => fileName.HasExtension (".xib");

		/// <summary>The custom types of every interface definition file of the project.</summary>
		public IEnumerable<NSObjectTypeInfo> GetCustomTypes () =>
			ResourceProject.Files.Where (f => HasInterfaceDefinitionExtension (f.FilePath) && File.Exists (f.FilePath)).SelectMany (f => GetCustomTypesFromUIDefinition (f.FilePath));

		/// <summary>
		/// Yields no types in this stub, so GetCustomTypes gives nothing; the host's tracker reads
		/// the custom classes that each interface definition file declares.
		/// </summary>
		protected virtual IEnumerable<NSObjectTypeInfo> GetCustomTypesFromUIDefinition (FilePath fileName) => Enumerable.Empty<NSObjectTypeInfo> ();

		public virtual void Dispose () { }
	}
}

namespace MonoDevelop.MacDev
{
	/// <summary>Default build actions by file extension; files under a resource prefix are bundle resources.</summary>
	public class MacBuildActionPolicy
	{
		public MacBuildActionPolicy (FilePath[] resourcePrefixes) => ResourcePrefixes = resourcePrefixes ?? new FilePath [0];

		public FilePath[] ResourcePrefixes { get; }

		protected bool IsInsideSpecialFolder (FilePath vpath, string extension) =>
			Enumerable.Reverse (vpath.ToString ().Split ('/', '\\')).Skip (1).Any (part => part.EndsWith (extension, StringComparison.OrdinalIgnoreCase));

		public bool IsInsideAssetsFolder (FilePath vpath) => IsInsideSpecialFolder (vpath, ".xcassets");

		public virtual string GetDefaultBuildAction (FilePath vpath)
		{
			switch (vpath.Extension.ToLowerInvariant ()) {
			case ".cs":
				return "Compile";
			case ".xib":
			case ".storyboard":
				return "InterfaceDefinition";
			}
			var path = vpath.ToString ().Replace ('\\', '/');
			return ResourcePrefixes.Any (p => path.StartsWith (p.ToString ().TrimEnd ('/') + "/", StringComparison.Ordinal)) ? "BundleResource" : "None";
		}
	}

	public static class MacUtils
	{
		/// <summary>Copies a bundle or folder with the ditto tool (the stand-in script under stubs/tools on Linux).</summary>
		public static int Ditto (FilePath source, FilePath destination)
		{
			Directory.CreateDirectory (destination.ParentDirectory);
			var psi = new System.Diagnostics.ProcessStartInfo (AppleTools.Find ("ditto"), $"\"{source}\" \"{destination}\"") { UseShellExecute = false };
			using (var p = System.Diagnostics.Process.Start (psi)) {
				p.WaitForExit ();
				return p.ExitCode;
			}
		}
	}

	/// <summary>Finds Apple's command-line tools: APPLE_TOOLS_DIR (set by the host to stubs/tools) or /usr/bin.</summary>
	public static class AppleTools
	{
		public static string Find (string name)
		{
			var dir = Environment.GetEnvironmentVariable ("APPLE_TOOLS_DIR");
			return string.IsNullOrEmpty (dir) ? "/usr/bin/" + name : Path.Combine (dir, name);
		}
	}

	public class MacExecutionTarget : MonoDevelop.Core.Execution.ExecutionTarget
	{
		public MacExecutionTarget (string id) { Id = Name = id; }
		public string Image { get; set; }
	}

	/// <summary>Base of the Mac project flavors: resources, Info.plist, icons, archiving and signing look-ups.</summary>
	public abstract class MacProjectFlavor : DotNetProjectExtension
	{
		FilePath[] resourcePrefixes;

		public abstract string SdkRoot { get; }
		public virtual string ResourcePrefix { get; set; }
		public abstract PlatformName Platform { get; }
		public abstract MacBuildActionPolicy BuildActionPolicy { get; }
		public virtual XcodeProjectFlavor ProjectFlavor => XcodeProjectFlavor.XamarinIOS;
		public XcodeProjectTracker XcodeProjectTracker { get; set; }
		public virtual bool SupportsNativeReferences => false;
		public virtual bool AlwaysShowNativeReferencesFolder => false;
		public virtual IEnumerable<NativeReferenceFileFilter> NativeReferenceFileFilters => Enumerable.Empty<NativeReferenceFileFilter> ();
		public virtual string[] AssetCatalogExtensions => new string [0];
		protected virtual string[] ImageExtensions => new [] { ".png" };
		protected virtual IList<string> GroupedExtensions => new string [0];
		public virtual bool SupportsSiriIntents => false;

		public FilePath[] ResourcePrefixes {
			get => resourcePrefixes ?? (resourcePrefixes = (ResourcePrefix ?? "Resources").Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select (p => (FilePath) p.Trim ()).ToArray ());
			set => resourcePrefixes = value;
		}

		public FilePath DefaultBundleResourceDir => Project.BaseDirectory.Combine (ResourcePrefixes [0]);

		public virtual bool IsReleasableConfiguration (ConfigurationSelector selector, out ConfigurationErrorMessage error)
		{
			error = null;
			return true;
		}

		public virtual bool CanArchive () => false;

		public virtual Task<bool> ArchiveAsync (ProgressMonitor monitor, ConfigurationSelector selector) => Task.FromResult (false);

		/// <summary>A new archive folder: ARCHIVES_DIR (host setting) or ~/Library/Developer/Xcode/Archives, per day, then "Name dd-MM-yy HH.mm.xcarchive".</summary>
		protected FilePath CreateArchiveDirectory (DateTime date)
		{
			var root = Environment.GetEnvironmentVariable ("ARCHIVES_DIR");
			if (string.IsNullOrEmpty (root))
				root = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library", "Developer", "Xcode", "Archives");
			var dir = new FilePath (root).Combine (date.ToString ("yyyy-MM-dd"), $"{Project.Name} {date:dd-MM-yy HH.mm}.xcarchive");
			for (int i = 2; Directory.Exists (dir); i++)
				dir = dir.ParentDirectory.Combine ($"{Project.Name} {date:dd-MM-yy HH.mm} {i}.xcarchive");
			Directory.CreateDirectory (dir);
			return dir;
		}

		/// <summary>The first signing certificate of the provisioning profile embedded in a built app; null when there is none.</summary>
		protected X509Certificate2 GetSigningIdentity (FilePath embeddedProfile)
		{
			if (!File.Exists (embeddedProfile))
				return null;
			return MobileProvision.LoadFromFile (embeddedProfile).DeveloperCertificates.FirstOrDefault ();
		}

		public ProjectFile InfoPlistFile => Project.Files.FirstOrDefault (f => f.FilePath.FileName == "Info.plist");

		/// <summary>The project's Info.plist; with addIfMissing a new one is created and added to the project.</summary>
		public PDictionary GetInfoPlistDocument () => GetInfoPlistDocument (false);

		public virtual PDictionary GetInfoPlistDocument (bool addIfMissing)
		{
			var file = InfoPlistFile;
			if (file != null && File.Exists (file.FilePath))
				return PDictionary.FromFile (file.FilePath);
			if (!addIfMissing)
				return null;
			var path = file?.FilePath ?? Project.BaseDirectory.Combine ("Info.plist");
			var plist = new PDictionary ();
			plist.Save (path, true, false);
			if (file == null)
				Project.AddFile (path, "None");
			return plist;
		}

		public virtual ProjectFile FindOrAddIconResource (FilePath path) => Project.GetProjectFile (path);

		/// <summary>The path of the icon inside the app's resources: relative to the first resource prefix that holds it.</summary>
		public string GetIconResourceId (ProjectFile file)
		{
			var vpath = file.ProjectVirtualPath.ToString ().Replace ('\\', '/');
			foreach (var prefix in ResourcePrefixes) {
				var p = prefix.ToString ().TrimEnd ('/') + "/";
				if (vpath.StartsWith (p, StringComparison.Ordinal))
					return vpath.Substring (p.Length);
			}
			return vpath;
		}

		public string GetIconPlistName (ProjectFile file)
		{
			var id = GetIconResourceId (file);
			return id.Substring (0, id.Length - file.FilePath.Extension.Length);
		}

		public ProjectFile GetIconProjectFileByName (string name) =>
			Project.Files.FirstOrDefault (f => f.BuildAction == "BundleResource" && f.FilePath.FileNameWithoutExtension == name
				&& ImageExtensions.Contains (f.FilePath.Extension.ToLowerInvariant ()));

		protected bool CheckOverwriteIcon (FilePath path)
		{
			if (MessageService.AskQuestion (MonoDevelop.Core.GettextCatalog.GetString ("Overwrite existing icon?"), MonoDevelop.Core.GettextCatalog.GetString ("The file {0} already exists.", path.FileName), 0, AlertButton.Yes, AlertButton.No) != AlertButton.Yes)
				return false;
			File.Delete (path);
			return true;
		}

		public override void Dispose () { }
	}
}

namespace MonoDevelop.MacDev.BindingProject
{
	public class ObjcBindingProjectConfiguration : DotNetProjectConfiguration
	{
		public ObjcBindingProjectConfiguration (string id) : base (id) { }
	}

	public class ObjcBindingBuildActionPolicy : MacBuildActionPolicy
	{
		public ObjcBindingBuildActionPolicy (FilePath[] resourcePrefixes) : base (resourcePrefixes) { }

		public override string GetDefaultBuildAction (FilePath vpath)
		{
			switch (vpath.Extension.ToLowerInvariant ()) {
			case ".a":
			case ".dylib":
				return "ObjcBindingNativeLibrary";
			}
			return base.GetDefaultBuildAction (vpath);
		}
	}

	/// <summary>Binding projects: an API definition and native libraries make a library.</summary>
	public abstract class ObjcBindingProjectFlavor : MacProjectFlavor
	{
		public override string SdkRoot => "macosx";
		public override PlatformName Platform => PlatformName.MacOSX;

		protected override IList<string> OnGetCommonBuildActions () => new [] { "None", "Compile", "ObjcBindingApiDefinition", "ObjcBindingCoreSource", "ObjcBindingNativeLibrary", "EmbeddedResource" };

		protected override void OnGetTypeTags (HashSet<string> types)
		{
			base.OnGetTypeTags (types);
			types.Add ("ObjcBinding");
		}
	}
}

namespace MonoDevelop.MacDev.Gui
{
	public static class MacDialogUtils
	{
		public enum UserResponse { Yes, No, Later }
	}
}
