// Stand-in for the IDE host's project extension chain, migration handlers and project service (MonoDevelop.Projects):
// called members only. Each hook calls the next extension; the last one holds the host's default behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Mono.Addins;
using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Execution;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Projects.Extensions;
using MonoDevelop.Projects.MSBuild;

namespace MonoDevelop.Projects
{
	public class SolutionItemExtension : IDisposable
	{
		internal SolutionItemExtension Next;
		public SolutionItem Item { get; internal set; }

		protected virtual void OnGetTypeTags (HashSet<string> types) => Next.OnGetTypeTags (types);
		protected virtual Task<BuildResult> OnBuild (ProgressMonitor monitor, ConfigurationSelector configuration, OperationContext context) => Next.OnBuild (monitor, configuration, context);
		protected virtual Task OnExecute (ProgressMonitor monitor, ExecutionContext context, ConfigurationSelector configuration, SolutionItemRunConfiguration runConfiguration) =>
			Next.OnExecute (monitor, context, configuration, runConfiguration);
		protected virtual bool OnGetCanExecute (ExecutionContext context, ConfigurationSelector configuration) => Next.OnGetCanExecute (context, configuration);
		protected virtual SolutionItemConfiguration OnCreateConfiguration (string id, ConfigurationKind kind) => Next.OnCreateConfiguration (id, kind);
		protected virtual IEnumerable<ExecutionTarget> OnGetExecutionTargets (ConfigurationSelector configuration) => Next.OnGetExecutionTargets (configuration);
		protected virtual void OnEndLoad () => Next?.OnEndLoad ();
		protected virtual void OnItemReady () => Next?.OnItemReady ();
		public virtual void Dispose () { }

		internal void GetTypeTags (HashSet<string> types) => OnGetTypeTags (types);
		internal Task<BuildResult> Build (ProgressMonitor m, ConfigurationSelector c, OperationContext o) => OnBuild (m, c, o);
		internal Task Execute (ProgressMonitor m, ExecutionContext x, ConfigurationSelector c, SolutionItemRunConfiguration r) => OnExecute (m, x, c, r);
		internal bool GetCanExecute (ExecutionContext x, ConfigurationSelector c) => OnGetCanExecute (x, c);
		internal SolutionItemConfiguration CreateConfiguration (string id, ConfigurationKind kind) => OnCreateConfiguration (id, kind);
		internal IEnumerable<ExecutionTarget> GetExecutionTargets (ConfigurationSelector c) => OnGetExecutionTargets (c);
		internal void EndLoad () => OnEndLoad ();
		internal void ItemReady () => OnItemReady ();
	}

	public class ProjectExtension : SolutionItemExtension
	{
		ProjectExtension NextProject => (ProjectExtension) Next;
		public Project Project => (Project) Item;

		protected virtual void OnInitializeFromTemplate (ProjectCreateInformation projectCreateInfo, XmlElement template) => NextProject.OnInitializeFromTemplate (projectCreateInfo, template);
		protected virtual void OnReadProjectHeader (ProgressMonitor monitor, MSBuildProject msproject) => NextProject.OnReadProjectHeader (monitor, msproject);
		protected virtual ProjectRunConfiguration OnCreateRunConfiguration (string name) => NextProject.OnCreateRunConfiguration (name);
		protected virtual void OnGetDefaultImports (List<string> imports) => NextProject.OnGetDefaultImports (imports);
		protected virtual IList<string> OnGetCommonBuildActions () => NextProject.OnGetCommonBuildActions ();

		internal void InitializeFromTemplate (ProjectCreateInformation info, XmlElement template) => OnInitializeFromTemplate (info, template);
		internal void ReadProjectHeader (ProgressMonitor m, MSBuildProject p) => OnReadProjectHeader (m, p);
		internal ProjectRunConfiguration CreateRunConfiguration (string name) => OnCreateRunConfiguration (name);
		internal void GetDefaultImports (List<string> imports) => OnGetDefaultImports (imports);
		internal IList<string> GetCommonBuildActions () => OnGetCommonBuildActions ();
	}

