/*
 * Builds the Xamarin.Mac build options panel, with sections for code generation and runtime,
 * packaging and internationalization, and moves values between its widgets and a
 * MonoMacProjectConfiguration. LoadProject has to run first: it creates every widget, and which
 * ones exist depends on the project flavor, on SDK capability flags and on whether the Mono
 * runtime must be bundled. LoadPanelContents then copies a configuration into the widgets and
 * StorePanelContents copies them back. Widgets for options that do not apply stay null, so both
 * methods repeat the same flavor and capability tests before touching them. Event handlers keep
 * the AOT, hybrid AOT, runtime and packaging controls consistent while the user edits.
 */
using System;
using Gtk;
using MonoDevelop.Ide.Gui.Dialogs;
using System.Linq;
using MonoDevelop.MacDev.Gui;
using MonoDevelop.Components;
using MonoDevelop.Core;
using Xamarin.MacDev;
using Xamarin.Components.Ide.Activation;

namespace MonoDevelop.MonoMac.Gui {
	class XamMacBuildPanelWidget : RootOptionGroup, IXamMacProjectPanelWidget {
		/// <summary>
		/// Each codeset name becomes one checkbox. Its label is both the text shown and the value
		/// stored, as a comma-separated list, in the configuration's I18n setting.
		/// </summary>
		static readonly string[] i18n = new string[] { "cjk", "mideast", "other", "rare", "west" };

		/// <summary>
		/// Assigned in LoadProject. Every later XamMac2ProjectFlavor test reads this field, so the
		/// load and store methods depend on LoadProject having run.
		/// </summary>
		XamMacProjectFlavorBase project;

		/// <summary>
		/// Holds every runtime and code generation option apart from the include-runtime checkbox,
		/// so that one checkbox can enable or disable the whole group.
		/// </summary>
		OptionGroup runtimeOptionGroup;
		CheckButton includeMonoRuntimeCheckButton;
		ComboBox targetArchitectureComboBox;
		ComboBox linkerBehaviorComboBox;
		ComboBox httpClientHandler;		
		CheckButton useSGenCheckButton;
		CheckButton useSGenConcButton;
		CheckButton useRefCountCheckButton;
		CheckButton useProfilingCheckButton;
		MenuButtonEntry mmpExtraArgsEntry;

		OptionGroup packageOptionGroup;
		CheckButton createInstallerPackageCheckButton;
		FileEntry productDefinitionFileEntry;
		MenuButtonEntry productbuildExtraArgsEntry;

		/// <summary>
		/// Filled by BuildI18nCheckBoxView. Both LoadI18nValues and GetI18nValues walk its
		/// CheckButton children in packing order.
		/// </summary>
		Container i18nCheckBoxContainer;

		Option aotCompilerOption;
		ComboBox aotCompiler;
		SectionOptionGroup aotOptions;
		CheckButton aotHybridCheckButton;

