/*
 * Upgrades older MonoMac project files by turning each Page item into an InterfaceDefinition item,
 * after the project file itself is backed up.
 */
using MonoDevelop.Core;
using MonoDevelop.MonoMac;
using MonoDevelop.Projects.Extensions;
using MonoDevelop.Projects.MSBuild;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MonoDevelop.MonoMac
{
	public sealed class MonoMacOldProjectMigrationHandler : ProjectMigrationHandler
	{
		public override IEnumerable<string> FilesToBackup (string filename)
		{
			return new string [] { filename };
		}

		public override Task<bool> Migrate (ProjectLoadProgressMonitor monitor, MSBuildProject project, string fileName, string language)
		{
			// Page items are replaced by InterfaceDefinition items with the same Include and
			// metadata.
			var pages = project.GetAllItems ().Where (item => item.Name == "Page").ToList ();
			// The pages are copied into a list first because the loop removes items from the
			// project they were read from.
			foreach (var oldPage in pages) {
				var newPage = project.AddNewItem ("InterfaceDefinition", oldPage.Include);
				foreach (var prop in oldPage.Metadata.GetProperties ()) {
					newPage.Metadata.SetValue (prop.Name, prop.Value);
				}
				project.RemoveItem (oldPage);
			}
			// Finishes synchronously and always reports success, even when no Page items were
			// found.
			return Task.FromResult (true);
		}
	}
}
