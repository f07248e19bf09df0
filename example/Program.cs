// The example host: does the IDE's part and no more. It loads the Mac add-in through Mono.Addins from its
// manifest, then runs one command per input line (or the command given as arguments):
//   open <project.csproj>            load a project (migrations are offered), report its model
//   new <folder> <name> [app|binding|extension]   create a project with its defaults and save it
//   wizard <folder> [name] [organization] [minimum macOS]   the new-project wizard page, then the project it fills
//   build|run <project.csproj>       build gate and run gate of the Debug configuration
//   command <id> [project.csproj]    run an add-in command by its id
//   xcode <project.csproj> [file.storyboard]   the tracker's Xcode frameworks and the storyboard's custom types
//   options <project.csproj> build|signing|framework [configuration]   an options panel; OK stores and saves
//   plist <project.csproj> [Info.plist]   edit the Info.plist in the editor widgets of the manifest; edits are saved
//   about                            about info, feedback tags, add-in conditions
//   archive|publish <project.csproj> [app|installer|appstore <output>]   archive the built app, publish it by a channel
//   entitlements <project.csproj> [check box...]   the entitlements pages in Gtk# 2 windows (words click check boxes)
// Questions (migration, upsell, file dialogs) are answered on the next input line.
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Components.Commands;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;
using MonoDevelop.Projects.Extensions;
using Xamarin.Components.Ide.Activation;
using Xamarin.Ide;

public static partial class Program
{
	static readonly string[] kinds = { "app", "binding", "extension" };
	static readonly string[] typeGuids = {
		"{A3F8F2AB-B479-4A4A-A458-A89E7DC349F1};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",
		"{810C163F-4746-4721-8B8E-88A3673A62EA};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",
		"{1C533B1C-72DD-4CB1-9F6B-BF11D93BCFBE};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",
	};

	static int Main (string[] args)
	{
		Start ();
		if (args.Length > 0)
			return Run (args) ? 0 : 1;
		string line;
		while ((line = Console.In.ReadLine ()) != null) {
			var words = line.Split (new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0)
				Run (words);
		}
		return 0;
	}