		/// <summary>
		/// Builds the panel for the given project. Options that do not apply are left as null
		/// entries, and their fields stay null. The wiring after Add depends on the widgets created
		/// inside the initializer, so Add has to run before it.
		/// </summary>
		public void LoadProject (XamMacProjectFlavorBase project)
		{
			this.project = project;

			// Packaging can be enabled only when a file named productbuild is found in a directory
			// listed in PATH.
			var ShowInstaller = !String.IsNullOrEmpty (GetProgramPath ("productbuild"));

			// Each of these stays null unless its flavor or SDK capability test below passes, and
			// the null is passed into the option group as is.
			Option sgenOption = null;
			Option refCountingOption = null;
			Option profilingOption = null;
			Option httpClientOption = null;
			Option concurrentGCOption = null;

			useSGenCheckButton = new CheckButton (GettextCatalog.GetString ("Use the generational garbage collector"));
			useRefCountCheckButton = new CheckButton (GettextCatalog.GetString ("Use the reference counting extension"));
			useProfilingCheckButton = new CheckButton (GettextCatalog.GetString ("Enable developer instrumentation (profiling)\nNot recommended for release builds."));
			httpClientHandler = ComboBox.NewText ();

			useSGenConcButton = new CheckButton (GettextCatalog.GetString ("Use the concurrent garbage collector"));

			// The concurrent GC option is offered for either flavor, but only when the SDK reports
			// support for it.
			if (MacOSXSdks.XamMac.SupportsSGenConcurrentGC) {
				concurrentGCOption = new Option {
					Tooltip = GettextCatalog.GetString ("Concurrent SGen significantly reduces the pause times of major collections.\n\nThis improves responsiveness and performance but can slightly increase memory usage."),
					Widget = useSGenConcButton
				};
			}

			// Non-XamMac2 projects get the SGen and reference counting choices. XamMac2 projects
			// get profiling instead, and only when activation allows that feature.
			// LoadPanelContents and StorePanelContents branch the same way.
			if (!(project is XamMac2ProjectFlavor)) {
				sgenOption = new Option {
					Tooltip = GettextCatalog.GetString ("The Simple Generational GC (SGen-GC) is the new garbage collector available in Mono and is often faster than the old Boehm garbage collector."),
					HorizontalAttachOptions = AttachOptions.Fill,
					Widget = useSGenCheckButton,
						
				};

				if (MacOSXSdks.XamMac.SupportsRefCounting) {
					refCountingOption = new Option {
						Tooltip = GettextCatalog.GetString ("The reference counting extension may help improve GC performance with native objects."),
						Widget = useRefCountCheckButton
					};
				}
			} else if (ActivationService.SupportsFeatures(XamarinProduct.XamarinMac, Restriction.Profiling)) {
				profilingOption = new Option {
					Tooltip = GettextCatalog.GetString ("Embeds libraries that allow the application to be profiled."),
					Widget = useProfilingCheckButton = new CheckButton { Label = GettextCatalog.GetString ("Enable developer instrumentation (profiling)\nNot recommended for release builds.") }
				};
			}

			if (MacOSXSdks.XamMac.SupportsHttpClientHandlers) {
				httpClientOption = new Option {
					Tooltip = GettextCatalog.GetString ("<b>Managed handler is the fully managed HttpClient handler that has been shipped with previous Xamarin.Mac.</b>\n\n" +
						"Pros:\n- It is the most compatible (features) with MS .NET and older Xamarin versions.\n\n" +
						"Cons:\n- It is not fully integrated with the OS (e.g. limited to TLS 1.0).\n" +
						"- It is usually much slower (e.g. encryption) than native API.\n" +
						"- It requires more managed code, creating larger applications.\n\n" +
						"<b>CFNetwork-based handler is based on the native CFNetwork framework.</b>\n\n" +
						"Pros:\n" +
						"- Use native API for better performance and smaller executable size.\n" +
						"- Support for the newer standards, e.g. TLS 1.2.\n\n" +
						"Cons:\n- Some HttpClient features/options are not available.\n\n" +
						"<b>NSUrlSession-based handler is based on the native NSURLSession API.</b>\n\n" +
						"Pros:\n" +
						"- Use native API for better performance and smaller executable size.\n" +
						"- Support for the latest standards, e.g. TLS 1.2.\n\n" +
						"Cons:\n- Some HttpClient features/options are not available."),
					Label = GettextCatalog.GetString ("HttpClient Default Handler:"),
					Widget = httpClientHandler 
				};
			}

			// The AOT widgets exist only when the SDK supports hybrid AOT. The load and store
			// methods check the same flag before using aotCompiler or aotHybridCheckButton.
			if (MacOSXSdks.XamMac.SupportsHybridAOT) {
				aotCompiler = ComboBox.NewText ();
				aotHybridCheckButton = new CheckButton (GettextCatalog.GetString ("Enable hybrid AOT compiler"));
				aotHybridCheckButton.Toggled += (o, e) => {
					if (aotHybridCheckButton.Active) {
						// Hybrid AOT only works when all assemblies are compiled, so checking
						// hybrid forces that choice.
						aotCompiler.Active = (int) MonoMacAOTMode.All;
					}
				};
				aotCompiler.Name = "aotCompilerComboBox";
				// order must be those of the MonoMacAOTMode values
				aotCompiler.AppendText (GettextCatalog.GetString ("None"));
				aotCompiler.AppendText (GettextCatalog.GetString ("Core"));
				aotCompiler.AppendText (GettextCatalog.GetString ("SDK"));
				aotCompiler.AppendText (GettextCatalog.GetString ("All"));
				// aotOptions is assigned further down in this block, before any Changed event can
				// fire, so the handler always finds it set.
				aotCompiler.Changed += delegate (object sender, EventArgs e) {
					// With no AOT there is nothing for the hybrid option to act on, so the section
					// is greyed out.
					if (((sender as ComboBox)?.Active == (int) MonoMacAOTMode.None)) {
						aotOptions.Sensitive = false;
					} else {
						aotOptions.Sensitive = true;
					}
					// This is the counterpart of the hybrid toggle handler. Any AOT choice other
					// than "All" clears hybrid, so hybrid can only stay on together with "All".
					// Choosing "All" from the toggle handler raises this event with "All", so the
					// checkbox is not cleared again.
					if ((sender as ComboBox)?.Active != (int) MonoMacAOTMode.All) {
						aotHybridCheckButton.Active = false;
					}
				};


				aotCompilerOption = new Option {
					Tooltip = GettextCatalog.GetString ("Specify the assemblies that should be AOT compiled:\n\n" +
					"- None – No AOT (default).\n" +
					"- Core – Xamarin.Mac, System, mscorlib.\n" +
					"- SDK – Xamarin.Mac.dll and BCL assemblies.\n" +
					"- All – Every packaged assembly.\n"),
					Label = GettextCatalog.GetString ("Ahead-of-time (AOT)\nCompile Assemblies:"),
					HorizontalAttachOptions = AttachOptions.Fill,
					Widget = aotCompiler
				};

				aotOptions = new SectionOptionGroup {
					new Option {
						Tooltip = GettextCatalog.GetString ("Enables hybrid AOT, which allows IL stripping but is slower." +
							"  Hybrid AOT only works when compiling all assemblies, and will set the 'AOT Compile Assemblies' option to 'All' as a result."),
						Widget = aotHybridCheckButton
					}
				};
			}

			// IsMonoRuntimeBundlingRequired decides which of two widgets is created. When bundling
			// is not required, only the include-runtime checkbox exists. When it is required, only
			// the architecture combo exists. Exactly one of the two fields is therefore non-null
			// afterwards.
			this.Add (new IOption[] {
				new SectionHeader (GettextCatalog.GetString ("Code Generation &amp; Runtime")),
				new SectionOptionGroup {
					(!project.IsMonoRuntimeBundlingRequired) ? new Option {
						Tooltip = GettextCatalog.GetString("Bundling the Mono Runtime is required in order to distribute your application in the App Store."),
						HorizontalAttachOptions = AttachOptions.Fill,
						Widget = includeMonoRuntimeCheckButton = new CheckButton { Label = GettextCatalog.GetString("Include the Mono runtime in the application bundle") },
					} : null,
					(runtimeOptionGroup = new OptionGroup (project.IsMonoRuntimeBundlingRequired ? (uint?)0U : null) {
						(project.IsMonoRuntimeBundlingRequired) ? new Option {
							Tooltip = GettextCatalog.GetString("<b>x86_64</b> is recommended and works on all versions of Mac OS X that Xamarin.Mac supports (10.7 and newer). Choose this architecture unless there is an explicit reason to choose otherwise.\n\n" +
								"<b>i386</b> will run the application in 32-bit mode and should only be used if the application requires 32-bit support (such as linking against or calling into a 32-bit-only library)."),
							Label = GettextCatalog.GetString("Supported architectures:"),
							HorizontalAttachOptions = AttachOptions.Fill,
							Widget = targetArchitectureComboBox = ComboBox.NewText()
						} : null,

						new Option {
							Tooltip = GettextCatalog.GetString("The linker can strip out unused methods, properties, fields, events, structs and even classes in order to reduce the overall size of the application.\n\n" +
								"You can add a <b>[Preserve]</b> attribute to any of these in order to prevent the linker from stripping it out if it is needed for Serialization or Reflection.\n\n" +
								"<b>WARNING:</b> Enabling this feature may hinder debugging as it may strip out property accessors that would allow you to inspect the state of your objects."),
							Label = GettextCatalog.GetString("Linker behavior:"),
							HorizontalAttachOptions = AttachOptions.Fill,
							Widget = linkerBehaviorComboBox = ComboBox.NewText(),
						},

						httpClientOption,
						aotCompilerOption,
						aotOptions,
						sgenOption,
						refCountingOption,
						profilingOption,
						concurrentGCOption,

						new Option {
							Tooltip = GettextCatalog.GetString ("Additional command line arguments to be passed to the application bundling tool, <i>mmp</i>."),
							Label = GettextCatalog.GetString ("Additional <i>mmp</i> arguments:"),
							Widget = mmpExtraArgsEntry = new MenuButtonEntry(),
						},
					}),
				},
				new SectionHeader (GettextCatalog.GetString ("Packaging")),
				new SectionOptionGroup {
					new Option {
						// When productbuild is missing, an error note is appended to the tooltip
						// and the tooltip is shown as a warning.
						Tooltip = GettextCatalog.GetString ("Creates a package suitable for distribution in the Mac App Store.") +
							(!ShowInstaller ? "\n\n" + GettextCatalog.GetString ("<b>ERROR:</b> Packaging is disabled because the <i>productbuild</i> utility from Apple's Application Tools is not installed.") : ""),
						HorizontalAttachOptions = AttachOptions.Fill,
						Widget = createInstallerPackageCheckButton = new CheckButton { Label = GettextCatalog.GetString("Create installer package") },
						TooltipKind = ShowInstaller ? TooltipKind.Tooltip : TooltipKind.Warning,
					},
					(packageOptionGroup = new OptionGroup {
						new Option {
							Tooltip = GettextCatalog.GetString ("Specify the product definition file to be used by Apple's <i>productbuild</i> utility when packaging the application bundle."),
							Label = GettextCatalog.GetString ("Product definition:"),
							Widget = productDefinitionFileEntry = new FileEntry(),
						},
						new Option {
							Tooltip = GettextCatalog.GetString ("Additional command line arguments to be passed to Apple's <i>productbuild</i> utility."),
							Label = GettextCatalog.GetString ("Additional arguments:"),
							Widget = productbuildExtraArgsEntry = new MenuButtonEntry(),
						},
					}),
				},
				new SectionHeader (GettextCatalog.GetString ("Internationalization")),
				new SectionOptionGroup {
					{
						new Option {
							Tooltip = GettextCatalog.GetString ("If the application uses certain international codesets, they must be specified explicitly so that the linker can include supporting resources."),
							Label = GettextCatalog.GetString ("Codesets:"),
							HorizontalAttachOptions = AttachOptions.Fill,
							Widget = i18nCheckBoxContainer = BuildI18nCheckBoxView()
						}
					}
				}
			});

			// With the checkbox present, the runtime group starts disabled. Toggled fires only
			// when Active changes, so loading a configuration with IncludeMonoRuntime true enables
			// the group, while false leaves it disabled. Without the checkbox, bundling is
			// required and the group is always enabled.
			if (includeMonoRuntimeCheckButton != null) {
				runtimeOptionGroup.Sensitive = false;
				includeMonoRuntimeCheckButton.Toggled += (sender, e) => {
					runtimeOptionGroup.Sensitive = includeMonoRuntimeCheckButton.Sensitive && includeMonoRuntimeCheckButton.Active;
				};
			} else {
				runtimeOptionGroup.Sensitive = true;
			}

			// Entry positions are fixed. Index 0 is x86_64 and index 1 is i386, and
			// LoadPanelContents and StorePanelContents convert using these indexes.
			if (targetArchitectureComboBox != null) {
				targetArchitectureComboBox.AppendText ("x86_64");
				targetArchitectureComboBox.AppendText ("i386");
			}

			//add additional items last, for correct order
			linkerBehaviorComboBox.Model = new ListStore (typeof (string), typeof (MonoMacLinkMode));
			linkerBehaviorComboBox.Name = "linkerBehaviorCombo";

			// Active is cast directly to and from HttpMessageHandler when loading and storing, so
			// each entry's position is its enum value.
			httpClientHandler.Model = new ListStore (typeof (string), typeof (HttpMessageHandler));
			httpClientHandler.Name = "httpClientComboBox";
			httpClientHandler.AppendText (GettextCatalog.GetString ("Managed (default)"));
			httpClientHandler.AppendText (GettextCatalog.GetString ("CFNetwork"));
			httpClientHandler.AppendText (GettextCatalog.GetString ("NSUrlSession"));

			// Both argument entries offer the same menu options, which are taken from the shared
			// project panel.
			mmpExtraArgsEntry.AddOptions (XamMacProjectPanel<XamMacBuildPanelWidget>.MenuOptions);
			productbuildExtraArgsEntry.AddOptions (XamMacProjectPanel<XamMacBuildPanelWidget>.MenuOptions);

			// The packaging group starts disabled and follows the installer checkbox through its
			// Toggled handler. Without productbuild, the checkbox itself is disabled, so the group
			// can never be enabled.
			packageOptionGroup.Sensitive = false;
			if (ShowInstaller) {
				createInstallerPackageCheckButton.Toggled += (sender, e) => {
					packageOptionGroup.Sensitive = createInstallerPackageCheckButton.Sensitive && createInstallerPackageCheckButton.Active;
				};
			} else {
				createInstallerPackageCheckButton.Sensitive = false;
			}

			productDefinitionFileEntry.BrowserTitle = GettextCatalog.GetString ("Select Product Definition...");
			ShowAll ();
		}

