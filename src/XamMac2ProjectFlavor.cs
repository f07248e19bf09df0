using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Threading.Tasks;

using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Core.Runtime;

using MonoDevelop.Projects;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.Ide;

using MonoDevelop.MacDev.XcodeSyncing.Common;
using MonoDevelop.MacDev.XcodeSyncing;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Xamarin.Mac 2 project type. Xamarin.Mac v2.0 is the mobile profile; .NET frameworks use the
	/// full profile assemblies shipped inside the Xamarin.Mac framework.
	/// </summary>
	public class XamMac2ProjectFlavor : XamMac2BuildExtension
	{
		public static readonly TargetFrameworkMoniker DefaultTargetFramework			= new TargetFrameworkMoniker ("Xamarin.Mac", "v2.0");

		public static readonly TargetFramework XMProvided45Framework					= TargetFramework.FromFrameworkDirectory (
			TargetFrameworkMoniker.NET_4_5,
			new FilePath (XMProvided45Location));
		
		const string XMProvided45Location												= "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current/lib/mono/4.5/";
		private static readonly IAssemblyContext XMFullFrameworkAssemblyContext			= CreateXMFullAssemblyContext ();

		XamMac2ProjectFlavor hostProject;
		ComposedAssemblyContext composedContext;
		XamMacAssemblyContext unsupportedFullFrameworkAssemblyContext;

		public override bool CanBundleMonoRuntime => true;

		public override bool IsMonoRuntimeBundlingRequired => true;

		[ItemProperty ("UseXamMacFullFramework", DefaultValue = false)]
		public bool UseXamMacFullFramework { get; set; }

		TargetFrameworkMoniker defaultTargetFrameworkId									= TargetFrameworkMoniker.NET_4_5;

		public XamMac2ProjectFlavor ()
		{
		}

		protected override void OnGetTypeTags (HashSet<string> types)
		{
			base.OnGetTypeTags (types);
			types.Add ("XamMac2");
		}

		protected override void OnGetDefaultImports (List<string> imports)
		{
			switch (Project.LanguageName) {
			case "C#":
				imports.Add (@"$(MSBuildExtensionsPath)\Xamarin\Mac\Xamarin.Mac.CSharp.targets");
				break;

			case "F#":
				imports.Add (@"$(MSBuildExtensionsPath)\Xamarin\Mac\Xamarin.Mac.FSharp.targets");
				break;
			}
		}

		protected override void ThrowIfNotCheckInstalled (ProjectCreateInformation info)
		{
			// Don't throw  here because Xamarin Studio prior to 6.0 won't have the infrastructure
			// for this method to get called.  And don't require it because we do a better job of
			// checking on XM 2.0-based releases.
		}

		protected override void OnReferenceAddedToProject (ProjectReferenceEventArgs e)
		{
			base.OnReferenceAddedToProject (e);

			//use explicit check for solution to avoid TD complaining FirstOrDefault always returns null
			if (Project.ParentSolution == null)
				return;

			//Mac-style app extensions are very similar to iOS. Mac only has a web extension, so this is equivalent to
			//scattered assemblies and binaries placed into extensions directories. This means .appext files work verbatim.
			//
			//Mono does not support loading scattered assemblies. So we need to work around this by detecting extension references
			//and adding them as references to the host project (with localcopy=false) so that mono can locate the
			//references for the extension.

			if (e.ProjectReference.ReferenceType != ReferenceType.Project)
				return;
			var otherProject = e.ProjectReference.ResolveProject (Project.ParentSolution);
			var otherX = otherProject?.GetFlavor<XamMac2ProjectFlavor> ();

			// Only app extension projects are tied to a host; other project references are left as
			// they are.
			bool hasExtension = otherX != null && otherX.IsAppExtension;
			if (!hasExtension)
				return;

			// An extension may belong to only one host. A reference from a second host is removed
			// again at once, after the error is shown.
			var prevHost = otherX?.GetHostProject ();
			if (prevHost != null && prevHost != this) {
				MessageService.ShowError ("This App Extension is already included in another project");
				Project.References.Remove (e.ProjectReference);
				return;
			}

			// Records this project as the extension's host, so GetHostProject on the extension
			// returns it without searching the solution.
			otherX.hostProject = this;

			//do not embed the binaries inside the extension dir
			if (otherX.IsAppExtension)
				e.ProjectReference.Metadata.SetValue ("IsAppExtension", true);
		}

		public XamMac2ProjectFlavor GetHostProject ()
		{
			if (Project.ParentSolution == null)
				return null;
			// The host is cached after the first lookup. It is the first Xamarin.Mac 2 project in
			// the solution whose project references name this project; null if there is none or no
			// solution.
			return hostProject ?? (
			       hostProject = Project.ParentSolution.GetAllProjectFlavors<XamMac2ProjectFlavor> ().FirstOrDefault (
			       p => p != null && p.Project.References.Any (
			       pr => (pr.ReferenceType == ReferenceType.Project && pr.Reference == Project.Name))));
		}

		protected override TargetFrameworkMoniker OnGetDefaultTargetFrameworkId ()
		{
			return defaultTargetFrameworkId;
		}

		protected override bool OnGetSupportsFramework (TargetFramework framework)
		{
			// Xamarin.Mac
			if (framework != null && framework.Id != null && framework.Id.Identifier == DefaultTargetFramework.Identifier && framework.Id.Version == DefaultTargetFramework.Version)
				return true;

			// Frameworks embedded with Xamarin.Mac
			if (MacOSXSdks.XamMac.SupportsFullProfile &&
				framework.CanReferenceAssembliesTargetingFramework (TargetFrameworkMoniker.NET_4_5) &&
				base.OnGetSupportsFramework (framework))
				return true;

			return false;
		}

		public override XcodeProjectFlavor ProjectFlavor => XcodeProjectFlavor.XamarinMacFramework;

		BuildResult CheckXCodeVersion ()
		{
			return null;
		}

		protected override async Task<BuildResult> OnBuild (MonoDevelop.Core.ProgressMonitor monitor, ConfigurationSelector configuration,
			MonoDevelop.Projects.OperationContext context)
		{
			// CheckXCodeVersion always returns null, so the base build always runs.
			var check = CheckXCodeVersion ();
			if (check != null)
				return check;

			return await base.OnBuild (monitor, configuration, context);
		}

		#region Assembly context management.

		/// <summary>
		/// Updates the application assembly context based on the target framework and the
		/// UseXamMacFullFramework flag.
		/// </summary>
		void UpdateAssemblyContext ()
		{
			UpdateAssemblyContext (Project.TargetFramework);
		}

		/// <summary>
		/// Updates the application assembly context based on the the target framework and the
		/// UseXamMacFullFramework flag.
		/// </summary>
		internal void UpdateAssemblyContext (TargetFramework targetFramework)
		{
			if (UseXamMacFullFramework) {
				EnsureProjectTargetFrameworkWillChange ();
				UpdateAssemblyContextToUseXamMacFullFramework ();
				return;
			}

			if (targetFramework.Id.Identifier == DefaultTargetFramework.Identifier) {
				UpdateAssemblyContextForXamMacMobileFramework ();
				return;
			}

			// Must be a regular .NET framework, which the project keeps.
			UpdateAssemblyContextForUnsupportedFullFramework ();
		}

		/// <summary>
		/// Will change the TargetFramework to the default if the currently set framework is a full
		/// framework. This is needed for when the Xamarin.Mac framework version is selected in the
		/// project options and no target framework was set.
		/// </summary>
		void EnsureProjectTargetFrameworkWillChange ()
		{
			// While loading, the target framework is not final yet, so no change is made here.
			if (Project.Loading) {
				// Will be applied later when the TargetFramework is finalized.
				return;
			}

			// Any framework other than Xamarin.Mac is replaced by the Xamarin.Mac v2.0 default.
			// This only happens after loading.
			if (Project.TargetFramework.Id.Identifier != DefaultTargetFramework.Identifier) {
				Project.TargetFramework = SystemAssemblyService.GetTargetFramework (DefaultTargetFramework);
			}
		}

		void UpdateAssemblyContextToUseXamMacFullFramework ()
		{
			var context = Project.AssemblyContext as ComposedAssemblyContext;
			if (context != null) {
				// Clears every context added by earlier updates first, so switching between
				// profiles never leaves lookups from the previous mode.
				RemoveProjectAssemblyContexts (context);
				RemoveUnsupportedFullFrameworkAssemblyContext (context);
				// Removed before adding so the shared full framework context is present only once,
				// even when this runs repeatedly.
				context.Remove (XMFullFrameworkAssemblyContext);
				context.Add (XMFullFrameworkAssemblyContext);
			}
		}

		void RemoveProjectAssemblyContexts (ComposedAssemblyContext context)
		{
			context.Remove (Project.PrivateAssemblyContext);
			context.Remove (Project.TargetRuntime.AssemblyContext);

			if (composedContext != null) {
				context.Remove (composedContext);
				composedContext = null;
			}
		}

		void UpdateAssemblyContextForXamMacMobileFramework ()
		{
			var context = Project.AssemblyContext as ComposedAssemblyContext;
			if (context != null) {
				RemoveProjectAssemblyContexts (context);
				context.Remove (XMFullFrameworkAssemblyContext);
				RemoveUnsupportedFullFrameworkAssemblyContext (context);
				// A fresh composed context wraps the private and runtime contexts. The field keeps
				// it so the next update can remove exactly this instance.
				AddProjectAssemblyContexts (context);
			}
		}

		void RemoveUnsupportedFullFrameworkAssemblyContext (ComposedAssemblyContext context)
		{
			if (unsupportedFullFrameworkAssemblyContext != null) {
				context.Remove (unsupportedFullFrameworkAssemblyContext);
				unsupportedFullFrameworkAssemblyContext = null;
			}
		}

		void AddProjectAssemblyContexts (ComposedAssemblyContext context)
		{
			composedContext = new ComposedAssemblyContext ();
			composedContext.Add (Project.PrivateAssemblyContext);
			composedContext.Add (Project.TargetRuntime.AssemblyContext);
			context.Add (composedContext);
		}

		void UpdateAssemblyContextForUnsupportedFullFramework ()
		{
			var context = Project.AssemblyContext as ComposedAssemblyContext;
			if (context != null) {
				RemoveProjectAssemblyContexts (context);
				context.Remove (XMFullFrameworkAssemblyContext);
				RemoveUnsupportedFullFrameworkAssemblyContext (context);

				// If the full framework is set we need to override the Xamarin.Mac Mobile assemblies
				// in the project's target framework with the Xamarin.Mac Full Framework's assemblies
				// since the user will want to reference those full framework assemblies again from
				// the extension.
				// In a perfect world we would just remove the Mobile assembly context but we cannot
				// easily switch out the reference assemblies for the framework assemblies when the
				// project is built.
				if (MacOSXSdks.XamMac.SupportsFullProfile) {
					unsupportedFullFrameworkAssemblyContext = new XamMacAssemblyContext (
						MacOSXSdks.XamMac.UnifiedFullProfileFrameworkAssembly);
					context.Add (unsupportedFullFrameworkAssemblyContext);
				}
				// Added last, so the Xamarin.Mac full profile context, when present, comes before
				// the project's own contexts in the composed context.
				AddProjectAssemblyContexts (context);
			}
		}

		static IAssemblyContext CreateXMFullAssemblyContext ()
		{
			return new XamMacFullFrameworkAssemblyContext (
				XMProvided45Framework,
				XMProvided45Location);
		}

		#endregion

		protected override void OnReadProjectHeader (ProgressMonitor monitor, MSBuildProject msproject)
		{
			base.OnReadProjectHeader (monitor, msproject);

			// The flag must be read before the context update below, since that update branches on
			// it.
			UseXamMacFullFramework = msproject.EvaluatedProperties.GetValue<bool> ("UseXamMacFullFramework", false);
			UpdateAssemblyContext ();
		}

		protected override void OnInitializeFromTemplate (ProjectCreateInformation projectCreateInfo, XmlElement template)
		{
			//not sure why Xamarin iOS resets the TF. This also seems a bit fragile, since
			//there might be other properties that take precedence and TargetFrameworkVersion isn't reset.
			//for example, if TargetFrameworkVersion="" were set in the project XML
			var targetNetFramework = GetTargetFrameworkId (template);
			if (targetNetFramework != null)
				defaultTargetFrameworkId = targetNetFramework;

			base.OnInitializeFromTemplate (projectCreateInfo, template);

			// The template's TargetFrameworkVersion only applies while the base initializer runs;
			// the default is restored afterwards so later projects start from .NET 4.5 again.
			defaultTargetFrameworkId = TargetFrameworkMoniker.NET_4_5;
		}

		static TargetFrameworkMoniker GetTargetFrameworkId (XmlElement projectOptions)
		{
			// A template without the attribute, or a null template, gives null, and the current
			// default stays in place.
			var v = projectOptions?.Attributes ["TargetFrameworkVersion"];
			if (v != null)
				return TargetFrameworkMoniker.Parse (v.Value);
			return null;
		}

		protected override void OnItemReady ()
		{
			base.OnItemReady ();
			// Subscribed once the item is ready and removed again in Dispose, so a disposed
			// project is not kept alive by the static event.
			SystemAssemblyService.DefaultRuntimeChanged += DefaultRuntimeChanged;
			XcodeProjectTracker = new XamMac2XcodeProjectTracker (Project);
		}

		public override void Dispose ()
		{
			SystemAssemblyService.DefaultRuntimeChanged -= DefaultRuntimeChanged;
			base.Dispose ();
		}

		void DefaultRuntimeChanged (object sender, EventArgs e)
		{
			// Every context but the full framework's holds the runtime's assemblies, so each is
			// rebuilt for the new runtime.
			var framework = Project.TargetFramework;
			UpdateAssemblyContext (Project.TargetFramework);

			// This is a bit of a hack. Changes to the installed frameworks do not
			// raise a change event in the IDE since the assembly context is refreshed
			// directly.
			Project.TargetFramework = framework;
		}

		protected override Task<List<AssemblyReference>> OnGetFacadeAssemblies ()
		{
			if (!UseXamMacFullFramework)
				return base.OnGetFacadeAssemblies ();

			// Stays null when the Facades directory does not exist, so the task then yields null
			// rather than an empty list.
			List<AssemblyReference> facadeReferences = null;
			string facadesDirectoryWithRuntimeVersion = Path.Combine (XMProvided45Location, "Facades");
			if (Directory.Exists (facadesDirectoryWithRuntimeVersion)) {
				facadeReferences = new List<AssemblyReference> ();
				// Every .dll in the directory becomes a facade reference; subdirectories are not
				// searched.
				foreach (string facade in Directory.EnumerateFiles (facadesDirectoryWithRuntimeVersion, "*.dll")) {
					facadeReferences.Add (new AssemblyReference (facade));
				}
			}

			return Task.FromResult (facadeReferences);
		}
	}

	public class XamMac2BuildExtension : XamMacProjectFlavorBase
	{
		public override XcodeProjectFlavor ProjectFlavor => XcodeProjectFlavor.XamarinMacFramework;

		protected override Task<BuildResult> OnBuild (MonoDevelop.Core.ProgressMonitor monitor, ConfigurationSelector configuration, MonoDevelop.Projects.OperationContext context)
		{
			BuildResult result = null;

			// A project with no configuration for the selected build configuration fails with an
			// error result instead of building.
			var xmConfig = (MonoMacProjectConfiguration) configuration.GetConfiguration (Project);

			if (xmConfig == null) {
				result = new BuildResult ();
				result.AddError (string.Format ("No build configuration set for {0}", configuration));
				return Task.FromResult (result);
			}

			return base.OnBuild (monitor, configuration, context);
		}
	}
}
