// Tests: an old MonoMac project is offered migration on open and by the migrate command; the upsell without the SDK.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MonoDevelop.Ide;
using MonoDevelop.MonoMac;
using Xunit;

/// <summary>
/// Drives MonoMac project migration through Program.Open and the migrate command, feeding console
/// answers with Answering and reading the rewritten project XML back with Elements, Property and
/// Includes. Each test starts from Sample, whose write time decides whether an open asks at all: a
/// file written an hour ago is asked about, one written just now is not. Answering returns the
/// input left unread, so "" means a prompt consumed the answer and an unchanged string means no
/// prompt was shown.
/// </summary>
public class MigrationTests
{
	const string MigrateCommand = "MonoDevelop.MonoMac.MonoMacCommands.MigrateToXamMac2";

	/// <summary>The sample project copied to a new folder, changed by <paramref name="edit"/>; written an hour ago unless <paramref name="isNew"/>.</summary>
	static string Sample (bool isNew = false, Action<XDocument> edit = null)
	{
		var file = Path.Combine (Host.Folder ("OldMonoMac"), "OldMonoMac.csproj");
		// The XML is only loaded and saved when there is an edit, so an unedited sample keeps its
		// file as it is.
		if (edit != null) {
			var doc = XDocument.Load (file);
			edit (doc);
			doc.Save (file);
		}
		// Set after any save, because Save would make the time current; an hour back passes the
		// open's age check, UtcNow does not.
		File.SetLastWriteTimeUtc (file, isNew ? DateTime.UtcNow : DateTime.UtcNow.AddHours (-1));
		return file;
	}

	/// <summary>Runs <paramref name="action"/> with the given answers on the console; returns the answers left unread.</summary>
	static string Answering (string answers, Action action)
	{
		// The previous reader is restored in finally, so a failing assertion inside action does
		// not leave later code reading these answers.
		var input = Console.In;
		var reader = new StringReader (answers);
		Console.SetIn (reader);
		try {
			action ();
		} finally {
			Console.SetIn (input);
		}
		return reader.ReadToEnd ();
	}

	/// <summary>
	/// Matching on LocalName means callers need not give the MSBuild namespace.
	/// </summary>
	static XElement[] Elements (string file, string name) =>
		XDocument.Load (file).Descendants ().Where (e => e.Name.LocalName == name).ToArray ();

	/// <summary>
	/// SingleOrDefault gives null for a missing property and throws if it appears more than once.
	/// </summary>
	static string Property (string file, string name) => Elements (file, name).SingleOrDefault ()?.Value;

	static string[] Includes (string file, string name) => Elements (file, name).Select (e => (string) e.Attribute ("Include")).ToArray ();

	[Fact]
	public void OpenedOldProjectIsMigratedWhenTheUserAgrees ()
	{
		// The element goes into the first child of the root, in the root's namespace; the asserts
		// below check that migration removes it.
		var file = Sample (edit: doc => doc.Root.Elements ().First ().Add (new XElement (doc.Root.Name.Namespace + "SuppressXamMacUpsell", "true")));
		Assert.Equal ("", Answering ("yes\n", () => Assert.IsType<XamMac2ProjectFlavor> (Program.Open (file).Extensions.First ())));
		Assert.Equal (new [] { "System", "XamMac" }, Includes (file, "Reference"));
		Assert.Equal ("{42C0BBD9-55CE-4FC1-8D90-A7348ABAFB23};{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", Property (file, "ProjectTypeGuids"));
		Assert.Null (Property (file, "SuppressXamMacUpsell"));
	}

	[Fact]
	public void ALoneMonoMacReferenceBecomesXamMacInItsOwnGroup ()
	{
		// Removing the System reference leaves the MonoMac reference alone in its item group.
		var file = Sample (edit: doc => doc.Descendants ().First (e => (string) e.Attribute ("Include") == "System").Remove ());
		Answering ("1\n", () => Program.Open (file));
		Assert.Equal (new [] { "XamMac" }, Includes (file, "Reference"));
	}

	[Fact]
	public void PagesBecomeInterfaceDefinitionsAndANewProjectIsNotAsked ()
	{
		var file = Sample (isNew: true);
		// A file written now is not asked about, so the whole answer comes back unread.
		Assert.Equal ("yes\n", Answering ("yes\n", () => Program.Open (file)));
		// This open reads the real console; the asserts after it show Page items turned into
		// InterfaceDefinition items and a .bak written while the MonoMac reference stays.
		Program.Open (file);
		Assert.Empty (Includes (file, "Page"));
		Assert.Equal (new [] { "MainMenu.xib" }, Includes (file, "InterfaceDefinition"));
		Assert.Contains ("MonoMac", Includes (file, "Reference"));
		Assert.True (File.Exists (file + ".bak"));
	}

	[Fact]
	public void DeclinedMigrationIsRememberedAndTheCommandAsksAgain ()
	{
		var file = Sample ();
		Answering ("no\n", () => Program.Open (file));
		Assert.Equal ("true", Property (file, "SuppressXamMacMigration"));
		Assert.Equal ("yes\n", Answering ("yes\n", () => Program.Open (file)));

		// the file was just written: only the command's reload passes the time check
		Assert.Equal ("", Answering ("yes\n", () => Assert.True (Program.Run (new [] { "command", MigrateCommand, file }))));
		// Migrating through the command also removes the stored refusal.
		Assert.Null (Property (file, "SuppressXamMacMigration"));
		Assert.Contains ("XamMac", Includes (file, "Reference"));
	}

	[Fact]
	public void WithoutTheSdkTheUpsellIsShownAtMostEveryHalfHourUnlessAskedFor ()
	{
		// XAMMAC_SDK_DIR points at a fresh folder for the whole body, the case the test treats as
		// no SDK.
		Host.With ("XAMMAC_SDK_DIR", Host.Folder (), () => {
			var file = Sample ();
			// Cleared so that Single counts only the URL opened by this open.
			DesktopService.OpenedUrls.Clear ();
			Assert.Equal ("", Answering ("yes\n", () => Program.Open (file)));
			Assert.Single (DesktopService.OpenedUrls);
			// The nag time goes into the .userprefs file next to the project.
			Assert.StartsWith ("MonoDevelop.MonoMac.LastXamMacNagTime=", File.ReadAllText (Path.ChangeExtension (file, ".userprefs")));

			// The file is made old again, so only the half-hour nag limit can keep the next open
			// from asking.
			File.SetLastWriteTimeUtc (file, DateTime.UtcNow.AddHours (-1));
			Assert.Equal ("no\n", Answering ("no\n", () => Program.Open (file)));
			// The command asks even within the half hour; "no" stores SuppressXamMacUpsell and the
			// MonoMac reference stays.
			Assert.Equal ("", Answering ("no\n", () => Program.Run (new [] { "command", MigrateCommand, file })));
			Assert.Equal ("true", Property (file, "SuppressXamMacUpsell"));
			Assert.Contains ("MonoMac", Includes (file, "Reference"));
		});
	}
}
