// Tests: the entitlements pages, run from the host's entitlements command, write Entitlements.plist and the project.
using System;
using System.IO;
using System.Linq;
using MonoDevelop.Core;
using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.MonoMac;
using MonoDevelop.MonoMac.PlistEditor;
using MonoDevelop.Projects;
using Xamarin.MacDev;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose bracket every test:
/// HOST_AUTO_ANSWER is set to ok only while one test runs and is then removed, because setting a
/// variable to null deletes it.
/// </summary>
public class EntitlementsEditorTests : IDisposable
{
	public EntitlementsEditorTests ()
	{
		Host.Gtk ();
		Environment.SetEnvironmentVariable ("HOST_AUTO_ANSWER", "ok");
	}

	public void Dispose () => Environment.SetEnvironmentVariable ("HOST_AUTO_ANSWER", null);

	/// <summary>
	/// Runs the entitlements command with the project and then the clicks as its arguments, and
	/// fails the test if the command reports failure. It then reads the saved Entitlements.plist
	/// beside the project, so Run (file, "EnableAppSandbox") passes entitlements, file,
	/// EnableAppSandbox.
	/// </summary>
	static PDictionary Run (string project, params string[] clicks)
	{
		Assert.True (Program.Run (new [] { "entitlements", project }.Concat (clicks).ToArray ()));
		return PDictionary.FromFile (Path.Combine (Path.GetDirectoryName (project), "Entitlements.plist"));
	}

	/// <summary>
	/// After the first run turns entitlements off, a fresh page shows its string list greyed out.
	/// The next run clicks EnableEntitlements again, then the sandbox and calendar boxes, and both
	/// the Debug configuration and the project's file list must then point at the file.
	/// </summary>
	[Fact]
	public void AllInOnePageCreatesTheFileAndPointsTheConfigurationsAtIt ()
	{
		var file = Host.NewProject ("app");
		// a new app's Release configuration points at Entitlements.plist: the first click turns entitlements off
		Assert.True (Program.Run (new [] { "entitlements", file, "EnableEntitlements" }));
		var page = new MacEntitlementPropertiesWidget (Program.Open (file).GetFlavor<XamMacProjectFlavorBase> (), new PDictionary ());
		Assert.False (Program.Sensitive (Program.Widgets (page).OfType<StringListWidget> ().Single ()));

		var plist = Run (file, "EnableEntitlements", "EnableAppSandboxing", "AllowCalendarAccess");
		Assert.True (plist.GetBoolean ("com.apple.security.app-sandbox"));
		Assert.True (plist.GetBoolean ("com.apple.security.personal-information.calendars"));
		var project = Program.Open (file);
		var debug = (MonoMacProjectConfiguration) project.GetConfiguration (new ConfigurationSelector ("Debug"));
		Assert.Equal (project.BaseDirectory.Combine ("Entitlements.plist"), debug.CodeSignEntitlements);
		Assert.NotNull (project.Files.GetFileWithVirtualPath ("Entitlements.plist"));
	}

	/// <summary>
	/// Building the page over a file that is not a plist must neither throw nor overwrite the file;
	/// the failure goes to MessageService.Errors instead.
	/// </summary>
	[Fact]
	public void AnUnreadableEntitlementsFileIsReportedAndKept ()
	{
		var file = Host.NewProject ("app");
		var entitlements = Path.Combine (Path.GetDirectoryName (file), "Entitlements.plist");
		File.WriteAllText (entitlements, "not a plist");
		new MacEntitlementPropertiesWidget (Program.Open (file).GetFlavor<XamMacProjectFlavorBase> (), new PDictionary ());
		Assert.Equal ("not a plist", File.ReadAllText (entitlements));
		Assert.Contains ("The entitlements file could not be read.", MonoDevelop.Ide.MessageService.Errors);
	}

