/*
 * Integrates Xamarin.Mac projects into the IDE as a project flavor. It seeds configuration
 * defaults when a project is created from a template and upgrades old target frameworks on load.
 * It archives a built app bundle into an Xcode-style archive folder, refusing to launch a bundle
 * that is missing or needs a newer macOS. It also lists runtime support files, handles icon
 * resources and supplies build actions, native-reference filters and execution targets. The
 * resource prefix kept in resourcePrefix is the state that ties the resource-related members
 * together, since changing it drops the cached ResourcePrefixes.
 */
using MonoDevelop.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Xml;
using MonoDevelop.MacDev.ProjectType;
using MonoDevelop.Projects;
using MonoDevelop.Projects.Extensions;
using MonoDevelop.Core.Serialization;
using MonoDevelop.MacDev.NativeReferences;
using MonoDevelop.MacDev;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Instrumentation;
using MonoDevelop.Core.Execution;
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.MacDev.XcodeSyncing.Common;
using Xamarin.Ide;
using Xamarin.Ide.Archival;
using Xamarin.MacDev;
using Xamarin.Ide.Notifications;
using Xamarin.Components.Ide.Activation;
using Xamarin.Ide.Components;
using Xamarin.Ide.Telemetry;
using Xamarin.Ide.GettingStarted;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;

namespace MonoDevelop.MonoMac
{
	public abstract partial class XamMacProjectFlavorBase: MacProjectFlavor, IXamarinProject, IXamarinGettingStartedExtension
	{
		/// <summary>
		/// Incremented once by SendPublishBuildTelemetry, with SDK, architecture and package
		/// metadata, after an archive's Info.plist has been saved.
		/// </summary>
		static Counter PublishCounter = InstrumentationService.CreateCounter ("Ide.Publish.Build.Mac", "Publishing");

		internal const string AUTOMATIC_PROVISION = "Automatic";
		/// <summary>
		/// Leading parts of Apple signing-certificate names; template creation sets
		/// DEVELOPER_CERT_PREFIX as the signing key of every configuration not named Release.
		/// </summary>
		internal const string DEVELOPER_CERT_PREFIX = "Mac Developer";
		internal const string APPLICATION_CERT_PREFIX = "Developer ID Application";
		internal const string INSTALLER_CERT_PREFIX = "Developer ID Installer";
		internal const string THIRD_PARTY_APPLICATION_CERT_PREFIX = "3rd Party Mac Developer Application";
		internal const string THIRD_PARTY_INSTALLER_CERT_PREFIX = "3rd Party Mac Developer Installer";

		static XamMacProjectFlavorBase ()
		{
			var xamMacSdk = MacOSXSdks.XamMac;
		}

		public override string SdkRoot {
			get { return "macosx"; }
		}

		public static XamMacProjectFlavorBase CurrentSelectedProject {
			get {
				// The solution's startup item is only tried when the selection is a DotNetProject
				// without this flavor; any other selection, or none, gives null.
				if (IdeApp.ProjectOperations.CurrentSelectedProject is DotNetProject p) {
					XamMacProjectFlavorBase proj = p.GetFlavor<XamMacProjectFlavorBase> ();
					if (proj != null)
						return proj;
					var sln = IdeApp.ProjectOperations.CurrentSelectedSolution;
					if (sln != null) {
						p = sln.StartupItem as DotNetProject;
						proj = p != null ? p.GetFlavor<XamMacProjectFlavorBase>() : null;
						if (proj != null)
							return proj;
					}
				}
				return null;
			}
		}

		[ItemProperty("MonoMacResourcePrefix")]
		string resourcePrefix;
		public override string ResourcePrefix {
			get { return resourcePrefix; }
			set {
				// An empty string is stored as null, so setting "" when the prefix is already null
				// is treated as no change.
				if (value == "")
					value = null;
				if (value == resourcePrefix)
					return;
				// Drops the prefix list derived from the old value so it no longer reflects the
				// previous prefix.
				ResourcePrefixes = null;
				resourcePrefix = value;
			}
		}

		public override PlatformName Platform {
			get {
				return PlatformName.MacOSX;
			}
		}

		public virtual bool IsAppExtension {
			get {
				return false;
			}
		}

		protected virtual void ThrowIfNotCheckInstalled (ProjectCreateInformation info)
		{
		}

		public virtual bool CanBundleMonoRuntime {
			get {
				return false;
			}
		}

		public virtual bool IsMonoRuntimeBundlingRequired {
			get {
				return false;
			}
		}