		/// <summary>
		/// Packs one unchecked CheckButton per codeset name into a horizontal box, with 10 pixels
		/// between them, in the order of the i18n array.
		/// </summary>
		static Container BuildI18nCheckBoxView ()
		{
			var i18nContainer = new HBox (false, 10);

			foreach (var val in i18n) {
				i18nContainer.PackStart (new CheckButton {
					Label = val
				}, false, false, 0);
			}
			
			return i18nContainer;
		}

		/// <summary>
		/// Copies configuration values into the widgets. It requires LoadProject to have run, and
		/// it skips any widget that was not created for this flavor or SDK.
		/// </summary>
		public void LoadPanelContents (MonoMacProjectConfiguration config)
		{
			if (includeMonoRuntimeCheckButton != null) {
				includeMonoRuntimeCheckButton.Active = config.IncludeMonoRuntime;
			}
			if (!(project is XamMac2ProjectFlavor)) {
				useRefCountCheckButton.Active = config.UseRefCounting;
				useSGenCheckButton.Active = config.UseSGen;
			} else if (useProfilingCheckButton != null) {
				useProfilingCheckButton.Active = config.Profiling;
			}
			useSGenConcButton.Active = config.EnableSGenConc;
			// Rebuilds the linker entries on each load, because the available link modes depend on
			// the project's current framework selection.
			InitializeLinkerBehaviorComboBox (config.LinkMode);

			httpClientHandler.Active = (int)config.HttpClientHandler;

			// The AOT mode is set before the hybrid flag. Setting a mode other than All clears
			// hybrid through the Changed handler, and setting hybrid afterwards forces the mode to
			// All. For example, AOTMode Core with HybridAOT true ends up showing All with hybrid
			// checked. In the reverse order, hybrid would be cleared.
			if (MacOSXSdks.XamMac.SupportsHybridAOT) {
				aotCompiler.Active = (int)config.AOTMode;
				aotHybridCheckButton.Active = config.HybridAOT;
			}

			mmpExtraArgsEntry.Text = config.MonoBundlingExtraArgs ?? string.Empty;

			createInstallerPackageCheckButton.Active = config.CreatePackage;
			productbuildExtraArgsEntry.Text = config.PackagingExtraArgs ?? string.Empty;
			if (config.ProductDefinition.IsNullOrEmpty) {
				productDefinitionFileEntry.Path = string.Empty;
			} else {
				productDefinitionFileEntry.Path = config.ProductDefinition;
			}

			// Restores the codeset checkboxes from the comma-separated string.
			LoadI18nValues (config.I18n);
			if (targetArchitectureComboBox != null) {
				// Any configuration that includes the i386 flag selects entry 1. Every other value
				// selects x86_64.
				if (config.XamMacArch.HasFlag (XamMacArch.i386)) {
					targetArchitectureComboBox.Active = 1;
				} else {
					targetArchitectureComboBox.Active = 0;
				}
			}
		}

