// Tests: the Build, Signing and Framework options panels load a configuration and store it into the project file.
using System.Collections.Generic;
using System.Linq;
using Gtk;
using MonoDevelop.Core;
using MonoDevelop.Core.Assemblies;
using MonoDevelop.MacDev.Gui;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects;
using Xamarin.MacDev;
using Xunit;

/// <summary>
/// Opens options panels from Program.OptionsPanel on a new project, drives their Gtk widgets found
/// with Find, then calls ApplyChanges and SaveAsync in that order. The checks reopen the file
/// through Saved or Program.Open, so they see what was written to disk rather than the
/// configuration still in memory. Each test makes its own project with Host.NewProject, so no state
/// passes between tests.
/// </summary>
public class OptionsPanelTests
{
	/// <summary>
	/// A widget matches by Name or, for buttons, by label, so check buttons can be found by their
	/// visible text; Single throws when none or several match.
	/// </summary>
	static T Find<T> (Widget root, string name) where T : Widget =>
		Program.Widgets (root).OfType<T> ().Single (w => w.Name == name || (w as Button)?.Label == name);

	/// <summary>
	/// The panel's native widget is cast to a Gtk widget so Find can walk its children.
	/// </summary>
	static Widget Show (MonoDevelop.Ide.Gui.Dialogs.ItemOptionsPanel panel) => (Widget) panel.CreatePanelWidget ().NativeWidget;

	/// <summary>
	/// Reopens the project from its file, so the configuration returned reflects only saved values.
	/// </summary>
	static MonoMacProjectConfiguration Saved (DotNetProject project, string conf) =>
		(MonoMacProjectConfiguration) Program.Open (project.FileName).GetConfiguration (new ConfigurationSelector (conf));

	static string[] LinkerRows (Widget buildPanel)
	{
		// Reads column 0 of each row; returning false from the Foreach callback keeps the walk
		// going to the end.
		var model = Find<ComboBox> (buildPanel, "linkerBehaviorCombo").Model;
		var rows = new List<string> ();
		model.Foreach ((m, path, iter) => { rows.Add ((string) m.GetValue (iter, 0)); return false; });
		return rows.ToArray ();
	}

	[Fact]
	public void BuildPanelStoresTheChosenConfiguration ()
	{
		var project = Program.Open (Host.NewProject ("app"));
		var panel = Program.OptionsPanel (project, "build", "Release");
		var widget = Show (panel);
		// Index 2 is the entry the assert below expects to store NSUrlSessionHandler.
		Find<ComboBox> (widget, "httpClientComboBox").Active = 2;
		// hybrid AOT takes every assembly
		Find<CheckButton> (widget, "Enable hybrid AOT compiler").Active = true;
		// Index 3 is the mode stored as MonoMacAOTMode.All.
		Assert.Equal (3, Find<ComboBox> (widget, "aotCompilerComboBox").Active);
		Find<CheckButton> (widget, "cjk").Active = true;
		Find<CheckButton> (widget, "west").Active = true;
		panel.ApplyChanges ();
		project.SaveAsync ().Wait ();

		var saved = Saved (project, "Release");
		Assert.Equal (HttpMessageHandler.NSUrlSessionHandler, saved.HttpClientHandler);
		Assert.Equal (MonoMacAOTMode.All, saved.AOTMode);
		Assert.True (saved.HybridAOT);
		// The two checked encodings are stored comma-joined, "cjk,west".
		Assert.Equal ("cjk,west", saved.I18n);
		// Only Release was edited, so Debug keeps no I18n value.
		Assert.Null (Saved (project, "Debug").I18n);
	}

	[Fact]
	public void SigningPanelOffersTheSampleIdentityAndProfile ()
	{
		var project = Program.Open (Host.NewProject ("app"));
		var panel = Program.OptionsPanel (project, "signing", "Debug");
		var widget = Show (panel);
		Find<CheckButton> (widget, "appSigningCheckButton").Active = true;
		Find<SigningIdentityCombo> (widget, "appSigningIdentityComboBox").SelectedName = "Developer ID Application: Sample (ABCDE12345)";
		var profiles = Find<ProvisioningProfileCombo> (widget, "appSigningProvisionComboBox");
		profiles.SelectedName = "00000000-0000-4000-8000-000000000001";
		// SelectedItem resolves to a MobileProvision, so the name matched a profile the combo
		// lists.
		Assert.IsType<MobileProvision> (profiles.SelectedItem);
		panel.ApplyChanges ();
		project.SaveAsync ().Wait ();

		var saved = Saved (project, "Debug");
		Assert.True (saved.EnableCodeSigning);
		Assert.Equal ("Developer ID Application: Sample (ABCDE12345)", saved.CodeSigningKey);
		Assert.Equal ("00000000-0000-4000-8000-000000000001", saved.CodeSignProvision);
	}

	[Fact]
	public void FrameworkPanelSwitchesAnAppBetweenModernAndFull ()
	{
		var project = Program.Open (Host.NewProject ("app"));
		var panel = Program.OptionsPanel (project, "framework", "Debug");
		Find<RadioButton> (Show (panel), "Full").Active = true;
		panel.ApplyChanges ();
		// the build panel of the same dialog follows the choice before the project is saved
		Assert.Equal (new [] { "Don't Link", "Link Platform" }, LinkerRows (Show (Program.OptionsPanel (project, "build", "Debug"))));
		project.SaveAsync ().Wait ();

		project = Program.Open (project.FileName);
		Assert.True (project.GetFlavor<XamMac2ProjectFlavor> ().UseXamMacFullFramework);
		Assert.Equal ("Xamarin.Mac", project.TargetFramework.Id.Identifier);
		Assert.Contains (project.AssemblyContext.Contexts, c => c is XamMacFullFrameworkAssemblyContext);
		panel = Program.OptionsPanel (project, "framework", "Debug");
		var modern = Find<RadioButton> (Show (panel), "Modern");
		// The reopened panel shows Full, so Modern starts unchecked.
		Assert.False (modern.Active);
		modern.Active = true;
		panel.ApplyChanges ();
		project.SaveAsync ().Wait ();

		project = Program.Open (project.FileName);
		Assert.False (project.GetFlavor<XamMac2ProjectFlavor> ().UseXamMacFullFramework);
		// With Modern again, "Link All" is back among the linker rows.
		Assert.Contains ("Link All", LinkerRows (Show (Program.OptionsPanel (project, "build", "Debug"))));
	}

	[Fact]
	public void FrameworkPanelMovesABindingToTheFullFramework ()
	{
		var project = Program.Open (Host.NewProject ("binding"));
		// A binding project gets no build panel, so OptionsPanel returns null.
		Assert.Null (Program.OptionsPanel (project, "build", "Debug"));
		var panel = Program.OptionsPanel (project, "framework", "Debug");
		Find<RadioButton> (Show (panel), "Full").Active = true;
		panel.ApplyChanges ();
		project.SaveAsync ().Wait ();

		project = Program.Open (project.FileName);
		Assert.True (project.GetFlavor<XamMac2BindingProjectFlavor> ().UseXamMacFullFramework);
		// A binding on Full targets .NET 4.5, whereas the app on Full had the Xamarin.Mac
		// identifier.
		Assert.Equal (TargetFrameworkMoniker.NET_4_5, project.TargetFramework.Id);
	}
}
