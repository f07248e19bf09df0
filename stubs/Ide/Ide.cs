// Stand-in for the IDE host's workbench services (MonoDevelop.Ide, .Components, .Components.Commands, .Ide.Templates):
// called members only. Questions are asked on the console (the example host's input); nothing is drawn but Gtk# 2 widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using MonoDevelop.Projects.Extensions;

namespace MonoDevelop.Ide
{
	public class AlertButton
	{
		public static readonly AlertButton Yes = new AlertButton ("Yes"), No = new AlertButton ("No"), Ok = new AlertButton ("OK"), Cancel = new AlertButton ("Cancel");
		public AlertButton (string label) => Label = label;
		public string Label { get; }
		public override string ToString () => Label;
	}

	/// <summary>Messages go to the console; a question reads the answer (a button label or number) from the console, else takes the default.</summary>
	public static class MessageService
	{
		public static List<string> Errors { get; } = new List<string> ();

		public static void ShowError (string message, Exception ex = null)
		{
			Errors.Add (message);
			Console.WriteLine ("ERROR: " + message + (ex != null ? " (" + ex.Message + ")" : ""));
		}

		public static void ShowError (string message, string details) => ShowError (message + (details != null ? ": " + details : ""));

		public static AlertButton AskQuestion (string question, string details, int defaultButton, params AlertButton[] buttons)
		{
			Console.WriteLine ("? {0}{1} [{2}]", question, details != null ? " - " + details : "", string.Join ("/", buttons.Select ((b, i) => (i + 1) + "=" + b.Label)));
			var answer = Console.In.ReadLine ()?.Trim ();
			var chosen = buttons.FirstOrDefault (b => string.Equals (b.Label, answer, StringComparison.OrdinalIgnoreCase));
			if (chosen == null && int.TryParse (answer, out var n) && n >= 1 && n <= buttons.Length)
				chosen = buttons [n - 1];
			return chosen ?? buttons [defaultButton];
		}
	}

	/// <summary>Opened addresses are kept and printed; no browser is started.</summary>
	public static class DesktopService
	{
		public static List<string> OpenedUrls { get; } = new List<string> ();

		public static void ShowUrl (string url)
		{
			OpenedUrls.Add (url);
			Console.WriteLine ("Open URL: " + url);
		}
	}

	public static class IdeServices
	{
		public static class DesktopService
		{
			public static void ShowUrl (string url) => Ide.DesktopService.ShowUrl (url);
		}
	}

	public static class Stock
	{
		public const string StatusSolutionOperation = "md-status-waiting";
	}

	public static class ImageService
	{
		/// <summary>
		/// The size argument is ignored here and every icon comes back 16 by 16 with only its name
		/// set; in MonoDevelop the returned image is sized by the requested Gtk icon size.
		/// </summary>
		public static Xwt.Drawing.Image GetIcon (string name) => new Xwt.Drawing.Image { Name = name, Width = 16, Height = 16 };
		public static Xwt.Drawing.Image GetIcon (string name, Gtk.IconSize size) => GetIcon (name);
	}

	public class AsyncOperation<T>
	{
		public AsyncOperation (Task<T> task) => Task = task;
		public Task<T> Task { get; }
	}

	public class ProjectOperations
	{
		public Project CurrentSelectedProject { get; set; }
		public Solution CurrentSelectedSolution { get; set; }

		public AsyncOperation<BuildResult> Build (Project project) =>
			new AsyncOperation<BuildResult> (project.Build (new ProgressMonitor (), new ConfigurationSelector (IdeApp.ActiveConfiguration)));

		public Task SaveAsync (WorkspaceObject item) => (item as Project)?.SaveAsync () ?? Task.CompletedTask;

		public void Save (Project project) => project.SaveAsync ().Wait ();

