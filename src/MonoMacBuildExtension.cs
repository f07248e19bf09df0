using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using MonoDevelop.Core;
using MonoDevelop.MacDev;
using MonoDevelop.Projects;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// Base of the MonoMac flavor; also signs app bundles and packages archived apps with Apple's
	/// tools (codesign, productbuild).
	/// </summary>
	public class MonoMacBuildExtension : XamMacProjectFlavorBase
	{
		/// <summary>
		/// Signs the bundle with the identity's common name and the given entitlements; the
		/// configuration's extra arguments and the hardened runtime option are passed on.
		/// </summary>
		public static BuildResult SignAppBundle (ProgressMonitor monitor, XamMacProjectFlavorBase flavor, MonoMacProjectConfiguration config, X509Certificate2 identity, FilePath appDir, FilePath entitlements)
		{
			var args = string.Format ("-v --force --sign \"{0}\"", Keychain.GetCertificateCommonName (identity));
			if (File.Exists (entitlements))
				args += string.Format (" --entitlements \"{0}\"", entitlements);
			if (config.UseHardenedRuntime)
				args += " --options runtime";
			if (!string.IsNullOrEmpty (config.CodeSignExtraArgs))
				args += " " + config.CodeSignExtraArgs;
			return RunTool (monitor, "codesign", args + string.Format (" \"{0}\"", appDir));
		}

		/// <summary>
		/// Makes an installer package of the app in an .xcarchive: the app is copied, given the
		/// provisioning profile, signed with the app identity and packed by productbuild, signed
		/// with the installer identity.
		/// </summary>
		public static BuildResult BuildPackageFromXcarchive (ProgressMonitor monitor, string appIdentity, string profileUuid, FilePath archive, FilePath output, string installerIdentity)
		{
			var result = new BuildResult ();
			var archivedApp = Directory.EnumerateDirectories (archive.Combine ("Products", "Applications"), "*.app").FirstOrDefault ();
			if (archivedApp == null) {
				result.AddError (string.Format ("No application found in {0}", archive));
				return result;
			}

			var work = new FilePath (Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ()));
			try {
				var app = work.Combine (Path.GetFileName (archivedApp));
				MacUtils.Ditto (archivedApp, app);
				var profile = MobileProvisionIndex.GetMobileProvisions (MobileProvisionPlatform.MacOS, true).FirstOrDefault (p => p.Uuid == profileUuid);
				if (profile != null)
					File.Copy (profile.FileName, app.Combine ("Contents", "embedded.provisionprofile"), true);

				var xcent = app.Combine ("Contents", "Resources", "archived-expanded-entitlements.xcent");
				var args = string.Format ("-v --force --sign \"{0}\"", appIdentity);
				if (File.Exists (xcent))
					args += string.Format (" --entitlements \"{0}\"", xcent);
				if (result.Append (RunTool (monitor, "codesign", args + string.Format (" \"{0}\"", app))).ErrorCount > 0)
					return result;

				return result.Append (RunTool (monitor, "productbuild", string.Format ("--component \"{0}\" /Applications --sign \"{1}\" \"{2}\"", app, installerIdentity, output)));
			} finally {
				if (Directory.Exists (work))
					Directory.Delete (work, true);
			}
		}

		static BuildResult RunTool (ProgressMonitor monitor, string tool, string args)
		{
			var result = new BuildResult ();
			monitor.Log.WriteLine ("{0} {1}", tool, args);
			var psi = new ProcessStartInfo (AppleTools.Find (tool), args) {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var process = Process.Start (psi)) {
				var stdout = process.StandardOutput.ReadToEndAsync ();
				var stderr = process.StandardError.ReadToEnd ();
				process.WaitForExit ();
				monitor.Log.Write (stdout.Result);
				if (process.ExitCode != 0)
					result.AddError (string.Format ("{0} failed: {1}", tool, stderr.Trim ()));
			}
			return result;
		}
	}
}
