// Test helpers: the add-in loaded once through the example host, a fresh folder per test.
using System;
using System.IO;
using MonoDevelop.MonoMac;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

static class Host
{
	static Host () => Program.Start ();

	/// <summary>Starts Gtk# 2 for widget tests (the test command runs under xvfb-run).</summary>
	public static void Gtk () => Program.InitGtk ();

	/// <summary>A new empty folder; copies the named data folder into it when given, as new files.</summary>
	public static string Folder (string data = null)
	{
		Program.Start ();
		var dir = Path.Combine (Path.GetTempPath (), "mac-addin-tests", Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		if (data != null)
			foreach (var file in Directory.GetFiles (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data", data)))
				File.Copy (file, Path.Combine (dir, Path.GetFileName (file)));
		foreach (var file in Directory.GetFiles (dir))
			File.SetLastWriteTimeUtc (file, DateTime.UtcNow); // new files: a MonoMac project is not offered migration
		return dir;
	}

	/// <summary>Runs the action with the setting (environment variable) at the value, then puts it back; the SDK is looked up again each time.</summary>
	public static T With<T> (string setting, string value, Func<T> action)
	{
		var old = Environment.GetEnvironmentVariable (setting);
		Environment.SetEnvironmentVariable (setting, value);
		MacOSXSdks.CheckInfoCaches ();
		try {
			return action ();
		} finally {
			Environment.SetEnvironmentVariable (setting, old);
			MacOSXSdks.CheckInfoCaches ();
		}
	}

	public static void With (string setting, string value, Action action) => With (setting, value, () => { action (); return 0; });

	/// <summary>Creates a project of the given kind (app, binding, extension) with the host's <c>new</c> command.</summary>
	public static string NewProject (string kind, string name = "App")
	{
		var dir = Folder ();
		Assert.True (Program.Run (new [] { "new", dir, name, kind }));
		return Path.Combine (dir, name + ".csproj");
	}
}
