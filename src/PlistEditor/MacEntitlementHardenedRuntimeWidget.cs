/*
 * Presents hardened-runtime entitlements as check boxes in a capability panel. The constructor
 * scans the entitlements dictionary once, turns present keys into flag sets through two lookup
 * tables, and creates one HardenedRuntimeCheckButton per entitlement with that initial state;
 * afterwards each button edits its own key, writing true when checked and removing the key when
 * unchecked, and unchecks itself if the key is removed elsewhere. Whether the feature is on is
 * read from the project's Mac configurations, not the dictionary: enabling or disabling sets
 * UseHardenedRuntime on every such configuration and saves the project. CreateOptionsWidget reads
 * the button fields, so they must be built first.
 */
using System;
using System.Collections.Generic;

using MonoDevelop.Core;

using Xamarin.MacDev;

using Gtk;

using MonoDevelop.MacDev.PlistEditor;
using MonoDevelop.Projects;
using MonoDevelop.Ide;

namespace MonoDevelop.MonoMac.PlistEditor {
/// <summary>
/// Panel for the hardened-runtime capability: thirteen entitlement boxes split into runtime
/// exceptions and resource access.
/// </summary>
public class MacEntitlementHardenedRuntimeWidget : MacCapabilityWidget {

	static readonly string [] Actions = {
		GettextCatalog.GetString ("Set the Enable Hardened Runtime build setting"),
		GettextCatalog.GetString ("Enable code signing with signing certificates"),
	};	

	/// <summary>
	/// Horizontal padding applied to each description label so it sits indented under its check
	/// box.
	/// </summary>
	const int TooltipLabelPadding = 30;

	// Entitlement check boxes
	readonly CheckButton AllowExecutionOfJitCompiledCode;
	readonly CheckButton AllowUnsignedExecutableMemory;
	readonly CheckButton AllowDYLDEnvironmentVariables;
	readonly CheckButton DisableLibraryValidation;
	readonly CheckButton DisableExecutableMemoryProtection;
	readonly CheckButton DebuggingTool;
	readonly CheckButton AudioInput;
	readonly CheckButton Camera;
	readonly CheckButton Location;
	readonly CheckButton AddressBook;
	readonly CheckButton Calendar;
	readonly CheckButton PhotosLibrary;
	readonly CheckButton AppleEvents;

	/// <summary>
	/// Returned as a plain string, without passing through GettextCatalog as Description does.
	/// </summary>
	public override string FeatureName => "Hardened Runtime";
	protected override string Description => GettextCatalog.GetString ("Hardened Runtime defends your application by preventing modifications to its code and provides fine-grained controls over what can run in your process. Hardening the runtime also prevents access to sensitive resources unless your application pre-declares its intent to use them, which reduces the attack surface by eliminating unnecessary access. These properties help to prevent exploitation of your application, and this capability is required for your app to be notarized.");
	protected override string[] ToDo => Actions;

	/// <summary>
	/// Reads project configurations rather than the entitlements dictionary, so checking any box
	/// below does not by itself make the feature enabled.
	/// </summary>
	protected override bool IsEnabled => CheckHardenedRuntimeEnabled ();

	/// <summary>
	/// Maps resource-access entitlement keys to ResourceAccess flags for GetEnabledResourceAccess;
	/// the same key strings are repeated in the constructor, so a key changed here must also change
	/// there.
	/// </summary>
	readonly IDictionary<string, ResourceAccess> resourceAccessEntitlements = new Dictionary<string, ResourceAccess>
	{
		{ "com.apple.security.device.audio-input", ResourceAccess.AudioInput },
		{ "com.apple.security.device.camera", ResourceAccess.Camera },
		{ "com.apple.security.personal-information.location", ResourceAccess.Location },
		{ "com.apple.security.personal-information.addressbook", ResourceAccess.AddressBook },
		{ "com.apple.security.personal-information.calendars", ResourceAccess.Calendar },
		{ "com.apple.security.personal-information.photos-library", ResourceAccess.PhotosLibrary },
		{ "com.apple.security.automation.apple-events", ResourceAccess.AppleEvents },
	};

