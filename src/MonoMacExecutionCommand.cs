/*
 * Describes one run of a built Mac app. The executable inside the bundle is the process command,
 * and the runtime, framework, bundle path and debug flag are set once in the constructor and never
 * change. ToString joins the command and its arguments.
 */
using System.Collections.Generic;
using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.Core.Execution;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Runs a built Mac app through its native launcher.
	/// </summary>
	public class MonoMacExecutionCommand : ProcessExecutionCommand
	{
		public MonoMacExecutionCommand (TargetRuntime runtime, TargetFramework framework, FilePath appPath, FilePath nativeExecutable, bool debugMode)
		{
			Runtime = runtime;
			Framework = framework;
			AppPath = appPath;
			Command = nativeExecutable;
			DebugMode = debugMode;
		}

		public TargetRuntime Runtime { get; }
		public TargetFramework Framework { get; }
		public FilePath AppPath { get; }
		public bool DebugMode { get; }

		public override string ToString () => string.Format ("{0} {1}", Command, Arguments).Trim ();
	}
}
