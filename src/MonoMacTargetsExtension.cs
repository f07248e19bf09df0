/*
 * Add-in conditions that switch extensions on according to the installed Mac SDK. The base returns
 * false when the SDK is not installed. Otherwise it checks the optional minVersion attribute
 * against the SDK version and minXcodeVersion against the Xcode version, and returns true only
 * when every check that is present passes. Subclasses supply the installed flag and the version;
 * the obsolete condition is never installed.
 */
using System;

using Mono.Addins;

using MonoDevelop.Components.Commands;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Commands;
using MonoDevelop.MacDev;

using Xamarin;
using Xamarin.Ide.Mac;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	public abstract class InstalledConditionBase : ConditionType
	{
		protected abstract bool IsInstalled { get; }

		protected abstract MacOSXSdkVersion InstalledVersion { get; }

		public override bool Evaluate (NodeElement conditionNode)
		{
			if (!IsInstalled)
				return false;

			var s = conditionNode.GetAttribute ("minVersion");
			if (!string.IsNullOrEmpty (s)) {
				// For example, minVersion "5.0" with SDK 4.8 installed makes the condition false.
				var minVersion = MacOSXSdkVersion.Parse (s);
				if (InstalledVersion < minVersion)
					return false;
			}

			s = conditionNode.GetAttribute ("minXcodeVersion");
			if (!string.IsNullOrEmpty (s)) {
				// Version.Parse throws on malformed text, and nothing here catches it.
				var minVersion = Version.Parse (s);
				if (AppleSdkSettings.XcodeVersion < minVersion)
					return false;
			}

			return true;
		}
	}

	[Obsolete]
	public class MonoMacInstalledCondition : InstalledConditionBase
	{
		static readonly MacOSXSdkVersion version = new MacOSXSdkVersion ();

		/// <summary>
		/// Always false, so Evaluate returns before this static empty version is read.
		/// </summary>
		protected override bool IsInstalled => false;

		protected override MacOSXSdkVersion InstalledVersion => version;
	}

	public class XamMacInstalledCondition : InstalledConditionBase
	{
		protected override bool IsInstalled => MacOSXSdks.XamMac.IsInstalled;

		protected override MacOSXSdkVersion InstalledVersion => MacOSXSdks.XamMac.Version;
	}

	public class XamMac2InstalledCondition : InstalledConditionBase
	{
		protected override bool IsInstalled {
			get {
				var sdk = MacOSXSdks.XamMac;
				// Also requires MSBuild support, so an installed SDK without it fails the
				// condition.
				return sdk.IsInstalled && sdk.SupportsMSBuild;
			}
		}

		protected override MacOSXSdkVersion InstalledVersion => MacOSXSdks.XamMac.Version;
	}

	public class AnyMacFrameworkInstalledCondition : ConditionType
	{
		public override bool Evaluate (NodeElement conditionNode)
		{
			// Ignores every attribute and checks only whether the SDK is installed.
			return MacOSXSdks.XamMac.IsInstalled;
		}
	}
}
