// Stand-in for the IDE host's deployment-info plist editor base: called members only, so the add-in's code can run.
using System;
using System.Collections.Generic;
using Gtk;
using MonoDevelop.Core;
using MonoDevelop.Projects;

namespace MonoDevelop.MacDev.PlistEditor
{
	/// <summary>
	/// Rows for the deployment target and the main interface file, with an error icon that the
	/// subclass shows when the typed target does not parse.
	/// </summary>
	public class BaseDeploymentInfoWidget : BasePlistEditorWidget
	{
		static readonly string[] InterfaceExtensions = { ".storyboard", ".xib" };

		Image errorIcon;

		protected Widget ConfigureDeploymentTarget (ComboBoxEntry combo)
		{
			errorIcon = new Image (Stock.DialogError, IconSize.Menu) {
				TooltipText = "The deployment target is not a valid version.",
				NoShowAll = true,
			};

			var box = new HBox (false, 6);
			box.PackStart (combo, false, true, 0);
			box.PackStart (errorIcon, false, false, 0);
			box.Show ();

			return CreateHBox ("Deployment Target:", box);
		}

		/// <summary>
		/// Lists the project's storyboards and interface files by name, without extension, which is
		/// how the plist stores them.
		/// </summary>
		protected Widget ConfigureMainInterface (ComboBoxEntry combo, MacProjectFlavor flavor)
		{
			var names = new List<string> ();
			foreach (var file in GetInterfaceFiles (flavor)) {
				var name = file.FileNameWithoutExtension;
				if (!names.Contains (name))
					names.Add (name);
			}
			names.Sort (StringComparer.Ordinal);
			foreach (var name in names)
				combo.AppendText (name);

			return CreateHBox ("Main Interface:", combo);
		}

		/// <summary>
		/// The project's interface file whose name (with or without extension) is the given text,
		/// or FilePath.Null.
		/// </summary>
		protected static FilePath GetInterfaceFile (string name, MacProjectFlavor flavor)
		{
			if (string.IsNullOrEmpty (name))
				return FilePath.Null;

			foreach (var file in GetInterfaceFiles (flavor)) {
				if (file.FileNameWithoutExtension == name || file.FileName == name)
					return file;
			}
			return FilePath.Null;
		}

		static IEnumerable<FilePath> GetInterfaceFiles (MacProjectFlavor flavor)
		{
			if (flavor == null || flavor.Project == null)
				yield break;

			foreach (ProjectFile pf in flavor.Project.Files) {
				var path = pf.FilePath;
				foreach (var ext in InterfaceExtensions) {
					if (path.HasExtension (ext)) {
						yield return path;
						break;
					}
				}
			}
		}

		protected void ShowError (bool show)
		{
			if (errorIcon == null)
				return;
			errorIcon.Visible = show;
		}
	}
}
