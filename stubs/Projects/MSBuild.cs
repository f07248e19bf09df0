// Stand-in for the IDE host's MSBuild project-file model (MonoDevelop.Projects.MSBuild): called members
// only, reading and writing the real MSBuild XML of a project file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace MonoDevelop.Projects.MSBuild
{
	/// <summary>
	/// Keeps a project file as one XmlDocument in the MSBuild namespace and gives typed views over
	/// it: project, property groups, items and item metadata. Each view wraps live XmlElements and
	/// is built anew on every enumeration, so SetValue, AddNewItem, RemoveItem and the Include
	/// setter edit the document at once, and Save writes it back. New elements take the root's
	/// namespace. Property values are read as the literal text in the file, and GetProperty takes
	/// the last definition across merged groups.
	/// </summary>
	public class MSBuildProject
	{
		public const string Schema = "http://schemas.microsoft.com/developer/msbuild/2003";
		XmlDocument doc;

		public MSBuildProject ()
		{
			doc = new XmlDocument ();
			doc.LoadXml ("<Project ToolsVersion=\"4.0\" DefaultTargets=\"Build\" xmlns=\"" + Schema + "\"/>");
		}

		public string FileName { get; private set; }
		public XmlDocument Document => doc;
		internal XmlElement Root => doc.DocumentElement;
		internal string Ns => Root.NamespaceURI;

		public void Load (string file)
		{
			doc = new XmlDocument { PreserveWhitespace = false };
			doc.Load (file);
			FileName = file;
		}

		public void LoadXml (string xml)
		{
			doc = new XmlDocument ();
			doc.LoadXml (xml);
		}

		/// <summary>Item groups left empty by <see cref="RemoveItem"/> stay until the file is saved, so callers may refill them.</summary>
		public void Save (string file)
		{
			foreach (var empty in Children ("ItemGroup").Where (g => !g.ChildNodes.OfType<XmlElement> ().Any ()).ToList ())
				Root.RemoveChild (empty);
			var settings = new XmlWriterSettings { Indent = true, IndentChars = "  ", Encoding = new System.Text.UTF8Encoding (false) };
			using (var w = XmlWriter.Create (file, settings))
				doc.Save (w);
			FileName = file;
		}

		/// <summary>
		/// Saves synchronously and returns a finished task, whereas the host's SaveAsync does the
		/// write asynchronously.
		/// </summary>
		public Task SaveAsync (string file)
		{
			Save (file);
			return Task.CompletedTask;
		}

		internal XmlElement CreateElement (string name) => doc.CreateElement (name, Ns);

		internal IEnumerable<XmlElement> Children (string name) => Root.ChildNodes.OfType<XmlElement> ().Where (e => e.LocalName == name);

		public IEnumerable<MSBuildPropertyGroup> PropertyGroups => Children ("PropertyGroup").Select (e => new MSBuildPropertyGroup (this, e));
		public IEnumerable<MSBuildItemGroup> ItemGroups => Children ("ItemGroup").Select (e => new MSBuildItemGroup (this, e));

		public IEnumerable<string> Imports => Children ("Import").Select (e => e.GetAttribute ("Project"));

		public void AddNewImport (string project)
		{
			var e = CreateElement ("Import");
			e.SetAttribute ("Project", project);
			Root.AppendChild (e);
		}

		/// <summary>The first property group without a condition; added when there is none.</summary>
		public MSBuildPropertyGroup GetGlobalPropertyGroup ()
		{
			var g = PropertyGroups.FirstOrDefault (p => string.IsNullOrEmpty (p.Condition));
			return g ?? AddNewPropertyGroup (true);
		}

		public MSBuildPropertyGroup AddNewPropertyGroup (bool insertAtStart = false)
		{
			var e = CreateElement ("PropertyGroup");
			var last = Children ("PropertyGroup").LastOrDefault ();
			if (insertAtStart && Root.FirstChild != null)
				Root.InsertBefore (e, Root.FirstChild);
			else if (last != null)
				Root.InsertAfter (e, last);
			else
				Root.AppendChild (e);
			return new MSBuildPropertyGroup (this, e);
		}

		public MSBuildItemGroup AddNewItemGroup ()
		{
			var e = CreateElement ("ItemGroup");
			var imp = Children ("Import").FirstOrDefault ();
			if (imp != null)
				Root.InsertBefore (e, imp);
			else
				Root.AppendChild (e);
			return new MSBuildItemGroup (this, e);
		}

		public IEnumerable<MSBuildItem> GetAllItems () => ItemGroups.SelectMany (g => g.Items);

		public MSBuildItem AddNewItem (string name, string include)
		{
			var group = ItemGroups.FirstOrDefault (g => g.Items.Any (i => i.Name == name)) ?? AddNewItemGroup ();
			return group.AddNewItem (name, include);
		}

		public void RemoveItem (MSBuildItem item)
		{
			item.Element.ParentNode.RemoveChild (item.Element);
		}

		/// <summary>The unconditional properties, as they stand in the file (no evaluation of imports).</summary>
		public MSBuildPropertyGroup EvaluatedProperties => new MSBuildPropertyGroup (this, PropertyGroups.Where (g => string.IsNullOrEmpty (g.Condition)));
	}

	public class MSBuildProperty
	{
		internal MSBuildProperty (XmlElement element)
		{
			Element = element;
		}

		internal XmlElement Element { get; }
		public string Name => Element.LocalName;
		public string Value => Element.InnerText;
		public void SetValue (object value) => Element.InnerText = MSBuildPropertyGroup.ToText (value);
	}

	/// <summary>A PropertyGroup element, or the item metadata of an item; also the merged view of several groups.</summary>
	public class MSBuildPropertyGroup
	{
		readonly MSBuildProject project;
		readonly List<XmlElement> elements;

		internal MSBuildPropertyGroup (MSBuildProject project, XmlElement element)
		{
			this.project = project;
			elements = new List<XmlElement> { element };
		}

		internal MSBuildPropertyGroup (MSBuildProject project, IEnumerable<MSBuildPropertyGroup> groups)
		{
			this.project = project;
			elements = groups.SelectMany (g => g.elements).ToList ();
		}

		internal XmlElement Element => elements.FirstOrDefault ();
		public string Condition {
			get { return Element?.GetAttribute ("Condition"); }
			set { Element.SetAttribute ("Condition", value); }
		}

		public IEnumerable<MSBuildProperty> GetProperties () => elements.SelectMany (e => e.ChildNodes.OfType<XmlElement> ()).Select (e => new MSBuildProperty (e));

		public MSBuildProperty GetProperty (string name) => GetProperties ().LastOrDefault (p => p.Name == name);

		public bool HasProperty (string name) => GetProperty (name) != null;

		public string GetValue (string name, string defaultValue = null) => GetProperty (name)?.Value ?? defaultValue;

		public T GetValue<T> (string name, T defaultValue = default (T))
		{
			var v = GetProperty (name)?.Value;
			if (string.IsNullOrEmpty (v))
				return defaultValue;
			return (T) FromText (v, typeof (T));
		}

		public void SetValue (string name, object value)
		{
			var p = GetProperty (name);
			if (p != null) {
				p.SetValue (value);
				return;
			}
			var e = project.CreateElement (name);
			e.InnerText = ToText (value);
			Element.AppendChild (e);
		}

		public void RemoveProperty (string name)
		{
			foreach (var p in GetProperties ().Where (p => p.Name == name).ToList ())
				p.Element.ParentNode.RemoveChild (p.Element);
		}

		internal static string ToText (object value)
		{
			if (value is bool b)
				return b ? "true" : "false";
			return Convert.ToString (value, CultureInfo.InvariantCulture);
		}

		internal static object FromText (string text, Type type)
		{
			if (type == typeof (string))
				return text;
			if (type == typeof (bool))
				return string.Equals (text.Trim (), "true", StringComparison.OrdinalIgnoreCase);
			if (type.IsEnum)
				return Enum.Parse (type, text.Replace ('|', ',').Replace (';', ','), true);
			return Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
		}
	}

	public class MSBuildItemGroup
	{
		readonly MSBuildProject project;

		internal MSBuildItemGroup (MSBuildProject project, XmlElement element)
		{
			this.project = project;
			Element = element;
		}

		internal XmlElement Element { get; }

		public IEnumerable<MSBuildItem> Items => Element.ChildNodes.OfType<XmlElement> ().Select (e => new MSBuildItem (project, this, e));

		public MSBuildItem AddNewItem (string name, string include)
		{
			var e = project.CreateElement (name);
			e.SetAttribute ("Include", include);
			Element.AppendChild (e);
			return new MSBuildItem (project, this, e);
		}
	}

	public class MSBuildItem
	{
		internal MSBuildItem (MSBuildProject project, MSBuildItemGroup parent, XmlElement element)
		{
			ParentGroup = parent;
			Element = element;
			Metadata = new MSBuildPropertyGroup (project, element);
		}

		internal XmlElement Element { get; }
		public MSBuildItemGroup ParentGroup { get; }
		public string Name => Element.LocalName;
		public string Include {
			get { return Element.GetAttribute ("Include"); }
			set { Element.SetAttribute ("Include", value); }
		}
		public MSBuildPropertyGroup Metadata { get; }
	}
}
