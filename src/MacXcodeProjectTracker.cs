/*
 * Finds the custom classes named in interface files for Xcode syncing. Storyboards are read here
 * and other files go to the base tracker. Subclasses supply GetTypeFromStoryboardTagName, which
 * maps a storyboard element name to a default type. Created Xcode projects use the
 * XamMac2ProjectFlavor and link Cocoa and Foundation.
 */
using MonoDevelop.Core;
using MonoDevelop.MacDev.ObjCIntegration;
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.MacDev.XcodeSyncing;
using MonoDevelop.Projects;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace MonoDevelop.MonoMac
{
	abstract class MacXcodeProjectTracker : XcodeProjectTracker
	{
		static readonly NSObjectInfoService InfoService = new NSObjectInfoService (string.Empty);

		static readonly string[] Frameworks = new [] {
			"Cocoa",
			"Foundation",
		};

		protected MacXcodeProjectTracker (DotNetProject project) : base (project, InfoService)
		{
		}
		/// <summary>
		/// Return null for a tag with no known type; GetCustomTypesFromUIDefinition then skips that
		/// element.
		/// </summary>
		protected abstract string GetTypeFromStoryboardTagName (string tag);

		protected override XcodeProject CreateProject (string name)
		{
			var flavor = ResourceProject.GetFlavor<XamMac2ProjectFlavor> ();

			var xproj = new XcodeProject (flavor, name);
			foreach (var fwk in Frameworks)
				xproj.AddFramework (fwk);
			return xproj;
		}

		public virtual bool HasStoryboardExtension (FilePath fileName)
		{
			return fileName.HasExtension (".storyboard");
		}

		public override bool HasInterfaceDefinitionExtension (FilePath fileName)
		{
			// Storyboards are added to whatever the base class already counts as an interface
			// definition.
			return HasStoryboardExtension (fileName) || base.HasInterfaceDefinitionExtension (fileName);
		}

		protected override IEnumerable<NSObjectTypeInfo> GetCustomTypesFromUIDefinition (MonoDevelop.Core.FilePath fileName)
		{
			if (!HasStoryboardExtension (fileName)) {
				foreach (var t in base.GetCustomTypesFromUIDefinition (fileName))
					yield return t;
			} else {
				var customTypes = new HashSet<string> ();

				XPathDocument doc;
				// DTD declarations are skipped and no external resources are resolved. The whole
				// file is loaded and the reader closed before anything is yielded, and this
				// happens only once enumeration starts.
				using (var reader = XmlReader.Create (fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
					doc = new XPathDocument (reader);
				var nav = doc.CreateNavigator ();
				var expr = nav.Compile ("//*[@customClass]");

				foreach (XPathNavigator node in nav.Select (expr)) {
					if (node.NodeType != XPathNodeType.Element)
						continue;

					var defaultType = GetTypeFromStoryboardTagName (node.Name);
					var type = node.GetAttribute ("customClass", string.Empty);
					// Each customClass is reported once, for the first element with a mapped tag.
					// Two viewController elements with customClass Main give one result, while a
					// class seen only on unmapped elements gives none.
					if (defaultType != null && !customTypes.Contains (type)) {
						customTypes.Add (type);
						yield return new NSObjectTypeInfo (type, null, node.Name, defaultType, false, true, true, null);
					}
				}
			}
		}
	}
}
