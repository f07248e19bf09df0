/*
 * Supplies the Mac SDK's entry in the IDE's product information: a fixed title, the installed
 * version, and an update-info path. It also gives a description made of the version, the edition
 * name and the SDK's buildinfo lines, or a not-installed message.
 */
using MonoDevelop.Core;
using MonoDevelop.Ide;
using System;
using System.Text;
using System.IO;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	public class MonoMacAboutInformation : ProductInformationProvider
	{
		public override string Title {
			get {
				return "Xamarin.Mac";
			}
		}

		public override string Description {
			get {
				try {
					// Caches are refreshed first so that IsInstalled and the reason reflect the
					// current SDK state.
					MacOSXSdks.CheckInfoCaches ();
					if (!MacOSXSdks.XamMac.IsInstalled) {
						var reason = MacOSXSdks.XamMac.SdkNotInstalledReason;
						// An empty or null reason falls back to "Not Installed".
						return !string.IsNullOrEmpty (reason) ? reason : "Not Installed";
					}
					var buildInfo = new StringBuilder ();
					buildInfo.AppendFormat ("Version: {0}", Version);
					buildInfo.AppendFormat (" ({0})", Xamarin.Components.Ide.Activation.ActivationService.GetEditionName ());
					buildInfo.AppendLine ();
					var buildInfoFile = Path.Combine (MacOSXSdks.XamMac.FrameworkDirectory, "buildinfo");
					if (File.Exists (buildInfoFile)) {
						foreach (var line in File.ReadAllLines (buildInfoFile)) {
							// Blank lines are skipped, and so is the file's own "Version:" line,
							// because the version has already been written first.
							if (!string.IsNullOrWhiteSpace (line) && !line.StartsWith ("Version:", StringComparison.Ordinal))
								buildInfo.AppendLine (line);
						}
					}
					return buildInfo.ToString ();
				} catch {
					return "Not Installed";
				}
			}
		}

		public override string Version {
			get {
				// Not guarded here; when it is called from Description, a failure is caught there.
				return MacOSXSdks.XamMac.Version.ToString ();
			}
		}

		protected override FilePath UpdateInfoFile {
			get {
				return "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current/updateinfo";
			}
		}
	}
}