		protected XamMacProjectFlavorBase ()
		{
			// Called with null because no creation info exists yet; the base implementation does
			// nothing, and subclasses can throw to stop construction.
			ThrowIfNotCheckInstalled (null);
		}

		protected override string OnGetDefaultTargetPlatform (ProjectCreateInformation projectCreateInfo)
		{
			return string.Empty;
		}

		protected override void OnInitializeFromTemplate (ProjectCreateInformation projectCreateInfo, XmlElement template)
		{
			base.OnInitializeFromTemplate (projectCreateInfo, template);
			ThrowIfNotCheckInstalled (projectCreateInfo);
			// Assigned to the field rather than the property, so ResourcePrefixes is not cleared
			// here.
			resourcePrefix = "Resources";

			//can only do build config for executables
			if (Project.CompileTarget != CompileTarget.Exe && !IsAppExtension)
				return;

			// The cast below depends on OnCreateConfiguration having created every configuration
			// as a MonoMacProjectConfiguration.
			var count = Project.Configurations.Count;
			for (var i = 0; i < count; i++) {
				var config = (MonoMacProjectConfiguration) Project.Configurations [i];
				config.UseRefCounting = this is XamMac2ProjectFlavor;
				config.UseSGen = this is XamMac2ProjectFlavor;

				// Profiling is on only for the XamMac2 flavor's configuration named Debug, and
				// only when the license allows the visual profiler tools.
				config.Profiling = this is XamMac2ProjectFlavor
					&& Project.Configurations[i].Name == "Debug" 
					&& ActivationService.SupportsFeatures (XamarinProduct.Mac, Restriction.VisualProfilerTools);

				//Release defaults
				if (Project.Configurations[i].Name == "Release") {
					config.LinkMode = MonoMacLinkMode.SdkOnly;
					config.EnableCodeSigning = false;
					config.IncludeMonoRuntime = true;
					config.CreatePackage = true;
					config.DebugType = "pdbonly";
					config.CodeSignEntitlements = "Entitlements.plist";
				}
				else {
					// For a template with Debug and Release, Debug gets this signing key, while
					// Release gets SDK-only linking, a bundled Mono runtime and a package, with
					// signing off.
					config.CodeSigningKey = DEVELOPER_CERT_PREFIX;
				}
			}
		}

		public XamarinProduct Product {
			get { return XamarinProduct.Mac; }
		}

		public override MacBuildActionPolicy BuildActionPolicy {
			get { return new MonoMacBuildActionPolicy (ResourcePrefixes); }
		}

		public override XcodeProjectFlavor ProjectFlavor {
			get { return XcodeProjectFlavor.MonoMac; }
		}

		protected override void OnEndLoad ()
		{
			// Projects saved against .NET 3.5 are moved to 4.0 before the base load finishes,
			// matching OnGetSupportsFramework, which rejects frameworks that cannot use 4.0
			// assemblies.
			if (Project.TargetFramework.Id == TargetFrameworkMoniker.NET_3_5)
				Project.TargetFramework = Runtime.SystemAssemblyService.GetTargetFramework (TargetFrameworkMoniker.NET_4_0);
			base.OnEndLoad ();
		}

		protected override bool OnGetSupportsFramework (TargetFramework framework)
		{
			return framework.CanReferenceAssembliesTargetingFramework (TargetFrameworkMoniker.NET_4_0) && base.OnGetSupportsFramework (framework);
		}

		protected override SolutionItemConfiguration OnCreateConfiguration (string id, ConfigurationKind kind)
		{
			var config = new MonoMacProjectConfiguration (id);
			// Copies what the base configuration set up into the Mac-specific configuration type,
			// which the casts elsewhere in this class depend on.
			config.CopyFrom (base.OnCreateConfiguration (id, kind), false);
			return config;
		}

		public override bool IsReleasableConfiguration (ConfigurationSelector selector, out ConfigurationErrorMessage error)
		{
			error = null;
			return true;
		}

		/// <summary>
		/// Only executables that are not app extensions can be archived, the same condition that
		/// gates template configuration defaults.
		/// </summary>
		public override bool CanArchive () => Project.CompileTarget == CompileTarget.Exe && !IsAppExtension;

