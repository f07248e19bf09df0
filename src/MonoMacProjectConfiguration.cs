/*
 * Holds one configuration's Mac build, signing and packaging settings. Each setting maps through
 * its ItemProperty attribute to a project property of that name, so changing one of those strings
 * changes what is read from and written to existing projects. ProductDefinition and
 * MacOSXSdkVersion start at FilePath.Null and UseDefault through their initializers. The bundle,
 * executable and symbol paths at the end are not saved; they are computed from the output
 * directory and assembly name each time they are read.
 */
using MonoDevelop.Core;
using MonoDevelop.Core.Serialization;
using MonoDevelop.Projects;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	/// <summary>
	/// HttpClient handler by position: Managed = 0, CFNetwork = 1, NSUrlSession = 2.
	/// </summary>
	public enum HttpMessageHandler {
		HttpClientHandler,
		CFNetworkHandler,
		NSUrlSessionHandler,
	}

	/// <summary>
	/// Build, signing and packaging settings of one configuration of a Mac app project, stored as
	/// MSBuild properties.
	/// </summary>
	public class MonoMacProjectConfiguration : DotNetProjectConfiguration
	{
		public MonoMacProjectConfiguration (string id) : base (id)
		{
		}

		[ItemProperty ("EnableCodeSigning", DefaultValue = false)]
		public bool EnableCodeSigning { get; set; }

		[ItemProperty ("CodeSigningKey")]
		public string CodeSigningKey { get; set; }

		[ItemProperty ("CodeSignProvision")]
		public string CodeSignProvision { get; set; }

		[ItemProperty ("CodeSignEntitlements")]
		public FilePath CodeSignEntitlements { get; set; }

		[ItemProperty ("CodeSignResourceRules")]
		public string CodeSignResourceRules { get; set; }

		[ItemProperty ("CodeSignExtraArgs")]
		public string CodeSignExtraArgs { get; set; }

		[ItemProperty ("UseHardenedRuntime", DefaultValue = false)]
		public bool UseHardenedRuntime { get; set; }

		[ItemProperty ("CreatePackage", DefaultValue = false)]
		public bool CreatePackage { get; set; }

		[ItemProperty ("EnablePackageSigning", DefaultValue = false)]
		public bool EnablePackageSigning { get; set; }

		[ItemProperty ("PackageSigningKey")]
		public string PackageSigningKey { get; set; }

		[ItemProperty ("ProductDefinition")]
		public FilePath ProductDefinition { get; set; } = FilePath.Null;

		[ItemProperty ("PackagingExtraArgs")]
		public string PackagingExtraArgs { get; set; }

		[ItemProperty ("IncludeMonoRuntime", DefaultValue = false)]
		public bool IncludeMonoRuntime { get; set; }

		[ItemProperty ("LinkMode", DefaultValue = MonoMacLinkMode.None)]
		public MonoMacLinkMode LinkMode { get; set; }

		[ItemProperty ("UseSGen", DefaultValue = false)]
		public bool UseSGen { get; set; }

		[ItemProperty ("EnableSGenConc", DefaultValue = false)]
		public bool EnableSGenConc { get; set; }

		[ItemProperty ("UseRefCounting", DefaultValue = false)]
		public bool UseRefCounting { get; set; }

		[ItemProperty ("Profiling", DefaultValue = false)]
		public bool Profiling { get; set; }

		[ItemProperty ("AOTMode", DefaultValue = MonoMacAOTMode.None)]
		public MonoMacAOTMode AOTMode { get; set; }

		[ItemProperty ("HybridAOT", DefaultValue = false)]
		public bool HybridAOT { get; set; }

		[ItemProperty ("HttpClientHandler", DefaultValue = HttpMessageHandler.HttpClientHandler)]
		public HttpMessageHandler HttpClientHandler { get; set; }

		[ItemProperty ("I18n")]
		public string I18n { get; set; }

		[ItemProperty ("XamMacArch", DefaultValue = XamMacArch.Default)]
		public XamMacArch XamMacArch { get; set; }

		[ItemProperty ("MonoBundlingExtraArgs")]
		public string MonoBundlingExtraArgs { get; set; }

		[ItemProperty ("MacOSXSdkVersion")]
		public MacOSXSdkVersion MacOSXSdkVersion { get; set; } = MacOSXSdkVersion.UseDefault;

		/// <summary>
		/// For output directory bin/Release and OutputAssembly Hello this gives
		/// bin/Release/Hello.app, so renaming the assembly moves the bundle.
		/// </summary>
		public FilePath AppDirectory => OutputDirectory.Combine (OutputAssembly + ".app");

		/// <summary>
		/// With the same values this gives bin/Release/Hello.app/Contents/MacOS/Hello: the
		/// executable inside the bundle takes the assembly's name.
		/// </summary>
		public FilePath NativeExecutable => AppDirectory.Combine ("Contents", "MacOS", OutputAssembly);

		/// <summary>
		/// Symbol folders sit beside the bundle rather than inside it, for example
		/// bin/Release/Hello.app.dSYM here and Hello.app.mSYM below.
		/// </summary>
		public FilePath DSYMsDirectory => OutputDirectory.Combine (OutputAssembly + ".app.dSYM");

		public FilePath MSYMsDirectory => OutputDirectory.Combine (OutputAssembly + ".app.mSYM");
	}
}
