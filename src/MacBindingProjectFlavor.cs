/*
 * Base project flavor for Mac Objective-C binding projects. It refuses to be created when the Mac
 * SDK is not detected. It keeps a semicolon-separated resource prefix setting, turns it into a
 * cached array of folder paths that feeds the build action policy, and adds the binding attributes
 * assembly that matches the target framework to the references.
 */
using System;
using System.IO;
using System.Threading.Tasks;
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
	public abstract class MacBindingProjectFlavor : ObjcBindingProjectFlavor
	{
		protected abstract string ObjCRuntimeNamespace { get; }

		/// <summary>
		/// Serialized with the project. Its cached parsed form below must be cleared whenever it
		/// changes.
		/// </summary>
		[ItemProperty("MacResourcePrefix")]
		string macResourcePrefix;
		FilePath[] resourcePrefixes;

		public string MacResourcePrefix {
			get {
				return macResourcePrefix;
			}
			// An empty string is stored as null. Setting the same value keeps the cached prefixes,
			// and any other value clears them so they are parsed again.
			set {
				if (value == "")
					value = null;

				if (value == macResourcePrefix)
					return;

				macResourcePrefix = value;
				resourcePrefixes = null;
			}
		}

		/// <summary>
		/// Parsed once and cached. With no prefix it defaults to Resources. Otherwise the value is
		/// split on ';' and the parts are trimmed, dropping blanks: " Res ; ;Img" gives Res and
		/// Img.
		/// </summary>
		public FilePath[] MacBindingResourcePrefixes {
			get {
				if (resourcePrefixes != null)
					return resourcePrefixes;
				
				if (string.IsNullOrEmpty (MacResourcePrefix))
					return resourcePrefixes = new [] { (FilePath) "Resources" };
				
				var prefixes = MacResourcePrefix.Split (new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
				var list = new List<FilePath> ();
				for (int i = 0; i < prefixes.Length; i++) {
					string trimmed = prefixes[i].Trim ();
					if (trimmed.Length > 0)
						list.Add (trimmed);
				}
				
				return resourcePrefixes = list.ToArray ();
			}
		}

		/// <summary>
		/// Uses the raw prefix string rather than the split list. A null prefix means the project
		/// folder itself.
		/// </summary>
		public FilePath DefaultBundleResourceDir {
			get {
				return MacResourcePrefix == null
					? Project.BaseDirectory
					: Project.BaseDirectory.Combine (MacResourcePrefix);
			}
		}

		/// <summary>
		/// Builds a new policy on each read, so it always reflects the current prefixes.
		/// </summary>
		public override MacBuildActionPolicy BuildActionPolicy {
			get { return new MacBindingBuildActionPolicy (MacBindingResourcePrefixes); }
		}

		static void ThrowIfNotCheckInstalled ()
		{
			if (!MacOSXSdks.XamMac.IsInstalled) {
				var cs = GettextCatalog.GetString ("Xamarin.Mac is not installed");
				var ds = GettextCatalog.GetString ("The Xamarin.Mac SDK could not be detected. Either it has never been installed or an update of Xcode has removed the SDK. Please re-install Xamarin.Mac, you can download it from the Xamarin website.{0}{0}https://sdk-downloads.example/download", Environment.NewLine);
				throw new UserException (cs, ds);
			}
		}

		protected MacBindingProjectFlavor ()
		{
			ThrowIfNotCheckInstalled ();
			macResourcePrefix = "Resources";
		}

		/// <summary>
		/// Wraps the base configuration's settings in a binding configuration without copying it in
		/// full.
		/// </summary>
		protected override SolutionItemConfiguration OnCreateConfiguration (string id, ConfigurationKind kind)
		{
			var conf = new MacBindingProjectConfiguration (id);
			conf.CopyFrom (base.OnCreateConfiguration (id, kind), false);
			return conf;
		}

		public override bool AlwaysShowNativeReferencesFolder {
			get { return true; }
		}

		public override IEnumerable<NativeReferenceFileFilter> NativeReferenceFileFilters {
			get {
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Static Library"), ".a");
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Dynamic Library"), ".dylib");
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Framework Library"), ".framework");
			}
		}

		/// <summary>
		/// The binding attributes assembly path depends on the target framework identifier: one
		/// path for the default framework, another for the full 4.5 framework. An unknown
		/// identifier logs an error and leaves the path empty, so the file check fails and a second
		/// error is logged with no reference added.
		/// </summary>
		protected override async Task<List<AssemblyReference>> OnGetReferencedAssemblies (ConfigurationSelector configuration)
		{
			var assemblies = await base.OnGetReferencedAssemblies (configuration);

			// Binding attributes
			string bindingAttributesPath = "";
			var tfi = Project.TargetFramework.Id.Identifier;
			if (tfi == XamMac2ProjectFlavor.DefaultTargetFramework.Identifier)
				bindingAttributesPath = "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current/lib/bgen/Xamarin.Mac-mobile.BindingAttributes.dll";
			else if (tfi == XamMac2ProjectFlavor.XMProvided45Framework.Id.Identifier)
				bindingAttributesPath = "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current/lib/bgen/Xamarin.Mac-full.BindingAttributes.dll";
			else
				LoggingService.LogError ("Unknown target framework: " + Project.TargetFramework.Id.Identifier);

			if (File.Exists (bindingAttributesPath))
				assemblies.Add (new AssemblyReference (bindingAttributesPath));
			else
				LoggingService.LogError ($"BindingAttributes file '{bindingAttributesPath}' could not be found.");

			return assemblies;
		}
	}
}
