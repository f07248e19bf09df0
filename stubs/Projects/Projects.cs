// Stand-in for the IDE host's project model (MonoDevelop.Projects): called members only. Projects load from and save to
// real MSBuild XML; flavors (extensions) attach by project type GUID and form a chain of On* hooks ending in the defaults below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Execution;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Projects.Extensions;
using MonoDevelop.Projects.MSBuild;

namespace MonoDevelop.Projects
{
	/// <summary>
	/// Models solutions, projects and their configurations over the MSBuild XML, and routes project
	/// operations through a flavor chain. Attach links the flavor extensions in order, ends the
	/// list with a defaults extension and sets Chain to the first, so Build, Execute,
	/// CreateConfiguration and the other delegated calls start at the outermost flavor, and each
	/// link can reach the next through Next. Adding or renaming a file, or adding a reference while
	/// Loading is false, writes the matching item into the project's MSBuildProject straight away.
	/// SaveAsync first has ProjectService.Write put the model into that XML, then saves it to
	/// FileName.
	/// </summary>
	public enum CompileTarget { Exe, Library, WinExe, Module }
	public enum ConfigurationKind { Debug, Release }
	public enum ReferenceType { Assembly, Project, Package }

	public interface IWorkspaceFileObject
	{
		FilePath FileName { get; }
	}

	public abstract class WorkspaceObject : IDisposable, IWorkspaceFileObject
	{
		public string Name { get; set; }
		public FilePath FileName { get; set; }
		public FilePath BaseDirectory => FileName.ParentDirectory;
		public virtual void Dispose () { }
	}

	public class Solution : WorkspaceObject
	{
		public Solution ()
		{
			RootFolder = new SolutionFolder { ParentSolution = this };
		}

		public SolutionFolder RootFolder { get; }
		public SolutionItem StartupItem { get; set; }
		public PropertyBag UserProperties { get; } = new PropertyBag ();
		FilePath UserPropertiesFile => FileName.ChangeExtension (".userprefs");

		public IEnumerable<Project> GetAllProjects () => RootFolder.Items.OfType<Project> ();

		public IEnumerable<T> GetAllProjectFlavors<T> () where T : class => GetAllProjects ().Select (p => p.GetFlavor<T> ()).Where (f => f != null);

		public void AddItem (SolutionItem item)
		{
			RootFolder.Items.Add (item);
			item.ParentSolution = this;
			item.ParentFolder = RootFolder;
			StartupItem = StartupItem ?? item;
		}

		public Task LoadUserProperties ()
		{
			UserProperties.Load (UserPropertiesFile);
			return Task.CompletedTask;
		}

		public Task SaveUserProperties ()
		{
			UserProperties.Save (UserPropertiesFile);
			return Task.CompletedTask;
		}
	}

	public class SolutionFolder
	{
		public Solution ParentSolution { get; set; }
		public List<SolutionItem> Items { get; } = new List<SolutionItem> ();

		public async Task<SolutionItem> ReloadItem (ProgressMonitor monitor, SolutionItem item)
		{
			var reloaded = await ProjectService.ReadSolutionItem (monitor, item.FileName, ParentSolution);
			Items [Items.IndexOf (item)] = reloaded;
			reloaded.ParentSolution = ParentSolution;
			reloaded.ParentFolder = this;
			if (ParentSolution?.StartupItem == item)
				ParentSolution.StartupItem = reloaded;
			item.Dispose ();
			return reloaded;
		}
	}

	public abstract class SolutionItem : WorkspaceObject
	{
		public Solution ParentSolution { get; internal set; }
		public SolutionFolder ParentFolder { get; internal set; }
		public List<ItemConfiguration> Configurations { get; } = new List<ItemConfiguration> ();

		public SolutionItemConfiguration GetConfiguration (ConfigurationSelector selector) => selector.GetConfiguration (this);
	}

	public class ProjectFile
	{
		public ProjectFile (FilePath path, string buildAction)
		{
			FilePath = path;
			BuildAction = buildAction;
		}

		public FilePath FilePath { get; internal set; }
		public string BuildAction { get; set; }
		public Project Project { get; internal set; }
		public FilePath ProjectVirtualPath => FilePath.ToRelative (Project.BaseDirectory);
		internal MSBuildItem Item;
	}

	public class ProjectFileEventInfo
	{
		public ProjectFileEventInfo (Project project, ProjectFile file, string property = null)
		{
			Project = project;
			ProjectFile = file;
			Property = property;
		}

