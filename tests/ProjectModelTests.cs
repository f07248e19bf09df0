// Tests: projects of each kind open and are created with their defaults; run gates; conditions; about and feedback.
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Core;
using MonoDevelop.Ide;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects;
using Xamarin.Ide;
using Xunit;

/// <summary>
/// Checks that each project kind opens with its flavor, tags and import, the defaults a new app
/// carries per configuration, when running is refused, how the add-in's SDK conditions evaluate,
/// and what the add-in reports for about and feedback. Projects come from Host.NewProject by kind
/// or from the OldMonoMac sample. Conditions are evaluated directly against a Node stub; the other
/// checks go through Program.Run, Execute or the add-in manager.
/// </summary>
public class ProjectModelTests
{
	[Theory]
	[InlineData ("app", "XamMac2ProjectFlavor", "XamMac2", "Xamarin.Mac.CSharp.targets")]
	[InlineData ("binding", "XamMac2BindingProjectFlavor", "ObjcBinding", "Xamarin.Mac.ObjcBinding.CSharp.targets")]
	[InlineData ("extension", "XamMac2AppExtensionProjectFlavor", "XamMac2", "Xamarin.Mac.AppExtension.CSharp.targets")]
	public void EachKindIsCreatedAndOpensWithItsFlavor (string kind, string flavor, string tag, string targets)
	{
		var project = Program.Open (Host.NewProject (kind));
		// The flavor is expected as the first extension of the opened project.
		Assert.Equal (flavor, project.Extensions.First ().GetType ().Name);
		Assert.Contains (tag, project.GetTypeTags ());
		// Single also requires that the project has exactly one import.
		Assert.EndsWith (targets, project.Imports.Single ());
	}

	[Fact]
	public void OldMonoMacProjectOpensWithItsFlavor ()
	{
		var project = Program.Open (Path.Combine (Host.Folder ("OldMonoMac"), "OldMonoMac.csproj"));
		Assert.IsType<MonoMacProjectFlavor> (project.Extensions.First ());
		Assert.Contains ("MonoMac", project.GetTypeTags ());
	}

	[Fact]
	public void NewAppHasPerConfigurationDefaults ()
	{
		var project = Program.Open (Host.NewProject ("app"));
		var debug = (MonoMacProjectConfiguration) project.GetConfiguration (new ConfigurationSelector ("Debug"));
		var release = (MonoMacProjectConfiguration) project.GetConfiguration (new ConfigurationSelector ("Release"));
		Assert.Equal ("Mac Developer", debug.CodeSigningKey);
		Assert.False (debug.CreatePackage);
		Assert.False (debug.IncludeMonoRuntime);
		Assert.Equal (MonoMacLinkMode.None, debug.LinkMode);
		Assert.True (release.CreatePackage);
		Assert.True (release.IncludeMonoRuntime);
		Assert.Equal (MonoMacLinkMode.SdkOnly, release.LinkMode);
		// Entitlements resolve against the project's base directory.
		Assert.Equal (project.BaseDirectory.Combine ("Entitlements.plist"), release.CodeSignEntitlements);
	}

	[Fact]
	public async System.Threading.Tasks.Task RunIsRefusedForAnUnbuiltAppAndAnAppExtension ()
	{
		var app = Program.Open (Host.NewProject ("app"));
		MessageService.Errors.Clear ();
		// An app with no built bundle is refused at run with this error.
		Program.Run (new [] { "run", (string) app.FileName });
		Assert.Contains ("The application has not been built.", MessageService.Errors);

		var conf = (MonoMacProjectConfiguration) app.GetConfiguration (ConfigurationSelector.Default);
		// Creating the Contents folder of the app bundle is enough for Execute to issue a
		// MonoMacExecutionCommand.
		Directory.CreateDirectory (conf.AppDirectory.Combine ("Contents"));
		var context = new ExecutionContext ();
		await app.Execute (new ProgressMonitor (), context, ConfigurationSelector.Default);
		Assert.IsType<MonoMacExecutionCommand> (context.Executed.Single ());

		var extension = Program.Open (Host.NewProject ("extension"));
		// An app extension cannot be executed on its own.
		Assert.False (extension.CanExecute (new ExecutionContext (), ConfigurationSelector.Default));
	}

	[Fact]
	public void ConditionsFollowTheInstalledSdk ()
	{
		// The installed SDK meets a minimum version of 6.0 but not 7.0.
		Assert.True (new XamMac2InstalledCondition ().Evaluate (new Node ("minVersion", "6.0")));
		Assert.False (new XamMac2InstalledCondition ().Evaluate (new Node ("minVersion", "7.0")));
		Assert.False (new MonoMacInstalledCondition ().Evaluate (new Node ()));
		// With XAMMAC_SDK_DIR pointing at a fresh folder, neither the any-framework nor the XamMac
		// condition holds.
		Host.With ("XAMMAC_SDK_DIR", Host.Folder (), () => {
			Assert.False (new AnyMacFrameworkInstalledCondition ().Evaluate (new Node ()));
			Assert.False (new XamMacInstalledCondition ().Evaluate (new Node ()));
		});
	}

	[Fact]
	public void AboutInfoAndFeedbackTagsComeFromTheAddin ()
	{
		// Start loads the add-ins before their extension points are queried.
		Program.Start ();
		var about = AddinManager.GetExtensionObjects ("/MonoDevelop/Ide/ProductInformation").Cast<ProductInformationProvider> ().Single ();
		Assert.Equal ("6.0.0", about.Version);
		Assert.Contains ("Unlicensed", about.Description);
		var tags = AddinManager.GetExtensionObjects (typeof (IFeedbackTagProvider)).Cast<IFeedbackTagProvider> ().SelectMany (p => p.GetFeedbackTags ());
		// The feedback tag carries the same version the about provider reports.
		Assert.Contains (Tuple.Create ("xam-mac", "6.0.0"), tags);
		// without an SDK the about line still shows, with the reason for its description; the
		// add-in's conditions are evaluated once a run, so the run with the SDK goes first
		Assert.True (Program.Run (new [] { "about" }));
		Host.With ("XAMMAC_SDK_DIR", Host.Folder (), () => Assert.True (Program.Run (new [] { "about" })));
	}

	/// <summary>A condition's node in the manifest: attribute name and value pairs.</summary>
	class Node : NodeElement
	{
		/// <summary>
		/// Keys and values alternate in one array, e.g. Node ("minVersion", "6.0").
		/// </summary>
		readonly string[] pairs;
		public Node (params string[] pairs) => this.pairs = pairs;
		/// <summary>
		/// Finds the key and returns the element after it, so GetAttribute ("minVersion") gives
		/// "6.0" above; a missing key gives null.
		/// </summary>
		public string GetAttribute (string key) => Array.IndexOf (pairs, key) is int i && i >= 0 ? pairs [i + 1] : null;
		public string NodeName => "Condition";
		public string this [string key] => GetAttribute (key);
		public NodeElementCollection ChildNodes => null;
		public NodeAttribute[] Attributes => null;
	}
}
