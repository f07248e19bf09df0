// Tests: the flavors' Xcode trackers (frameworks, storyboard custom classes); the purchase command outside a trial.
using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Components.Commands;
using MonoDevelop.MacDev;
using MonoDevelop.MonoMac;
using Xunit;

/// <summary>
/// Checks what each flavor's Xcode tracker reports for frameworks and storyboard custom classes,
/// and that the Purchase command is hidden and refused outside a trial.
/// </summary>
public class XcodeTrackerTests
{
	[Fact]
	public void StoryboardCustomClassesAreFoundOnceAndUnknownTagsSkipped ()
	{
		var project = Program.Open (Host.NewProject ("app"));
		// The storyboard comes from the test data folder and is added with the InterfaceDefinition
		// build action.
		project.AddFile (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data", "Xcode", "Main.storyboard"), "InterfaceDefinition");
		var tracker = project.GetFlavor<MacProjectFlavor> ().XcodeProjectTracker;
		Assert.Equal (new [] { "Cocoa", "Foundation" }, tracker.GetXcodeProject ().Frameworks);
		// Each custom class appears once, in this order, paired with its AppKit base type.
		Assert.Equal (new [] { "MainWindowController AppKit.NSWindowController", "ViewController AppKit.NSViewController", "SkyButton AppKit.NSButton" },
			tracker.GetCustomTypes ().Select (t => t.ObjCName + " " + t.BaseCliType));
	}

	[Fact]
	public void OldMonoMacProjectGetsTheMonoMacTracker ()
	{
		// An old MonoMac project still gets a tracker, built for the MonoMac flavor.
		var project = Program.Open (Path.Combine (Host.Folder ("OldMonoMac"), "OldMonoMac.csproj"));
		var xcode = project.GetFlavor<MacProjectFlavor> ().XcodeProjectTracker.GetXcodeProject ();
		Assert.IsType<MonoMacProjectFlavor> (xcode.Flavor);
		Assert.Equal (new [] { "Cocoa", "Foundation" }, xcode.Frameworks);
	}

	[Fact]
	public void PurchaseIsHiddenOutsideATrial ()
	{
		Program.Start ();
		var node = AddinManager.GetExtensionNodes<CommandNode> ("/MonoDevelop/Ide/Commands").Single (n => n.Id == "MonoDevelop.MonoMac.Purchase");
		Assert.False (node.CreateHandler ().GetInfo ().Visible);
		// Running the hidden command through Program.Run fails too.
		Assert.False (Program.Run (new [] { "command", "MonoDevelop.MonoMac.Purchase" }));
	}
}
