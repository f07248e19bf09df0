// Stand-in for Apple's Foundation, CoreGraphics and CoreAnimation bindings (and System.nfloat): plain values that draw nothing; called members only.
using System;
using System.IO;
using System.Reflection;
using AppKit;
using CoreGraphics;

namespace System
{
	/// <summary>
	/// Always backed by a double here, whereas Xamarin's nfloat is 32 bits wide in 32-bit
	/// processes.
	/// </summary>
	public struct nfloat : IEquatable<nfloat>
	{
		readonly double v;
		public nfloat (double v) { this.v = v; }
		public static implicit operator nfloat (double v) => new nfloat (v);
		public static implicit operator double (nfloat n) => n.v;
		public static nfloat operator + (nfloat a, nfloat b) => a.v + b.v;
		public static nfloat operator - (nfloat a, nfloat b) => a.v - b.v;
		public static nfloat operator * (nfloat a, nfloat b) => a.v * b.v;
		public static nfloat operator / (nfloat a, nfloat b) => a.v / b.v;
		public static nfloat operator - (nfloat a) => -a.v;
		public static bool operator == (nfloat a, nfloat b) => a.v == b.v;
		public static bool operator != (nfloat a, nfloat b) => a.v != b.v;
		public static bool operator < (nfloat a, nfloat b) => a.v < b.v;
		public static bool operator > (nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <= (nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >= (nfloat a, nfloat b) => a.v >= b.v;
		public bool Equals (nfloat other) => v == other.v;
		public override bool Equals (object obj) => obj is nfloat n && n.v == v;
		public override int GetHashCode () => v.GetHashCode ();
		public override string ToString () => v.ToString ();
	}
}

namespace CoreGraphics
{
	public struct CGPoint
	{
		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
	}

	public struct CGSize
	{
		public static readonly CGSize Empty = new CGSize (0, 0);
		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public bool IsEmpty => Width == 0 && Height == 0;
	}

	public struct CGRect
	{
		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height) { }
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public nfloat Left => X;
		public nfloat Right => X + Width;
		public CGPoint Location => new CGPoint (X, Y);
		public CGSize Size => new CGSize (Width, Height);
		public nfloat GetMidY () => Y + Height / 2;
	}

	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue) { Red = red; Green = green; Blue = blue; }
		public nfloat Red { get; }
		public nfloat Green { get; }
		public nfloat Blue { get; }
	}
}

namespace CoreAnimation
{
	public class CALayer
	{
		public CGColor BackgroundColor { get; set; }
	}
}

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	public class NSObject : IDisposable
	{
		public NSObject () { }
		public NSObject (IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; }
		/// <summary>
		/// Disposing releases nothing here; Xamarin's NSObject releases its native object.
		/// </summary>
		public void Dispose () => Dispose (true);
		protected virtual void Dispose (bool disposing) { }

		// Sends a selector the way the Objective-C runtime would: the most derived [Export] method answers; null if none does.
		internal static object Send (object target, string selector, params object[] args)
		{
			for (var t = target?.GetType (); t != null; t = t.BaseType)
				foreach (var m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.GetCustomAttribute<ExportAttribute> ()?.Selector == selector)
						return m.Invoke (target, args);
			return null;
		}
	}

	public class NSString : NSObject
	{
		readonly string value;
		public NSString (string value) { this.value = value; }
		public static implicit operator string (NSString s) => s?.value;
		public override string ToString () => value;
	}

	public class NSArray : NSObject
	{
		readonly NSObject[] items;
		NSArray (NSObject[] items) { this.items = items; }
		public nuint Count => (nuint)items.Length;
		public T GetItem<T> (nuint index) where T : NSObject => (T)items [index];
		public static NSArray FromNSObjects (params NSObject[] items) => new NSArray ((NSObject[])items.Clone ());
	}

	public class NSDictionary : NSObject { }

	public class NSNotification : NSObject { }

	public class NSNumber : NSObject
	{
		public int Int32Value { get; private set; }
		public static NSNumber FromInt32 (int value) => new NSNumber { Int32Value = value };
	}

	public struct NSRange
	{
		public NSRange (nint location, nint length) { Location = location; Length = length; }
		public nint Location { get; }
		public nint Length { get; }
	}

	public class NSUrl : NSObject
	{
		public string AbsoluteString { get; private set; }
		public string Path { get; private set; }
		public static NSUrl FromFilename (string path) => new NSUrl { Path = System.IO.Path.GetFullPath (path), AbsoluteString = new Uri (System.IO.Path.GetFullPath (path)).AbsoluteUri };
		/// <summary>
		/// A malformed or relative string makes Uri throw here, while Xamarin's NSUrl.FromString
		/// returns null.
		/// </summary>
		public static NSUrl FromString (string url) => new NSUrl { AbsoluteString = url, Path = new Uri (url).AbsolutePath };
	}

	public class NSAttributedString : NSObject
	{
		protected NSStringAttributes attributes;
		public NSAttributedString (string str) { Value = str ?? ""; }
		public NSAttributedString (string str, NSStringAttributes attributes) : this (str) { this.attributes = attributes; }
		public string Value { get; protected set; }
		public nint Length => Value.Length;
		// No text is laid out: the size is estimated from the font size (13 points when none is set).
		public CGSize Size {
			get {
				double pt = attributes?.Font?.PointSize ?? 13;
				return new CGSize (Value.Length * pt * 0.6, pt + 4);
			}
		}
		public void DrawString (CGPoint point) { }
		public void DrawString (CGRect rect) { }
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		readonly System.Collections.Generic.List<(NSString key, NSObject value, NSRange range)> added = new System.Collections.Generic.List<(NSString, NSObject, NSRange)> ();
		public NSMutableAttributedString (string str) : base (str) { }
		/// <summary>
		/// Only the text is appended here: the appended string's attributes are lost, unlike
		/// Foundation.
		/// </summary>
		public void Append (NSAttributedString str) => Value += str.Value;
		public void BeginEditing () { }
		public void EndEditing () { }
		public void AddAttribute (NSString attributeName, NSObject value, NSRange range) => added.Add ((attributeName, value, range));

		/// <summary>
		/// Only attributes added through AddAttribute are found, never those passed to the
		/// constructor. The last added range covering the location wins, and its range is returned
		/// as is instead of a merged run.
		/// </summary>
		public NSObject GetAttribute (NSString attributeName, nint location, out NSRange effectiveRange)
		{
			for (int i = added.Count - 1; i >= 0; i--) {
				var a = added [i];
				if ((string)a.key == (string)attributeName && location >= a.range.Location && location < a.range.Location + a.range.Length) {
					effectiveRange = a.range;
					return a.value;
				}
			}
			effectiveRange = new NSRange (location, 0);
			return null;
		}
	}
}
