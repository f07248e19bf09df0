// Host commands archive and publish: the IDE's Archive for Publishing and its distribution wizard, channels found through the manifest.
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Core;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects;
using Xamarin.Ide.Mac;
using Xamarin.Ide.Publishing;

public static partial class Program
{
	/// <summary>archive &lt;project.csproj&gt;: archives the built app of the Debug configuration into a new .xcarchive.</summary>
	static bool Archive (string[] words) => NewArchive (Open (words [1])) != null;

	/// <summary>
	/// publish &lt;project.csproj&gt; app|installer|appstore [output]: archives the app, then runs the channel's wizard
	/// (its pages keep their defaults) and writes the output; without an output the save dialog asks on the console.
	/// </summary>
	static bool Publish (string[] words)
	{
		var project = Open (words [1]);
		var node = AddinManager.GetExtensionNodes<TypeExtensionNode> ("/Xamarin/Ide/Publishing/DistributionChannels")
			.FirstOrDefault (n => string.Equals (n.Id, words [2], StringComparison.OrdinalIgnoreCase));
		if (node == null) {
			Console.WriteLine ("no channel {0}", words [2]);
			return false;
		}
		var channel = (IDistributionChannel) node.CreateInstance ();
		var path = NewArchive (project);
		if (path == null)
			return false;
		var archive = new XcodeProjectArchive (path) { ProjectTypeGuids = string.Join (";", project.FlavorGuids) };
		if (!channel.CanPublish (archive)) {
			Console.WriteLine ("{0}: cannot publish {1}", channel.Name, path);
			return false;
		}
		var input = Console.In;
		if (words.Length > 3)
			Console.SetIn (new FirstAnswer (words [3], input));
		try {
			var result = new DistributionWizardController (archive, channel).PublishAsync (new ProgressMonitor ()).Result;
			foreach (var p in result.Properties)
				Console.WriteLine ("  {0} = {1}", p.Key, p.Value);
			Console.WriteLine ("{0}: {1} ({2})", channel.Name, result.Message, result.Type);
			return result.Type == PublishResultType.Success;
		} finally {
			Console.SetIn (input);
		}
	}

	static string NewArchive (DotNetProject project)
	{
		var flavor = project.GetFlavor<XamMacProjectFlavorBase> ();
		if (flavor == null || !flavor.CanArchive ()) {
			Console.WriteLine ("archive: {0} is no Mac application", project.Name);
			return null;
		}
		var before = Archives ();
		if (!flavor.ArchiveAsync (new ProgressMonitor (), ConfigurationSelector.Default).Result) {
			Console.WriteLine ("archive: failed");
			return null;
		}
		var made = Archives ().Except (before).Single ();
		Console.WriteLine ("archived {0}", made);
		return made;
	}

	// Where the flavor creates archives: ARCHIVES_DIR or ~/Library/Developer/Xcode/Archives.
	static string[] Archives ()
	{
		var root = Environment.GetEnvironmentVariable ("ARCHIVES_DIR");
		if (string.IsNullOrEmpty (root))
			root = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library", "Developer", "Xcode", "Archives");
		return Directory.Exists (root) ? Directory.GetDirectories (root, "*.xcarchive", SearchOption.AllDirectories) : new string [0];
	}

	// The save dialog's answer given on the command line, then the input as before.
	class FirstAnswer : TextReader
	{
		string first;
		readonly TextReader rest;

		public FirstAnswer (string first, TextReader rest)
		{
			this.first = first;
			this.rest = rest;
		}

		public override string ReadLine ()
		{
			var line = first ?? rest.ReadLine ();
			first = null;
			return line;
		}
	}
}
