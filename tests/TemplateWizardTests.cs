// Tests: the new-project wizard page fills the template parameters; the project and Info.plist it creates carry them.
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Projects;
using Xamarin.Ide.Telemetry;
using Xamarin.MacDev;
using Xunit;

/// <summary>
/// Drives the Mac project template wizard in two ways: end to end through the "wizard" command with
/// HOST_AUTO_ANSWER set to "ok", and directly by creating the first registered
/// ProjectTemplateWizards extension and editing its page's widgets. Every test calls Host.Gtk
/// before touching the wizard. Results are checked in the written Info.plist and project, in
/// wizard.Parameters and in the last telemetry event.
/// </summary>
public class TemplateWizardTests
{
	static bool Wizard (params string[] words) => Host.With ("HOST_AUTO_ANSWER", "ok", () => Program.Run (words));

	[Fact]
	public void PageValuesGoIntoTheCreatedProjectAndItsInfoPlist ()
	{
		Host.Gtk ();
		var dir = Host.Folder ();
		// The words after the folder are the app name, the organization prefix and the minimum
		// macOS version.
		Assert.True (Wizard ("wizard", dir, "Sky", "org.example", "10.12"));
		var plist = PDictionary.FromFile (Path.Combine (dir, "Info.plist"));
		Assert.Equal ("Sky", plist.GetCFBundleName ());
		// The bundle identifier is the prefix, a dot and the app name.
		Assert.Equal ("org.example.Sky", plist.GetCFBundleIdentifier ());
		Assert.Equal ("10.12", plist.GetMinimumSystemVersion ());
		// The created project holds Info.plist as its only file.
		Assert.Equal ("Info.plist", Program.Open (Path.Combine (dir, "Sky.csproj")).Files.Single ().FilePath.FileName);
		var posted = TelemetryLog.Events.Last ().Item2;
		Assert.Equal ("10.12", posted ["XS.Mac.NewProject.MinimumOSVersion"]);
		Assert.Equal (false, posted ["XS.Mac.NewProject.IsDocumentBased"]);
	}

	[Fact]
	public void DockNameBecomesTheOutputAssemblyOfEveryConfiguration ()
	{
		Host.Gtk ();
		var wizard = (TemplateWizard) AddinManager.GetExtensionNodes<TypeExtensionNode> ("/MonoDevelop/Ide/ProjectTemplateWizards").First ().CreateInstance ();
		var view = (Gtk.Widget) wizard.GetPage (0).GetNativeWidget<Gtk.Widget> ();
		((Gtk.Entry) Program.Find (view, "appNameTextBox")).Text = "Sky Lab";
		((Gtk.CheckButton) Program.Find (view, "assemblyNameCheckButton")).Click ();
		((Gtk.Entry) Program.Find (view, "assemblyNameTextBox")).Text = "SkyDock";
		Assert.Equal ("Sky Lab", wizard.Parameters ["ProjectName"]);
		Assert.Equal ("SkyDock", wizard.Parameters ["AssemblyName"]);

		var file = Host.NewProject ("app");
		// ItemsCreated writes AssemblyName into the project, and the reopened file shows it in
		// every configuration.
		wizard.ItemsCreated (new [] { Program.Open (file) });
		Assert.All (Program.Open (file).Configurations.Cast<DotNetProjectConfiguration> (), c => Assert.Equal ("SkyDock", c.OutputAssembly));
	}

	[Fact]
	public void APageWithTheDockNameCheckedOpensItsTextBox ()
	{
		Host.Gtk ();
		var wizard = (TemplateWizard) AddinManager.GetExtensionNodes<TypeExtensionNode> ("/MonoDevelop/Ide/ProjectTemplateWizards").First ().CreateInstance ();
		var page = (MonoDevelop.MonoMac.Templating.MonoMacProjectTemplateWizardPage) wizard.GetPage (0);
		page.IsAssemblyNameChecked = true;
		Assert.True (Program.Find ((Gtk.Widget) page.GetNativeWidget<Gtk.Widget> (), "assemblyNameTextBox").Sensitive);
	}

	[Fact]
	public void EmptyNameIsRefused ()
	{
		Host.Gtk ();
		var dir = Host.Folder ();
		// With no name the command fails and the folder stays empty.
		Assert.False (Wizard ("wizard", dir));
		Assert.Empty (Directory.GetFiles (dir));
	}
}
