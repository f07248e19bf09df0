/*
 * Moves a classic XamMac project to the unified Xamarin.Mac API by rewriting both its C# sources
 * and its MSBuild file. Run is the only entry point: it cleans every configuration and rewrites
 * each compiled source with ClassicToUnifiedMigrationVisitor. It then edits imports, project type
 * GUIDs, target framework, link mode, references and interface definitions on the shared
 * MSBuildProject. Symbols are resolved against an NRefactory compilation rebuilt from the
 * project's Roslyn compilation, with XamMac.dll and Xamarin.Mac.dll read through Mono.Cecil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonoDevelop.Core;
using MonoDevelop.Projects;
using MonoDevelop.Ide;
using MonoDevelop.Ide.Gui;
using MonoDevelop.Ide.Editor;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;
using MonoDevelop.Projects.MSBuild;
using MonoDevelop.MacDev;
using MonoDevelop.MacDev.Migration;
using System.Xml;
using Mono.Cecil;

namespace MonoDevelop.MonoMac.Migration
{

	public class XamMac2Migration
	{
		readonly XamMacProjectFlavorBase project;
		readonly MSBuildProject msbuild;
		/// <summary>
		/// Set once at construction; it selects the profile settings in FixupTargetFramework and
		/// decides whether FixupLinkModeOnConfigurations touches link modes.
		/// </summary>
		readonly bool useMobileFramework;

		public XamMac2Migration (XamMacProjectFlavorBase project, MSBuildProject msbuild, bool useMobile)
		{
			this.project = project;
			this.msbuild = msbuild;

			this.useMobileFramework = useMobile;
		}

		public void Run ()
		{
			// Cleaning runs first, while the project still has its old settings, because the later
			// steps change the MSBuild model and the configuration objects.
			CleanProject ();
			FixupSourceCode ();
			FixupImports ();
			FixupProjectTypeGuids ();
			FixupTargetFramework ();
			FixupLinkModeOnConfigurations ();
			FixupReferences ();
			FixupInterfaceDefinitions ();
			FixupTargetFramework ();
		}

		void CleanProject ()
		{
			foreach (SolutionItemConfiguration config in project.Project.Configurations)
				project.Project.Clean (new ProgressMonitor (), config.Selector);
		}

		void FixupSourceCode ()
		{
			string xammacDir = Path.Combine (MacOSXSdks.XamMac.FrameworkDirectory, "lib", "mono");
			var compilation = CreateCompilation ();
			var parser = new CSharpParser ();

			using (var migrationAssembly = AssemblyDefinition.ReadAssembly (Path.Combine (xammacDir, "XamMac.dll")))
			using (var unifiedAssembly = AssemblyDefinition.ReadAssembly (Path.Combine (xammacDir, "Xamarin.Mac", "Xamarin.Mac.dll")))
			foreach (var file in project.Project.Files.Where (x => x.BuildAction == BuildAction.Compile)) {
				// An open editor's text takes precedence over the file on disk, so unsaved edits
				// are migrated too.
				Document doc = IdeApp.Workbench.GetDocument (file.FilePath);

				ICSharpCode.NRefactory.CSharp.SyntaxTree syntaxTree;
				ITextDocument editor;
				if (doc == null) {
					string contents = System.IO.File.ReadAllText (file.FilePath);
					syntaxTree = parser.Parse (contents, file.FilePath.FileName);
					if (syntaxTree.Errors.Count > 0) {
						// Don't attempt to migrate file with syntax errors
						continue;
					}
					// The visitor edits a scratch document. As a result, an open editor receives
					// one whole-text replacement at the end, and a file on disk is written only
					// after the visitor and UpdateDocument finish.
					editor = TextEditorFactory.CreateNewDocument ();
					editor.Text = contents;
				} else {
					syntaxTree = parser.Parse (doc.Editor.Text, file.FilePath.FileName);
					if (syntaxTree.Errors.Count > 0) {
						// Don't attempt to migrate file with syntax errors
						continue;
					}
					editor = TextEditorFactory.CreateNewDocument ();
					editor.Text = doc.Editor.Text;
				}

				var resolver = new CSharpAstResolver (compilation, syntaxTree, null);

				var visitor = new ClassicToUnifiedMigrationVisitor (editor, resolver, migrationAssembly, unifiedAssembly);
				syntaxTree.AcceptVisitor (visitor);

				visitor.UpdateDocument ();

				if (doc == null)
					System.IO.File.WriteAllText (file.FilePath, editor.Text);
				else
					doc.Editor.ReplaceText (0, doc.Editor.Length, editor.Text);
			}
		}

		ICSharpCode.NRefactory.TypeSystem.ICompilation CreateCompilation ()
		{
			// Blocks on the Roslyn compilation, then rebuilds an NRefactory compilation from it,
			// because the resolver and visitor work on NRefactory syntax trees.
			var roslynCompilation = IdeApp.TypeSystemService.GetCompilationAsync (project.Project).Result;
			IProjectContent projectContent = new CSharpProjectContent ();
			projectContent = projectContent.SetAssemblyName ("Migration");

			var loader = new ICSharpCode.NRefactory.TypeSystem.CecilLoader ();
			var list = new List<IAssemblyReference> ();

			foreach (var reference in roslynCompilation.References) {
				// References whose Display text is not an existing file path are skipped and stay
				// unresolved.
				if (File.Exists (reference.Display))
					list.Add (loader.LoadAssemblyFile (reference.Display));
			}

			projectContent = projectContent.AddAssemblyReferences (list);

			var parser = new CSharpParser ();

			foreach (var tree in roslynCompilation.SyntaxTrees) {
				// Each Roslyn tree is reparsed from its text and frozen before conversion to
				// type-system form.
				var syntaxTree = parser.Parse (tree.GetText ().ToString (), tree.FilePath);
				syntaxTree.Freeze ();

				projectContent = projectContent.AddOrUpdateFiles (new [] { syntaxTree.ToTypeSystem () });
			}

			return projectContent.CreateCompilation ();
		}

		void FixupImports ()
		{
			var toRemove = new Queue<string> ();
			foreach (var import in msbuild.Imports) {
				string p = import.Project;

				// Reduces the import path to its file name, trying a backslash first and then a
				// forward slash. For example,
				// $(MSBuildExtensionsPath)\Xamarin\Mac\Xamarin.Mac.targets reaches the switch as
				// Xamarin.Mac.targets. A separator at index 0 leaves the path whole.
				int i = p.LastIndexOf ('\\');
				if (i < 0)
					i = p.LastIndexOf ('/');
				if (i > 0)
					p = p.Substring (i + 1);

				switch (p) {
				case "Microsoft.CSharp.targets":
				case "Xamarin.Mac.targets":
				case "Mono.MonoMac.targets":
					toRemove.Enqueue (import.Project);
					break;
				}
			}

			// Removal waits until enumeration of msbuild.Imports is over and uses the full
			// original Project string.
			while (toRemove.Count > 0)
				msbuild.RemoveImport (toRemove.Dequeue (), null);

			msbuild.AddNewImport (@"$(MSBuildExtensionsPath)\Xamarin\Mac\Xamarin.Mac.CSharp.targets");
		}

		void FixupProjectTypeGuids ()
		{
			var pg = msbuild.GetGlobalPropertyGroup ();
			string value = pg.GetValue ("ProjectTypeGuids", null);
			// A project without the property gets both GUIDs; otherwise only the one GUID is
			// swapped, and any other entries keep their place.
			if (value == null) {
				value = "{A3F8F2AB-B479-4A4A-A458-A89E7DC349F1}" + ";" + "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
			} else {
				value = value.Replace (
					"{42C0BBD9-55CE-4FC1-8D90-A7348ABAFB23}",
					"{A3F8F2AB-B479-4A4A-A458-A89E7DC349F1}");
			}
			pg.SetValue ("ProjectTypeGuids", value, null, true);
		}

		void FixupTargetFramework ()
		{
			var pg = msbuild.GetGlobalPropertyGroup ();
			if (useMobileFramework) {
				pg.SetValue ("TargetFrameworkIdentifier", "Xamarin.Mac");
				pg.SetValue ("TargetFrameworkVersion", "v2.0");
			} else {
				pg.SetValue ("TargetFrameworkVersion", "v4.5");
				pg.SetValue ("UseXamMacFullFramework", true);
			}

			// The MonoDevelop extension block is dropped only when removing
			// InternalTargetFrameworkVersion leaves its Properties element with no children and no
			// attributes.
			XmlElement md = msbuild.GetProjectExtension ("MonoDevelop");
			if (md != null) {
				XmlElement props = md.SelectSingleNode ("Properties", MSBuildProject.XmlNamespaceManager) as XmlElement;
				if (props != null && !String.IsNullOrEmpty (props.GetAttribute ("InternalTargetFrameworkVersion"))) {
					props.RemoveAttribute ("InternalTargetFrameworkVersion");
					if (props.ChildNodes.Count == 0 && props.Attributes.Count == 0)
						msbuild.RemoveProjectExtension ("MonoDevelop");
				}
			}
		}

		void FixupLinkModeOnConfigurations ()
		{
			if (!useMobileFramework) {
				// Full-framework projects get link mode None on every MonoMacProjectConfiguration;
				// mobile projects keep theirs.
				foreach (var config in project.Project.Configurations.OfType<MonoMacProjectConfiguration> ()) {
					config.LinkMode = MonoMacLinkMode.None;
				}
			}
		}

		void FixupReferences ()
		{
			// Remove references to XamMac and System.Drawing

			var toRemove = new Queue<MSBuildItem> ();

			MSBuildItemGroup refGrp = null;
			foreach (MSBuildItem item in msbuild.GetAllItems ()) {
				if (item.Name != "Reference" || String.IsNullOrWhiteSpace (item.Include))
					continue;

				// The new Xamarin.Mac reference goes into the group of the first Reference item,
				// or into a new item group when the project has none.
				if (refGrp == null)
					refGrp = item.ParentGroup;

				string name = new System.Reflection.AssemblyName (item.Include).Name;
				switch (name) {
				case "XamMac":
				case "System.Drawing":
					toRemove.Enqueue (item);
					break;
				}
			}

			while (toRemove.Count > 0) {
				var item = toRemove.Dequeue ();
				msbuild.RemoveItem (item, false);
			}

			if (refGrp == null)
				refGrp = msbuild.AddNewItemGroup ();

			refGrp.AddNewItem ("Reference", "Xamarin.Mac");
		}

		void FixupInterfaceDefinitions ()
		{
			foreach (MSBuildItemGroup grp in msbuild.ItemGroups) {
				var defns = new Queue<string> ();
				var toRemove = new Queue<MSBuildItem> ();
				foreach (MSBuildItem item in grp.Items) {
					if (item.Name != "InterfaceDefinition")
						continue;
					if (!string.IsNullOrEmpty (item.Include))
						defns.Enqueue (item.Include);
					toRemove.Enqueue (item);
				}

				// Every InterfaceDefinition item in the group is removed, and those with a
				// non-empty Include are re-added to the same group. noDefinitionsLeft is true only
				// when none of them had an Include.
				bool noDefinitionsLeft = defns.Count == 0;
				while (toRemove.Count > 0)
					msbuild.RemoveItem (toRemove.Dequeue (), noDefinitionsLeft);

				while (defns.Count > 0)
					grp.AddNewItem ("InterfaceDefinition", defns.Dequeue ());
			}
		}
	}
}
