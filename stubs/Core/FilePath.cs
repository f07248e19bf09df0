// Stand-in for the IDE host's MonoDevelop.Core basics (file paths, progress, logging, properties):
// called members only, so the add-in's code can run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MonoDevelop.Core
{
	public struct FilePath : IComparable<FilePath>, IEquatable<FilePath>
	{
		public static readonly FilePath Null = new FilePath (null);
		public static readonly FilePath Empty = new FilePath (string.Empty);
		readonly string path;

		public FilePath (string path)
		{
			this.path = path;
		}

		public bool IsNull => path == null;
		public bool IsNotNull => path != null;
		public bool IsNullOrEmpty => string.IsNullOrEmpty (path);
		public bool IsEmpty => path != null && path.Length == 0;
		public bool IsAbsolute => path != null && Path.IsPathRooted (path);
		public FilePath FullPath => IsNullOrEmpty ? this : new FilePath (Path.GetFullPath (path));
		public FilePath CanonicalPath => FullPath;
		public string FileName => path == null ? null : Path.GetFileName (path.TrimEnd ('/'));
		public string FileNameWithoutExtension => path == null ? null : Path.GetFileNameWithoutExtension (path.TrimEnd ('/'));
		public string Extension => path == null ? null : Path.GetExtension (path.TrimEnd ('/'));
		/// <summary>Deletes the file or the whole directory, if it is there.</summary>
		public void Delete ()
		{
			if (Directory.Exists (path))
				Directory.Delete (path, true);
			else if (File.Exists (path))
				File.Delete (path);
		}

		public FilePath ParentDirectory => path == null ? Null : new FilePath (Path.GetDirectoryName (path.TrimEnd ('/')));

		public bool HasExtension (string ext) => string.Equals (Extension, ext, StringComparison.OrdinalIgnoreCase);

		public FilePath Combine (params string[] paths)
		{
			var p = path ?? string.Empty;
			foreach (var part in paths)
				p = Path.Combine (p, part.Replace ('\\', '/'));
			return new FilePath (p);
		}

		public FilePath Combine (params FilePath[] paths)
		{
			var p = this;
			foreach (var part in paths)
				p = p.Combine (part.path);
			return p;
		}

		public FilePath ChangeExtension (string ext) => new FilePath (Path.ChangeExtension (path, ext));
		public FilePath ChangeName (string name) => ParentDirectory.Combine (name);

		public FilePath ToRelative (FilePath basePath)
		{
			if (IsNullOrEmpty || basePath.IsNullOrEmpty)
				return this;
			var baseUri = new Uri (basePath.FullPath.path.TrimEnd ('/') + "/");
			return new FilePath (Uri.UnescapeDataString (baseUri.MakeRelativeUri (new Uri (FullPath.path)).ToString ()));
		}

		public FilePath ToAbsolute (FilePath basePath) => IsAbsolute ? this : basePath.Combine (path).FullPath;

		public bool IsChildPathOf (FilePath basePath)
		{
			var b = basePath.FullPath.path.TrimEnd ('/') + "/";
			return FullPath.path.StartsWith (b, StringComparison.Ordinal);
		}

		public static implicit operator string (FilePath p) => p.path;
		public static implicit operator FilePath (string p) => new FilePath (p);
		public static bool operator == (FilePath a, FilePath b) => a.Equals (b);
		public static bool operator != (FilePath a, FilePath b) => !a.Equals (b);
		public bool Equals (FilePath other) => Normal (path) == Normal (other.path);
		public override bool Equals (object obj) => obj is FilePath f && Equals (f);
		public override int GetHashCode () => Normal (path)?.GetHashCode () ?? 0;
		public int CompareTo (FilePath other) => string.CompareOrdinal (path, other.path);
		public override string ToString () => path;

		static string Normal (string p) => p == null ? null : p.Length > 1 ? p.TrimEnd ('/') : p;
	}

	public class ProgressMonitor : IDisposable
	{
		readonly TextWriter log;

		public ProgressMonitor () : this (Console.Out)
		{
		}

		public ProgressMonitor (TextWriter log)
		{
			this.log = log ?? TextWriter.Null;
		}

		public List<string> Errors { get; } = new List<string> ();
		public List<string> Warnings { get; } = new List<string> ();
		public TextWriter Log => log;
		public TextWriter ErrorLog => log;
		/// <summary>
		/// Cancellation is never requested in this stub, whereas MonoDevelop's ProgressMonitor
		/// cancels its token when cancellation is asked for.
		/// </summary>
		public CancellationToken CancellationToken => CancellationToken.None;
		public bool IsCancelRequested => false;

		public ProgressMonitor BeginTask (string name, int totalWork)
		{
			if (name != null)
				log.WriteLine (name);
			return this;
		}

		public void BeginStep (string message, int work = 1)
		{
			if (message != null)
				log.WriteLine (message);
		}

		/// <summary>
		/// This stub ignores progress counts, whereas MonoDevelop's monitor tracks the work done
		/// against the task's total.
		/// </summary>
		public void Step (int work = 1)
		{
		}

		public void EndTask ()
		{
		}

		public void ReportError (string message, Exception ex = null)
		{
			Errors.Add (message ?? ex?.Message);
			log.WriteLine ("ERROR: " + (message ?? ex?.Message));
		}

		public void ReportWarning (string message)
		{
			Warnings.Add (message);
			log.WriteLine ("WARNING: " + message);
		}

		public void ReportSuccess (string message)
		{
			log.WriteLine (message);
		}

		public virtual void Dispose ()
		{
		}
	}

	public static class LoggingService
	{
		static void Write (string level, string message, Exception ex = null) =>
			Console.Error.WriteLine ("[{0}] {1}{2}", level, message, ex == null ? "" : ": " + ex.Message);

		public static void LogError (string message, Exception ex) => Write ("ERROR", message, ex);
		public static void LogError (string format, params object[] args) => Write ("ERROR", Format (format, args));
		public static void LogWarning (string format, params object[] args) => Write ("WARNING", Format (format, args));
		public static void LogInfo (string format, params object[] args) => Write ("INFO", Format (format, args));
		public static void LogDebug (string format, params object[] args)
		{
			if (Environment.GetEnvironmentVariable ("MD_DEBUG") != null)
				Write ("DEBUG", Format (format, args));
		}

		static string Format (string format, object[] args) => args == null || args.Length == 0 ? format : string.Format (format, args);
	}

	/// <summary>User settings, kept in memory and in the file that MD_PROPERTIES names, if any.</summary>
	public static class PropertyService
	{
		static readonly Dictionary<string, string> values = Load ();

		static string FileName => Environment.GetEnvironmentVariable ("MD_PROPERTIES");

		static Dictionary<string, string> Load ()
		{
			var d = new Dictionary<string, string> ();
			if (FileName != null && File.Exists (FileName))
				foreach (var line in File.ReadAllLines (FileName)) {
					var i = line.IndexOf ('=');
					if (i > 0)
						d [line.Substring (0, i)] = line.Substring (i + 1);
				}
			return d;
		}

		public static T Get<T> (string key, T defaultValue = default (T))
		{
			if (!values.TryGetValue (key, out var v))
				return defaultValue;
			return (T) Convert.ChangeType (v, typeof (T));
		}

		public static void Set (string key, object value)
		{
			values [key] = value?.ToString ();
			if (FileName != null) {
				var lines = new List<string> ();
				foreach (var kv in values)
					lines.Add (kv.Key + "=" + kv.Value);
				File.WriteAllLines (FileName, lines);
			}
		}
	}

	public static class Platform
	{
		/// <summary>
		/// Always false in this stub, so Mac-only paths never run, whereas MonoDevelop reports
		/// whether it is actually running on macOS.
		/// </summary>
		public static bool IsMac => false;
		/// <summary>
		/// This stub reads the MACOS_VERSION environment variable, or 10.15 when it is unset,
		/// rather than the running system's version as MonoDevelop does.
		/// </summary>
		public static Version OSVersion => new Version (Environment.GetEnvironmentVariable ("MACOS_VERSION") ?? "10.15");
	}
}