		/// <summary>
		/// Writes the widget state back into the configuration. Before any values are overwritten,
		/// it compares them with the old ones to decide whether the output directory should be
		/// deleted.
		/// </summary>
		public void StorePanelContents (MonoMacProjectConfiguration config)
		{
			// The output directory is considered for deletion only when the include-runtime
			// choice, the mmp arguments or the link mode changed. The extra arguments are
			// normalized with NullIfEmpty first, so changes to whitespace alone do not count.
			if ((includeMonoRuntimeCheckButton != null && config.IncludeMonoRuntime != includeMonoRuntimeCheckButton.Active) || 
			    config.MonoBundlingExtraArgs != NullIfEmpty (mmpExtraArgsEntry.Text) || 
			    config.LinkMode != ActiveLinkMode) {
				// && binds tighter than ||. For XamMac2 projects, any change from the outer test
				// deletes the output. For other flavors, reference counting or SGen must also have
				// changed. For example, a link mode change alone deletes the output for XamMac2
				// only.
				if (!(project is XamMac2ProjectFlavor) && (config.UseRefCounting != useRefCountCheckButton.Active || config.UseSGen != useSGenCheckButton.Active) || project is XamMac2ProjectFlavor) {
					config.OutputDirectory.Delete();
				}
			}

			// The combo index is cast straight to the enum, matching the order of the entries
			// appended in LoadProject.
			config.HttpClientHandler = (HttpMessageHandler)httpClientHandler.Active;

			if (includeMonoRuntimeCheckButton != null) {
				config.IncludeMonoRuntime = includeMonoRuntimeCheckButton.Active;
			}

			config.MonoBundlingExtraArgs = NullIfEmpty (mmpExtraArgsEntry.Text);
			config.LinkMode = ActiveLinkMode;

			if (!(project is XamMac2ProjectFlavor)) {
				config.UseRefCounting = useRefCountCheckButton.Active;
				config.UseSGen = useSGenCheckButton.Active;
			} else if (useProfilingCheckButton != null) {
				config.Profiling = useProfilingCheckButton.Active;
			}

			if (MacOSXSdks.XamMac.SupportsHybridAOT) {
				// Stored only when the AOT widgets exist, so configurations loaded on SDKs without
				// hybrid AOT keep their previous AOT values.
				config.AOTMode = (MonoMacAOTMode)aotCompiler.Active;
				config.HybridAOT = aotHybridCheckButton.Active;
			}

			config.EnableSGenConc = useSGenConcButton.Active;

			config.CreatePackage = createInstallerPackageCheckButton.Active;
			config.PackagingExtraArgs = NullIfEmpty (productbuildExtraArgsEntry.Text);

			// An empty path is stored as FilePath.Null rather than as an empty path.
			config.ProductDefinition = productDefinitionFileEntry.Path;
			if (config.ProductDefinition.IsEmpty) {
				config.ProductDefinition = FilePath.Null;
			}

			config.I18n = GetI18nValues ();

			// Architecture is stored only when the combo exists, that is, when runtime bundling is
			// required. Any index other than 1 stores x86_64.
			if (targetArchitectureComboBox != null) {
				switch (targetArchitectureComboBox.Active) {
				case 1:
					config.XamMacArch = XamMacArch.i386;
					break;
				default:
					config.XamMacArch = XamMacArch.x86_64;
					break;
				}
			}
		}

