/*
 * Registers three project kinds with the IDE and defines the desktop-app and binding-library
 * project classes they create. Each binding reads the language attribute from the template options
 * and constructs its project; only the first also patches the new project's assembly context. The
 * desktop-app project gates builds on the licence and on Xcode 5 or newer. It adds the
 * full-profile assembly context once, on demand, and limits assembly references that link native
 * code. The binding-library base class refuses to construct without the SDK, caches its parsed
 * resource prefixes, and keeps a generated link-stub source file in step with each native static
 * library added or removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

using Xwt;
using MonoDevelop.Components;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Projects;
using MonoDevelop.Core.Serialization;
using MonoDevelop.DesignerSupport;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Ide.TypeSystem;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.BindingProject;
using MonoDevelop.MacDev.NativeReferences;
using MonoDevelop.MacDev.ObjCIntegration;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.MacDev.Plist;
using MonoDevelop.MacDev.AssetCatalogEditor;
using MonoDevelop.MacDev.BundleStructure;
using MonoDevelop.MacDev.CodeGeneration;
using MonoDevelop.MacDev.XcodeSyncing;
using Xamarin.MacDev;
using MonoDevelop.MacDev.ProjectStructure;
using MonoDevelop.AppleDev;
using Xamarin.Ide;
using Xamarin.Components.Ide.Activation;

namespace MonoDevelop.MonoMac
{
	//first because this is what they want to create
	public sealed class XamMacProjectBinding : IProjectBinding
	{
		#region IProjectBinding implementation
		/// <summary>
		/// Reads the template's language attribute, builds the project, then patches its assembly
		/// context before handing it back; the other two bindings skip that patch step.
		/// </summary>
		public Project CreateProject (ProjectCreateInformation info, XmlElement projectOptions)
		{
			string lang = projectOptions.GetAttribute ("language");
			var proj = new XamMacProject (lang, info, projectOptions);
			proj.PatchAssemblyContext ();
			return proj;
		}

		/// <summary>
		/// Single-file projects are not offered by this binding; CanCreateSingleFileProject returns
		/// false for any file.
		/// </summary>
		public Project CreateSingleFileProject (string sourceFile)
		{
			throw new InvalidOperationException ();
		}

		public bool CanCreateSingleFileProject (string sourceFile)
		{
			return false;
		}
		
		public string Name {
			get {
				return "XamMac";
			}
		}
		#endregion
	}

	public sealed class XamMac2ProjectBinding : IProjectBinding
	{
		#region IProjectBinding implementation
		public Project CreateProject (ProjectCreateInformation info, XmlElement projectOptions)
		{
			string lang = projectOptions.GetAttribute ("language");
			return new XamMac2Project (lang, info, projectOptions);
		}

		public Project CreateSingleFileProject (string sourceFile)
		{
			throw new InvalidOperationException ();
		}

		public bool CanCreateSingleFileProject (string sourceFile)
		{
			return false;
		}
		
		public string Name {
			get {
				return "XamMac2";
			}
		}
		#endregion
	}

	public class XamMac2BindingProjectBinding : IProjectBinding
	{
		#region IProjectBinding implementation
		public Project CreateProject (ProjectCreateInformation info, XmlElement projectOptions)
		{
			string lang = projectOptions.GetAttribute ("language");
			return new XamMac2BindingProject (lang, info, projectOptions);
		}
		
		public Project CreateSingleFileProject (string sourceFile)
		{
			throw new InvalidOperationException ();
		}
		
		public bool CanCreateSingleFileProject (string sourceFile)
		{
			return false;
		}
		
		public string Name {
			get {
				return "XamMac2Binding";
			}
		}
		#endregion
	}

	public sealed class XamMac2Project : XamMacProjectBase
	{
		/// <summary>
		/// Moniker compared against in SupportsFramework here and in the binding project, which
		/// matches on its identifier alone.
		/// </summary>
		public static readonly TargetFrameworkMoniker DefaultTargetFramework = new TargetFrameworkMoniker ("Xamarin.Mac", "v2.0");
		/// <summary>
		/// Framework read from the installed SDK's 4.5 library folder; the path below is a const,
		/// so it already has its value when this static field is initialized.
		/// </summary>
		public static readonly TargetFramework XMProvided45Framework = TargetFramework.FromFrameworkDirectory (MonoDevelop.Core.Assemblies.TargetFrameworkMoniker.NET_4_5, XMProvided45Location);

		const string XMProvided45Location = "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current/lib/mono/4.5/";

		/// <summary>
		/// Set once the full-profile assembly context has been added, so repeated SupportsFramework
		/// calls add it only once.
		/// </summary>
		bool referenceAssemblyAddedToAssemblyContext;

		public XamMac2Project () : base ()
		{
		}

		public XamMac2Project (string languageName) : base (languageName)
		{
		}
		
		public XamMac2Project (string languageName, ProjectCreateInformation info, XmlElement projectOptions)
			: base (languageName, info, projectOptions)
		{
		}

		/// <summary>
		/// Bundling of the Mono runtime is both allowed and, by the next property, required for
		/// this project type.
		/// </summary>
		public override bool CanBundleMonoRuntime {
			get {
				return true;
			}
		}

		public override bool IsMonoRuntimeBundlingRequired {
			get { return true; }
		}

		public override string ProjectType {
			get {
				return "XamMac2";
			}
		}

		/// <summary>
		/// Persisted in the project file; reads as false when the element is absent.
		/// </summary>
		[ItemProperty("UseXamMacFullFramework", DefaultValue=false)]
		public bool UseXamMacFullFramework { get; set; }

		/// <summary>
		/// Unlike the binding projects, no SDK-installed check runs when this project is created.
		/// </summary>
		protected override void ThrowIfNotCheckInstalled (ProjectCreateInformation info)
		{
			//does nothing.
		}

		/// <summary>
		/// The default target is .NET 4.5, not the Xamarin.Mac v2.0 moniker that SupportsFramework
		/// also accepts.
		/// </summary>
		public override TargetFrameworkMoniker GetDefaultTargetFrameworkId ()
		{
			return TargetFrameworkMoniker.NET_4_5;
		}

		public override bool SupportsFramework (TargetFramework framework)
		{
			// An exact identifier and version match with DefaultTargetFramework is accepted at
			// once, without touching the assembly context.
			if (framework != null && framework.Id != null && framework.Id.Identifier == DefaultTargetFramework.Identifier
				&& framework.Id.Version == DefaultTargetFramework.Version)
				return true;

			// We only do this if we have the full profile installed.
			// Without it, we don't want to show this as an available framework
			// target. If we always did this, then any .NET 4.5 project with
			// Xamarin.Mac installed would be able to target Xamarin.Mac.
			if (MacOSXSdks.XamMac.SupportsFullProfile && framework.CanReferenceAssembliesTargetingFramework (TargetFrameworkMoniker.NET_4_5) && base.SupportsFramework (framework)) {
				// The first acceptance of a 4.5-compatible framework adds the full-profile
				// context; AssemblyContext must be a ComposedAssemblyContext or the cast throws.
				if (!referenceAssemblyAddedToAssemblyContext) {
					var asmContext = new XamMacAssemblyContext (MacOSXSdks.XamMac.UnifiedFullProfileFrameworkAssembly);
					((ComposedAssemblyContext)AssemblyContext).Add (asmContext);

					referenceAssemblyAddedToAssemblyContext = true;
				}

				return true;
			} 

			return false;
		}

		protected override XcodeProjectTracker CreateXcodeProjectTracker ()
		{
			return new XamMac2XcodeProjectTracker (this);
		}

		/// <summary>
		/// Returns null to mean the check passed; with an Xcode major version below 5, for example
		/// 4.6, it returns a result holding one error.
		/// </summary>
		BuildResult CheckXCodeVersion ()
		{
			if (AppleSdkSettings.XcodeVersion.Major < 5) {
				var res = new BuildResult ();
				res.AddError (GettextCatalog.GetString ("The project type requires Xcode 5 or newer installed."));
				return res;
			}

			return null;
		}

		/// <summary>
		/// Checks run in order and the first non-null result ends the build: licence first, then
		/// Xcode version; only a real build result is passed to the tool-error handler.
		/// </summary>
		protected override BuildResult OnBuild (IProgressMonitor monitor, ConfigurationSelector configuration)
		{
			var result = CheckForBusinessLicenseIfNotIDEBuild ();
			if (result != null)
				return result;
			
			result = CheckXCodeVersion ();
			if (result != null)
				return result;

			result = base.OnBuild (monitor, configuration);
			ActivationHelper.HandleToolErrors (result, false);
			return result;
		}

		/// <summary>
		/// Loads the file into a closed universe that is disposed after the check, and reports
		/// whether the assembly carries an ObjCRuntime.LinkWithAttribute, matched by full type
		/// name.
		/// </summary>
		static bool IsAssemblyCallingNativeCode (string file)
		{
			using (var universe = SystemAssemblyService.CreateClosedUniverse ()) {
				var assembly = universe.LoadFile (file);
				var customAttributeData = assembly.CustomAttributes;
				return customAttributeData != null && customAttributeData.Any (a => a.AttributeType.FullName == "ObjCRuntime.LinkWithAttribute");
			}
		}

		/// <summary>
		/// Editions without indie features get an activation reason for the first referenced file
		/// that links native code, and later files are not inspected. Package references go to
		/// ReferenceChecker. Every other reference type, and any allowed assembly, yields null.
		/// </summary>
		public override ActivationReason ValidateReference (XamarinEntitlements entitlements, ProjectReference reference)
		{
			switch (reference.ReferenceType) {
			case ReferenceType.Assembly:
				if (!entitlements.SupportsIndieFeatures) {
					foreach (var file in reference.GetReferencedFileNames (null).Where (IsAssemblyCallingNativeCode)) {
						return ActivationReason.ForFeature (XamarinProduct.XamarinMac, Restriction.NativeReferences, Path.GetFileName (file));
					}
				}
				break;
			case ReferenceType.Package:
				return ReferenceChecker.Check (XamarinProduct.XamarinMac, reference.Reference);
			}
			return null;
		}

		/// <summary>
		/// Passes the base project types through unchanged.
		/// </summary>
		public override IEnumerable<string> GetProjectTypes ()
		{
			foreach (var type in base.GetProjectTypes ())
				yield return type;
		}
	}

	public abstract class MacBindingProject : ObjcBindingProject
	{
		//stored as a string for backwards compatibility
		[ItemProperty("MacResourcePrefix")]
		string macResourcePrefix;

		/// <summary>
		/// Cache of the parsed MacResourcePrefix; cleared by the setter and rebuilt on the next
		/// read of MacBindingResourcePrefixes.
		/// </summary>
		FilePath[] resourcePrefixes;

		/// <summary>
		/// Namespace written into the using line of each generated link stub.
		/// </summary>
		protected abstract string ObjCRuntimeNamespace { get; }

		protected MacBindingProject () : base ()
		{
			// Each constructor runs the SDK check, so creating or loading a binding project
			// without the SDK throws a UserException.
			ThrowIfNotCheckInstalled ();
		}

		protected MacBindingProject (string languageName) : base (languageName)
		{
			ThrowIfNotCheckInstalled ();
		}

		protected MacBindingProject (string languageName, ProjectCreateInformation info, XmlElement projectOptions)
			: base (languageName, info, projectOptions)
		{
			ThrowIfNotCheckInstalled ();

			//provide the old default value for existing projects; new projects will use the propertygroup defaults
			macResourcePrefix = "Resources";
		}

		public string MacResourcePrefix {
			get { return macResourcePrefix; }
			set {
				// An empty string is stored as null, and only a real change clears the cached
				// prefix array.
				if (value == "")
					value = null;

				if (value == macResourcePrefix)
				   return;
				
				macResourcePrefix = value;
				resourcePrefixes = null;
			}
		}

		public FilePath[] MacBindingResourcePrefixes {
			get {
				if (resourcePrefixes != null)
					return resourcePrefixes;

				// No prefix yields the single default Resources entry. Otherwise the value is
				// split on semicolons and each entry trimmed, so "Resources; Assets ;" gives
				// Resources and Assets, and an entry of spaces only is dropped after trimming.
				if (string.IsNullOrEmpty (MacResourcePrefix))
					return resourcePrefixes = new [] { (FilePath) "Resources" };

				var split = MacResourcePrefix.Split (new [] { ';' } , StringSplitOptions.RemoveEmptyEntries);

				var builder = new List<FilePath> ();
				for (int i = 0; i < split.Length; i++) {
					var f = split [i].Trim ();
					if (f.Length == 0)
						continue;
					builder.Add (f);
				}

				return resourcePrefixes = builder.ToArray ();
			}
		}

		public FilePath DefaultBundleResourceDir {
			get {
				// A null prefix resolves to the project folder itself; a semicolon list is
				// combined as one path segment, not split.
				if (MacResourcePrefix == null)
					return BaseDirectory;
				return BaseDirectory.Combine (MacResourcePrefix);
			}
		}

		public override MacBuildActionPolicy BuildActionPolicy {
			// A new policy is built on every read from the current prefix list.
			get { return new MacBindingBuildActionPolicy (MacBindingResourcePrefixes); }
		}

		static void ThrowIfNotCheckInstalled ()
		{
			if (!MacOSXSdks.XamMac.IsInstalled) {
				string name = GettextCatalog.GetString ("Xamarin.Mac is not installed");
				string message = GettextCatalog.GetString ("The Xamarin.Mac SDK could not be detected. Either it has never been installed or an update of Xcode has removed the SDK. Please re-install Xamarin.Mac, you can download it from the vendor website.{0}{0}https://vendor.example/download", Environment.NewLine);
				throw new UserException (name, message);
			}
		}

		public override SolutionItemConfiguration CreateConfiguration (string name)
		{
			// The binding-specific configuration is created first, then filled from the base
			// configuration for the same name.
			var conf = new MacBindingProjectConfiguration (name);
			//overwrite with platform defaults
			conf.CopyFrom (base.CreateConfiguration (name));
			return conf;
		}

		protected override void OnFileAddedToProject (ProjectFileEventArgs e)
		{
			base.OnFileAddedToProject (e);
			
			// Files added while the project is loading get no stub, so opening a project does not
			// generate files.
			if (Loading)
				return;

			//create a linkwith file for native libraries that are added to the project
			foreach (var node in e) {
				var path = BaseDirectory.Combine (node.ProjectFile.ProjectVirtualPath);
				if (node.ProjectFile.FilePath.HasExtension (".a")) {
					// For lib/libfoo.a the stub is lib/libfoo.linkwith.cs beside it, with the path
					// built from the virtual path under BaseDirectory.
					var meta = path.ParentDirectory.Combine (path.FileNameWithoutExtension + ".linkwith.cs");
					
					// A library that already has this stub as a dependent child is skipped, so
					// adding it again does not duplicate the stub.
					var deps = node.ProjectFile.DependentChildren;
					if (deps != null) {
						bool already = false;
						foreach (var dep in deps) {
							if (dep.FilePath == meta) {
								already = true;
								break;
							}
						}

						if (already)
							continue;
					}
					
					// File.CreateText overwrites any file already at that path; the stub imports
					// the runtime namespace and links the library by file name with SmartLink and
					// ForceLoad on.
					using (var file = File.CreateText (meta)) {
						file.WriteLine ("using {0};", ObjCRuntimeNamespace);
						file.WriteLine ();
						file.WriteLine ("[assembly: LinkWith (\"{0}\", SmartLink = true, ForceLoad = true)]", path.FileName);
					}
					
					// The stub is added as compiled source depending on the library; since it is a
					// .cs file, it does not trigger another stub when this handler runs for it.
					AddFile (new ProjectFile (meta, "Compile") {
						DependsOn = path
					});
				}
			}
		}

		protected override void OnFileRemovedFromProject (ProjectFileEventArgs e)
		{
			base.OnFileRemovedFromProject (e);

			//remove the linkwith files created by OnFileAddedToProject
			foreach (var node in e) {
				// Uses the same path rule as the add handler, but runs during loading too.
				var path = BaseDirectory.Combine (node.ProjectFile.ProjectVirtualPath);
				if (node.ProjectFile.FilePath.HasExtension (".a")) {
					var meta = path.ParentDirectory.Combine (path.FileNameWithoutExtension + ".linkwith.cs");
					
					// An existing stub is deleted from disk and dropped from the project; a
					// library whose stub is already gone is skipped.
					var file = Files.GetFileWithVirtualPath (meta.ToRelative (BaseDirectory));
					if (file != null) {
						if (File.Exists (file.FilePath))
							File.Delete (file.FilePath);
						Files.Remove (file);
					}
				}
			}
		}
		
		protected override BuildResult OnBuild (IProgressMonitor monitor, ConfigurationSelector configuration)
		{
			// If build outside of IDE, then verify license
			if (!IdeApp.IsInitialized && !ActivationService.MonoTouchEntitlements.SupportsBusinessFeatures) {
				var result = new BuildResult ();
				result.AddError (GettextCatalog.GetString (
					"The {0} Edition of Xamarin.Mac does not support building outside of {1}. " +
					"Please go to https://store.vendor.example to upgrade to the Business Edition.",
					ActivationService.MonoTouchEntitlements.EditionName, BrandingService.ApplicationName));
				return result;
			}

			return base.OnBuild (monitor, configuration);
		}
	}

	public class XamMac2BindingProject : MacBindingProject
	{
		public XamMac2BindingProject () : base ()
		{
		}
		
		public XamMac2BindingProject (string languageName) : base (languageName)
		{
		}
		
		public XamMac2BindingProject (string languageName, ProjectCreateInformation info, XmlElement projectOptions)
			: base (languageName, info, projectOptions)
		{
		}

		/// <summary>
		/// Namespace written into generated link stubs for this project type.
		/// </summary>
		protected override string ObjCRuntimeNamespace {
			get { return "ObjCRuntime"; }
		}

		public override TargetFrameworkMoniker GetDefaultTargetFrameworkId ()
		{
			// Copies the shared moniker's identifier and version into a new instance.
			return new TargetFrameworkMoniker (XamMac2Project.DefaultTargetFramework.Identifier, XamMac2Project.DefaultTargetFramework.Version);
		}

		public override bool SupportsFramework (TargetFramework framework)
		{
			//We always support the default for what your installed version of Xamarin.Mac.
			if (framework.Id.Identifier == XamMac2Project.DefaultTargetFramework.Identifier)
				return true;

			return false;
		}

		public override IEnumerable<string> GetProjectTypes ()
		{
			foreach (var type in base.GetProjectTypes ())
				yield return type;
		}
	}
}
