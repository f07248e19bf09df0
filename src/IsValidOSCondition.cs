/*
 * Supplies the base condition's two overrides: a constant installed flag and the running OS
 * version, parsed into an SDK version.
 */
using MonoDevelop.Core;
using Xamarin.MacDev;

namespace MonoDevelop.MonoMac
{
	public class IsValidOSCondition : InstalledConditionBase
	{
		public IsValidOSCondition ()
		{

		}

		protected override bool IsInstalled {
			get { return true; }
		}

		protected override MacOSXSdkVersion InstalledVersion {
			get {
				// The OS version is converted to text because it is read through
				// MacOSXSdkVersion.Parse.
				return MacOSXSdkVersion.Parse (Platform.OSVersion.ToString ());
			}
		}
	}
}
