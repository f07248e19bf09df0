// Stand-in for Xamarin.MacDev's plist helpers, SDK versions, provisioning profiles and keychain: called members only.
// Profiles and certificates are read from the folders named by XAMMAC_PROFILES_DIR and XAMMAC_KEYCHAIN_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Xamarin.MacDev
{
	public enum MacFileSystemAccess { None, ReadOnly, ReadWrite }

	public enum PlatformName { None, MacOSX, iOS, WatchOS, TvOS }

	public static class MacSystemInformation
	{
		public static Version OsVersion => MonoDevelop.Core.Platform.OSVersion;
	}

	public static class PDictionaryExtensions
	{
		public static PString GetString (this PDictionary dict, string key) => dict.Get<PString> (key);
		public static string GetValue (PDictionary dict, string key) => dict.Get<PString> (key)?.Value;

		public static void SetString (this PDictionary dict, string key, string value)
		{
			if (value == null) dict.Remove (key); else dict [key] = new PString (value);
		}

		public static bool GetBoolean (this PDictionary dict, string key) => dict.TryGetValue (key, out PBoolean b) && b.Value;

		public static void SetBooleanOrRemove (this PDictionary dict, string key, bool value)
		{
			if (value) dict [key] = new PBoolean (true); else dict.Remove (key);
		}

		public static void SetOrChange (this PDictionary dict, string key, string oldKey, string value)
		{
			dict.Remove (oldKey);
			dict.SetString (key, value);
		}

		public static string GetCFBundleIdentifier (this PDictionary dict) => GetValue (dict, "CFBundleIdentifier");
		public static string GetCFBundleShortVersionString (this PDictionary dict) => GetValue (dict, "CFBundleShortVersionString");
		public static string GetCFBundleVersion (this PDictionary dict) => GetValue (dict, "CFBundleVersion");
		public static string GetCFBundleName (this PDictionary dict) => GetValue (dict, "CFBundleName");
		public static string GetCFBundleIconFile (this PDictionary dict) => GetValue (dict, "CFBundleIconFile");
		public static PArray GetCFBundleIconFiles (this PDictionary dict) => dict.Get<PArray> ("CFBundleIconFiles");
		public static string GetAppIconAssets (this PDictionary dict) => GetValue (dict, "XSAppIconAssets");
		public static string GetMinimumSystemVersion (this PDictionary dict) => GetValue (dict, "LSMinimumSystemVersion");
		public static void SetMinimumSystemVersion (this PDictionary dict, string value) => dict.SetString ("LSMinimumSystemVersion", string.IsNullOrEmpty (value) ? null : value);

		public static bool GetEnableAppSandbox (this PDictionary dict) => dict.GetBoolean ("com.apple.security.app-sandbox");
		public static void SetEnableAppSandbox (this PDictionary dict, bool value) => dict.SetBooleanOrRemove ("com.apple.security.app-sandbox", value);
		public static bool GetEnableAppSandboxing (this PDictionary dict) => dict.GetEnableAppSandbox ();
		public static void SetEnableAppSandboxing (this PDictionary dict, bool value) => dict.SetEnableAppSandbox (value);
		public static bool GetEnableMaps (this PDictionary dict) => dict.GetBoolean ("com.apple.developer.maps");
		public static void SetEnableMaps (this PDictionary dict, bool value) => dict.SetBooleanOrRemove ("com.apple.developer.maps", value);

		// Folder access is stored as "<key>.read-only" or "<key>.read-write" booleans.
		public static MacFileSystemAccess GetFolderAccess (this PDictionary dict, string key)
		{
			if (dict.GetBoolean (key + ".read-write")) return MacFileSystemAccess.ReadWrite;
			return dict.GetBoolean (key + ".read-only") ? MacFileSystemAccess.ReadOnly : MacFileSystemAccess.None;
		}

		public static void SetFolderAccess (this PDictionary dict, string key, MacFileSystemAccess access)
		{
			dict.SetBooleanOrRemove (key + ".read-only", access == MacFileSystemAccess.ReadOnly);
			dict.SetBooleanOrRemove (key + ".read-write", access == MacFileSystemAccess.ReadWrite);
		}

		public static IEnumerable<string> GetEntitlementKeys (this PDictionary dict) => dict.Keys.ToList ();

		public static string GetiCloudKeyValueStore (this PDictionary dict) => GetValue (dict, "com.apple.developer.ubiquity-kvstore-identifier");
		public static void SetiCloudKeyValueStore (this PDictionary dict, string value) => dict.SetString ("com.apple.developer.ubiquity-kvstore-identifier", value);
		public static PArray GetiCloudContainers (this PDictionary dict) => dict.Get<PArray> ("com.apple.developer.ubiquity-container-identifiers");

		public static void SetiCloudContainers (this PDictionary dict, PArray value)
		{
			if (value == null) dict.Remove ("com.apple.developer.ubiquity-container-identifiers");
			else dict ["com.apple.developer.ubiquity-container-identifiers"] = value;
		}
	}

	public class MacOSXSdkVersion : IComparable<MacOSXSdkVersion>, IEquatable<MacOSXSdkVersion>
	{
		public static readonly MacOSXSdkVersion UseDefault = new MacOSXSdkVersion ();
		public static readonly MacOSXSdkVersion SnowLeopard = new MacOSXSdkVersion (10, 6);
		public static readonly MacOSXSdkVersion Yosemite = new MacOSXSdkVersion (10, 10);
		static readonly Dictionary<string, string> names = new Dictionary<string, string> {
			{ "10.6", "Snow Leopard" }, { "10.7", "Lion" }, { "10.8", "Mountain Lion" }, { "10.9", "Mavericks" }, { "10.10", "Yosemite" },
			{ "10.11", "El Capitan" }, { "10.12", "Sierra" }, { "10.13", "High Sierra" }, { "10.14", "Mojave" }, { "10.15", "Catalina" },
			{ "11", "Big Sur" }, { "12", "Monterey" }, { "13", "Ventura" }, { "14", "Sonoma" },
		};

		public MacOSXSdkVersion (params int[] version) { Version = version ?? new int [0]; }
		public MacOSXSdkVersion (Version version) : this (new [] { version.Major, version.Minor }.Concat (version.Build >= 0 ? new [] { version.Build } : new int [0]).ToArray ()) { }

		public int[] Version { get; }
		public bool IsUseDefault => Version.Length == 0;

		public static MacOSXSdkVersion Parse (string s) => TryParse (s, out var v) ? v : throw new FormatException ("Invalid version: " + s);

		public static bool TryParse (string s, out MacOSXSdkVersion result)
		{
			result = null;
			if (string.IsNullOrWhiteSpace (s)) return false;
			var parts = s.Trim ().Split ('.');
			var nums = new int [parts.Length];
			for (int i = 0; i < parts.Length; i++)
				if (!int.TryParse (parts [i], out nums [i]) || nums [i] < 0) return false;
			result = new MacOSXSdkVersion (nums);
			return true;
		}

		public static MacOSXSdkVersion GetDefault (MacOSXSdk sdk) => sdk.GetInstalledSdkVersions ().LastOrDefault () ?? sdk.KnownOSVersions.Last ();

		public static string VersionName (MacOSXSdkVersion v)
		{
			var key = v.Version.Length > 0 && v.Version [0] >= 11 ? v.Version [0].ToString () : string.Join (".", v.Version.Take (2));
			return names.TryGetValue (key, out var n) ? n : "";
		}

		public int CompareTo (MacOSXSdkVersion other)
		{
			for (int i = 0; i < Math.Max (Version.Length, other.Version.Length); i++) {
				int a = i < Version.Length ? Version [i] : 0, b = i < other.Version.Length ? other.Version [i] : 0;
				if (a != b) return a.CompareTo (b);
			}
			return 0;
		}

		public bool Equals (MacOSXSdkVersion other) => !ReferenceEquals (other, null) && IsUseDefault == other.IsUseDefault && CompareTo (other) == 0;
		public override bool Equals (object obj) => Equals (obj as MacOSXSdkVersion);
		public override int GetHashCode () => string.Join (".", Enumerable.Reverse (Version).SkipWhile (x => x == 0)).GetHashCode ();
		public override string ToString () => IsUseDefault ? "" : string.Join (".", Version);

		public static bool operator == (MacOSXSdkVersion a, MacOSXSdkVersion b) => ReferenceEquals (a, null) ? ReferenceEquals (b, null) : a.Equals (b);
		public static bool operator != (MacOSXSdkVersion a, MacOSXSdkVersion b) => !(a == b);
		public static bool operator < (MacOSXSdkVersion a, MacOSXSdkVersion b) => a.CompareTo (b) < 0;
		public static bool operator > (MacOSXSdkVersion a, MacOSXSdkVersion b) => a.CompareTo (b) > 0;
		public static bool operator <= (MacOSXSdkVersion a, MacOSXSdkVersion b) => a.CompareTo (b) <= 0;
		public static bool operator >= (MacOSXSdkVersion a, MacOSXSdkVersion b) => a.CompareTo (b) >= 0;
	}

	// The native macOS SDK: installed SDK versions are the names of the entries in XAMMAC_SDKS_DIR (e.g. "MacOSX10.15.sdk").
	public class MacOSXSdk
	{
		public List<MacOSXSdkVersion> KnownOSVersions { get; } = new [] { "10.7", "10.8", "10.9", "10.10", "10.11", "10.12", "10.13", "10.14", "10.15", "11.0", "12.0" }
			.Select (MacOSXSdkVersion.Parse).ToList ();

		public IList<MacOSXSdkVersion> GetInstalledSdkVersions ()
		{
			var dir = Environment.GetEnvironmentVariable ("XAMMAC_SDKS_DIR");
			if (string.IsNullOrEmpty (dir) || !Directory.Exists (dir))
				return new List<MacOSXSdkVersion> ();
			return Directory.EnumerateFileSystemEntries (dir).Select (p => Path.GetFileNameWithoutExtension (p).Replace ("MacOSX", ""))
				.Select (s => MacOSXSdkVersion.TryParse (s, out var v) ? v : null).Where (v => v != null).OrderBy (v => v).ToList ();
		}
	}

	public static class AppleSdkSettings
	{
		/// <summary>
		/// The version is read from XAMMAC_XCODE_VERSION and falls back to 0.0 when that variable
		/// is unset or unparsable; Xamarin.MacDev takes it from the installed Xcode instead.
		/// </summary>
		public static Version XcodeVersion { get; } = System.Version.TryParse (Environment.GetEnvironmentVariable ("XAMMAC_XCODE_VERSION") ?? "", out var v) ? v : new Version (0, 0);
	}

	public enum MobileProvisionPlatform { MacOS, iOS, tvOS }

	public enum MobileProvisionDistributionType { Any, Development, AdHoc, InHouse, AppStore }

	// A provisioning profile, stored (in this stand-in) as a plain XML plist file.
	public class MobileProvision
	{
		public string FileName { get; private set; }
		public string Name { get; private set; }
		public string Uuid { get; private set; }
		public DateTime ExpirationDate { get; private set; }
		public PDictionary Entitlements { get; private set; }
		public PArray ProvisionedDevices { get; private set; }
		public bool? ProvisionsAllDevices { get; private set; }
		public IList<string> ApplicationIdentifierPrefix { get; private set; }
		public IList<X509Certificate2> DeveloperCertificates { get; private set; }
		public IList<string> Platforms { get; private set; }

		public static MobileProvision LoadFromFile (string fileName)
		{
			var d = PDictionary.FromFile (fileName);
			return new MobileProvision {
				FileName = fileName,
				Name = PDictionaryExtensions.GetValue (d, "Name"),
				Uuid = PDictionaryExtensions.GetValue (d, "UUID"),
				ExpirationDate = d.Get<PDate> ("ExpirationDate")?.Value ?? DateTime.MaxValue,
				Entitlements = d.Get<PDictionary> ("Entitlements") ?? new PDictionary (),
				ProvisionedDevices = d.Get<PArray> ("ProvisionedDevices"),
				ProvisionsAllDevices = d.Get<PBoolean> ("ProvisionsAllDevices")?.Value,
				ApplicationIdentifierPrefix = Strings (d.Get<PArray> ("ApplicationIdentifierPrefix")),
				Platforms = Strings (d.Get<PArray> ("Platform")),
				DeveloperCertificates = (d.Get<PArray> ("DeveloperCertificates") ?? new PArray ()).OfType<PData> ().Select (x => new X509Certificate2 (x.Value)).ToList (),
			};
		}

		static IList<string> Strings (PArray a) => (a ?? new PArray ()).OfType<PString> ().Select (s => s.Value).ToList ();

		/// <summary>
		/// Here a profile is never classed as Development, so a request for Development profiles
		/// matches none. In Xamarin.MacDev, a profile that lists devices and whose get-task-allow
		/// entitlement is true counts as Development rather than AdHoc.
		/// </summary>
		internal MobileProvisionDistributionType DistributionType =>
			ProvisionedDevices != null ? MobileProvisionDistributionType.AdHoc :
			ProvisionsAllDevices == true ? MobileProvisionDistributionType.InHouse : MobileProvisionDistributionType.AppStore;
	}

	// Lists the profiles (*.provisionprofile / *.mobileprovision plist files) in the folder named by XAMMAC_PROFILES_DIR.
	public static class MobileProvisionIndex
	{
		static IEnumerable<MobileProvision> All (MobileProvisionPlatform platform, bool includeExpired)
		{
			var dir = Environment.GetEnvironmentVariable ("XAMMAC_PROFILES_DIR");
			if (string.IsNullOrEmpty (dir) || !Directory.Exists (dir))
				return new MobileProvision [0];
			var name = platform == MobileProvisionPlatform.MacOS ? "OSX" : platform.ToString ();
			return Directory.GetFiles (dir).Where (f => f.EndsWith (".provisionprofile", StringComparison.Ordinal) || f.EndsWith (".mobileprovision", StringComparison.Ordinal))
				.OrderBy (f => f, StringComparer.Ordinal).Select (MobileProvision.LoadFromFile)
				.Where (p => p.Platforms.Count == 0 || p.Platforms.Contains (name))
				.Where (p => includeExpired || p.ExpirationDate > DateTime.Now).ToList ();
		}

		public static IList<MobileProvision> GetMobileProvisions (MobileProvisionPlatform platform, bool includeExpired = false, bool unique = false)
			=> Unique (All (platform, includeExpired), unique);

		public static IList<MobileProvision> GetMobileProvisions (MobileProvisionPlatform platform, string bundleId, MobileProvisionDistributionType type, bool includeExpired = false, bool unique = false)
			=> Unique (All (platform, includeExpired).Where (p => Matches (p, bundleId, type)), unique);

		public static IList<MobileProvision> GetMobileProvisions (MobileProvisionPlatform platform, string bundleId, MobileProvisionDistributionType type, IList<X509Certificate2> developerCertificates, bool includeExpired = false, bool unique = false)
			=> Unique (All (platform, includeExpired).Where (p => Matches (p, bundleId, type) && p.DeveloperCertificates.Any (c => developerCertificates.Any (d => d.Thumbprint == c.Thumbprint))), unique);

		static bool Matches (MobileProvision p, string bundleId, MobileProvisionDistributionType type)
		{
			if (type != MobileProvisionDistributionType.Any && p.DistributionType != type)
				return false;
			var appId = PDictionaryExtensions.GetValue (p.Entitlements, "com.apple.application-identifier") ?? PDictionaryExtensions.GetValue (p.Entitlements, "application-identifier");
			if (string.IsNullOrEmpty (bundleId) || appId == null)
				return true;
			var dot = appId.IndexOf ('.');
			var pattern = dot >= 0 ? appId.Substring (dot + 1) : appId;
			return pattern == "*" || pattern == bundleId || (pattern.EndsWith ("*", StringComparison.Ordinal) && bundleId.StartsWith (pattern.TrimEnd ('*'), StringComparison.Ordinal));
		}

		static IList<MobileProvision> Unique (IEnumerable<MobileProvision> profiles, bool unique)
			=> (unique ? profiles.GroupBy (p => p.Name).Select (g => g.OrderByDescending (p => p.ExpirationDate).First ()) : profiles).ToList ();
	}

	// The signing identities: the *.cer / *.pem certificates in the folder named by XAMMAC_KEYCHAIN_DIR.
	public class Keychain
	{
		public static Keychain Default { get; } = new Keychain ();

		public static string GetCertificateCommonName (X509Certificate2 certificate)
			=> certificate?.GetNameInfo (X509NameType.SimpleName, false);

		public IList<X509Certificate2> FindNamedSigningCertificates (Func<string, bool> filter)
		{
			var dir = Environment.GetEnvironmentVariable ("XAMMAC_KEYCHAIN_DIR");
			if (string.IsNullOrEmpty (dir) || !Directory.Exists (dir))
				return new List<X509Certificate2> ();
			return Directory.GetFiles (dir).Where (f => f.EndsWith (".cer", StringComparison.Ordinal) || f.EndsWith (".pem", StringComparison.Ordinal))
				.OrderBy (f => f, StringComparer.Ordinal).Select (f => new X509Certificate2 (f))
				.Where (c => filter (GetCertificateCommonName (c) ?? "")).ToList ();
		}
	}
}