		/// <summary>
		/// Fills the model with a Default row followed by one row per installed SDK version, each
		/// row pairing the display text with the version value. If the selected version is neither
		/// the default nor installed, a "(not installed)" row is added for it at the end. For
		/// example, with two installed versions and an uninstalled selection, the rows are Default,
		/// the two versions, and the selection.
		/// </summary>
		void LoadTargetSdkValues (ListStore model, MacOSXSdkVersion selectedVersion)
		{
			model.Clear ();

			model.AppendValues (GettextCatalog.GetString ("Default"), MacOSXSdkVersion.UseDefault);

			var selectedIndex = 0;
			var installedVersions = MacOSXSdks.Native.GetInstalledSdkVersions ();
			for (int i = 0; i < installedVersions.Count; i++) {
				var version = installedVersions [i];
				if (selectedVersion.Equals (version)) {
					selectedIndex = i + 1;
				}
				model.AppendValues (version.ToString (), version);
			}

			if (selectedIndex == 0 && !selectedVersion.IsUseDefault) {
				model.AppendValues (GettextCatalog.GetString ("{0} (not installed)", selectedVersion), selectedVersion);
				selectedIndex = installedVersions.Count + 1;
			}
		}

		/// <summary>
		/// A null or empty string unchecks every codeset.
		/// </summary>
		void LoadI18nValues (string values)
		{
			var vals = string.IsNullOrEmpty (values) ? new string[0] : values.Split (',');

			foreach (var child in i18nCheckBoxContainer.Children.OfType<CheckButton> ()) {
				// Matching is exact and case-sensitive against the checkbox labels. Stored names
				// with no matching checkbox are ignored.
				child.Active = vals.Contains (child.Label);
			}
		}

