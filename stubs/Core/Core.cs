// Stand-in for the IDE host's MonoDevelop.Core services (property bags, user errors, process execution,
// the Runtime entry point): called members only, so the add-in's code can run.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MonoDevelop.Core
{
	public static class GettextCatalog
	{
		public static string GetString (string text, params object[] args)
		{
			// No translation happens in this stub: the text comes back as given, formatted only
			// when arguments are passed, whereas MonoDevelop's GettextCatalog looks the text up
			// for the current locale.
			return args == null || args.Length == 0 ? text : string.Format (text, args);
		}
	}

	public class UserException : Exception
	{
		public UserException (string message, string details = null) : base (message)
		{
			Details = details;
		}

		public string Details { get; }
	}

	/// <summary>Named values kept as text, e.g. a solution's user properties (.userprefs).</summary>
	public class PropertyBag
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string> ();

		public IEnumerable<string> Keys => values.Keys;

		public T GetValue<T> (string name, T defaultValue = default (T))
		{
			if (!values.TryGetValue (name, out var v) || v == null)
				return defaultValue;
			if (typeof (T) == typeof (string))
				return (T) (object) v;
			var t = Nullable.GetUnderlyingType (typeof (T)) ?? typeof (T);
			return (T) (t.IsEnum ? Enum.Parse (t, v) : Convert.ChangeType (v, t, CultureInfo.InvariantCulture));
		}

		public void SetValue (string name, object value)
		{
			if (value == null)
				values.Remove (name);
			else
				values [name] = value is bool b ? (b ? "true" : "false") : Convert.ToString (value, CultureInfo.InvariantCulture);
		}

		public bool HasValue (string name) => values.ContainsKey (name);

		public void Load (string file)
		{
			values.Clear ();
			if (!File.Exists (file))
				return;
			foreach (var line in File.ReadAllLines (file)) {
				var i = line.IndexOf ('=');
				if (i > 0)
					values [line.Substring (0, i)] = line.Substring (i + 1);
			}
		}

		/// <summary>
		/// This stub saves plain key=value lines, not the serialized format that the host writes
		/// for user properties.
		/// </summary>
		public void Save (string file) => File.WriteAllLines (file, values.Select (kv => kv.Key + "=" + kv.Value));
	}
}

namespace MonoDevelop.Core.Execution
{
	using MonoDevelop.Core.Assemblies;

	/// <summary>Entry point to the runtime services, as MonoDevelop.Core's Runtime class exposes them.</summary>
	public static class Runtime
	{
		public static class SystemAssemblyService
		{
			public static TargetFramework GetTargetFramework (TargetFrameworkMoniker id) => MonoDevelop.Core.Runtime.SystemAssemblyService.GetTargetFramework (id);
		}
	}

	public abstract class ExecutionCommand
	{
		public IList<string> UserAssemblyPaths { get; set; } = new List<string> ();
	}

	/// <summary>A native process to start: command, arguments, folder and environment.</summary>
	public class ProcessExecutionCommand : ExecutionCommand
	{
		public ProcessExecutionCommand ()
		{
		}

		public ProcessExecutionCommand (string command, string arguments = null)
		{
			Command = command;
			Arguments = arguments;
		}

		public virtual string Command { get; set; }
		public string Arguments { get; set; }
		public string WorkingDirectory { get; set; }
		public IDictionary<string, string> EnvironmentVariables { get; set; } = new Dictionary<string, string> ();
	}

	public class ExecutionTarget
	{
		protected ExecutionTarget ()
		{
		}

		public virtual string Name { get; protected set; }
		public virtual string Id { get; protected set; }
	}

	/// <summary>Where a started process writes; defaults to this process's console.</summary>
	public class OperationConsole : IDisposable
	{
		public virtual TextWriter Out { get; set; } = Console.Out;
		public virtual TextWriter Error { get; set; } = Console.Error;

		public virtual void Dispose ()
		{
		}
	}

	public class ProcessAsyncOperation
	{
		public ProcessAsyncOperation (Task<int> task)
		{
			Task = task;
		}

		public Task<int> Task { get; }
		public int ExitCode => Task.Result;
	}

	public static class ProcessService
	{
		/// <summary>Runs the command as a real process, copying its output to the console.</summary>
		public static ProcessAsyncOperation StartConsoleProcess (ProcessExecutionCommand cmd, OperationConsole console)
		{
			var psi = new ProcessStartInfo (cmd.Command, cmd.Arguments ?? "") {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = cmd.WorkingDirectory ?? Environment.CurrentDirectory,
			};
			foreach (var kv in cmd.EnvironmentVariables ?? new Dictionary<string, string> ())
				psi.EnvironmentVariables [kv.Key] = kv.Value;
			var p = new Process { StartInfo = psi, EnableRaisingEvents = true };
			var tcs = new TaskCompletionSource<int> ();
			p.OutputDataReceived += (s, e) => { if (e.Data != null) console.Out.WriteLine (e.Data); };
			p.ErrorDataReceived += (s, e) => { if (e.Data != null) console.Error.WriteLine (e.Data); };
			p.Exited += (s, e) => { p.WaitForExit (); tcs.TrySetResult (p.ExitCode); };
			p.Start ();
			p.BeginOutputReadLine ();
			p.BeginErrorReadLine ();
			return new ProcessAsyncOperation (tcs.Task);
		}
	}
}