	public class DotNetProjectExtension : ProjectExtension
	{
		DotNetProjectExtension NextDotNet => (DotNetProjectExtension) Next;
		public new DotNetProject Project => (DotNetProject) Item;

		protected virtual bool OnGetSupportsFramework (TargetFramework framework) => NextDotNet.OnGetSupportsFramework (framework);
		protected virtual TargetFrameworkMoniker OnGetDefaultTargetFrameworkId () => NextDotNet.OnGetDefaultTargetFrameworkId ();
		protected virtual string OnGetDefaultTargetPlatform (ProjectCreateInformation projectCreateInfo) => NextDotNet.OnGetDefaultTargetPlatform (projectCreateInfo);
		protected virtual ExecutionCommand OnCreateExecutionCommand (ConfigurationSelector configSel, DotNetProjectConfiguration configuration, ProjectRunConfiguration runConfiguration) =>
			NextDotNet.OnCreateExecutionCommand (configSel, configuration, runConfiguration);
		protected virtual void OnPopulateSupportFileList (FileCopySet list, ConfigurationSelector configuration) => NextDotNet.OnPopulateSupportFileList (list, configuration);
		protected virtual void OnReferenceAddedToProject (ProjectReferenceEventArgs e) => NextDotNet.OnReferenceAddedToProject (e);
		protected virtual Task<List<AssemblyReference>> OnGetReferencedAssemblies (ConfigurationSelector configuration) => NextDotNet.OnGetReferencedAssemblies (configuration);
		protected virtual Task<List<AssemblyReference>> OnGetFacadeAssemblies () => NextDotNet.OnGetFacadeAssemblies ();

		internal bool GetSupportsFramework (TargetFramework f) => OnGetSupportsFramework (f);
		internal TargetFrameworkMoniker GetDefaultTargetFrameworkId () => OnGetDefaultTargetFrameworkId ();
		internal string GetDefaultTargetPlatform (ProjectCreateInformation info) => OnGetDefaultTargetPlatform (info);
		internal ExecutionCommand CreateExecutionCommand (ConfigurationSelector s, DotNetProjectConfiguration c, ProjectRunConfiguration r) => OnCreateExecutionCommand (s, c, r);
		internal void PopulateSupportFileList (FileCopySet list, ConfigurationSelector c) => OnPopulateSupportFileList (list, c);
		internal void ReferenceAddedToProject (ProjectReferenceEventArgs e) => OnReferenceAddedToProject (e);
		internal Task<List<AssemblyReference>> GetReferencedAssemblies (ConfigurationSelector c) => OnGetReferencedAssemblies (c);
		internal Task<List<AssemblyReference>> GetFacadeAssemblies () => OnGetFacadeAssemblies ();
	}

	/// <summary>The host's own behaviour, at the end of every chain.</summary>
	class DefaultDotNetProjectExtension : DotNetProjectExtension
	{
		protected override void OnGetTypeTags (HashSet<string> types) => types.Add ("DotNet");

		/// <summary>
		/// Writes one log line and returns an empty BuildResult, so a build here never compiles
		/// anything or reports an error. MonoDevelop's default builds the project with MSBuild.
		/// </summary>
		protected override Task<BuildResult> OnBuild (ProgressMonitor monitor, ConfigurationSelector configuration, OperationContext context)
		{
			monitor?.Log.WriteLine ("Build {0} ({1}): the stand-in host runs no compiler.", Project.Name, configuration);
			return Task.FromResult (new BuildResult ());
		}

		/// <summary>
		/// Only adds the command made by the chain to context.Executed and logs it, so no process
		/// is started. MonoDevelop's default runs the command through the context's execution
		/// handler.
		/// </summary>
		protected override Task OnExecute (ProgressMonitor monitor, ExecutionContext context, ConfigurationSelector configuration, SolutionItemRunConfiguration runConfiguration)
		{
			var cmd = Project.CreateExecutionCommand (configuration, runConfiguration);
			context.Executed.Add (cmd);
			monitor?.Log.WriteLine ("Run {0}", cmd);
			return Task.CompletedTask;
		}