	[Fact]
	public void SandboxOptionsAreWrittenAndDisablingRemovesThem ()
	{
		var file = Host.NewProject ("app");
		var plist = Run (file, "EnableAppSandbox", "Camera", "Calendar");
		Assert.True (plist.GetBoolean ("com.apple.security.device.camera"));
		// the hardened runtime page reads the calendar key the sandbox page wrote
		var flavor = Program.Open (file).GetFlavor<XamMacProjectFlavorBase> ();
		var hardened = new MacEntitlementHardenedRuntimeWidget (flavor, plist);
		Assert.True (Program.Widgets (hardened).OfType<Gtk.CheckButton> ().Single (c => c.Label == "Calendar").Active);

		var sandbox = new MacEntitlementApplicationSandboxWidget (flavor, plist);
		// The combo's row index is taken to be the MacFileSystemAccess value, so choosing
		// ReadWrite should add the user-selected read-write key to the same dictionary at once.
		Program.Widgets (sandbox).OfType<Gtk.ComboBox> ().Single (c => c.Name == "com.apple.security.files.user-selected").Active = (int) MacFileSystemAccess.ReadWrite;
		Assert.True (plist.GetBoolean ("com.apple.security.files.user-selected.read-write"));
		// Switching the sandbox off on the page removes every key, the camera and calendar keys
		// included.
		Program.Click (sandbox, new [] { "EnableAppSandbox" });
		Assert.Empty (plist.Keys);

		// The same single click, run through the command on the saved file, should leave the file
		// empty as well.
		Assert.Empty (Run (file, "EnableAppSandbox").Keys);
	}

	/// <summary>
	/// UseHardenedRuntime must change on every configuration of the reopened project, not only the
	/// active one. It is on after the first run and off after a second run with the same click.
	/// </summary>
	[Fact]
	public void HardenedRuntimeIsSetOnEveryConfigurationAndSaved ()
	{
		var file = Host.NewProject ("app");
		var plist = Run (file, "EnableHardenedRuntime", "AllowExecutionofJIT-compiledCode");
		Assert.True (plist.GetBoolean ("com.apple.security.cs.allow-jit"));
		Assert.All (Program.Open (file).Configurations.Cast<MonoMacProjectConfiguration> (), c => Assert.True (c.UseHardenedRuntime));

		Run (file, "EnableHardenedRuntime");
		Assert.All (Program.Open (file).Configurations.Cast<MonoMacProjectConfiguration> (), c => Assert.False (c.UseHardenedRuntime));
	}

	/// <summary>
	/// Only CloudKit is in the services array; the containers array must exist, but its contents
	/// are not checked.
	/// </summary>
	[Fact]
	public void iCloudWritesItsStoreServicesAndContainers ()
	{
		var plist = Run (Host.NewProject ("app"), "EnableiCloud", "CloudKit");
		Assert.Equal ("$(TeamIdentifierPrefix)$(CFBundleIdentifier)", plist.GetiCloudKeyValueStore ());
		Assert.Equal ("CloudKit", ((PString) plist.Get<PArray> ("com.apple.developer.icloud-services").Single ()).Value);
		Assert.NotNull (plist.Get<PArray> ("com.apple.developer.icloud-container-identifiers"));
	}

	/// <summary>
	/// Each of the seven clicks turns one page on. A second run with the same clicks turns each
	/// page off and must remove every key it wrote.
	/// </summary>
	[Fact]
	public void SingleKeyPagesWriteTheirKeyAndRemoveItWhenTurnedOff ()
	{
		var file = Host.NewProject ("app");
		var pages = new [] { "EnableMaps", "EnableSystemExtension", "EnableIn-AppPurchase", "EnableAppGroups", "EnableKeychainSharing", "EnablePersonalVPN", "EnableSignInwithApple" };
		Assert.True (Program.Run (new [] { "entitlements", file, "EnableEntitlements" })); // the all-in-one page off: its Maps box greyed out
		var plist = Run (file, pages);
		Assert.True (plist.GetEnableMaps ());
		Assert.True (plist.GetBoolean ("com.apple.developer.system-extension.install"));
		Assert.True (plist.GetBoolean ("com.apple.developer.in-app-purchase"));
		Assert.NotNull (plist.Get<PArray> ("com.apple.security.application-groups"));
		Assert.Equal ("allow-vpn", ((PString) plist.Get<PArray> ("com.apple.developer.networking.vpn.api").Single ()).Value);
		Assert.Equal ("Default", ((PString) plist.Get<PArray> ("com.apple.developer.applesignin").Single ()).Value);
		Assert.Single (plist.Get<PArray> ("keychain-access-groups"));

		// a page follows a plist cleared outside it
		var page = new MacEntitlementSystemExtensionWidget (Program.Open (file).GetFlavor<XamMacProjectFlavorBase> (), plist);
		// Clearing the dictionary outside the page must untick the page's only check box without
		// any click.
		plist.Clear ();
		Assert.False (Program.Widgets (page).OfType<Gtk.CheckButton> ().Single ().Active);

		Assert.Empty (Run (file, pages).Keys);
	}
}
