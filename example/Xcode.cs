// The example host's Xcode view of a project: xcode <project.csproj> [file.storyboard]
// lists the frameworks of the Xcode project its tracker makes and the custom types of its interface files
// (a storyboard given here is first added to the project, as the IDE adds a file).
using System;
using MonoDevelop.Core;
using MonoDevelop.MacDev;

public static partial class Program
{
	static bool Xcode (string[] words)
	{
		var project = Open (words [1]);
		if (words.Length > 2)
			project.AddFile (new FilePath (words [2]).FullPath, "InterfaceDefinition");
		var tracker = project.GetFlavor<MacProjectFlavor> ()?.XcodeProjectTracker;
		if (tracker == null) {
			Console.WriteLine ("xcode: no Xcode project for {0}", project.Name);
			return false;
		}
		var xcode = tracker.GetXcodeProject ();
		Console.WriteLine ("xcode project {0} ({1}): {2}", xcode.Name, tracker.GetType ().Name, string.Join (", ", xcode.Frameworks));
		foreach (var type in tracker.GetCustomTypes ())
			Console.WriteLine ("custom type: {0} ({1}, {2})", type.ObjCName, type.BaseObjCType, type.BaseCliType);
		return true;
	}
}