		protected override bool OnGetCanExecute (ExecutionContext context, ConfigurationSelector configuration) => Project.CompileTarget != CompileTarget.Library;
		protected override SolutionItemConfiguration OnCreateConfiguration (string id, ConfigurationKind kind) => new DotNetProjectConfiguration (id);
		protected override IEnumerable<ExecutionTarget> OnGetExecutionTargets (ConfigurationSelector configuration) => Enumerable.Empty<ExecutionTarget> ();
		protected override void OnEndLoad () { }
		protected override void OnItemReady () { }

		protected override void OnInitializeFromTemplate (ProjectCreateInformation info, XmlElement template)
		{
			foreach (var name in new [] { "Debug", "Release" }) {
				var conf = (DotNetProjectConfiguration) Project.CreateConfiguration (name, name == "Debug" ? ConfigurationKind.Debug : ConfigurationKind.Release);
				conf.OutputPath = "bin\\" + name;
				conf.DebugSymbols = name == "Debug";
				conf.DebugType = name == "Debug" ? "full" : "none";
				Project.Configurations.Add (conf);
			}
		}

		protected override void OnReadProjectHeader (ProgressMonitor monitor, MSBuildProject msproject) { }
		protected override ProjectRunConfiguration OnCreateRunConfiguration (string name) => new DotNetProjectRunConfiguration (name);
		protected override void OnGetDefaultImports (List<string> imports) => imports.Add (@"$(MSBuildBinPath)\Microsoft.CSharp.targets");
		protected override IList<string> OnGetCommonBuildActions () => new [] { "None", "Compile", "Content", "EmbeddedResource" };
		protected override bool OnGetSupportsFramework (TargetFramework framework) => framework?.Id?.Identifier == TargetFrameworkMoniker.NET_4_5.Identifier;
		protected override TargetFrameworkMoniker OnGetDefaultTargetFrameworkId () => TargetFrameworkMoniker.NET_4_5;
		protected override string OnGetDefaultTargetPlatform (ProjectCreateInformation info) => "AnyCPU";

		protected override ExecutionCommand OnCreateExecutionCommand (ConfigurationSelector configSel, DotNetProjectConfiguration configuration, ProjectRunConfiguration runConfiguration) =>
			new ProcessExecutionCommand { Command = configuration.CompiledOutputName };

		/// <summary>
		/// Adds nothing to the list in this stub. MonoDevelop's default adds the files of
		/// references that are copied to the output folder.
		/// </summary>
		protected override void OnPopulateSupportFileList (FileCopySet list, ConfigurationSelector configuration) { }
		protected override void OnReferenceAddedToProject (ProjectReferenceEventArgs e) { }

		protected override Task<List<AssemblyReference>> OnGetReferencedAssemblies (ConfigurationSelector configuration) =>
			Task.FromResult (Project.References.Where (r => r.ReferenceType != ReferenceType.Project).Select (r => new AssemblyReference (r.Reference)).ToList ());

		protected override Task<List<AssemblyReference>> OnGetFacadeAssemblies () => Task.FromResult (new List<AssemblyReference> ());
	}

	/// <summary>Registers the project flavors (by type GUID) and migration handlers and reads, creates and writes projects.</summary>
	public static class ProjectService
	{
		public const string FlavorsPath = "/MonoDevelop/ProjectModel/ProjectModelExtensions";
		public const string MigrationHandlersPath = "/MonoDevelop/ProjectModel/MigrationHandlers";

		static IEnumerable<T> Nodes<T> (string path) where T : ExtensionNode =>
			AddinManager.IsInitialized ? AddinManager.GetExtensionNodes<T> (path) : Enumerable.Empty<T> ();

