// Stand-in for the activation (licence/trial/purchase) service: always unlicensed, not in trial, unpaid; purchasing is unavailable.
using System;
using System.Collections.Generic;
using MonoDevelop.Core;

namespace Xamarin.Components.Ide.Activation
{
	/// <summary>
	/// PurchaseInTrial reports its refusal through Notify, which appends each message to the static
	/// Messages list and logs it as a warning.
	/// </summary>
	public enum XamarinProduct
	{
		Mac,
		XamarinMac,
	}

	public enum Restriction
	{
		Profiling,
		VisualProfilerTools,
	}

	[Mono.Addins.TypeExtensionPoint]
	public interface IActivatableProduct
	{
		void EnsureInitialized ();
	}

	public sealed class ProductEntitlements
	{
		internal ProductEntitlements () { }
		public bool IsTrial => false;
	}

	public static class ActivationService
	{
		public static ProductEntitlements XamMacEntitlements { get; } = new ProductEntitlements ();

		public static bool SupportsFeatures (XamarinProduct product, Restriction restriction) => false;

		public static string GetEditionName () => "Unlicensed";

		public static bool PurchaseInTrial (object parentWindow, XamarinProduct product)
		{
			Xamarin.Ide.Notifications.NotificationService.Notify ("Purchasing " + product + " is not available.");
			return false;
		}
	}
}

namespace Xamarin.Ide.Notifications
{
	public static class NotificationService
	{
		public static List<string> Messages { get; } = new List<string> ();

		public static void Notify (string message)
		{
			Messages.Add (message);
			LoggingService.LogWarning ("{0}", message);
		}
	}
}