		public override async Task<bool> ArchiveAsync (ProgressMonitor monitor, ConfigurationSelector selector)
		{
			// Builds first; a build with errors ends the archive before any directory is created.
			var result = await IdeApp.ProjectOperations.Build (Project).Task;
			if (result.HasErrors)
				return false;

			var cfg = (MonoMacProjectConfiguration) Project.GetConfiguration (selector);
			// One timestamp names the archive directory and is later written as CreationDate in
			// UTC, so the two agree.
			var now = DateTime.Now;
			FilePath archiveDir;

			try {
				archiveDir = CreateArchiveDirectory (now);
			} catch (UnauthorizedAccessException ex) {
				LoggingService.LogError (string.Format ("Error creating archive directory: {0}", ex.Message), ex);
				monitor.ReportError (GettextCatalog.GetString ("Cannot create archive. Access denied to file or directory."), null);
				return false;
			}

			try {
				// Info.plist and the signing identity are read from the built bundle, not from the
				// copy made below.
				var plist = PDictionary.FromFile (cfg.AppDirectory.Combine ("Contents", "Info.plist"));
				var signingIdentity = GetSigningIdentity (cfg.AppDirectory.Combine ("Contents", "embedded.provisionprofile"));

				var archivedAppDir = archiveDir.Combine ("Products", "Applications", cfg.AppDirectory.FileName);
				MacUtils.Ditto (cfg.AppDirectory, archivedAppDir);

				if (Directory.Exists (cfg.DSYMsDirectory)) {
					var dsyms = archiveDir.Combine ("dSYMs", cfg.DSYMsDirectory.FileName);
					MacUtils.Ditto (cfg.DSYMsDirectory, dsyms);
				}

				if (Directory.Exists (cfg.MSYMsDirectory)) {
					var msyms = archiveDir.Combine ("mSYMs", cfg.MSYMsDirectory.FileName);
					MacUtils.Ditto (cfg.MSYMsDirectory, msyms);
				}

				//Only resign codesigned apps
				if (cfg.EnableCodeSigning && signingIdentity != null) {
					var entitlements = archivedAppDir.Combine ("Contents", "Resources", "archived-expanded-entitlements.xcent");
					var originalEntitlements = cfg.CompiledOutputName.ChangeExtension (".xcent");
					System.IO.File.Copy (originalEntitlements, entitlements, true);

					var signResult = new BuildResult ();
					// On signing errors each error is reported and the partly filled archive
					// directory is removed, so no incomplete archive is left.
					if (signResult.Append (MonoMacBuildExtension.SignAppBundle (monitor, this, cfg, signingIdentity, archivedAppDir, originalEntitlements)).ErrorCount > 0) {
						for (int i = 0; i < signResult.Errors.Count; i++) {
							monitor.ReportError (signResult.Errors [i].ErrorText, null);
						}
						Directory.Delete (archiveDir, true);
						return false;
					}
				}

				var pRoot = new PDictionary ();
				var pApplicationProperties = new PDictionary ();
				pApplicationProperties.Add ("ApplicationPath", new PString (string.Format ("Applications/{0}", cfg.AppDirectory.FileName)));
				pApplicationProperties.Add ("CFBundleIdentifier", new PString (plist.GetCFBundleIdentifier ()));
				// Falls back to CFBundleVersion: a plist with only CFBundleVersion "12" gives "12"
				// for both CFBundleShortVersionString and CFBundleVersion.
				if (plist.GetCFBundleShortVersionString () != null) {
					pApplicationProperties.Add ("CFBundleShortVersionString", new PString (plist.GetCFBundleShortVersionString ()));
				} else if (plist.GetCFBundleVersion () != null) {
					pApplicationProperties.Add ("CFBundleShortVersionString", new PString (plist.GetCFBundleVersion ()));
				}

				if (plist.GetCFBundleVersion () != null) {
					pApplicationProperties.Add ("CFBundleVersion", new PString (plist.GetCFBundleVersion ()));
				}

				var icons = plist.GetCFBundleIconFiles ();
				var legacyIcon = plist.GetCFBundleIconFile ();
				var pIconPaths = new PArray ();
				if (icons != null && icons.Count > 0) {
					// Icon entries with no value are skipped; for bundle "Foo.app" and icon
					// "AppIcon.icns" the entry is "Applications/Foo.app/AppIcon.icns".
					foreach (var iconname in icons.Cast<PString>().Where (p => p.Value != null)) {
						pIconPaths.Add (new PString (string.Format ("Applications/{0}/{1}", cfg.AppDirectory.FileName, iconname.Value)));
					}
				}

				if (!string.IsNullOrEmpty (legacyIcon)) {
					//using String.Format as Combine doesn't handle list separators correctly
					pIconPaths.Add (new PString (string.Format ("Applications/{0}/{1}", cfg.AppDirectory.FileName, legacyIcon)));
				}
				// IconPaths is left out entirely when neither the icon list nor the single legacy
				// icon name yields any path.
				if (pIconPaths.Count > 0) {
					pApplicationProperties.Add ("IconPaths", pIconPaths);
				}
				if (signingIdentity != null)
					pApplicationProperties.Add ("SigningIdentity", new PString (Keychain.GetCertificateCommonName (signingIdentity)));

				pRoot.Add ("ApplicationProperties", pApplicationProperties);

				pRoot.Add ("ArchiveVersion", new PNumber (2));
				pRoot.Add ("CreationDate", new PDate (now.ToUniversalTime ()));
				pRoot.Add ("Name", new PString (plist.GetCFBundleName ()));
				pRoot.Add ("SchemeName", new PString (Project.Name));

				pRoot.Add ("SolutionName", new PString (Project.ParentSolution.Name));
				pRoot.Add ("SolutionPath", new PString (Project.ParentSolution.FileName));

				pRoot.Save (archiveDir.Combine ("Info.plist"), false, false);

				SendPublishBuildTelemetry(cfg, plist, Project);
			} catch {
				System.IO.Directory.Delete (archiveDir, true);
				throw;
			}

			return true;
		}

