/*
 * Template wizard for new Mac projects. It supplies the configuration page and, once the project
 * exists, reports the template choices to telemetry and applies the chosen assembly name to every
 * configuration.
 */
using System.Collections.Generic;
using System.Linq;
using MonoDevelop.Ide.Templates;
using MonoDevelop.Core.StringParsing;
using MonoDevelop.Ide;
using MonoDevelop.Projects;
using Xamarin.Ide.Insights;

namespace MonoDevelop.MonoMac.Templating
{
	public class MonoMacProjectTemplateWizard : TemplateWizard
	{
		public override string Id {
			get {
				return "MonoDevelop.MonoMac.ProjectTemplateWizard";
			}
		}

		/// <summary>
		/// A new page is built on every call, whatever pageNumber is.
		/// </summary>
		public override WizardPage GetPage (int pageNumber)
		{
			return new MonoMacProjectTemplateWizardPage (this);
		}

		public override void ItemsCreated (IEnumerable<IWorkspaceFileObject> items)
		{
			Dictionary<string, object> properties = new Dictionary<string, object> {
				{ "XS.Mac.NewProject.TemplateName", Parameters ["TemplateName"] },
				{ "XS.Mac.NewProject.MinimumOSVersion", Parameters ["MinimumOSVersion"] },
				{ "XS.Mac.NewProject.IsDocumentBased", Parameters.GetBoolValue ("IsDocumentBased") }
			};

			TelemetryService.PostUserTask ("vsmac/xamarin/mac/templates/new-project", null, properties);

			base.ItemsCreated (items);

			var item = GetFirstSolutionItem (items);
			foreach (DotNetProjectConfiguration configuration in item.Configurations)
				configuration.OutputAssembly = Parameters ["AssemblyName"];

			IdeApp.ProjectOperations.SaveAsync (item);
		}

		SolutionItem GetFirstSolutionItem (IEnumerable<IWorkspaceFileObject> items)
		{
			// When a Solution is among the items, the search recurses into its projects; otherwise
			// the first SolutionItem, if any, is used. The caller's foreach casts each
			// configuration to DotNetProjectConfiguration.
			var solution = items.OfType<Solution> ().FirstOrDefault ();
			if (solution != null)
				return GetFirstSolutionItem (solution.GetAllProjects ());

			return items.OfType<SolutionItem> ().FirstOrDefault ();
		}
	}
}