	/// <summary>
	/// Maps runtime-exception entitlement keys to RuntimeExceptions flags for
	/// GetEnabledRuntimeExceptions; keys must match the strings given to the buttons in the
	/// constructor.
	/// </summary>
	readonly IDictionary<string, RuntimeExceptions> runtimeExceptionsEntitlements = new Dictionary<string, RuntimeExceptions>
	{
		{ "com.apple.security.cs.allow-dyld-environment-variables", RuntimeExceptions.AllowDYLDEnvironmentVariables },
		{ "com.apple.security.cs.allow-jit", RuntimeExceptions.AllowExecutionOfJitCompiledCode },
		{ "com.apple.security.cs.allow-unsigned-executable-memory", RuntimeExceptions.AllowUnsignedExecutableMemory },
		{ "com.apple.security.cs.debugger", RuntimeExceptions.DebuggingTool },
		{ "com.apple.security.cs.disable-executable-page-protection", RuntimeExceptions.DisableExecutableMemoryProtection },
		{ "com.apple.security.cs.disable-library-validation", RuntimeExceptions.DisableLibraryValidation },
	};

	public MacEntitlementHardenedRuntimeWidget (XamMacProjectFlavorBase project, PDictionary entitlements) : base (project, entitlements)
	{
		// Computed once; later changes to the dictionary reach the boxes only through each
		// button's own CollectionChanged handler.
		var runtimeExceptions = GetEnabledRuntimeExceptions ();

		// Every button gets the same PList, so toggling it edits the dictionary this panel was
		// built with; setting Active to true here raises OnToggled, which stores PBoolean(true)
		// under the key already present.
		AllowExecutionOfJitCompiledCode = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Allow Execution of JIT-compiled Code"), "com.apple.security.cs.allow-jit", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.AllowExecutionOfJitCompiledCode)
		};
		// Each box is shown individually; AddCheckboxDescription packs it without showing it.
		AllowExecutionOfJitCompiledCode.Show ();

		AllowUnsignedExecutableMemory = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Allow Unsigned Executable Memory"), "com.apple.security.cs.allow-unsigned-executable-memory", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.AllowUnsignedExecutableMemory)
		};
		AllowUnsignedExecutableMemory.Show ();