		public Project Project { get; }
		public ProjectFile ProjectFile { get; }
		/// <summary>The changed property, such as "BuildAction"; null when not told.</summary>
		public string Property { get; }
	}

	public class ProjectFileEventArgs : EventArgs, IEnumerable<ProjectFileEventInfo>
	{
		readonly List<ProjectFileEventInfo> infos = new List<ProjectFileEventInfo> ();
		public ProjectFileEventArgs (Project project, ProjectFile file, string property = null) => infos.Add (new ProjectFileEventInfo (project, file, property));
		public IEnumerator<ProjectFileEventInfo> GetEnumerator () => infos.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class ProjectFileRenamedEventInfo : ProjectFileEventInfo
	{
		public ProjectFileRenamedEventInfo (Project project, ProjectFile file, FilePath oldName) : base (project, file) => OldName = oldName;
		public FilePath OldName { get; }
		public FilePath NewName => ProjectFile.FilePath;
	}

	public class ProjectFileRenamedEventArgs : EventArgs, IEnumerable<ProjectFileRenamedEventInfo>
	{
		readonly List<ProjectFileRenamedEventInfo> infos = new List<ProjectFileRenamedEventInfo> ();
		public ProjectFileRenamedEventArgs (Project project, ProjectFile file, FilePath oldName) => infos.Add (new ProjectFileRenamedEventInfo (project, file, oldName));
		public IEnumerator<ProjectFileRenamedEventInfo> GetEnumerator () => infos.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class ProjectReference
	{
		public ProjectReference (ReferenceType type, string reference, SystemPackage package = null)
		{
			ReferenceType = type;
			Reference = reference;
			Package = package;
		}

		public ReferenceType ReferenceType { get; }
		public string Reference { get; }
		public SystemPackage Package { get; }
		public MSBuildPropertyGroup Metadata => Item?.Metadata;

		internal MSBuildItem Item;

		public Project ResolveProject (Solution solution) => solution?.GetAllProjects ().FirstOrDefault (p => p.Name == Reference);
	}

	public class ProjectReferenceEventArgs : EventArgs
	{
		public ProjectReferenceEventArgs (Project project, ProjectReference reference)
		{
			Project = project;
			ProjectReference = reference;
		}

		public Project Project { get; }
		public ProjectReference ProjectReference { get; }
	}

	public class AssemblyReference
	{
		public AssemblyReference (string path) => FilePath = path;
		public FilePath FilePath { get; }
	}

	/// <summary>Files copied next to the output.</summary>
	public class FileCopySet : List<FilePath>
	{
	}

	public class BuildError
	{
		public string ErrorText { get; set; }
		public bool IsWarning { get; set; }
		public override string ToString () => (IsWarning ? "warning: " : "error: ") + ErrorText;
	}

	public class BuildResult
	{
		public List<BuildError> Errors { get; } = new List<BuildError> ();
		public int ErrorCount => Errors.Count (e => !e.IsWarning);
		public bool HasErrors => ErrorCount > 0;

		public BuildError AddError (string text)
		{
			var e = new BuildError { ErrorText = text };
			Errors.Add (e);
			return e;
		}

		public BuildError AddWarning (string text)
		{
			var e = AddError (text);
			e.IsWarning = true;
			return e;
		}

		public BuildResult Append (BuildResult other)
		{
			if (other != null)
				Errors.AddRange (other.Errors);
			return this;
		}
	}

	public class OperationContext
	{
	}

	public class ExecutionContext
	{
		public ExecutionContext (ExecutionTarget target = null) => ExecutionTarget = target;
		public ExecutionTarget ExecutionTarget { get; }
		/// <summary>What the host ran; the stand-in starts nothing.</summary>
		public List<ExecutionCommand> Executed { get; } = new List<ExecutionCommand> ();
	}

	public class ProjectCreateInformation
	{
		public string ProjectName { get; set; }
		public FilePath ProjectBasePath { get; set; }
		public FilePath SolutionPath { get; set; }
		public Solution ParentSolution { get; set; }
		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string> ();
	}

	/// <summary>Selects one configuration of an item by its id ("Debug" or "Debug|AnyCPU").</summary>
	public class ConfigurationSelector
	{
		public static readonly ConfigurationSelector Default = new ConfigurationSelector ("Debug");

