// Stand-in for Xamarin.MacDev's property-list model: called members only; reads and writes real XML plists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Xamarin.MacDev
{
	public enum PObjectContainerAction { Added, Changed, Removed, Replaced, Clear }

	public class PObjectContainerEventArgs : EventArgs
	{
		public PObjectContainerEventArgs (PObjectContainerAction action, string key, PObject oldItem, PObject newItem)
		{
			Action = action; Key = key; OldItem = oldItem; NewItem = newItem;
		}
		public PObjectContainerAction Action { get; }
		public string Key { get; }
		public PObject OldItem { get; }
		public PObject NewItem { get; }
	}

	public abstract class PObject
	{
		public PObject Parent { get; set; }
		public event EventHandler Changed;

		protected virtual void OnChanged (EventArgs e)
		{
			Changed?.Invoke (this, e);
			Parent?.OnChanged (e);
		}

		internal abstract void Write (XmlWriter w);

		internal static PObject Read (XmlElement e)
		{
			switch (e.LocalName) {
			case "dict":
				var d = new PDictionary ();
				string key = null;
				foreach (var c in e.ChildNodes.OfType<XmlElement> ()) {
					if (c.LocalName == "key")
						key = c.InnerText;
					else if (key != null) {
						d.Add (key, Read (c));
						key = null;
					}
				}
				return d;
			case "array":
				var a = new PArray ();
				foreach (var c in e.ChildNodes.OfType<XmlElement> ())
					a.Add (Read (c));
				return a;
			case "string": return new PString (e.InnerText);
			case "true": return new PBoolean (true);
			case "false": return new PBoolean (false);
			case "integer": return new PNumber (int.Parse (e.InnerText, CultureInfo.InvariantCulture));
			case "real": return new PReal (double.Parse (e.InnerText, CultureInfo.InvariantCulture));
			case "date": return new PDate (DateTime.Parse (e.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
			case "data": return new PData (Convert.FromBase64String (e.InnerText.Trim ()));
			default: throw new FormatException ("Unknown plist element: " + e.LocalName);
			}
		}
	}

	public abstract class PValueObject<T> : PObject
	{
		T value;
		protected PValueObject (T value) { this.value = value; }
		public T Value {
			get => value;
			set { this.value = value; OnChanged (EventArgs.Empty); }
		}
		public static implicit operator T (PValueObject<T> obj) => obj != null ? obj.Value : default (T);
	}

	public class PString : PValueObject<string>
	{
		public PString (string value) : base (value) { }
		internal override void Write (XmlWriter w) => w.WriteElementString ("string", Value ?? "");
	}

	public class PBoolean : PValueObject<bool>
	{
		public PBoolean (bool value) : base (value) { }
		internal override void Write (XmlWriter w) { w.WriteStartElement (Value ? "true" : "false"); w.WriteEndElement (); }
	}

	public class PNumber : PValueObject<int>
	{
		public PNumber (int value) : base (value) { }
		internal override void Write (XmlWriter w) => w.WriteElementString ("integer", Value.ToString (CultureInfo.InvariantCulture));
	}

	public class PReal : PValueObject<double>
	{
		public PReal (double value) : base (value) { }
		internal override void Write (XmlWriter w) => w.WriteElementString ("real", Value.ToString ("R", CultureInfo.InvariantCulture));
	}

	public class PDate : PValueObject<DateTime>
	{
		public PDate (DateTime value) : base (value) { }
		internal override void Write (XmlWriter w) => w.WriteElementString ("date", Value.ToUniversalTime ().ToString ("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
	}

	public class PData : PValueObject<byte[]>
	{
		public PData (byte[] value) : base (value) { }
		internal override void Write (XmlWriter w) => w.WriteElementString ("data", Convert.ToBase64String (Value ?? new byte [0]));
	}

	public abstract class PObjectContainer : PObject
	{
		public event EventHandler<PObjectContainerEventArgs> CollectionChanged;

		public abstract int Count { get; }

		protected void OnCollectionChanged (PObjectContainerAction action, string key, PObject oldItem, PObject newItem)
		{
			if (oldItem != null && oldItem.Parent == this)
				oldItem.Parent = null;
			if (newItem != null)
				newItem.Parent = this;
			CollectionChanged?.Invoke (this, new PObjectContainerEventArgs (action, key, oldItem, newItem));
			OnChanged (EventArgs.Empty);
		}

		public void Save (string fileName, bool atomic, bool binary)
		{
			// Binary output throws in this stub; Xamarin.MacDev can write binary plists.
			if (binary)
				throw new NotSupportedException ("Binary plists are not supported.");
			var tmp = atomic ? fileName + ".tmp" : fileName;
			File.WriteAllText (tmp, ToXml (), new UTF8Encoding (false));
			if (atomic) {
				if (File.Exists (fileName))
					File.Delete (fileName);
				File.Move (tmp, fileName);
			}
		}

		public string ToXml ()
		{
			var sb = new StringBuilder ();
			var settings = new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = new UTF8Encoding (false), OmitXmlDeclaration = true };
			using (var w = XmlWriter.Create (sb, settings)) {
				w.WriteDocType ("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null);
				w.WriteStartElement ("plist");
				w.WriteAttributeString ("version", "1.0");
				Write (w);
				w.WriteEndElement ();
			}
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + sb + "\n";
		}

		/// <summary>
		/// Only XML plists can be read here, so a binary plist fails while the XML is loaded.
		/// Xamarin.MacDev reads binary plists as well.
		/// </summary>
		protected static PObject ParseRoot (string file)
		{
			var doc = new XmlDocument { XmlResolver = null };
			using (var reader = XmlReader.Create (file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
				doc.Load (reader);
			var root = doc.DocumentElement.LocalName == "plist" ? doc.DocumentElement.ChildNodes.OfType<XmlElement> ().First () : doc.DocumentElement;
			return Read (root);
		}
	}

	public class PDictionary : PObjectContainer, IEnumerable<KeyValuePair<string, PObject>>
	{
		readonly List<string> order = new List<string> ();
		readonly Dictionary<string, PObject> items = new Dictionary<string, PObject> ();

		public static PDictionary FromFile (string fileName) => (PDictionary) ParseRoot (fileName);

		public override int Count => items.Count;
		public IEnumerable<string> Keys => order;

		public PObject this [string key] {
			get { items.TryGetValue (key, out var v); return v; }
			set {
				if (value == null) { Remove (key); return; }
				if (items.TryGetValue (key, out var old)) {
					items [key] = value;
					OnCollectionChanged (PObjectContainerAction.Replaced, key, old, value);
				} else
					Add (key, value);
			}
		}

		public void Add (string key, PObject value)
		{
			items.Add (key, value);
			order.Add (key);
			OnCollectionChanged (PObjectContainerAction.Added, key, null, value);
		}

		public bool Remove (string key)
		{
			if (!items.TryGetValue (key, out var old))
				return false;
			items.Remove (key);
			order.Remove (key);
			OnCollectionChanged (PObjectContainerAction.Removed, key, old, null);
			return true;
		}

		public void Clear ()
		{
			items.Clear ();
			order.Clear ();
			OnCollectionChanged (PObjectContainerAction.Clear, null, null, null);
		}

		public bool ContainsKey (string key) => items.ContainsKey (key);

		public bool TryGetValue<T> (string key, out T value) where T : PObject
		{
			items.TryGetValue (key, out var v);
			value = v as T;
			return value != null;
		}

		public T Get<T> (string key) where T : PObject => this [key] as T;

		/// <summary>The array under the key; a new empty one is added when there is none.</summary>
		public PArray GetArray (string key)
		{
			if (!TryGetValue<PArray> (key, out var array))
				this [key] = array = new PArray ();
			return array;
		}

		public void SetString (string key, string value)
		{
			if (TryGetValue<PString> (key, out var str))
				str.Value = value;
			else
				this [key] = new PString (value);
		}

		public IEnumerator<KeyValuePair<string, PObject>> GetEnumerator () => order.Select (k => new KeyValuePair<string, PObject> (k, items [k])).ToList ().GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		internal override void Write (XmlWriter w)
		{
			w.WriteStartElement ("dict");
			foreach (var k in order) {
				w.WriteElementString ("key", k);
				items [k].Write (w);
			}
			w.WriteEndElement ();
		}
	}

	public class PArray : PObjectContainer, IEnumerable<PObject>
	{
		readonly List<PObject> list = new List<PObject> ();

		public override int Count => list.Count;

		public PObject this [int index] {
			get => list [index];
			set {
				var old = list [index];
				list [index] = value;
				OnCollectionChanged (PObjectContainerAction.Replaced, null, old, value);
			}
		}

		public void Add (PObject value)
		{
			list.Add (value);
			OnCollectionChanged (PObjectContainerAction.Added, null, null, value);
		}

		public bool Remove (PObject value)
		{
			if (!list.Remove (value))
				return false;
			OnCollectionChanged (PObjectContainerAction.Removed, null, value, null);
			return true;
		}

		public void Clear ()
		{
			list.Clear ();
			OnCollectionChanged (PObjectContainerAction.Clear, null, null, null);
		}

		/// <summary>The string items, joined by ", ".</summary>
		public string ToStringList () => string.Join (", ", list.OfType<PString> ().Select (x => x.Value));

		/// <summary>Replaces the items with the strings of a list separated by commas or white space.</summary>
		public void AssignStringList (string strList)
		{
			Clear ();
			foreach (var item in (strList ?? "").Split (new [] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				Add (new PString (item));
		}

		public IEnumerator<PObject> GetEnumerator () => list.ToList ().GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		internal override void Write (XmlWriter w)
		{
			w.WriteStartElement ("array");
			foreach (var item in list)
				item.Write (w);
			w.WriteEndElement ();
		}
	}
}
