// Tests: a built app archived; each distribution channel publishing the archive; the signing page's paths.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xamarin.MacDev;
using Xunit;

/// <summary>
/// Builds a minimal app on disk and runs it through the "archive" and "publish" commands of
/// Program.Run. xUnit creates a new instance for each test, so the constructor points ARCHIVES_DIR
/// at a fresh folder every time and each Single lookup of an .xcarchive sees only that test's
/// archive. PublishWith keeps one environment setting in force just for the publish run.
/// </summary>
public class PublishTests
{
	readonly string archives = Host.Folder ();

	public PublishTests () => Environment.SetEnvironmentVariable ("ARCHIVES_DIR", archives);

	/// <summary>A new app project with a built bin/Debug/App.app; a signed one carries the sample Developer ID profile.</summary>
	static string BuiltApp (bool signed = false)
	{
		var project = Host.NewProject ("app");
		var app = Path.Combine (Path.GetDirectoryName (project), "bin", "Debug", "App.app");
		// Only an empty executable and an Info.plist with bundle identifier and name are written;
		// the tests need nothing more from the bundle.
		Directory.CreateDirectory (Path.Combine (app, "Contents", "MacOS"));
		File.WriteAllText (Path.Combine (app, "Contents", "MacOS", "App"), "");
		var plist = new PDictionary ();
		plist.Add ("CFBundleIdentifier", new PString ("com.sample.app"));
		plist.Add ("CFBundleName", new PString ("App"));
		plist.Save (Path.Combine (app, "Contents", "Info.plist"), false, false);
		if (signed) // where a Mac app bundle embeds its profile
			File.Copy (Path.Combine (Environment.GetEnvironmentVariable ("XAMMAC_PROFILES_DIR"), "sample-developer-id.provisionprofile"),
				Path.Combine (app, "Contents", "embedded.provisionprofile"));
		return project;
	}

	/// <summary>
	/// The channel is always installer.
	/// </summary>
	static bool PublishWith (string setting, string value, string project, string output) =>
		Host.With (setting, value, () => Program.Run (new [] { "publish", project, "installer", output }));

	[Fact]
	public void ArchiveHoldsTheBuiltApp ()
	{
		Assert.True (Program.Run (new [] { "archive", BuiltApp () }));
		// Single also checks that archiving produced exactly one archive.
		var archive = Directory.GetDirectories (archives, "*.xcarchive", SearchOption.AllDirectories).Single ();
		Assert.True (File.Exists (Path.Combine (archive, "Products", "Applications", "App.app", "Contents", "MacOS", "App")));
		// ApplicationProperties gives the app's path relative to Products and the bundle
		// identifier copied from the app's Info.plist.
		var props = PDictionary.FromFile (Path.Combine (archive, "Info.plist")).Get<PDictionary> ("ApplicationProperties");
		Assert.Equal ("Applications/App.app", props.Get<PString> ("ApplicationPath").Value);
		Assert.Equal ("com.sample.app", props.Get<PString> ("CFBundleIdentifier").Value);
	}

	/// <summary>
	/// Each row gives the channel, the output name, a file inside the output and text that file
	/// must contain.
	/// </summary>
	[Theory]
	[InlineData ("app", "Out.app", "Contents/Info.plist", "com.sample.app")]
	[InlineData ("installer", "App.pkg", "Signature", "3rd Party Mac Developer Installer: Sample")]
	[InlineData ("appstore", "App.pkg", "Payload/Applications/App.app/Contents/embedded.provisionprofile", "Sample Mac App Store")]
	public void EachChannelWritesItsOutput (string channel, string name, string file, string text)
	{
		var output = Path.Combine (Host.Folder (), name);
		Assert.True (Program.Run (new [] { "publish", BuiltApp (), channel, output }));
		var dir = output;
		// A .pkg is unpacked with tar into another folder before reading; an .app output is a
		// folder and is read directly.
		if (name.EndsWith (".pkg", StringComparison.Ordinal)) {
			dir = Host.Folder ();
			Process.Start ("tar", $"-xf \"{output}\" -C \"{dir}\"").WaitForExit ();
		}
		Assert.Contains (text, File.ReadAllText (Path.Combine (dir, file)));
	}

	[Fact]
	public void KeptSigningWithNoProfilePublishes ()
	{
		var project = BuiltApp (signed: true);
		var output = Path.Combine (Host.Folder (), "App.pkg");
		// During publish the profiles folder is a fresh one, unlike when BuiltApp copied the
		// embedded profile, yet publishing succeeds and writes the package.
		Assert.True (PublishWith ("XAMMAC_PROFILES_DIR", Host.Folder (), project, output));
		Assert.True (File.Exists (output));
	}

	[Fact]
	public void ProfilePageGivesTheIdentitiesItShowsToThePublisher ()
	{
		Assert.True (Program.Run (new [] { "archive", BuiltApp () }));
		var archive = new Xamarin.Ide.Mac.XcodeProjectArchive (Directory.GetDirectories (archives, "*.xcarchive", SearchOption.AllDirectories).Single ());
		var channel = new MonoDevelop.MonoMac.InstallerDistributionChannel ();
		using (var publisher = (MonoDevelop.MonoMac.MacPublisher) channel.CreatePublisher (archive)) {
			// a later visit, after both selections were cleared: the page shows the first rows
			publisher.Identity = publisher.InstallerIdentity = null;
			// Building the first page's control fills both selections with the first available
			// rows.
			publisher.GetPages (new Xamarin.Ide.Publishing.DistributionWizardController (archive, channel)) [0].GetControl ();
			Assert.Same (publisher.AvailableIdentities [0], publisher.Identity);
			Assert.Same (publisher.AvailableInstallerIdentities [0], publisher.InstallerIdentity);
		}
	}

	[Fact]
	public void NoSigningIdentityPublishesNothing ()
	{
		var output = Path.Combine (Host.Folder (), "App.pkg");
		// With the keychain folder swapped for a fresh one there is no signing identity, so
		// publish returns false and no package is written.
		Assert.False (PublishWith ("XAMMAC_KEYCHAIN_DIR", Host.Folder (), BuiltApp (), output));
		Assert.False (File.Exists (output));
	}
}