		/// <summary>
		/// Joins the checked labels in packing order. For example, checking west and cjk yields
		/// "cjk,west".
		/// </summary>
		string GetI18nValues ()
		{
			var vals = new System.Text.StringBuilder ();

			foreach (var child in i18nCheckBoxContainer.Children.OfType<CheckButton> ()) {
				if (child.Active) {
					if (vals.Length > 0) {
						vals.Append (',');
					}

					vals.Append (child.Label);
				}
			}

			// Returns null rather than an empty string when nothing is checked, so the stored I18n
			// setting is unset in that case.
			return vals.Length > 0 ? vals.ToString () : null;
		}

		/// <summary>
		/// XamMac2 projects read the Modern and Full framework choices from extended properties
		/// when those are present. Otherwise they fall back to the project's target framework and
		/// UseXamMacFullFramework. Other flavors always get the full list of link modes.
		/// </summary>
		void InitializeLinkerBehaviorComboBox(MonoMacLinkMode linkMode)
		{
			if (project is XamMac2ProjectFlavor) {
				
				var modernnowselected = project.Project.ExtendedProperties.Contains ("XamMacModernNowSelected") ? (bool)project.Project.ExtendedProperties ["XamMacModernNowSelected"] : project.Project.TargetFramework.Id == XamMac2ProjectFlavor.DefaultTargetFramework;
				var fullnowselected = project.Project.ExtendedProperties.Contains ("XamMacFullNowSelected") ? (bool)project.Project.ExtendedProperties ["XamMacFullNowSelected"] : ((XamMac2ProjectFlavor)this.project).UseXamMacFullFramework;

				linkerBehaviorComboBox.Sensitive = true;
				linkerBehaviorComboBox.TooltipText = null;
				// Full framework with link-platform support gets the short list of Don't Link and
				// Link Platform.
				if (fullnowselected && MacOSXSdks.XamMac.SupportsLinkPlatform) {
					PopulateLinkerCombobox (linkMode, true);
				} else {
					PopulateLinkerCombobox (linkMode, false);

					// If the framework is neither Modern nor qualifying Full, the combo is forced
					// to Don't Link and disabled, with a tooltip explaining why. For example, Full
					// without link-platform support also ends up here when Modern is not selected.
					if (!modernnowselected) {
						linkerBehaviorComboBox.Active = 0;
						linkerBehaviorComboBox.Sensitive = false;
						linkerBehaviorComboBox.TooltipText = GettextCatalog.GetString("The Linker is only available when using the Xamarin.Mac Modern or Full Frameworks.");
					}
				}
			} else {
				PopulateLinkerCombobox (linkMode, false);
			}
		}