		AllowDYLDEnvironmentVariables = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Allow DYLD Environment Variables"), "com.apple.security.cs.allow-dyld-environment-variables", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.AllowDYLDEnvironmentVariables)
		};
		AllowDYLDEnvironmentVariables.Show ();

		DisableLibraryValidation = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Disable Library Validation"), "com.apple.security.cs.disable-library-validation", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.DisableLibraryValidation)
		};
		DisableLibraryValidation.Show ();

		DisableExecutableMemoryProtection = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Disable Executable Memory Protection"), "com.apple.security.cs.disable-executable-page-protection", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.DisableExecutableMemoryProtection)
		};
		DisableExecutableMemoryProtection.Show ();

		DebuggingTool = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Debugging Tool"), "com.apple.security.cs.debugger", PList) {
			Active = runtimeExceptions.HasFlag (RuntimeExceptions.DebuggingTool)
		};
		DebuggingTool.Show ();

		// Second scan of the same keys, this time against the resource-access table.
		var resourceAccess = GetEnabledResourceAccess ();

		AudioInput = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Audio Input"), "com.apple.security.device.audio-input", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.AudioInput)
		};
		AudioInput.Show ();

		Camera = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Camera"), "com.apple.security.device.camera", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.Camera)
		};
		Camera.Show ();

		Location = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Location"), "com.apple.security.personal-information.location", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.Location)
		};
		Location.Show ();

		AddressBook = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Address Book"), "com.apple.security.personal-information.addressbook", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.AddressBook)
		};
		AddressBook.Show ();

		Calendar = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Calendar"), "com.apple.security.personal-information.calendars", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.Calendar)
		};
		Calendar.Show ();

		PhotosLibrary = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Photos Library"), "com.apple.security.personal-information.photos-library", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.PhotosLibrary)
		};
		PhotosLibrary.Show ();

		AppleEvents = new HardenedRuntimeCheckButton (GettextCatalog.GetString ("Apple Events"), "com.apple.security.automation.apple-events", PList) {
			Active = resourceAccess.HasFlag (ResourceAccess.AppleEvents)
		};
		AppleEvents.Show ();

		// Build and Show run only after all thirteen fields are assigned, since the layout code
		// reads them.
		Build ();
		Show ();
	}

	/// <summary>
	/// Stacks two titled tables in a VBox with 6 pixels between them; each row is a check box with
	/// its small description beneath, produced by AddCheckboxDescription.
	/// </summary>
	protected override Widget CreateOptionsWidget ()
	{
		Widget table = BaseCapabilityWidget.CreateTable (GettextCatalog.GetString ("Runtime Exceptions:"), new Widget [] {
			AddCheckboxDescription (AllowExecutionOfJitCompiledCode, GettextCatalog.GetString ("Useful in conjunction with JavaScriptCore.framework or other frameworks relying on JIT compilation. Allows creating writable memory using the MAP_JIT flag.")),
			AddCheckboxDescription (AllowUnsignedExecutableMemory, GettextCatalog.GetString ("Useful for legacy applications that create executable code in memory. Allows creating writable and executable memory without using the MAP_JIT flag.")),
			AddCheckboxDescription (AllowDYLDEnvironmentVariables, GettextCatalog.GetString ("Allows an application to be impacted by DYLD environment variables, which can be used to inject code into the process")),
			AddCheckboxDescription (DisableLibraryValidation, GettextCatalog.GetString ("Allows an application to load plug-ins of frameworks signed by other developers.")),
			AddCheckboxDescription (DisableExecutableMemoryProtection, GettextCatalog.GetString ("Disables all code signing protections on the application while executing. Useful for legacy applications that modify their own executable code in memory.")),
			AddCheckboxDescription (DebuggingTool, GettextCatalog.GetString ("Declares the application as a debugger. Useful for applications that need to attach to other processes or get task ports."))
		});
		var vBox = new VBox (false, 6);
		// Not expanded, but filled horizontally, so extra vertical space is left below the tables.
		vBox.PackStart (table, false, true, 0);

		table = BaseCapabilityWidget.CreateTable (GettextCatalog.GetString ("Resource Access:"), new Widget [] {
			AddCheckboxDescription (AudioInput, GettextCatalog.GetString ("Allows recording of audio using the built-in microphone, if available, along with access to audio input using any Core Audio API that supports audio input.")),
			AddCheckboxDescription (Camera, GettextCatalog.GetString ("Allows capture of movies and still images using the built-in camera, if available.")),
			AddCheckboxDescription (Location, GettextCatalog.GetString ("Grants access to Location Services location information.")),
			AddCheckboxDescription (AddressBook, GettextCatalog.GetString ("Provides read/write access to contacts in the user's address book; allows apps to infer the default address book if more than one is present on system.")),
			AddCheckboxDescription (Calendar, GettextCatalog.GetString ("Provides read/write access to the user's address book; allows apps to infer the default address book if more than one is present on a system.")),
			AddCheckboxDescription (PhotosLibrary, GettextCatalog.GetString ("Provides read/write access to the user's Photo library")),
			AddCheckboxDescription (AppleEvents, GettextCatalog.GetString ("Allows posting of AppleEvents to other applications.")),
		});
		vBox.PackStart (table, false, true, 0);
		vBox.Show ();
		return vBox;
	}

	/// <summary>
	/// Distinct powers of two so present entitlements combine with OR; for example allow-jit plus
	/// debugger gives 1 | 32 = 33, and HasFlag then tests each bit.
	/// </summary>
	[Flags]
	enum RuntimeExceptions
	{
		None = 0,
		AllowExecutionOfJitCompiledCode = 1,
		AllowUnsignedExecutableMemory = 2,
		AllowDYLDEnvironmentVariables = 4,
		DisableLibraryValidation = 8,
		DisableExecutableMemoryProtection = 16,
		DebuggingTool = 32,
	}

	/// <summary>
	/// Same scheme for resource access; with all seven keys present the value is 127.
	/// </summary>
	[Flags]
	enum ResourceAccess
	{
		None = 0,
		AudioInput = 1,
		Camera = 2,
		Location = 4,
		AddressBook = 8,
		Calendar = 16,
		PhotosLibrary = 32,
		AppleEvents = 64,
	}

	/// <summary>
	/// ORs the flag of every dictionary key found in the runtime-exceptions table; unknown keys are
	/// skipped and an empty dictionary yields None. Only the presence of a key counts, its stored
	/// value is not read.
	/// </summary>
	RuntimeExceptions GetEnabledRuntimeExceptions ()
	{
		var result = RuntimeExceptions.None;
		foreach (var key in PList.GetEntitlementKeys ()) {
			if (runtimeExceptionsEntitlements.TryGetValue (key, out var entitlementValue))
				result |= entitlementValue;
		}
		return result;
	}

	/// <summary>
	/// Same scan as GetEnabledRuntimeExceptions, using the resource-access table, with the same
	/// presence-only rule.
	/// </summary>
	ResourceAccess GetEnabledResourceAccess ()
	{
		var result = ResourceAccess.None;
		foreach (var key in PList.GetEntitlementKeys ()) {
			if (resourceAccessEntitlements.TryGetValue (key, out var entitlementValue))
				result |= entitlementValue;
		}
		return result;
	}

	/// <summary>
	/// Wraps a check box and a left-aligned, indented small-print label in a zero-spacing VBox; the
	/// box gets expand and fill while the label only fills.
	/// </summary>
	Widget AddCheckboxDescription (CheckButton check, string text)
	{
		// The text is escaped before being wrapped in small tags, so characters such as & or < in
		// a translation cannot break the Pango markup.
		var label = new Label () {
			Markup = "<small>" + GLib.Markup.EscapeText (text) + "</small>",
			UseMarkup = true,
			Xalign = 0,
			Xpad = TooltipLabelPadding
		};
		var vBox = new VBox (false, 0);
		label.Show ();
		vBox.PackStart (check, true, true, 0);
		vBox.PackStart (label, false, true, 0);
		vBox.Show ();
		return vBox;
	}

	/// <summary>
	/// True as soon as one MonoMacProjectConfiguration has UseHardenedRuntime set; configurations
	/// of other types are skipped, and a project with none yields false.
	/// </summary>
	bool CheckHardenedRuntimeEnabled ()
	{
		foreach (SolutionItemConfiguration c in ProjectFlavor.Project.Configurations) {
			var config = c as MonoMacProjectConfiguration;
			if (config != null && config.UseHardenedRuntime)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Turns UseHardenedRuntime off on every Mac configuration with the panel's plist handler
	/// detached; finally reattaches it even if a setter throws. The base handler runs only after
	/// the save completes.
	/// </summary>
	protected override async void OnFeatureDisabled ()
	{
		PList.CollectionChanged -= OnPListCollectionChanged;
		try {
			foreach (SolutionItemConfiguration c in ProjectFlavor.Project.Configurations) {
				var config = c as MonoMacProjectConfiguration;
				if (config != null)
					config.UseHardenedRuntime = false;
			}
		} finally {
			PList.CollectionChanged += OnPListCollectionChanged;
		}
		await IdeApp.ProjectOperations.SaveAsync (ProjectFlavor.Project);
		base.OnFeatureDisabled ();
	}

	/// <summary>
	/// Sets UseHardenedRuntime on every Mac configuration so that IsEnabled becomes true, saves the
	/// project, then lets the base class update its state.
	/// </summary>
	protected override async void OnFeatureEnabled ()
	{
		foreach (SolutionItemConfiguration c in ProjectFlavor.Project.Configurations) {
			var config = c as MonoMacProjectConfiguration;
			if (config != null)
				config.UseHardenedRuntime = true;
		}
		await IdeApp.ProjectOperations.SaveAsync (ProjectFlavor.Project);
		base.OnFeatureEnabled ();
	}
}

/// <summary>
/// Check box bound to one entitlement key in a shared dictionary, keeping the key's presence and
/// the box state aligned in both directions.
/// </summary>
class HardenedRuntimeCheckButton : CheckButton
{
	readonly string entitlementKey;
	readonly PDictionary plist;

	public HardenedRuntimeCheckButton (string title, string entitlementKey, PDictionary plist) : base (title)
	{
		// An empty or null key is rejected, since the box would have nothing to write.
		if (string.IsNullOrEmpty (entitlementKey))
			throw new ArgumentException (nameof (entitlementKey));

		this.entitlementKey = entitlementKey;
		this.plist = plist ?? throw new ArgumentNullException (nameof (plist));
		// The subscription is removed in OnDestroyed, so the dictionary stops calling into a
		// destroyed button.
		plist.CollectionChanged += PlistCollectionChanged;
	}

	/// <summary>
	/// Checked stores PBoolean(true), replacing any existing value; unchecked removes the key. If
	/// that removal raises a Removed event for this key, the handler below leaves Active false, so
	/// no further toggle follows.
	/// </summary>
	protected override void OnToggled ()
	{
		base.OnToggled ();
		if (Active)
			plist [entitlementKey] = new PBoolean (true);
		else
			plist.Remove (entitlementKey);
	}

	void PlistCollectionChanged (object sender, PObjectContainerEventArgs e)
	{
		// Can only clear the box, never set it: Active stays as is unless this exact key was
		// removed, in which case it becomes false; additions or changes to the key do not check
		// the box.
		Active &= ( e.Key != entitlementKey || e.Action != PObjectContainerAction.Removed );
	}

	protected override void OnDestroyed ()
	{
		// Detached before base destruction so no dictionary event reaches the button afterwards.
		plist.CollectionChanged -= PlistCollectionChanged;
		base.OnDestroyed ();
	}
}
}