		public ConfigurationSelector (string id) => Id = id;
		public string Id { get; }

		public virtual SolutionItemConfiguration GetConfiguration (SolutionItem item) =>
			(SolutionItemConfiguration) (item.Configurations.FirstOrDefault (c => c.Id == Id) ?? item.Configurations.FirstOrDefault (c => c.Name == Id));

		public override string ToString () => Id;
	}

	public class ItemConfiguration
	{
		public ItemConfiguration (string id)
		{
			var parts = (id ?? "").Split ('|');
			Name = parts [0];
			Platform = parts.Length > 1 ? parts [1] : "AnyCPU";
		}

		public string Name { get; set; }
		public string Platform { get; set; }
		public string Id => Name + "|" + Platform;
		public ConfigurationSelector Selector => new ConfigurationSelector (Id);

		/// <summary>Copies every public settable property and every [ItemProperty] member.</summary>
		public void CopyFrom (ItemConfiguration other, bool isRename)
		{
			var type = GetType ().IsAssignableFrom (other.GetType ()) ? other.GetType () : GetType ();
			for (var t = type; t != null && t != typeof (object); t = t.BaseType) {
				if (!t.IsInstanceOfType (other) || !t.IsInstanceOfType (this))
					continue;
				foreach (var p in t.GetProperties (BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where (p => p.CanRead && p.CanWrite && p.GetIndexParameters ().Length == 0))
					p.SetValue (this, p.GetValue (other));
				foreach (var f in t.GetFields (BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where (f => f.IsDefined (typeof (ItemPropertyAttribute))))
					f.SetValue (this, f.GetValue (other));
			}
		}
	}

	public class SolutionItemConfiguration : ItemConfiguration
	{
		public SolutionItemConfiguration (string id) : base (id) { }
		public SolutionItem ParentItem { get; internal set; }
	}

	public class ProjectConfiguration : SolutionItemConfiguration
	{
		public ProjectConfiguration (string id) : base (id) { }

		[ItemProperty ("OutputPath")]
		public string OutputPath { get; set; }
		public FilePath OutputDirectory => ParentItem == null ? (FilePath) OutputPath : ParentItem.BaseDirectory.Combine ((OutputPath ?? "").Replace ('\\', '/'));
		[ItemProperty ("DebugSymbols", DefaultValue = false)]
		public bool DebugSymbols { get; set; }
		[ItemProperty ("DebugType")]
		public string DebugType { get; set; }
	}

	public class DotNetProjectConfiguration : ProjectConfiguration
	{
		public DotNetProjectConfiguration (string id) : base (id) { }

		[ItemProperty ("DefineConstants")]
		public string DefineConstants { get; set; }
		[ItemProperty ("AssemblyName")]
		string outputAssembly;
		public string OutputAssembly {
			get => outputAssembly ?? (ParentItem as DotNetProject)?.AssemblyName;
			set => outputAssembly = value;
		}
		public FilePath CompiledOutputName {
			get {
				var p = ParentItem as DotNetProject;
				return OutputDirectory.Combine (OutputAssembly + (p?.CompileTarget == CompileTarget.Library ? ".dll" : ".exe"));
			}
		}
	}

	public class SolutionItemRunConfiguration
	{
		public SolutionItemRunConfiguration (string name) => Name = name;
		public string Name { get; }
	}

	public class ProjectRunConfiguration : SolutionItemRunConfiguration
	{
		public ProjectRunConfiguration (string name) : base (name) { }
	}

	public class DotNetProjectRunConfiguration : ProjectRunConfiguration
	{
		public DotNetProjectRunConfiguration (string name) : base (name) { }
		public string StartArguments { get; set; } = "";
		public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string> ();
	}

	public class Project : SolutionItem
	{
		internal ProjectExtension Chain;

		public Project () => Files = new ProjectFileCollection (this);
		readonly List<ProjectExtension> extensions = new List<ProjectExtension> ();

		public MSBuildProject MSBuildProject { get; internal set; }
		public string[] FlavorGuids { get; internal set; } = new string [0];
		public ProjectFileCollection Files { get; }
		public List<SolutionItemRunConfiguration> RunConfigurations { get; } = new List<SolutionItemRunConfiguration> ();
		public IEnumerable<string> Imports => MSBuildProject.Imports;
		public bool Loading { get; internal set; }
		public System.Collections.Hashtable ExtendedProperties { get; } = new System.Collections.Hashtable ();

		public event EventHandler<ProjectFileEventArgs> FileAddedToProject, FileRemovedFromProject, FileChangedInProject;
		public event EventHandler<ProjectFileRenamedEventArgs> FileRenamedInProject;
		public event EventHandler Modified;

		internal void Attach (IEnumerable<ProjectExtension> flavors, ProjectExtension defaults)
		{
			extensions.AddRange (flavors);
			extensions.Add (defaults);
			for (int i = 0; i < extensions.Count; i++) {
				extensions [i].Item = this;
				extensions [i].Next = i + 1 < extensions.Count ? extensions [i + 1] : null;
			}
			Chain = extensions [0];
		}

		public IEnumerable<ProjectExtension> Extensions => extensions;

		public T GetFlavor<T> () where T : class => extensions.OfType<T> ().FirstOrDefault ();

		public bool HasFlavor<T> () where T : class => GetFlavor<T> () != null;

		public ISet<string> GetTypeTags ()
		{
			var tags = new HashSet<string> ();
			Chain.GetTypeTags (tags);
			return tags;
		}

		public SolutionItemConfiguration CreateConfiguration (string id, ConfigurationKind kind = ConfigurationKind.Debug)
		{
			var conf = Chain.CreateConfiguration (id, kind);
			conf.ParentItem = this;
			return conf;
		}

		/// <summary>The project file at the path; a relative path is taken from the project folder.</summary>
		public ProjectFile GetProjectFile (FilePath path) => Files.FirstOrDefault (f => f.FilePath.FullPath == (path.IsNullOrEmpty ? path : path.ToAbsolute (BaseDirectory).FullPath));

		public ProjectFile AddFile (FilePath path, string buildAction)
		{
			var file = new ProjectFile (path.FullPath, buildAction) { Project = this };
			file.Item = MSBuildProject.AddNewItem (buildAction, file.ProjectVirtualPath.ToString ().Replace ('/', '\\'));
			Files.Add (file);
			FileAddedToProject?.Invoke (this, new ProjectFileEventArgs (this, file));
			NotifyModified ();
			return file;
		}

		internal void OnFileRemoved (ProjectFile file)
		{
			if (file.Item != null)
				MSBuildProject.RemoveItem (file.Item);
			FileRemovedFromProject?.Invoke (this, new ProjectFileEventArgs (this, file));
			NotifyModified ();
		}

		public void RenameFile (ProjectFile file, FilePath newPath)
		{
			var old = file.FilePath;
			file.FilePath = newPath.FullPath;
			if (file.Item != null)
				file.Item.Include = file.ProjectVirtualPath.ToString ().Replace ('/', '\\');
			FileRenamedInProject?.Invoke (this, new ProjectFileRenamedEventArgs (this, file, old));
		}

		public void NotifyFileChanged (ProjectFile file, string property = null) => FileChangedInProject?.Invoke (this, new ProjectFileEventArgs (this, file, property));

		/// <summary>
		/// The hint is ignored and subscribers get EventArgs.Empty, whereas the host passes the
		/// hint on in its modified-event arguments.
		/// </summary>
		public void NotifyModified (string hint = null) => Modified?.Invoke (this, EventArgs.Empty);

		public Task<BuildResult> Build (ProgressMonitor monitor, ConfigurationSelector configuration, OperationContext context = null) =>
			Chain.Build (monitor, configuration, context ?? new OperationContext ());

		public bool CanExecute (ExecutionContext context, ConfigurationSelector configuration) => Chain.GetCanExecute (context, configuration);

		public Task Execute (ProgressMonitor monitor, ExecutionContext context, ConfigurationSelector configuration, SolutionItemRunConfiguration runConfiguration = null) =>
			Chain.Execute (monitor, context, configuration, runConfiguration ?? RunConfigurations.FirstOrDefault ());

		public IEnumerable<ExecutionTarget> GetExecutionTargets (ConfigurationSelector configuration) => Chain.GetExecutionTargets (configuration);

		public IList<string> GetCommonBuildActions () => Chain.GetCommonBuildActions ();

		/// <summary>
		/// The monitor is ignored and the work is finished before the task is returned, whereas the
		/// host saves asynchronously and reports to the monitor.
		/// </summary>
		public Task SaveAsync (ProgressMonitor monitor = null)
		{
			ProjectService.Write (this);
			MSBuildProject.Save (FileName);
			return Task.CompletedTask;
		}

		public override void Dispose ()
		{
			foreach (var e in extensions)
				e.Dispose ();
		}
	}

	public class ProjectFileCollection : List<ProjectFile>
	{
		readonly Project project;

		internal ProjectFileCollection (Project project) => this.project = project;

		public ProjectFile GetFileWithVirtualPath (string virtualPath) =>
			this.FirstOrDefault (f => (string) f.ProjectVirtualPath == ((string) virtualPath).Replace ('\\', '/'));

		public new bool Remove (ProjectFile file)
		{
			if (!base.Remove (file))
				return false;
			project.OnFileRemoved (file);
			return true;
		}
	}

	public class ReferenceCollection : List<ProjectReference>
	{
		internal DotNetProject Project;

		public new void Add (ProjectReference reference)
		{
			base.Add (reference);
			Project?.OnReferenceAdded (reference);
		}

		/// <summary>
		/// Only the MSBuild item is dropped and no flavor hook runs, unlike Add here and unlike the
		/// host, which notifies its extensions when a reference is removed.
		/// </summary>
		public new bool Remove (ProjectReference reference)
		{
			var removed = base.Remove (reference);
			if (removed && reference.Item != null)
				Project.MSBuildProject.RemoveItem (reference.Item);
			return removed;
		}
	}

	public class DotNetProject : Project
	{
		TargetFramework targetFramework;

		public DotNetProject ()
		{
			References = new ReferenceCollection { Project = this };
			AssemblyContext.Add (PrivateAssemblyContext);
			AssemblyContext.Add (TargetRuntime.AssemblyContext);
		}

		DotNetProjectExtension DotNetChain => (DotNetProjectExtension) Chain;

		public string LanguageName { get; set; } = "C#";
		public CompileTarget CompileTarget { get; set; }
		public string AssemblyName { get; set; }
		public string RootNamespace { get; set; }
		public ReferenceCollection References { get; }
		public TargetRuntime TargetRuntime { get; } = MonoDevelop.Core.Runtime.SystemAssemblyService.DefaultRuntime;
		public ComposedAssemblyContext AssemblyContext { get; } = new ComposedAssemblyContext ();
		public IAssemblyContext PrivateAssemblyContext { get; } = new ComposedAssemblyContext ();

		public TargetFramework TargetFramework {
			get => targetFramework ?? (targetFramework = MonoDevelop.Core.Runtime.SystemAssemblyService.GetTargetFramework (DotNetChain.GetDefaultTargetFrameworkId ()));
			set => targetFramework = value;
		}

		public bool SupportsFramework (TargetFramework framework) => DotNetChain.GetSupportsFramework (framework);

		public IEnumerable<string> GetDefaultImports ()
		{
			var imports = new List<string> ();
			DotNetChain.GetDefaultImports (imports);
			return imports;
		}

		public IList<string> GetUserAssemblyPaths (ConfigurationSelector configuration)
		{
			var conf = GetConfiguration (configuration) as DotNetProjectConfiguration;
			return conf == null ? new string [0] : new string [] { conf.CompiledOutputName };
		}

		public Task<List<AssemblyReference>> GetReferencedAssemblies (ConfigurationSelector configuration) => DotNetChain.GetReferencedAssemblies (configuration);

		public Task<List<AssemblyReference>> GetFacadeAssemblies () => DotNetChain.GetFacadeAssemblies ();

		public FileCopySet GetSupportFileList (ConfigurationSelector configuration)
		{
			var list = new FileCopySet ();
			DotNetChain.PopulateSupportFileList (list, configuration);
			return list;
		}

		public ExecutionCommand CreateExecutionCommand (ConfigurationSelector configuration, SolutionItemRunConfiguration runConfiguration = null) =>
			DotNetChain.CreateExecutionCommand (configuration, (DotNetProjectConfiguration) GetConfiguration (configuration),
				(ProjectRunConfiguration) (runConfiguration ?? RunConfigurations.FirstOrDefault ()));

		internal void OnReferenceAdded (ProjectReference reference)
		{
			if (!Loading && reference.Item == null) {
				reference.Item = MSBuildProject.AddNewItem (reference.ReferenceType == ReferenceType.Project ? "ProjectReference" : "Reference", reference.Reference);
			}
			DotNetChain.ReferenceAddedToProject (new ProjectReferenceEventArgs (this, reference));
		}
	}
}
