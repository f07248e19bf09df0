/*
 * Adapts MacXcodeProjectTracker to XamMac2 storyboards by mapping storyboard element names to the
 * AppKit or MapKit type each element stands for. The table is built once in the static constructor
 * and only read afterwards. GetTypeFromStoryboardTagName is the single lookup into it, and its
 * null for unknown names is what makes the base tracker skip those elements.
 */
using MonoDevelop.MacDev.XcodeIntegration;
using MonoDevelop.Projects;
using System.Collections.Generic;

namespace MonoDevelop.MonoMac
{
	class XamMac2XcodeProjectTracker : MacXcodeProjectTracker
	{
		/// <summary>
		/// Keys are storyboard element names, compared with the default case-sensitive string
		/// comparer. Several keys share a value: view, containerView and customView all give
		/// AppKit.NSView.
		/// </summary>
		static readonly Dictionary<string, string> StoryboardTypeMapping;

		static XamMac2XcodeProjectTracker () {
			StoryboardTypeMapping = new Dictionary<string, string> {
				{ "viewController",                 "AppKit.NSViewController" },
				{ "windowController",               "AppKit.NSWindowController" },
				{ "pageController",                 "AppKit.NSPageController" },
				{ "verticalSplitViewController",    "AppKit.NSSplitViewController" },
				{ "horizontalSplitViewController",  "AppKit.NSSplitViewController" },
				{ "tabViewController",               "AppKit.NSTabViewController" },
				{ "objectController",               "AppKit.NSObjectController" },
				{ "arrayController",                "AppKit.NSArrayController" },
				{ "dictionaryController",           "AppKit.NSDictionaryController" },
				{ "treeController",                 "AppKit.NSTreeController" },
				{ "userDefaultController",          "AppKit.NSUserDefaultController" },
				{ "textFinder",                     "AppKit.NSTextFinder" },
				{ "button",                         "AppKit.NSButton" },
				{ "popUpButton",                    "AppKit.NSPopUpButton" },
				{ "label",                          "AppKit.NSLabel" },
				{ "textField",                      "AppKit.NSTextField" },
				{ "searchField",                    "AppKit.NSSearchField" },
				{ "comboBox",                       "AppKit.NSComboBox" },
				{ "segmentedControl",               "AppKit.NSSegmentedControl" },
				{ "slider",                         "AppKit.NSSlider" },
				{ "levelIndicator",                 "AppKit.NSLevelIndicator" },
				{ "progressIndicator",              "AppKit.NSProgressIndicator" },
				{ "stepper",                        "AppKit.NSStepper" },
				{ "colorWell",                      "AppKit.NSColorWell" },
				{ "radioGroup",                     "AppKit.NSMatrix" },
				{ "window",                         "AppKit.NSWindow" },
				{ "datePicker",                     "AppKit.NSDatePicker" },
				{ "tableView",                      "AppKit.NSTableView" },
				{ "tableViewCell",                  "AppKit.NSTableViewCell" },
				{ "collectionView",                 "AppKit.NSCollectionView" },
				{ "collectionViewCell",             "AppKit.NSCollectionViewCell" },
				{ "collectionViewItem",             "AppKit.NSCollectionViewItem" },
				{ "imageView",                      "AppKit.NSImageView" },
				{ "textView",                       "AppKit.NSTextView" },
				{ "webView",                        "AppKit.WebView" },
				{ "mapView",                        "MapKit.MKMapView" },
				{ "view",                           "AppKit.NSView" },
				{ "containerView",                  "AppKit.NSView" },
				{ "customView",                     "AppKit.NSView" },
				{ "scrollView",                     "AppKit.NSScrollView" },
				{ "form",                           "AppKit.NSForm" },
				{ "clickGestureRecognizer",         "AppKit.NSClickGestureRecognizer" },
				{ "magnificationGestureRecognizer", "AppKit.NSMagnificationGestureRecognizer" },
				{ "panGestureRecognizer",           "AppKit.NSPanGestureRecognizer" },
				{ "pressGestureRecognizer",         "AppKit.NSPressGestureRecognizer" },
				{ "rotationGestureRecognizer",      "AppKit.NSRotationGestureRecognizer" },
			};
		}

		/// <summary>
		/// Passes the project straight to the base tracker, which supplies the shared info service
		/// and XamMac2 project flavor.
		/// </summary>
		public XamMac2XcodeProjectTracker (DotNetProject project) : base (project)
		{
		}

		/// <summary>
		/// Example: a button element with customClass MyButton looks up "button" and returns
		/// "AppKit.NSButton", which the base tracker reports together with MyButton. An element
		/// named stackView, or Button with a capital letter, returns null and is skipped.
		/// </summary>
		protected override string GetTypeFromStoryboardTagName (string tag)
		{
			string s;
			// TryGetValue avoids the exception the indexer would throw for a missing key.
			if (StoryboardTypeMapping.TryGetValue (tag, out s))
				return s;
			return null;
		}
	}
}