		/// <summary>Moves (or copies) a file inside a project, with its project entry.</summary>
		public void TransferFiles (ProgressMonitor monitor, Project sourceProject, FilePath source, Project targetProject, FilePath target, bool removeFromSource, bool copyOnlyProjectFiles)
		{
			System.IO.Directory.CreateDirectory (target.ParentDirectory);
			var file = sourceProject.GetProjectFile (source);
			if (removeFromSource)
				System.IO.File.Move (source, target);
			else
				System.IO.File.Copy (source, target, true);
			if (file == null)
				return;
			if (removeFromSource && sourceProject == targetProject)
				sourceProject.RenameFile (file, target);
			else
				targetProject.AddFile (target, file.BuildAction);
		}
	}

	public class ProgressMonitorManager
	{
		public ProgressMonitor GetStatusProgressMonitor (string title, string icon, bool showErrors) => new ProgressMonitor ();
		public ProjectLoadProgressMonitor GetProjectLoadProgressMonitor (bool lockGui) => new ProjectLoadProgressMonitor (new ProgressMonitor ()) { CurrentSolution = IdeApp.ProjectOperations.CurrentSelectedSolution };
	}

	public class Workbench
	{
		public ProgressMonitorManager ProgressMonitors { get; } = new ProgressMonitorManager ();
		public Gtk.Window RootWindow { get; set; }
	}

	/// <summary>The running IDE: the example host initializes it and sets the selection.</summary>
	public static class IdeApp
	{
		public static bool IsInitialized { get; private set; }
		public static ProjectOperations ProjectOperations { get; } = new ProjectOperations ();
		public static Workbench Workbench { get; } = new Workbench ();
		public static string ActiveConfiguration { get; set; } = "Debug";

		public static void Initialize () => IsInitialized = true;
	}

	/// <summary>About-box entry of a product.</summary>
	public abstract class ProductInformationProvider
	{
		public abstract string Title { get; }
		public abstract string Description { get; }
		public abstract string Version { get; }
		protected virtual FilePath UpdateInfoFile => FilePath.Null;
	}
}

namespace MonoDevelop.Ide.Tasks
{
	public enum TaskSeverity { Error, Warning, Information, Comment }
}

namespace MonoDevelop.Ide.Gui
{
	public static class Styles
	{
		public static Xwt.Drawing.Color LinkForegroundColor { get; } = new Xwt.Drawing.Color (0.2, 0.4, 0.8);

		public static class NewProjectDialog
		{
			public static Xwt.Drawing.Color ProjectConfigurationLeftHandBackgroundColor { get; } = new Xwt.Drawing.Color (1, 1, 1);
			public static Xwt.Drawing.Color ProjectConfigurationSeparatorColor { get; } = new Xwt.Drawing.Color (0.8, 0.8, 0.8);
		}
	}
}

namespace MonoDevelop.Components
{
	/// <summary>A widget of either toolkit: a Gtk# widget or a (stand-in) Cocoa view.</summary>
	public class Control
	{
		public Control (object nativeWidget) => NativeWidget = nativeWidget;
		public object NativeWidget { get; }
		public static implicit operator Control (Gtk.Widget widget) => widget == null ? null : new Control (widget);
		public static implicit operator Control (AppKit.NSView view) => view == null ? null : new Control (view);
	}

	public static class GtkUtil
	{
		public static Xwt.Drawing.Context CreateXwtContext (Gtk.Widget widget) => new Xwt.Drawing.Context ();

		public static Gdk.Color ToGdkColor (this Xwt.Drawing.Color color) =>
			new Gdk.Color ((byte) (color.Red * 255), (byte) (color.Green * 255), (byte) (color.Blue * 255));
	}

	/// <summary>Shows an Xwt image in a Gtk# widget.</summary>
	public class ImageView : Gtk.Image
	{
		public ImageView () { }
		public ImageView (Xwt.Drawing.Image image) => Image = image;
		public Xwt.Drawing.Image Image { get; set; }
	}
}

namespace MonoDevelop.Components.Extensions
{
	public enum FileChooserAction { Open, Save, SelectFolder }