		/// <summary>
		/// Refills the linker model. When limited is true, the rows are Don't Link and Link
		/// Platform. Otherwise they are Don't Link, Link Framework SDKs Only and Link All. Column 1
		/// holds the MonoMacLinkMode value that ActiveLinkMode reads.
		/// </summary>
		void PopulateLinkerCombobox(MonoMacLinkMode linkMode, bool limited = false)
		{
			var listStore = (ListStore)linkerBehaviorComboBox.Model;
			listStore.Clear();
			listStore.AppendValues(GettextCatalog.GetString("Don't Link"), MonoMacLinkMode.None);
			if (limited) {
				listStore.AppendValues(GettextCatalog.GetString("Link Platform"), MonoMacLinkMode.Platform);
			} else {
				listStore.AppendValues(GettextCatalog.GetString("Link Framework SDKs Only"), MonoMacLinkMode.SdkOnly);
				listStore.AppendValues(GettextCatalog.GetString("Link All"), MonoMacLinkMode.Full);
			}

			// The model always holds at least the Don't Link row, so the first iterator is valid
			// for the do-while loop. The first row whose mode equals linkMode becomes active.
			TreeIter iter;
			linkerBehaviorComboBox.Model.GetIterFirst (out iter);
			do {
				var value = (MonoMacLinkMode)linkerBehaviorComboBox.Model.GetValue (iter, 1);
				if (value == linkMode) {
					linkerBehaviorComboBox.SetActiveIter (iter);
					break;
				}
			} while (linkerBehaviorComboBox.Model.IterNext (ref iter));
			// When no row matches, Don't Link is selected. For example, a stored Full mode with
			// the limited list shows Don't Link.
			if (linkerBehaviorComboBox.Active == -1) {
				linkerBehaviorComboBox.Active = 0;
			}
		}

