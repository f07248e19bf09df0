// Stand-in for the Xamarin IDE services (feedback, telemetry, templating, archiving helpers): called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MonoDevelop.Projects;

namespace Xamarin.Ide
{
	/// <summary>
	/// CanonicalizeIdentifier joins the organization and the name with a dot. Before that, Clean
	/// replaces every character that is not an ASCII letter, digit, '.' or '-' with the replacement
	/// and trims outer dots. GetNugetNames merges packages.config ids and PackageReference Include
	/// values into one comma-separated list without duplicates.
	/// </summary>
	public interface IXamarinProject
	{
		Xamarin.Components.Ide.Activation.XamarinProduct Product { get; }
	}

	[Mono.Addins.TypeExtensionPoint]
	public interface IFeedbackTagProvider
	{
		IEnumerable<Tuple<string, string>> GetFeedbackTags ();
	}

	public static class TaskHelpers
	{
		public static readonly Task<bool> FalseTask = Task.FromResult (false);
	}
}

namespace Xamarin.Ide.GettingStarted
{
	public interface IXamarinGettingStartedExtension
	{
		Uri GettingStartedPageUri { get; }
	}
}

namespace Xamarin.Ide.Telemetry
{
	public static class TelemetryLog
	{
		public static List<Tuple<string, IDictionary<string, object>>> Events { get; } = new List<Tuple<string, IDictionary<string, object>>> ();
	}
}

namespace Xamarin.Ide.Insights
{
	public static class TelemetryService
	{
		public static void PostUserTask (string name, string correlationId, IDictionary<string, object> properties)
		{
			Xamarin.Ide.Telemetry.TelemetryLog.Events.Add (Tuple.Create (name, properties));
		}
	}
}

namespace Xamarin.Ide.Templating
{
	public static class WizardUtils
	{
		public enum Platform
		{
			iOS,
			macOS,
		}

		public static string CanonicalizeIdentifier (string organization, string name, string replacement, Platform platform)
		{
			return Clean (organization, replacement) + "." + Clean (name, replacement);
		}

		static string Clean (string part, string replacement)
		{
			var sb = new StringBuilder ();
			foreach (var c in part ?? "")
				sb.Append (c < 128 && (char.IsLetterOrDigit (c) || c == '.' || c == '-') ? c.ToString () : replacement);
			return sb.ToString ().Trim ('.');
		}
	}
}

namespace Xamarin.Ide.Identity
{
	public static class IdentityService
	{
	}
}

namespace Xamarin.Ide.Archival
{
	public static class ProjectArchiving
	{
		public static string GetNugetNames (DotNetProject project)
		{
			var names = new List<string> ();
			var config = project.BaseDirectory.Combine ("packages.config");
			if (File.Exists (config))
				names.AddRange (Attributes (config, "package", "id"));
			if (File.Exists (project.FileName))
				names.AddRange (Attributes (project.FileName, "PackageReference", "Include"));
			return string.Join (",", names.Distinct ());
		}

		static IEnumerable<string> Attributes (string file, string element, string attribute)
		{
			var doc = new XmlDocument ();
			doc.Load (file);
			return doc.GetElementsByTagName (element).Cast<XmlElement> ().Select (e => e.GetAttribute (attribute)).Where (s => s.Length > 0).ToList ();
		}
	}
}
