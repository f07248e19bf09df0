/*
 * Adds a feedback tag carrying the Mac SDK version. The SDK info caches are refreshed first, and
 * nothing is yielded when the SDK is not installed.
 */
using System;
using System.Collections.Generic;

using Mono.Addins;
using MonoDevelop.Components.Commands;
using MonoDevelop.Ide.Desktop;
using MonoDevelop.Ide.Gui;
using Xwt.Drawing;
using Xamarin.Ide;
using MonoDevelop.Core;
using MonoDevelop.Ide.TextEditing;

namespace MonoDevelop.MonoMac
{
	[Extension]
	class XamMacFeedbackTagProvider : IFeedbackTagProvider
	{
		public IEnumerable<Tuple<string, string>> GetFeedbackTags ()
		{
			MacOSXSdks.CheckInfoCaches();

			if (MacOSXSdks.XamMac.IsInstalled)
				yield return Tuple.Create ("xam-mac", MacOSXSdks.XamMac.Version.ToString ());
		}
	}
}