		/// <summary>
		/// Reads the mode from column 1 of the active row, and falls back to None when no row is
		/// active.
		/// </summary>
		MonoMacLinkMode ActiveLinkMode {
			get {
				var iter = new TreeIter ();
				if (linkerBehaviorComboBox.GetActiveIter (out iter)) {
					return (MonoMacLinkMode)linkerBehaviorComboBox.Model.GetValue (iter, 1);
				}
				return MonoMacLinkMode.None;
			}
		}

		/// <summary>
		/// Treats null, empty and whitespace-only text alike. For example, "  " becomes null, so
		/// such settings are cleared rather than saved as blanks.
		/// </summary>
		static string NullIfEmpty (string str)
		{
			return string.IsNullOrWhiteSpace (str) ? null : str;
		}

		/// <summary>
		/// Returns the path of the first directory in PATH, in listed order, that contains a file
		/// with this name. Returns null when PATH is unset or empty, or when no directory has the
		/// file.
		/// </summary>
		static string GetProgramPath (string programName)
		{
			var pathenv = Environment.GetEnvironmentVariable ("PATH");
			if (String.IsNullOrEmpty (pathenv))
				return null;
			
			foreach (var d in pathenv.Split (System.IO.Path.PathSeparator)) {
				var programPath = System.IO.Path.Combine (d, programName);
				if (System.IO.File.Exists (programPath)) {
					return programPath;
				}
			}

			return null;
		}
	}
}
