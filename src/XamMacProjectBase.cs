/*
 * Provides the shared IDE project behaviour for Mac application and library projects. The creation
 * constructor gives new Exe projects per-configuration build and signing defaults, and loading
 * moves .NET 3.5 projects to 4.0. ArchiveAsync copies a built app bundle and its dSYMs into a new
 * archive directory, re-signs the copy when signing is enabled, and writes an archive Info.plist
 * built from the app's own Info.plist. It then reports publish telemetry, and if any step fails
 * the archive directory is deleted. Running, support-file copying, archiving and designer-file
 * grouping all read the MonoMacProjectConfiguration picked by the configuration selector. The
 * Xcode project tracker is created on first use and released in Dispose.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

using Xamarin.MacDev;
using Xamarin.Ide;
using Xamarin.Ide.Components;
using Mono.Addins;

using MonoDevelop.Core;
using MonoDevelop.Core.Instrumentation;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Projects;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui;
using MonoDevelop.MacDev;
using MonoDevelop.DesignerSupport;
using MonoDevelop.MacDev.XcodeSyncing;
using MonoDevelop.MacDev.NativeReferences;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Execution;
using Xamarin.Components.Ide.Activation;

using ICSharpCode.NRefactory.CSharp;
using MonoDevelop.Ide.FindInFiles;

namespace MonoDevelop.MonoMac {
	
	public abstract class XamMacProjectBase : MacProject, IXamarinProject
	{
		/// <summary>
		/// Incremented once per archive by SendPublishBuildTelemetry, with the SDK, architecture,
		/// OS, Xcode and NuGet details as its metadata.
		/// </summary>
		static Counter PublishCounter = InstrumentationService.CreateCounter ("Ide.Publish.Build.Mac", "Publishing");			
				
		internal const string AUTOMATIC_PROVISION = "Automatic";
		/// <summary>
		/// The creation constructor stores DEVELOPER_CERT_PREFIX as the signing key for non-Release
		/// configurations and APPLICATION_CERT_PREFIX for Release.
		/// </summary>
		internal const string DEVELOPER_CERT_PREFIX = "Mac Developer";
		internal const string APPLICATION_CERT_PREFIX = "Developer ID Application";
		internal const string INSTALLER_CERT_PREFIX = "Developer ID Installer";
		internal const string THIRD_PARTY_APPLICATION_CERT_PREFIX = "3rd Party Mac Developer Application";
		internal const string THIRD_PARTY_INSTALLER_CERT_PREFIX = "3rd Party Mac Developer Installer";

		/// <summary>
		/// Serialized under the MonoMacResourcePrefix project property; new projects start with
		/// "Resources", and the setter stores an empty string as null.
		/// </summary>
		[ItemProperty ("MonoMacResourcePrefix")]
        string resourcePrefix;
		/// <summary>
		/// Filled in by the XcodeProjectTracker getter on first access and cleared again in
		/// Dispose.
		/// </summary>
		XcodeProjectTracker projectTracker;

		static readonly string[] assetCatalogExtensions = new[] { ".iconset", ".imageset" };
		static readonly string[] imageExtensions = new [] { ".icns", ".jpeg", ".jpg", ".png" };
		/// <summary>
		/// Passed to CodeBehind.GuessDependencies when files are added, so designer files with
		/// these extensions are grouped.
		/// </summary>
		static readonly string[] groupedExtensions = new [] { ".xib" };

		static XamMacProjectBase ()
		{
			var xamMacSdk = MacOSXSdks.XamMac;
		}

		protected XamMacProjectBase ()
		{
			// No creation info exists on this path, so the check hook receives null.
			ThrowIfNotCheckInstalled (null);
		}
		
		protected XamMacProjectBase (string languageName) : base (languageName)
		{
			ThrowIfNotCheckInstalled (null);
		}
		
		/// <summary>
		/// Used when a project is created new; only this constructor sets the resource prefix and
		/// configuration defaults.
		/// </summary>
		protected XamMacProjectBase (string languageName, ProjectCreateInformation info, XmlElement projectOptions) : base (languageName, info, projectOptions)
		{
			ThrowIfNotCheckInstalled (info);
			resourcePrefix = "Resources";

			if (CompileTarget == CompileTarget.Exe) {
				FilePath binPath = info != null ? info.BinPath : new FilePath ("bin");
				// Each configuration is set independently, so walking from last to first gives the
				// same result as a forward loop.
				for (int i = Configurations.Count; i-- > 0; ) {
					var monoMacProjectConfiguration = (MonoMacProjectConfiguration) Configurations [i];
					// Ref counting and SGen follow the concrete type, and profiling needs both
					// that type and the exact name "Debug". Example: an XamMac2Project "Release"
					// gets ref counting and SGen, no profiling, SdkOnly linking, Developer ID
					// signing, a bundled runtime and a package.
					monoMacProjectConfiguration.UseRefCounting = this is XamMac2Project;
					monoMacProjectConfiguration.UseSGen = this is XamMac2Project;
					monoMacProjectConfiguration.Profiling = (this is XamMac2Project) && (Configurations [i].Name == "Debug");

					// The match is on the exact name "Release"; every other configuration,
					// whatever its name, only gets the developer certificate prefix.
					if (Configurations [i].Name == "Release") {
						monoMacProjectConfiguration.LinkMode = MonoMacLinkMode.SdkOnly;
						monoMacProjectConfiguration.CodeSigningKey = APPLICATION_CERT_PREFIX;
						monoMacProjectConfiguration.EnableCodeSigning = true;
						monoMacProjectConfiguration.IncludeMonoRuntime = true;
						monoMacProjectConfiguration.CreatePackage = true;
					} else {
						monoMacProjectConfiguration.CodeSigningKey = DEVELOPER_CERT_PREFIX;
					}
				}
			}
		}

		public static XamMacProjectBase CurrentSelectedProject {
			get {
				// Falls back to the startup item of the current solution when the selected project
				// is not of this type; yields null when neither is.
				return IdeApp.ProjectOperations.CurrentSelectedProject as XamMacProjectBase ?? IdeApp.ProjectOperations.CurrentSelectedSolution?.StartupItem as XamMacProjectBase;
			}
		}
		
		public override string ResourcePrefix {
			get { return resourcePrefix; }
			set {
				// An empty string is stored as null, and assigning the current value returns
				// before base.ResourcePrefixes is cleared.
				if (value == "")
					value = null;
				if (value == resourcePrefix)
					return;
				
				base.ResourcePrefixes = null;
				resourcePrefix = value;
			}
		}

		/// <summary>
		/// Called by every constructor; only the creation constructor passes real creation info.
		/// The base version does nothing.
		/// </summary>
		protected virtual void ThrowIfNotCheckInstalled (ProjectCreateInformation info)
		{}

		public virtual bool CanBundleMonoRuntime {
			get {
				return false;
			}
		}

		public virtual bool IsMonoRuntimeBundlingRequired {
			get { return false; }
		}

		/// <summary>
		/// Reports null for every reference here.
		/// </summary>
		public virtual ActivationReason ValidateReference (XamarinEntitlements entitlements, ProjectReference reference)
		{
			return null;
		}

		public XamarinProduct Product {
			get { return XamarinProduct.MonoMac; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		ComponentReferencingProjectAdaptor componentReferencingAdaptor;

		public ComponentReferencingProjectAdaptor ComponentReferencingAdaptor {
			get { return componentReferencingAdaptor; }
			private set { componentReferencingAdaptor = value; }
		}

		protected override void OnBoundToSolution ()
		{
			// The adaptor is created and bound before the base class handles the binding.
			ComponentReferencingAdaptor = new ComponentReferencingProjectAdaptor(this);
			ComponentReferencingAdaptor.BindToProject ();
			base.OnBoundToSolution ();
		}
		
		public override MacBuildActionPolicy BuildActionPolicy {
			get {
				// A new policy is built on every read from the current base.ResourcePrefixes, so
				// it reflects prefix changes.
				return new MonoMacBuildActionPolicy (base.ResourcePrefixes);
			}
		}

		protected virtual XcodeProjectTracker CreateXcodeProjectTracker ()
		{
			return new MonoMacXcodeProjectTracker (this);
		}

		public override XcodeProjectTracker XcodeProjectTracker {
			// Built through the virtual factory on first read; after Dispose clears the field, the
			// next read builds a new tracker.
			get { return projectTracker ?? (projectTracker = CreateXcodeProjectTracker ()); }
		}
		
		protected override void OnEndLoad ()
		{
			// Done before base.OnEndLoad so the base class sees the upgraded framework.
			if (TargetFramework.Id == TargetFrameworkMoniker.NET_3_5) {
				TargetFramework = Runtime.SystemAssemblyService.GetTargetFramework (TargetFrameworkMoniker.NET_4_0);
			}
			
			base.OnEndLoad ();
		}
		
		public override bool SupportsFramework (TargetFramework framework)
		{
			// A framework must both reference .NET 4.0 assemblies and pass the base class check.
			return framework.CanReferenceAssembliesTargetingFramework (TargetFrameworkMoniker.NET_4_0) && base.SupportsFramework (framework);
		}

		public override SolutionItemConfiguration CreateConfiguration (string name)
		{
			var conf = new MonoMacProjectConfiguration (name);
			// Base configuration settings are copied into the Mac-specific configuration so its
			// defaults carry over.
			conf.CopyFrom (base.CreateConfiguration (name));
			return conf;
		}

		public override bool IsReleasableConfiguration (ConfigurationSelector selector, out string additionalInfo)
		{
			additionalInfo = null;
			return true;
		}

		public override bool CanArchive ()
		{
			// Only executable projects produce an app bundle to archive.
			return CompileTarget == CompileTarget.Exe;
		}

		public override Task ArchiveAsync (IProgressMonitor monitor, ConfigurationSelector selector)
		{
			var configuration = (MonoMacProjectConfiguration) GetConfiguration (selector);
			// One timestamp serves the archive directory and the plist CreationDate, which is
			// stored in UTC.
			var creationDate = DateTime.Now;
			var archiveDir = CreateArchiveDirectory (creationDate);

			// Any exception from here on deletes the whole archive directory and is rethrown.
			try {
				// Read from the built bundle, so the app must be built before archiving.
				var plist = PDictionary.FromFile (configuration.AppDirectory.Combine ("Contents", "Info.plist"));
				// May be null; then re-signing is skipped and no SigningIdentity key is written.
				var identity = GetSigningIdentity (configuration.AppDirectory.Combine ("Contents", "embedded.provisionprofile"));

				// copy app
				var outputAppDir = archiveDir.Combine ("Products", "Applications", configuration.AppDirectory.FileName);
				// Copied with ditto into Products/Applications/<bundle name> inside the archive.
				MacUtils.Ditto (configuration.AppDirectory, outputAppDir);
				
				// copy dSYMs
				if (Directory.Exists (configuration.DSYMsDirectory)) {
					var dsymsOutputDir = archiveDir.Combine ("dSYMs", configuration.DSYMsDirectory.FileName);
					MacUtils.Ditto (configuration.DSYMsDirectory, dsymsOutputDir);
				}

				// sign using xcent file directly
				if (configuration.EnableCodeSigning && identity != null) {
					// overwrite archived-expanded-entitlements.xcent with entitlements.xcent
					var outputXcent = outputAppDir.Combine ("Contents", "Resources", "archived-expanded-entitlements.xcent");
					// The entitlements file sits next to the compiled output with a .xcent
					// extension, and it overwrites the bundle's archived copy.
					var inputXcent = configuration.CompiledOutputName.ChangeExtension (".xcent");
					File.Copy (inputXcent, outputXcent, true);

					var outputResourceRules = outputAppDir.Combine ("Contents", "ResourceRules.plist");

					var br = new BuildResult ();
					// Signing results are gathered in a BuildResult; the first error's text
					// becomes the exception, which removes the archive.
					if (br.Append (MonoMacBuildExtension.SignAppBundle (monitor, this, configuration, identity, outputAppDir, inputXcent)).ErrorCount > 0) {
						throw new Exception (br.Errors.First ().ErrorText);
					}
				}

				// prep info.plist
				var archPlist = new PDictionary ();
				var appProps = new PDictionary ();
				appProps.Add ("ApplicationPath", new PString (String.Format ("Applications/{0}", configuration.AppDirectory.FileName)));
				appProps.Add ("CFBundleIdentifier", new PString (plist.GetCFBundleIdentifier ()));
				// Falls back to CFBundleVersion for the short version. Example: a plist with only
				// CFBundleVersion "12" gets "12" in both keys.
				if (plist.GetCFBundleShortVersionString () != null)
					appProps.Add ("CFBundleShortVersionString", new PString (plist.GetCFBundleShortVersionString ()));
				else if (plist.GetCFBundleVersion () != null)
					appProps.Add ("CFBundleShortVersionString", new PString (plist.GetCFBundleVersion () ));
				if (plist.GetCFBundleVersion () != null)
					appProps.Add ("CFBundleVersion", new PString (plist.GetCFBundleVersion () ));

				//Icons
				PArray CFBundleIconFiles = plist.GetCFBundleIconFiles ();
				string CFBundleIconFile = plist.GetCFBundleIconFile ();

				PArray Icons = new PArray ();

				// Each entry is prefixed with the app path. Example: bundle "Foo.app" and icon
				// "Icon.icns" give "Applications/Foo.app/Icon.icns"; entries with a null value are
				// skipped.
				if (CFBundleIconFiles != null && CFBundleIconFiles.Count > 0) {
					foreach (PString s in CFBundleIconFiles.Cast<PString> ().Where (p => p.Value != null)) {
						Icons.Add (new PString (String.Format ("Applications/{0}/{1}", configuration.AppDirectory.FileName, s.Value)));
					}
				}

				if (!string.IsNullOrEmpty (CFBundleIconFile)) {
					Icons.Add (new PString (String.Format ("Applications/{0}/{1}", configuration.AppDirectory.FileName, CFBundleIconFile)));
				}

				// IconPaths is written only when at least one icon path was collected.
				if (Icons.Count > 0)
					appProps.Add ("IconPaths", Icons);

				// add new stuff
				if (identity != null)
					appProps.Add ("SigningIdentity", new PString (identity.GetCertificateCommonName ()));

				archPlist.Add ("ApplicationProperties", appProps);
				archPlist.Add ("ArchiveVersion", new PNumber (2));
				archPlist.Add ("CreationDate", new PDate (creationDate.ToUniversalTime ()));
				archPlist.Add ("Name", new PString (plist.GetCFBundleName ()));
				archPlist.Add ("SchemeName", new PString (Name));
				archPlist.Add ("SolutionName", new PString (ParentSolution.Name));
				archPlist.Add ("SolutionPath", new PString (ParentSolution.FileName));
				// Written as a non-pretty XML plist at the archive root.
				archPlist.Save (archiveDir.Combine ("Info.plist"), pretty: false, binary: false);
				// Runs inside the try, but telemetry catches its own exceptions, so a telemetry
				// failure does not delete the archive.
				SendPublishBuildTelemetry (configuration, plist, this);
			} catch {
				Directory.Delete (archiveDir, true);
				throw;
			}

			// Note: Task.CompletedTask is not supported by our targeted .NET runtime
			return Task.FromResult<object> (null);
		}

		/// <summary>
		/// Gathers build details into a string map for the publish counter; any exception is logged
		/// rather than thrown.
		/// </summary>
		static void SendPublishBuildTelemetry (MonoMacProjectConfiguration cfg, PDictionary plist, DotNetProject project)
		{
			try {
				var dict = new Dictionary<string, string> ();

				// When the default SDK is used, the resolved default version is recorded with a
				// "[Default] " prefix.
				if (cfg.MacOSXSdkVersion.IsUseDefault) {
					var defaultSDK = MacOSXSdkVersion.GetDefault (MacOSXSdks.Native);

					dict ["SdkVersion"] = $"[Default] {defaultSDK}";
				} else {
					dict ["SdkVersion"] = cfg.MacOSXSdkVersion.ToString ();
				}

				dict ["SupportedArchitectures"] = cfg.XamMacArch.ToString ();
				// Null when the Info.plist has no LSMinimumSystemVersion.
				dict ["MinimumOSVersion"] = GetLSMinimumOSVersion (plist);
				dict ["XcodeVersion"] = AppleSdkSettings.XcodeVersion.ToString ();
				dict ["NugetPackages"] = ProjectArchiving.GetNugetNames (project);

				PublishCounter.Inc (1, null, dict);

			} catch (Exception ex) {
				LoggingService.LogError ("Analytics Failure", ex);
			}

		}

		static string GetLSMinimumOSVersion (PDictionary dict)
		{
			// Yields null when the dictionary gives no PString for the key.
			var str = dict.Get<PString> ("LSMinimumSystemVersion");
			return str == null? null : str.Value;
		}

		protected override ExecutionCommand CreateExecutionCommand (ConfigurationSelector configSel, DotNetProjectConfiguration configuration)
		{
			var config = (MonoMacProjectConfiguration) configuration;
			// The command runs the configuration's app bundle and native executable, carrying the
			// debug flag and the user assembly paths.
			var cmd = new MonoMacExecutionCommand (TargetRuntime, TargetFramework, config.AppDirectory, config.NativeExecutable, config.DebugMode);
			cmd.UserAssemblyPaths = GetUserAssemblyPaths (configSel);
			return cmd;
		}

		protected override void OnExecute (IProgressMonitor monitor, ExecutionContext context, ConfigurationSelector configuration)
		{
			var conf = (MonoMacProjectConfiguration) GetConfiguration (configuration);

			// Without the built bundle nothing runs; Gtk.Application.Invoke queues the error
			// dialog onto the GTK main loop.
			if (!Directory.Exists (conf.AppDirectory)) {
				Gtk.Application.Invoke(delegate
				{
					MessageService.ShowError (GettextCatalog.GetString ("The application has not been built."));
				});
				return;
			}

			base.OnExecute (monitor, context, configuration);
		}

		protected override void PopulateSupportFileList (FileCopySet list, ConfigurationSelector configuration)
		{
			base.PopulateSupportFileList (list, configuration);
			
			var references = new List<SystemAssembly> ();
			foreach (ProjectReference pref in References) {
				// Only package references to Xamarin.Mac, xammac or monomac that are of the
				// Package reference type contribute assemblies.
				if (pref.Package != null && (pref.Package.Name == "Xamarin.Mac" || pref.Package.Name == "xammac" || pref.Package.Name == "monomac")) {
					if (pref.ReferenceType == ReferenceType.Package) {
						references.AddRange (pref.Package.Assemblies);
					}
				}
			}

			// Each assembly is copied, plus its debug info file when the configuration is in debug
			// mode and that file exists.
			foreach (var asm in references) {
				list.Add (asm.Location);
				var config = (MonoMacProjectConfiguration) GetConfiguration (configuration);
				if (config.DebugMode) {
					var mdbFile = TargetRuntime.GetAssemblyDebugInfoFile (asm.Location);
					if (File.Exists (mdbFile))
						list.Add (mdbFile);
				}
			}
		}

		public override NativeReferenceKind GetNativeReferenceKind (FilePath path)
		{
			// Plain string comparison of the extension, so ".Framework" or ".DYLIB" map to
			// Unknown.
			return
				path.Extension == ".framework" ? NativeReferenceKind.Framework :
				path.Extension == ".dylib" ? NativeReferenceKind.Library :
				NativeReferenceKind.Unknown;
		}

		public override bool AlwaysShowNativeReferencesFolder {
			get { return true; }
		}

		public override PDictionary GetInfoPlistDocument (bool addIfMissing)
		{
			//libraries must not have Info.plist files
			if (CompileTarget == CompileTarget.Library)
				return null;

			// addIfMissing only matters for non-library projects.
			return base.GetInfoPlistDocument (addIfMissing);
		}

		public override string[] AssetCatalogExtensions {
			get { return assetCatalogExtensions; }
		}

		protected override string[] ImageExtensions {
			get { return imageExtensions; }
		}

		/// <summary>
		/// A file already in the project is returned, or moved to the root resource folder if the
		/// user agrees. Otherwise the icon is copied over an existing icon with the same name, or
		/// added as a new BundleResource.
		/// </summary>
		public override ProjectFile FindOrAddIconResource (FilePath path)
		{
			var existingNode = GetProjectFile (path);
			if (existingNode != null) {
				var resourceId = GetIconResourceId (existingNode);
				// A slash in the resource ID means the icon sits in a subfolder; declining the
				// move returns null.
				if (resourceId.IndexOf ('/') != -1) {
					var q = MessageService.AskQuestion (GettextCatalog.GetString ("Icon must be located in the root Resource folder."),
						GettextCatalog.GetString ("Would you like to move it to {0}?", ResourcePrefixes [0]),
						1, AlertButton.Yes, AlertButton.No);
					if (q == AlertButton.No)
						return null;
					var newPath = DefaultBundleResourceDir.Combine (path.FileName);
					using (var monitor = IdeApp.Workbench.ProgressMonitors.GetStatusProgressMonitor (GettextCatalog.GetString ("Moving file..."), Stock.StatusSolutionOperation, true)) {
						IdeApp.ProjectOperations.TransferFiles (monitor, this, path, this, newPath, true, true);
					}
					// The project is saved after the move and the file is looked up again at its
					// new path.
					IdeApp.ProjectOperations.Save (this);
					return GetProjectFile (newPath);
				}
				return existingNode;
			}
			var iconName = path.FileNameWithoutExtension;
			existingNode = GetIconProjectFileByName (iconName);
			bool needAdd = false;
			FilePath destPath;
			if (existingNode != null) {
				destPath = existingNode.FilePath;
			} else {
				// New icons get a lowercased extension in the default bundle resource folder.
				// Example: "Icon.PNG" becomes "Icon.png" there.
				var destFileName = iconName + path.Extension.ToLowerInvariant ();
				destPath = DefaultBundleResourceDir.Combine (destFileName);
				needAdd = true;
			}
			// No copy is made when the source already is the destination; an existing destination
			// needs the user's consent to overwrite.
			if (path != destPath) {
				try {
					if (File.Exists (destPath) && !CheckOverwriteIcon (destPath))
						return null;
				} catch (Exception ex) {
					MessageService.ShowError (GettextCatalog.GetString ("Error while removing existing icon."), ex);
					return null;
				}
				
				try {
					if (!Directory.Exists (destPath.ParentDirectory)) {
						Directory.CreateDirectory (destPath.ParentDirectory);
					}
					// File.Create truncates any existing destination before the stream copy.
					using (var s = File.OpenRead (path))
					using (var f = File.Create (destPath))
						s.CopyTo (f, 4096);
				} catch (Exception ex) {
					MessageService.ShowError (GettextCatalog.GetString ("Error while copying icon."), ex);
					return null;
				}
			}
			// Only new icons are added and the project saved; a replaced icon keeps its existing
			// project entry.
			if (needAdd) {
				existingNode = AddFile (destPath, "BundleResource");
				IdeApp.ProjectOperations.Save (this);
			}
			return existingNode;
		}

		protected override IList<string> GetCommonBuildActions ()
		{
			// The list grows with the Xcode major version: before 5 there are six actions, 5 adds
			// AtlasTexture and ImageAsset, 6 and later add SceneKitAsset, Collada and Metal.
			// Example: Xcode 5.1 gives the eight-action list.
			if (AppleSdkSettings.XcodeVersion.Major < 5) {
				return new [] {
					"None",
					"Compile",
					"Content",
					"EmbeddedResource",
					"InterfaceDefinition",
					"BundleResource"
				};
			} else if (AppleSdkSettings.XcodeVersion.Major < 6) {
				return new [] {
					"None",
					"Compile",
					"Content",
					"EmbeddedResource",
					"InterfaceDefinition",
					"BundleResource",
					"AtlasTexture",
					"ImageAsset"
				};
			}
			return new [] {
				"None",
				"Compile",
				"Content",
				"EmbeddedResource",
				"InterfaceDefinition",
				"BundleResource",
				"AtlasTexture",
				"ImageAsset",
				"SceneKitAsset",
				"Collada",
				"Metal"
			};
		}

		protected override void OnFileAddedToProject (ProjectFileEventArgs args)
		{
			// While the project is loading, designer dependency guessing is skipped.
			if (Loading) {
				base.OnFileAddedToProject (args);
				return;
			}
			//search for any designer files and add any defined in them.
			var toAdd = new List<string> ();
			foreach (var item in args) {
				// Dependencies are gathered before the base handler runs and added only after it
				// returns.
				var deps = CodeBehind.GuessDependencies (this, item.ProjectFile, groupedExtensions);
				if (deps != null)
					toAdd.AddRange (deps);
			}

			base.OnFileAddedToProject (args);

			foreach (var s in toAdd)
				AddFile (s);
		}
		
		public override void Dispose ()
		{
			// The base class is disposed first, then the tracker is released and cleared.
			base.Dispose ();
			
			if (projectTracker != null) {
				projectTracker.Dispose ();
				projectTracker = null;
			}
		}

		protected static BuildResult CheckForBusinessLicenseIfNotIDEBuild ()
		{
			// An error is produced when no edition is active, or when the IDE is not initialized
			// and the edition lacks business features; otherwise null is returned.
			if (ActivationService.XamMacEntitlements.Edition == XamarinEdition.None || (!IdeApp.IsInitialized && !ActivationService.XamMacEntitlements.SupportsBusinessFeatures)) {
				var result = new BuildResult ();
				result.AddError (GettextCatalog.GetString ("The {0} Edition of Xamarin.Mac does not support building outside of {1}. " +
				                                           "Please go to https://store.example to upgrade to the Business Edition.",
				                                           ActivationService.XamMacEntitlements.EditionName,
				                                           BrandingService.ApplicationName));
				return result;
			}
			return null;
		}

		public override IEnumerable<NativeReferenceFileFilter> NativeReferenceFileFilters {
			get {
				// The only filter offered picks dynamic libraries.
				yield return new NativeReferenceFileFilter (GettextCatalog.GetString ("Dynamic Library"), ".dylib");
			}
		}
	}
}