		static void SendPublishBuildTelemetry (MonoMacProjectConfiguration cfg, PDictionary plist, DotNetProject project)
		{
			try {
				var metadata = new Dictionary<string, object> ();

				// A configuration left on the default SDK is reported as "[Default] " followed by
				// the native default version.
				if (cfg.MacOSXSdkVersion.IsUseDefault) {
					var defaultVersion = MacOSXSdkVersion.GetDefault (MacOSXSdks.Native);
					metadata ["SdkVersion"] = string.Format ("[Default] {0}", defaultVersion);
				} else {
					metadata ["SdkVersion"] = cfg.MacOSXSdkVersion.ToString ();
				}

				metadata ["SupportedArchitectures"] = cfg.XamMacArch.ToString ();
				metadata ["MinimumOSVersion"] = GetLSMinimumOSVersion (plist);
				metadata ["XcodeVersion"] = AppleSdkSettings.XcodeVersion.ToString ();
				metadata ["NugetPackages"] = ProjectArchiving.GetNugetNames (project);

				PublishCounter.Inc (1, null, metadata);
			} catch (Exception e) {
				LoggingService.LogError ("Analytics Failure", e);
			}
		}

		static string GetLSMinimumOSVersion (PDictionary dict)
		{
			// Gives null when the plist has no LSMinimumSystemVersion string.
			var minVersion = dict.Get<PString> ("LSMinimumSystemVersion");
			if (minVersion != null)
				return minVersion.Value;
			return null;
		}

		protected override ProjectRunConfiguration OnCreateRunConfiguration (string name)
		{
			return new MonoMacRunConfiguration (name);
		}

		protected override ExecutionCommand OnCreateExecutionCommand (ConfigurationSelector configSel, DotNetProjectConfiguration configuration, ProjectRunConfiguration runConfiguration)
		{
			var conf = (MonoMacProjectConfiguration) configuration;
			var mmconf = (MonoMacRunConfiguration) runConfiguration;

			// The command runs the native executable inside the built app bundle, with the run
			// configuration's arguments and environment variables.
			return new MonoMacExecutionCommand (Project.TargetRuntime, Project.TargetFramework, conf.AppDirectory, conf.NativeExecutable, conf.DebugSymbols) {
				UserAssemblyPaths = Project.GetUserAssemblyPaths (configSel),
				Arguments = mmconf.StartArguments,
				EnvironmentVariables = mmconf.EnvironmentVariables,
			};
		}