		static string[] TypeGuids (MSBuildProject msproject) =>
			(msproject.GetGlobalPropertyGroup ().GetValue ("ProjectTypeGuids") ?? "").Split (new [] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select (g => g.Trim ().Trim ('{', '}').ToUpperInvariant ()).ToArray ();

		public static async Task<SolutionItem> ReadSolutionItem (ProgressMonitor monitor, FilePath file, Solution parent = null)
		{
			var msproject = new MSBuildProject ();
			msproject.Load (file);
			var language = file.Extension == ".fsproj" ? "F#" : "C#";
			// a project opened on its own gets a solution of its own, as the IDE gives it
			var solution = parent ?? new Solution { Name = file.FileNameWithoutExtension, FileName = file.ChangeExtension (".sln") };
			var loadMonitor = new ProjectLoadProgressMonitor (monitor) { CurrentSolution = solution };
			var migrated = false;
			foreach (var node in Nodes<MigrationHandlerNode> (MigrationHandlersPath).Where (n => TypeGuids (msproject).Contains (n.Guid.ToUpperInvariant ()))) {
				var handler = (ProjectMigrationHandler) node.CreateInstance ();
				var type = handler.CanPromptForMigration ? await handler.PromptForMigration (loadMonitor, msproject, file, language) : MigrationType.BackupAndMigrate;
				if (type == MigrationType.Ignore)
					continue;
				if (type == MigrationType.BackupAndMigrate)
					foreach (var f in handler.FilesToBackup (file))
						File.Copy (f, f + ".bak", true);
				migrated |= await handler.Migrate (loadMonitor, msproject, file, language);
			}
			// saved once, so that the next handler still sees the file's own time
			if (migrated)
				msproject.Save (file);
			var project = Build (msproject, file, language);
			project.Loading = true;
			try {
				Read (monitor, project);
			} finally {
				project.Loading = false;
			}
			project.Chain.EndLoad ();
			project.Chain.ItemReady ();
			if (parent == null)
				solution.AddItem (project);
			return project;
		}

		static DotNetProject Build (MSBuildProject msproject, FilePath file, string language)
		{
			var project = new DotNetProject { MSBuildProject = msproject, FileName = file.FullPath, LanguageName = language, Name = file.FileNameWithoutExtension };
			project.FlavorGuids = TypeGuids (msproject);
			var flavors = Nodes<ProjectFlavorNode> (FlavorsPath).ToList ();
			var chain = project.FlavorGuids.Select (g => flavors.FirstOrDefault (n => n.Guid.ToUpperInvariant () == g))
				.Where (n => n != null).Select (n => (ProjectExtension) n.CreateInstance ());
			project.Attach (chain, new DefaultDotNetProjectExtension ());
			return project;
		}

		/// <summary>
		/// Reads global properties as they are written in the file and picks configuration groups
		/// by the text of their Condition. MonoDevelop instead runs its MSBuild evaluation when it
		/// loads a project.
		/// </summary>
		static void Read (ProgressMonitor monitor, DotNetProject project)
		{
			var msproject = project.MSBuildProject;
			var global = msproject.GetGlobalPropertyGroup ();
			project.AssemblyName = global.GetValue ("AssemblyName") ?? project.Name;
			project.RootNamespace = global.GetValue ("RootNamespace");
			project.CompileTarget = global.GetValue ("OutputType", "Library") == "Library" ? CompileTarget.Library : CompileTarget.Exe;
			var fxVersion = global.GetValue ("TargetFrameworkVersion");
			if (fxVersion != null)
				project.TargetFramework = Runtime.SystemAssemblyService.GetTargetFramework (
					new TargetFrameworkMoniker (global.GetValue ("TargetFrameworkIdentifier") ?? TargetFrameworkMoniker.NET_4_5.Identifier, fxVersion));
			project.Chain.ReadProjectHeader (monitor, msproject);
			foreach (var ext in project.Extensions)
				ItemProperties.Read (ext, msproject.EvaluatedProperties, project.BaseDirectory);
			foreach (var group in msproject.PropertyGroups) {
				var id = ConfigurationId (group.Condition);
				if (id == null)
					continue;
				var conf = project.CreateConfiguration (id, id.StartsWith ("Release", StringComparison.Ordinal) ? ConfigurationKind.Release : ConfigurationKind.Debug);
				ItemProperties.Read (conf, group, project.BaseDirectory);
				project.Configurations.Add (conf);
			}
			project.RunConfigurations.Add (project.Chain.CreateRunConfiguration ("Default"));
			foreach (var item in msproject.GetAllItems ()) {
				if (item.Name == "Reference" || item.Name == "ProjectReference") {
					var name = item.Name == "ProjectReference" ? Path.GetFileNameWithoutExtension (item.Include.Replace ('\\', '/')) : item.Include;
					var type = item.Name == "ProjectReference" ? ReferenceType.Project : item.Metadata.HasProperty ("HintPath") ? ReferenceType.Assembly : ReferenceType.Package;
					var package = type == ReferenceType.Package ? new SystemPackage (new System.Reflection.AssemblyName (name).Name) : null;
					project.References.Add (new ProjectReference (type, name, package) { Item = item });
				} else if (item.Name != "Import" && !string.IsNullOrEmpty (item.Include)) {
					project.Files.Add (new ProjectFile (project.BaseDirectory.Combine (item.Include.Replace ('\\', '/')).FullPath, item.Name) { Project = project, Item = item });
				}
			}
		}

		/// <summary>
		/// In this stub, only conditions that compare $(Configuration) or
		/// $(Configuration)|$(Platform) with a quoted literal are recognised. For example,
		/// '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' gives Debug|AnyCPU, and any other
		/// condition gives null. MSBuild evaluates every condition.
		/// </summary>
		static string ConfigurationId (string condition)
		{
			var m = Regex.Match (condition ?? "", @"\$\(Configuration\)(\|\$\(Platform\))?\s*'\s*==\s*'([^']+)'");
			return m.Success ? m.Groups [2].Value.Trim () : null;
		}

		/// <summary>Creates a new project of the given type GUIDs ("{guid};{guid}") as the new-project dialog does.</summary>
		public static DotNetProject CreateProject (string typeGuids, ProjectCreateInformation info, XmlElement template, string language = "C#")
		{
			var msproject = new MSBuildProject ();
			msproject.LoadXml ($"<Project DefaultTargets=\"Build\" ToolsVersion=\"4.0\" xmlns=\"{MSBuildProject.Schema}\"><PropertyGroup/></Project>");
			msproject.GetGlobalPropertyGroup ().SetValue ("ProjectTypeGuids", typeGuids);
			var file = info.ProjectBasePath.Combine (info.ProjectName + ".csproj");
			var project = Build (msproject, file, language);
			project.Name = project.AssemblyName = project.RootNamespace = info.ProjectName;
			project.CompileTarget = template?.GetAttribute ("CompileTarget") == "Library" ? CompileTarget.Library : CompileTarget.Exe;
			project.Chain.InitializeFromTemplate (info, template);
			project.RunConfigurations.Add (project.Chain.CreateRunConfiguration ("Default"));
			foreach (var import in project.GetDefaultImports ())
				msproject.AddNewImport (import);
			info.ParentSolution?.AddItem (project);
			project.Chain.ItemReady ();
			return project;
		}

		internal static void Write (Project project)
		{
			var msproject = project.MSBuildProject;
			var global = msproject.GetGlobalPropertyGroup ();
			if (project is DotNetProject dn) {
				global.SetValue ("OutputType", dn.CompileTarget == CompileTarget.Library ? "Library" : "Exe");
				global.SetValue ("RootNamespace", dn.RootNamespace);
				global.SetValue ("AssemblyName", dn.AssemblyName);
				global.SetValue ("TargetFrameworkVersion", dn.TargetFramework.Id.Version);
				if (dn.TargetFramework.Id.Identifier != TargetFrameworkMoniker.NET_4_5.Identifier)
					global.SetValue ("TargetFrameworkIdentifier", dn.TargetFramework.Id.Identifier);
				else
					global.RemoveProperty ("TargetFrameworkIdentifier");
			}
			foreach (var ext in project.Extensions)
				ItemProperties.Write (ext, global, project.BaseDirectory);
			foreach (var conf in project.Configurations) {
				var group = msproject.PropertyGroups.FirstOrDefault (g => ConfigurationId (g.Condition) == conf.Id || ConfigurationId (g.Condition) == conf.Name);
				if (group == null) {
					group = msproject.AddNewPropertyGroup ();
					group.Condition = $" '$(Configuration)|$(Platform)' == '{conf.Id}' ";
				}
				ItemProperties.Write (conf, group, project.BaseDirectory);
			}
		}
	}

