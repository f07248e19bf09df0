// Stand-in for Apple's AppKit views and controls: they keep their state and view tree but draw nothing; called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSButtonType { MomentaryLightButton, PushOnPushOff, Toggle, Switch, Radio }
	public enum NSCellStateValue { Mixed = -1, Off = 0, On = 1 }
	public enum NSFontTraitMask { Italic = 1, Bold = 2 }
	public enum NSBorderType { NoBorder, LineBorder, BezelBorder, GrooveBorder }
	public enum NSFocusRingType { Default, None, Exterior }
	public enum NSTextAlignment { Left, Right, Center, Justified, Natural }
	public enum NSUnderlineStyle { None = 0, Single = 1, Thick = 2, Double = 9 }
	public enum NSPopoverBehavior { ApplicationDefined, Transient, Semitransient }
	public enum NSRectEdge { MinXEdge, MinYEdge, MaxXEdge, MaxYEdge }
	public enum NSBackgroundStyle { Light, Dark, Raised, Lowered }
	[Flags] public enum NSTrackingAreaOptions { MouseEnteredAndExited = 1, MouseMoved = 2, ActiveInActiveApp = 0x40 }
	public enum NSLayoutAttribute { NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY }
	public enum NSLayoutRelation { LessThanOrEqual = -1, Equal = 0, GreaterThanOrEqual = 1 }

	public class NSColor : NSObject
	{
		public nfloat RedComponent { get; private set; }
		public nfloat GreenComponent { get; private set; }
		public nfloat BlueComponent { get; private set; }
		public nfloat AlphaComponent { get; private set; }
		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor { RedComponent = red, GreenComponent = green, BlueComponent = blue, AlphaComponent = alpha };
		public static NSColor Gray => FromRgba (0.5, 0.5, 0.5, 1);
	}

	public class NSFont : NSObject
	{
		internal NSFontTraitMask traits;
		public nfloat PointSize { get; internal set; }
		public static NSFont SystemFontOfSize (nfloat fontSize) => new NSFont { PointSize = fontSize };
	}

	public class NSFontManager : NSObject
	{
		public NSFont ConvertFont (NSFont fontObj, nfloat size) => new NSFont { PointSize = size, traits = fontObj?.traits ?? 0 };
		public NSFont ConvertFont (NSFont fontObj, NSFontTraitMask trait) => new NSFont { PointSize = fontObj?.PointSize ?? 13, traits = (fontObj?.traits ?? 0) | trait };
	}

	public class NSParagraphStyle : NSObject
	{
		public NSTextAlignment Alignment { get; set; }
	}

	public class NSMutableParagraphStyle : NSParagraphStyle { }

	public class NSStringAttributes
	{
		public NSColor ForegroundColor { get; set; }
		public NSFont Font { get; set; }
		public NSParagraphStyle ParagraphStyle { get; set; }
	}

	public static class NSStringAttributeKey
	{
		public static NSString Font { get; } = new NSString ("NSFont");
		public static NSString Link { get; } = new NSString ("NSLink");
		public static NSString ForegroundColor { get; } = new NSString ("NSColor");
		public static NSString UnderlineStyle { get; } = new NSString ("NSUnderline");
	}

	public class NSImage : NSObject
	{
		public NSImage (CGSize size) { Size = size; }
		public CGSize Size { get; set; }
		public CGRect AlignmentRect => new CGRect (new CGPoint (0, 0), Size);
	}

	public class NSEvent : NSObject
	{
		public CGPoint LocationInWindow { get; set; }
	}

	public class NSTrackingArea : NSObject
	{
		/// <summary>
		/// The userInfo argument is dropped here, whereas AppKit's tracking area keeps it as its
		/// UserInfo.
		/// </summary>
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
		}
		public CGRect Rect { get; }
		public NSTrackingAreaOptions Options { get; }
		public NSObject Owner { get; }
	}

	public class NSLayoutConstraint : NSObject
	{
		public NSObject FirstItem { get; set; }
		public NSLayoutAttribute FirstAttribute { get; set; }
		public NSLayoutRelation Relation { get; set; }
		public NSObject SecondItem { get; set; }
		public NSLayoutAttribute SecondAttribute { get; set; }
		public nfloat Constant { get; set; }
	}

	public static class NSLayoutConstraintExtensions
	{
		public static void DoConstraints (this NSLayoutConstraint[] constraints, NSView view) => view.AddConstraints (constraints);
	}

	public class NSWindow : NSObject
	{
		NSView contentView;
		public NSView ContentView {
			get => contentView;
			set {
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null)
					value.window = this;
			}
		}
	}

	public class NSView : NSObject
	{
		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		internal NSWindow window;
		CGRect? bounds;

		public NSView () { }
		public NSView (CGRect frameRect) { Frame = frameRect; }
		public NSView (IntPtr handle) : base (handle) { }

		public string Identifier { get; set; }
		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
		public bool WantsLayer { get; set; }
		public CALayer Layer { get; } = new CALayer ();
		public CGRect Frame { get; set; }
		public CGRect Bounds { get => bounds ?? new CGRect (new CGPoint (0, 0), Frame.Size); set => bounds = value; }
		public virtual CGSize FittingSize => Frame.Size;
		public NSView Superview { get; private set; }
		public NSView[] Subviews => subviews.ToArray ();
		public NSWindow Window => window ?? Superview?.Window;
		public NSLayoutConstraint[] Constraints => constraints.ToArray ();
		public NSTrackingArea[] TrackingAreas () => trackingAreas.ToArray ();

		public NSScrollView EnclosingScrollView {
			get {
				for (var v = Superview; v != null; v = v.Superview)
					if (v is NSScrollView s)
						return s;
				return null;
			}
		}

		// Frame edges in the parent's coordinates, for the (l, r) => l.Top == r.Bottom + 4 rules of ConstraintTo.
		public nfloat Left => Frame.X;
		public nfloat Right => Frame.Right;
		public nfloat Top => Frame.Y;
		public nfloat Bottom => Frame.Y + Frame.Height;
		public nfloat Width => Frame.Width;
		public nfloat Height => Frame.Height;
		public nfloat CenterX => Frame.X + Frame.Width / 2;
		public nfloat CenterY => Frame.GetMidY ();

		public void AddSubview (NSView view)
		{
			view.Superview?.subviews.Remove (view);
			subviews.Add (view);
			view.Superview = this;
			view.ViewDidMoveToSuperview ();
		}

		public void RemoveFromSuperview ()
		{
			if (Superview == null)
				return;
			Superview.subviews.Remove (this);
			Superview = null;
			ViewDidMoveToSuperview ();
		}

		public virtual void ViewDidMoveToSuperview () { }
		public virtual void DrawRect (CGRect dirtyRect) { }
		/// <summary>
		/// Nothing in this stub calls UpdateTrackingAreas or the mouse handlers. AppKit calls them
		/// when the view's geometry changes and when the mouse crosses or moves within a tracking
		/// area.
		/// </summary>
		public virtual void UpdateTrackingAreas () { }
		public virtual void MouseMoved (NSEvent theEvent) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
		public void AddTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Add (trackingArea);
		public void RemoveTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Remove (trackingArea);
		/// <summary>
		/// Constraints are only stored and never solved, so frames stay as set. AppKit would lay
		/// the views out from them.
		/// </summary>
		public void AddConstraints (NSLayoutConstraint[] constraints) => this.constraints.AddRange (constraints);
		public void SetFrameOrigin (CGPoint newOrigin) => Frame = new CGRect (newOrigin, Frame.Size);
		public void SetFrameSize (CGSize newSize) => Frame = new CGRect (Frame.Location, newSize);

		CGPoint OriginInWindow ()
		{
			nfloat x = 0, y = 0;
			for (var v = this; v != null; v = v.Superview) {
				x += v.Frame.X;
				y += v.Frame.Y;
			}
			return new CGPoint (x, y);
		}

		// A null view means the window's coordinates.
		public CGPoint ConvertPointFromView (CGPoint point, NSView view)
		{
			var from = view?.OriginInWindow () ?? new CGPoint (0, 0);
			var to = OriginInWindow ();
			return new CGPoint (point.X + from.X - to.X, point.Y + from.Y - to.Y);
		}

		// Reads a rule such as (l, r) => l.Left == r.Left + 20 into a constraint between this view (l) and view (r).
		public NSLayoutConstraint ConstraintTo (NSView view, Expression<Func<NSView, NSView, bool>> rule)
		{
			var b = (BinaryExpression)rule.Body;
			var c = new NSLayoutConstraint {
				FirstItem = this, FirstAttribute = Attribute (b.Left), SecondItem = view,
				Relation = b.NodeType == ExpressionType.Equal ? NSLayoutRelation.Equal : b.NodeType == ExpressionType.GreaterThanOrEqual ? NSLayoutRelation.GreaterThanOrEqual : NSLayoutRelation.LessThanOrEqual,
			};
			var right = b.Right;
			if (right is BinaryExpression sum && (sum.NodeType == ExpressionType.Add || sum.NodeType == ExpressionType.Subtract)) {
				c.Constant = (sum.NodeType == ExpressionType.Subtract ? -1 : 1) * Value (sum.Right);
				right = sum.Left;
			}
			if (right is MemberExpression)
				c.SecondAttribute = Attribute (right);
			else
				c.Constant = Value (right);
			return c;
		}

		static NSLayoutAttribute Attribute (Expression e) => (NSLayoutAttribute)Enum.Parse (typeof (NSLayoutAttribute), ((MemberExpression)e).Member.Name);
		static double Value (Expression e) => Expression.Lambda<Func<double>> (Expression.Convert (e, typeof (double))).Compile () ();
	}

	public class NSViewController : NSObject
	{
		public NSView View { get; set; }
	}

	public class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (CGRect frameRect) : base (frameRect) { }
		public bool Enabled { get; set; } = true;
		public NSFont Font { get; set; } = NSFont.SystemFontOfSize (13);
		public virtual string StringValue { get; set; } = "";
	}

	public class NSTextField : NSControl
	{
		NSAttributedString attributed;
		public bool Bezeled { get; set; } = true;
		public bool Bordered { get; set; } = true;
		public bool DrawsBackground { get; set; } = true;
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public bool AllowsEditingTextAttributes { get; set; }
		public nfloat PreferredMaxLayoutWidth { get; set; }
		public NSTextAlignment Alignment { get; set; }
		public override string StringValue { get => base.StringValue; set { base.StringValue = value ?? ""; attributed = null; } }
		public NSAttributedString AttributedStringValue {
			get => attributed ?? new NSAttributedString (StringValue);
			set { StringValue = value?.Value; attributed = value; }
		}
		// No text is laid out: about 0.6 of the font size per character.
		public override CGSize FittingSize => new CGSize (StringValue.Length * Font.PointSize * 0.6 + 4, Font.PointSize + 4);
	}

	public class NSButton : NSControl
	{
		public NSButtonType ButtonType { get; private set; }
		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }
		public event EventHandler Activated;
		public void SetButtonType (NSButtonType type) => ButtonType = type;

		// A click as the user would make it: a radio button turns on, a toggle flips, then the action runs.
		public void PerformClick (NSObject sender)
		{
			if (ButtonType == NSButtonType.Radio)
				State = NSCellStateValue.On;
			else if (ButtonType != NSButtonType.MomentaryLightButton)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			Activated?.Invoke (this, EventArgs.Empty);
		}
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }
		public NSImageView (CGRect frameRect) : base (frameRect) { }
		public NSImage Image { get; set; }
	}

	public class NSScrollView : NSView
	{
		NSView documentView;
		public NSBorderType BorderType { get; set; }
		/// <summary>
		/// Here the document view becomes a direct subview of the scroll view, while AppKit places
		/// it inside the scroll view's clip view, so its Superview and converted points differ.
		/// </summary>
		public NSView DocumentView {
			get => documentView;
			set {
				if (documentView == value)
					return;
				documentView?.RemoveFromSuperview ();
				documentView = value;
				if (value != null)
					AddSubview (value);
			}
		}
	}

	public class NSPopover : NSObject
	{
		public NSViewController ContentViewController { get; set; }
		public CGSize ContentSize { get; set; }
		public NSPopoverBehavior Behavior { get; set; }
		public bool Shown { get; private set; }
		public NSView PositioningView { get; private set; }
		public CGRect PositioningRect { get; private set; }

		/// <summary>
		/// Showing only records the rectangle and view: the preferred edge is ignored, and no
		/// content is laid out or displayed, unlike AppKit.
		/// </summary>
		public void Show (CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
		{
			PositioningRect = relativeToRect;
			PositioningView = positioningView;
			Shown = true;
		}

		public void Close () => Shown = false;
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();
		// There is no Finder here: the files stay where they are and nothing is shown.
		public void ActivateFileViewer (NSUrl[] fileUrls) { }
	}

	public static class XwtCocoaExtensions
	{
		/// <summary>
		/// Only the width and height carry over here, while the real conversion keeps the image's
		/// pixels.
		/// </summary>
		public static NSImage ToNSImage (this Xwt.Drawing.Image image) => new NSImage (new CGSize (image?.Width ?? 0, image?.Height ?? 0));
		public static NSColor ToNSColor (this Xwt.Drawing.Color color) => NSColor.FromRgba (color.Red, color.Green, color.Blue, color.Alpha);
	}
}