		protected override Task OnExecute (ProgressMonitor monitor, ExecutionContext context, ConfigurationSelector configuration, SolutionItemRunConfiguration runConfiguration)
		{
			var conf = (MonoMacProjectConfiguration) Project.GetConfiguration (configuration);
			// A missing bundle shows an error on the GTK thread and returns a completed task, so
			// nothing is launched.
			if (!Directory.Exists (conf.AppDirectory)) {
				Gtk.Application.Invoke ((o, args) => {
					MessageService.ShowError (GettextCatalog.GetString ("The application has not been built."));
				});
				return Task.FromResult (0);
			}

			try {
				var plist = PDictionary.FromFile (conf.AppDirectory.Combine ("Contents", "Info.plist"));
				var systemVersion = new MacOSXSdkVersion (MacSystemInformation.OsVersion);
				var minimumSystemVersionString = plist.GetMinimumSystemVersion ();
				var minimumSystemVersion = MacOSXSdkVersion.Parse (minimumSystemVersionString);

				// An app whose Info.plist requires 10.15 on a system running 10.14 shows this
				// error and is not launched.
				if (minimumSystemVersion > systemVersion) {
					Gtk.Application.Invoke ((o, args) => {
						MessageService.ShowError (GettextCatalog.GetString ("The application requires at least macOS {0} in order to run. The current system is running macOS {1}", minimumSystemVersion, systemVersion));
					});
					return Task.FromResult (0);
				}
			} catch (Exception ex) {
				// Any failure reading or parsing the plist is only logged at debug level, and the
				// launch goes ahead.
				LoggingService.LogDebug ("Failed to get Info.plist MinimumSystemVersion: {0}", ex);
			}

			return base.OnExecute (monitor, context, configuration, runConfiguration);
		}

		protected override void OnPopulateSupportFileList (FileCopySet list, ConfigurationSelector configuration)
		{
			base.OnPopulateSupportFileList (list, configuration);

			var assemblies = new List<SystemAssembly> ();
			// read only set, do not use Project.ReferencedAssemblies
			foreach (var projectReference in Project.References) {
				if (projectReference.Package == null)
					continue;

				// Only package references to Xamarin.Mac, xammac or monomac contribute assemblies;
				// references without a package are skipped above.
				if (projectReference.Package.Name == "Xamarin.Mac" || projectReference.Package.Name == "xammac" || projectReference.Package.Name == "monomac") {
					if (projectReference.ReferenceType == ReferenceType.Package) {
						assemblies.AddRange (projectReference.Package.Assemblies);
					}
				}
			}

			foreach (var assembly in assemblies) {
				list.Add (assembly.Location);

				var conf = (MonoMacProjectConfiguration)Project.GetConfiguration (configuration);
				// Debug info files are added only when the configuration emits debug symbols and
				// the runtime's debug file for that assembly exists on disk.
				if (conf.DebugSymbols) {
					var mdb = Project.TargetRuntime.GetAssemblyDebugInfoFile (assembly.Location);
					if (File.Exists (mdb))
						list.Add (mdb);
				}
			}
		}

		public override bool SupportsNativeReferences {
			// Native references are offered for executables only, while the folder is always
			// shown.
			get { return Project.CompileTarget == CompileTarget.Exe; }
		}

		public override bool AlwaysShowNativeReferencesFolder {
			get {
				return true;
			}
		}

		public override IEnumerable<NativeReferenceFileFilter> NativeReferenceFileFilters {
			get {
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Static Library"), ".a");
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Dynamic Library"), ".dylib");
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Framework Library"), ".framework");
			}
		}

		public Uri GettingStartedPageUri {
			get {
				// Only C# projects get a getting-started page; other languages get null.
				if (Project.LanguageName != "C#")
					return null;
				return new Uri ("ide:GettingStarted-XamarinMac.html");
			}
		}

		public virtual bool ShouldHaveInfoPlistDocument {
			get {
				return !(Project.CompileTarget == CompileTarget.Library);
			}
		}

		public override PDictionary GetInfoPlistDocument (bool addIfMissing)
		{
			// Libraries get null even when addIfMissing is true, so no Info.plist is created for
			// them.
			return ShouldHaveInfoPlistDocument ? base.GetInfoPlistDocument (addIfMissing) : null;
		}

		/// <summary>
		/// These static arrays are returned directly and shared by every instance, so callers must
		/// not modify them.
		/// </summary>
		static readonly string[] assetCatalogExtensions = new[] { ".iconset", ".imageset" };
		public override string[] AssetCatalogExtensions {
			get { return assetCatalogExtensions; }
		}

		static readonly string[] imageExtensions = new string[] { ".icns", ".jpeg", ".jpg", ".png" };
		protected override string[] ImageExtensions {
			get { return imageExtensions; }
		}