	/// <summary>A file dialog answered on the console, like the message service: an empty answer cancels.</summary>
	public class SelectFileDialog
	{
		public SelectFileDialog (string title, FileChooserAction action)
		{
			Title = title;
			Action = action;
		}

		public string Title { get; }
		public FileChooserAction Action { get; }
		public string InitialFileName { get; set; }
		public Core.FilePath SelectedFile { get; private set; }

		public bool Run ()
		{
			Console.WriteLine ("? {0} [{1}]", Title, InitialFileName);
			var answer = Console.In.ReadLine ()?.Trim ();
			if (string.IsNullOrEmpty (answer))
				return false;
			SelectedFile = new Core.FilePath (answer).FullPath;
			return true;
		}
	}
}

namespace MonoDevelop.Components.Commands
{
	public class CommandInfo
	{
		public string Text { get; set; }
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
	}

	/// <summary>Manifest node: &lt;Command id="..." _label="..." defaultHandler="..."/&gt;.</summary>
	[Mono.Addins.ExtensionNode ("Command")]
	public class CommandNode : Mono.Addins.ExtensionNode
	{
		[Mono.Addins.NodeAttribute ("_label")]
		public string Label { get; set; }

		[Mono.Addins.NodeAttribute ("defaultHandler")]
		public string DefaultHandler { get; set; }

		public CommandHandler CreateHandler () => (CommandHandler) Activator.CreateInstance (Addin.GetType (DefaultHandler, true));
	}

	/// <summary>Base of command handlers: the host calls Update to show or hide the command and Run to run it.</summary>
	public abstract class CommandHandler
	{
		protected virtual void Update (CommandInfo info) { }
		protected abstract void Run ();

		public CommandInfo GetInfo ()
		{
			var info = new CommandInfo ();
			Update (info);
			return info;
		}

		public bool TryRun ()
		{
			var info = GetInfo ();
			if (!info.Visible || !info.Enabled)
				return false;
			Run ();
			return true;
		}
	}
}

namespace MonoDevelop.Ide.Projects
{
	public static class NewProjectConfiguration
	{
		/// <summary>The name without characters a project file name or an MSBuild item cannot hold.</summary>
		public static string GenerateValidProjectName (string name) =>
			new string ((name ?? "").Trim ().Where (c => !System.IO.Path.GetInvalidFileNameChars ().Contains (c) && ";:&<>\"'#%*?".IndexOf (c) < 0).ToArray ());
	}
}

namespace MonoDevelop.Ide.Templates
{
	/// <summary>Template parameters: text values by name.</summary>
	public class TemplateParameters : Dictionary<string, string>
	{
		public new string this [string name] {
			get => TryGetValue (name, out var v) ? v : null;
			set => base [name] = value;
		}

		public bool GetBoolValue (string name) => bool.TryParse (this [name], out var b) && b;
	}

	public abstract class WizardPage : IDisposable
	{
		public abstract string Title { get; }
		public bool CanMoveToNextPage { get; protected set; }
		protected abstract object CreateNativeWidget<T> ();
		public object GetNativeWidget<T> () => CreateNativeWidget<T> ();
		public void Dispose () => Dispose (true);
		protected virtual void Dispose (bool disposing) { }
	}

	/// <summary>A page sequence of the new-project dialog that fills the template parameters.</summary>
	public abstract class TemplateWizard
	{
		public abstract string Id { get; }
		public TemplateParameters Parameters { get; } = new TemplateParameters ();
		public virtual int TotalPages => 1;
		public abstract WizardPage GetPage (int pageNumber);
		public virtual void ItemsCreated (IEnumerable<IWorkspaceFileObject> items) { }

		/// <summary>Whether the template lists the parameter in its ';'-separated "SupportedParameters".</summary>
		public bool IsSupportedParameter (string name) =>
			(Parameters ["SupportedParameters"] ?? "").Split (';').Any (p => p.Trim () == name);
	}
}