	/// <summary>Points the SDK, keychain, profile and tool look-ups at the samples beside the program, unless set.</summary>
	public static void Start ()
	{
		var samples = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "samples");
		Default ("XAMMAC_SDK_DIR", Path.Combine (samples, "xammac"));
		Default ("XAMMAC_PROFILES_DIR", Path.Combine (samples, "macdev", "profiles"));
		Default ("XAMMAC_KEYCHAIN_DIR", Path.Combine (samples, "macdev", "certs"));
		Default ("APPLE_TOOLS_DIR", Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "tools"));
		if (AddinManager.IsInitialized)
			return;
		AddinManager.Initialize (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "addin-registry"));
		AddinManager.Registry.Update ();
		IdeApp.Initialize ();
		foreach (IActivatableProduct product in AddinManager.GetExtensionObjects (typeof (IActivatableProduct)))
			product.EnsureInitialized ();
	}

	static void Default (string name, string value)
	{
		if (string.IsNullOrEmpty (Environment.GetEnvironmentVariable (name)))
			Environment.SetEnvironmentVariable (name, value);
	}

	public static bool Run (string[] words)
	{
		try {
			switch (words [0]) {
			case "open":
				Report (Open (words [1]));
				return true;
			case "new":
				var kind = Array.IndexOf (kinds, words.Length > 3 ? words [3] : "app");
				var info = new ProjectCreateInformation { ProjectName = words [2], ProjectBasePath = new FilePath (words [1]).FullPath };
				var created = ProjectService.CreateProject (typeGuids [kind], info, null);
				Directory.CreateDirectory (info.ProjectBasePath);
				created.SaveAsync ().Wait ();
				Console.WriteLine ("created {0}", created.FileName);
				Report (created);
				return true;
			case "build":
				var result = Open (words [1]).Build (new ProgressMonitor (), ConfigurationSelector.Default).Result;
				Console.WriteLine ("build: {0} error(s)", result?.ErrorCount ?? 0);
				return result == null || result.ErrorCount == 0;
			case "run":
				var project = Open (words [1]);
				var context = new ExecutionContext ();
				if (!project.CanExecute (context, ConfigurationSelector.Default)) {
					Console.WriteLine ("run: refused");
					return false;
				}
				project.Execute (new ProgressMonitor (), context, ConfigurationSelector.Default).Wait ();
				foreach (var cmd in context.Executed)
					Console.WriteLine ("run: {0}", cmd);
				return true;
			case "command":
				if (words.Length > 2)
					IdeApp.ProjectOperations.CurrentSelectedProject = Open (words [2]);
				var node = AddinManager.GetExtensionNodes<CommandNode> ("/MonoDevelop/Ide/Commands").FirstOrDefault (n => n.Id == words [1]);
				if (node == null) {
					Console.WriteLine ("no command {0}", words [1]);
					return false;
				}
				var ran = node.CreateHandler ().TryRun ();
				Console.WriteLine (ran ? "{0}: done" : "{0}: not available", node.Label);
				return ran;
			case "archive": return Archive (words);
			case "publish": return Publish (words);
			case "entitlements": return Entitlements (words);
			case "wizard": return Wizard (words);
			case "xcode": return Xcode (words);
			case "options": return ShowOptions (words);
			case "plist": return EditPlist (words);
			case "about":
				foreach (ProductInformationProvider about in AddinManager.GetExtensionObjects ("/MonoDevelop/Ide/ProductInformation")) {
					// without an SDK there is no version; the description tells why
					string version = null;
					try { version = " " + about.Version; } catch (Exception) { }
					Console.WriteLine ("about: {0}{1} - {2}", about.Title, version, about.Description);
				}
				foreach (IFeedbackTagProvider provider in AddinManager.GetExtensionObjects (typeof (IFeedbackTagProvider)))
					foreach (var tag in provider.GetFeedbackTags ())
						Console.WriteLine ("feedback tag: {0} {1}", tag.Item1, tag.Item2);
				foreach (TemplateWizard wizard in AddinManager.GetExtensionObjects ("/MonoDevelop/Ide/ProjectTemplateWizards"))
					Console.WriteLine ("template wizard: {0}", wizard.Id);
				return true;
			}
			Console.WriteLine ("unknown command {0}", words [0]);
		} catch (Exception ex) {
			if (Environment.GetEnvironmentVariable ("HOST_TRACE") != null)
				Console.WriteLine (ex);
			Console.WriteLine ("error: {0}", (ex.InnerException ?? ex).Message);
		} finally {
			// messages that the add-in posts to the UI thread
			while (GLib.MainContext.Pending ())
				GLib.MainContext.Iteration ();
		}
		return false;
	}

	static bool gtkReady;

	/// <summary>Starts Gtk# 2 once (it needs a display: run under xvfb-run where there is none).</summary>
	public static void InitGtk ()
	{
		if (!gtkReady)
			Gtk.Application.Init ();
		gtkReady = true;
	}

	/// <summary>
	/// Shows a panel or editor in a Gtk# 2 dialog and runs <paramref name="onOk"/> when OK is pressed.
	/// HOST_AUTO_ANSWER=ok|cancel presses the button once the window is drawn (unattended runs);
	/// HOST_SCREENSHOT=file.png saves the window just before.
	/// </summary>
	public static bool ShowDialog (string title, Gtk.Widget content, Action onOk = null)
	{
		InitGtk ();
		var dialog = new Gtk.Dialog (title, null, Gtk.DialogFlags.Modal, Gtk.Stock.Cancel, Gtk.ResponseType.Cancel, Gtk.Stock.Ok, Gtk.ResponseType.Ok);
		dialog.VBox.PackStart (content, true, true, 0);
		dialog.ShowAll ();
		var answer = Environment.GetEnvironmentVariable ("HOST_AUTO_ANSWER");
		if (!string.IsNullOrEmpty (answer))
			GLib.Timeout.Add (500, () => {
				var shot = Environment.GetEnvironmentVariable ("HOST_SCREENSHOT");
				if (!string.IsNullOrEmpty (shot)) {
					dialog.GdkWindow.GetSize (out int w, out int h);
					Gdk.Pixbuf.FromDrawable (dialog.GdkWindow, dialog.GdkWindow.Colormap, 0, 0, 0, 0, w, h).Save (shot, "png");
				}
				dialog.Respond (answer == "ok" ? Gtk.ResponseType.Ok : Gtk.ResponseType.Cancel);
				return false;
			});
		var ok = dialog.Run () == (int) Gtk.ResponseType.Ok;
		if (ok)
			onOk?.Invoke ();
		dialog.Destroy ();
		Console.WriteLine ("{0}: {1}", title, ok ? "OK" : "cancelled");
		return ok;
	}

	public static DotNetProject Open (string file) =>
		(DotNetProject) ProjectService.ReadSolutionItem (new ProgressMonitor (), new FilePath (file).FullPath).Result;

	static void Report (DotNetProject project)
	{
		Console.WriteLine ("flavors: {0}", string.Join (", ", project.Extensions.Select (e => e.GetType ().Name)));
		Console.WriteLine ("type tags: {0}", string.Join (", ", project.GetTypeTags ()));
		Console.WriteLine ("target framework: {0}", project.TargetFramework.Id);
		Console.WriteLine ("imports: {0}", string.Join (", ", project.Imports));
		foreach (var conf in project.Configurations)
			Console.WriteLine ("configuration {0}: {1}", conf.Id, string.Join (", ", conf.GetType ().GetProperties ()
				.Where (p => p.IsDefined (typeof (MonoDevelop.Core.Serialization.ItemPropertyAttribute), true))
				.Select (p => p.Name + "=" + p.GetValue (conf))));
	}
}
