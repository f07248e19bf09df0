using System;
using System.IO;
using MonoDevelop.Core;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// The installed macOS SDK and Xamarin.Mac framework.
	/// </summary>
	public static class MacOSXSdks
	{
		public static MacOSXSdk Native { get; private set; } = new MacOSXSdk ();

		public static XamMacSdk XamMac { get; private set; } = new XamMacSdk ();

		/// <summary>
		/// Reads both SDKs again, so installs and removals since the last look are seen.
		/// </summary>
		public static void CheckInfoCaches ()
		{
			Native = new MacOSXSdk ();
			XamMac = new XamMacSdk ();
		}

		public static void EnsureStaticCtorRun ()
		{
		}
	}

	/// <summary>
	/// The Xamarin.Mac framework folder: XAMMAC_SDK_DIR, or its standard place. Its Version file
	/// gives the version.
	/// </summary>
	public class XamMacSdk
	{
		public XamMacSdk ()
		{
			FrameworkDirectory = Environment.GetEnvironmentVariable ("XAMMAC_SDK_DIR") ?? "/Library/Frameworks/Xamarin.Mac.framework/Versions/Current";
			var versionFile = FrameworkDirectory.Combine ("Version");
			if (File.Exists (versionFile))
				Version = MacOSXSdkVersion.Parse (File.ReadAllText (versionFile).Trim ());
		}

		public FilePath FrameworkDirectory { get; }
		public MacOSXSdkVersion Version { get; }
		public bool IsInstalled => Version != null;
		public string SdkNotInstalledReason => IsInstalled ? null : string.Format ("Xamarin.Mac was not found in {0}", FrameworkDirectory);
		public FilePath LegacyFrameworkAssembly => FrameworkDirectory.Combine ("lib", "mono", "XamMac.dll");
		public FilePath UnifiedFullProfileFrameworkAssembly => FrameworkDirectory.Combine ("lib", "mono", "4.5", "Xamarin.Mac.dll");
		public bool SupportsMSBuild => IsInstalled;
		public bool SupportsFullProfile => File.Exists (UnifiedFullProfileFrameworkAssembly);
		public bool SupportsSiriIntents => AtLeast (4, 0);
		public bool SupportsSGenConcurrentGC => AtLeast (4, 0);
		public bool SupportsRefCounting => AtLeast (1, 10);
		public bool SupportsHttpClientHandlers => AtLeast (2, 10);
		public bool SupportsHybridAOT => AtLeast (3, 0);
		public bool SupportsLinkPlatform => AtLeast (3, 4);

		bool AtLeast (int major, int minor) => IsInstalled && Version >= new MacOSXSdkVersion (major, minor);
	}
}