	/// <summary>Reads and writes the [ItemProperty] fields and properties of an object as MSBuild properties; file paths are kept relative to the project's folder.</summary>
	static class ItemProperties
	{
		static IEnumerable<(MemberInfo member, ItemPropertyAttribute attr, Type type)> Members (object target)
		{
			for (var t = target.GetType (); t != null && t != typeof (object); t = t.BaseType) {
				const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				foreach (var f in t.GetFields (flags))
					if (f.GetCustomAttribute<ItemPropertyAttribute> () is ItemPropertyAttribute a)
						yield return (f, a, f.FieldType);
				foreach (var p in t.GetProperties (flags))
					if (p.GetCustomAttribute<ItemPropertyAttribute> () is ItemPropertyAttribute a)
						yield return (p, a, p.PropertyType);
			}
		}

		static void Set (MemberInfo m, object target, object value)
		{
			if (m is FieldInfo f)
				f.SetValue (target, value);
			else
				((PropertyInfo) m).SetValue (target, value);
		}

		static object Get (MemberInfo m, object target) => m is FieldInfo f ? f.GetValue (target) : ((PropertyInfo) m).GetValue (target);

		public static void Read (object target, MSBuildPropertyGroup group, FilePath baseDirectory)
		{
			foreach (var (m, a, type) in Members (target)) {
				var text = group.GetValue (a.Name ?? m.Name);
				if (text == null)
					continue;
				var parse = type.GetMethod ("Parse", BindingFlags.Public | BindingFlags.Static, null, new [] { typeof (string) }, null);
				var t = Nullable.GetUnderlyingType (type) ?? type;
				Set (m, target, t == typeof (FilePath) ? new FilePath (text.Replace ('\\', '/')).ToAbsolute (baseDirectory) : t == typeof (string) || t == typeof (bool) || t.IsEnum || t.IsPrimitive || parse == null ? MSBuildPropertyGroup.FromText (text, t) : parse.Invoke (null, new object [] { text }));
			}
		}