		public override ProjectFile FindOrAddIconResource (FilePath path)
		{
			var file = Project.GetProjectFile (path);
			if (file != null) {
				var id = GetIconResourceId (file);
				// A resource ID containing '/' means the icon sits in a subfolder, which is not
				// allowed; the user can move it to the default bundle resource folder or cancel
				// with null.
				if (id.IndexOf ('/') != -1) {
					var btn = MessageService.AskQuestion (
						GettextCatalog.GetString ("Icon must be located in the root Resource folder."),
						                              GettextCatalog.GetString ("Would you like to move it to {0}?", ResourcePrefixes [0]), 1,
						AlertButton.Yes, AlertButton.No);

					if (btn == AlertButton.No)
						return null;

					var newPath = DefaultBundleResourceDir.Combine (path.FileName);

					using (var monitor = IdeApp.Workbench.ProgressMonitors.GetStatusProgressMonitor (
						GettextCatalog.GetString ("Moving file..."),
						Stock.StatusSolutionOperation, true)) {
						// Moves the file within the project, then starts a save without waiting
						// for it before looking up the moved file.
						IdeApp.ProjectOperations.TransferFiles (monitor, Project, path, Project, newPath, true, true);
					}
					IdeApp.ProjectOperations.SaveAsync (Project);

					return Project.GetProjectFile (newPath);
				}

				return file;
			}

			var innerIconName = path.FileNameWithoutExtension;
			// A path that is not a project file is matched to an existing icon by file name
			// without extension, so that icon's file is overwritten and returned.
			file = GetIconProjectFileByName (innerIconName);
			bool addToProject = false;

			FilePath iconPath;
			if (file != null) {
				iconPath = file.FilePath;
			} else {
				// With no match, "/tmp/AppIcon.ICNS" becomes "AppIcon.icns" in the default bundle
				// resource folder and is added to the project later.
				var mmIconName = innerIconName + path.Extension.ToLowerInvariant ();
				iconPath = DefaultBundleResourceDir.Combine (mmIconName);
				addToProject = true;
			}

			if (path != iconPath) {
				//remove old file
				try {
					// An existing file at the target is replaced only if CheckOverwriteIcon
					// approves; declining returns null and changes nothing.
					if (System.IO.File.Exists (iconPath) && !CheckOverwriteIcon (iconPath))
						return null;
				} catch (System.Exception ex) {
					MessageService.ShowError (GettextCatalog.GetString ("Error while removing existing icon."), ex);
					return null;
				}

				//copy the file
				try {
					if (!Directory.Exists (iconPath.ParentDirectory))
						Directory.CreateDirectory (iconPath.ParentDirectory);

					// Copies by streams into a new or truncated target, after creating the
					// target's parent folder if it does not exist.
					using (var src = File.OpenRead (path))
					using (var dest = File.Create (iconPath))
						src.CopyTo (dest, 4096);
				} catch (Exception ex) {
					MessageService.ShowError (GettextCatalog.GetString ("Error while copying icon."), ex);
					return null;
				}
			}
			if (addToProject) {
				// Only new icons are added, as BundleResource items, and the project is saved
				// without waiting for the save.
				file = Project.AddFile (iconPath, "BundleResource");
				IdeApp.ProjectOperations.SaveAsync (Project);
			}

			return file;
		}

		protected override IList<string> OnGetCommonBuildActions ()
		{
			// A fresh array is built on each call, listing the common build actions offered for
			// this project type.
			return new string[] {
				"None",
				"Compile",
				"Content",
				"EmbeddedResource",
				"InterfaceDefinition",
				"IntentDefinition",
				"BundleResource",
				"AtlasTexture",
				"ImageAsset",
				"SceneKitAsset",
				"Collada",
				"Metal",
				"CoreMLModel",
			};
		}

		public override bool SupportsSiriIntents {
			get {
				return MacOSXSdks.XamMac.SupportsSiriIntents;
			}
		}

		static readonly string[] groupedExtensions = new[] { ".xib" };
		protected override IList<string> GroupedExtensions {
			get { return groupedExtensions; }
		}

		public override void Dispose ()
		{
			base.Dispose ();

			// Cleared after disposal so a second Dispose does not dispose the tracker again.
			if (XcodeProjectTracker != null) {
				XcodeProjectTracker.Dispose ();
				XcodeProjectTracker = null;
			}
		}


		protected override IEnumerable<ExecutionTarget> OnGetExecutionTargets (ConfigurationSelector configuration)
		{
			foreach (var c in base.OnGetExecutionTargets(configuration))
				yield return c;
			// The base targets come first, followed by one Mac target named "Test1" with the macOS
			// menu image.
			MacExecutionTarget m = new MacExecutionTarget ("Test1");
			m.Image = "md-platform-macos-menu";
			yield return m;
		}
	}
}
