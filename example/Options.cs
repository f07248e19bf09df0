// Host command: a project options panel, found through the manifest, shown in a Gtk# 2 dialog; OK stores and saves.
using System;
using System.Linq;
using Mono.Addins;
using MonoDevelop.Ide.Gui.Dialogs;
using MonoDevelop.Projects;

public static partial class Program
{
	/// <summary>options &lt;project.csproj&gt; build|signing|framework [configuration]</summary>
	static bool ShowOptions (string[] words)
	{
		var project = Open (words [1]);
		var panel = OptionsPanel (project, words [2], words.Length > 3 ? words [3] : "Debug");
		var widget = panel?.CreatePanelWidget ();
		if (widget == null) {
			Console.WriteLine ("no {0} options for this project", words [2]);
			return false;
		}
		return ShowDialog (words [2] + " options (" + panel.CurrentConfiguration.Id + ")", (Gtk.Widget) widget.NativeWidget, () => {
			panel.ApplyChanges ();
			project.SaveAsync ().Wait ();
		});
	}

	/// <summary>The options panel "Mac" + name registered for this project's type, set to edit the configuration.</summary>
	public static ItemOptionsPanel OptionsPanel (DotNetProject project, string name, string configuration)
	{
		var context = AddinManager.CreateExtensionContext ();
		context.RegisterCondition ("ItemType", new ItemTypeCondition (project));
		var node = context.GetExtensionNodes<TypeExtensionNode> ("/MonoDevelop/ProjectModel/Gui/ItemOptionPanels")
			.FirstOrDefault (n => string.Equals (n.Id, "Mac" + name, StringComparison.OrdinalIgnoreCase));
		if (node == null)
			return null;
		InitGtk ();
		var panel = (ItemOptionsPanel) node.CreateInstance ();
		panel.ConfiguredProject = project;
		panel.ItemConfigurations = project.Configurations;
		panel.CurrentConfiguration = project.GetConfiguration (new ConfigurationSelector (configuration));
		return panel;
	}

	/// <summary>The options dialog's condition: the project has one of the type tags given as value="A|B".</summary>
	class ItemTypeCondition : ConditionType
	{
		readonly Project project;

		public ItemTypeCondition (Project project) => this.project = project;

		public override bool Evaluate (NodeElement node) => node.GetAttribute ("value").Split ('|').Any (project.GetTypeTags ().Contains);
	}
}