		public static void Write (object target, MSBuildPropertyGroup group, FilePath baseDirectory)
		{
			foreach (var (m, a, type) in Members (target)) {
				var value = Get (m, target);
				if (value is FilePath path && path.IsAbsolute)
					value = path.ToRelative (baseDirectory);
				var name = a.Name ?? m.Name;
				if (value == null || Equals (value, a.DefaultValue) || string.IsNullOrEmpty (value.ToString ()))
					group.RemoveProperty (name);
				else
					group.SetValue (name, value is Enum e ? e.ToString ().Replace (", ", "|") : value);
			}
		}
	}
}

namespace MonoDevelop.Projects.Extensions
{
	public enum MigrationType { Ignore, Migrate, BackupAndMigrate }

	public class ProjectLoadProgressMonitor : ProgressMonitor
	{
		public ProjectLoadProgressMonitor (ProgressMonitor parent = null) : base (parent?.Log) { }
		public Solution CurrentSolution { get; set; }
	}

	public abstract class ProjectMigrationHandler
	{
		public abstract IEnumerable<string> FilesToBackup (string filename);
		public abstract Task<bool> Migrate (ProjectLoadProgressMonitor monitor, MSBuildProject project, string fileName, string language);
		public virtual Task<MigrationType> PromptForMigration (ProjectLoadProgressMonitor monitor, MSBuildProject project, string fileName, string language) =>
			Task.FromResult (MigrationType.BackupAndMigrate);
		public virtual bool CanPromptForMigration => false;
	}

	/// <summary>Manifest node: &lt;ProjectFlavor guid="..." type="..."/&gt;.</summary>
	[ExtensionNode ("ProjectFlavor")]
	public class ProjectFlavorNode : TypeExtensionNode
	{
		[NodeAttribute ("guid", true)]
		public string Guid { get; set; }
	}

	/// <summary>Manifest node: &lt;MigrationHandler guid="..." type="..."/&gt;: the handler runs when a project of that type GUID is opened.</summary>
	[ExtensionNode ("MigrationHandler")]
	public class MigrationHandlerNode : TypeExtensionNode
	{
		[NodeAttribute ("guid", true)]
		public string Guid { get; set; }
	}
}
