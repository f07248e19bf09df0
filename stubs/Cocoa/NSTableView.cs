// Stand-in for AppKit's view-based NSTableView: it asks its data source for rows and its delegate for cell views, keeps the selection, and draws nothing.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSTableColumn : NSObject
	{
		public NSTableColumn (string identifier) { Identifier = identifier; }
		public string Identifier { get; }
		public string Title { get; set; }
		public bool Editable { get; set; } = true;
		public nfloat Width { get; set; } = 100;
	}

	public class NSTableRowView : NSView { }

	public class NSTableCellView : NSView
	{
		NSBackgroundStyle backgroundStyle;
		public NSTableCellView () { }
		public NSTableCellView (IntPtr handle) : base (handle) { }
		public virtual NSBackgroundStyle BackgroundStyle { get => backgroundStyle; set => backgroundStyle = value; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView) => 0;
		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual nfloat GetSizeToFitColumnWidth (NSTableView tableView, nint column) => tableView.GetSizeToFitColumnWidthSimple (column);
	}

	public class NSTableView : NSControl
	{
		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		NSView[,] cells = new NSView [0, 0];
		NSTableViewDataSource dataSource;

		public NSTableViewDelegate Delegate { get; set; }
		public NSFocusRingType FocusRingType { get; set; }
		public nfloat RowHeight { get; set; } = 17;
		public nint RowCount { get; private set; }
		public nint SelectedRow { get; private set; } = -1;

		// Setting a data source loads its rows, as the first display would.
		public NSTableViewDataSource DataSource {
			get => dataSource;
			set {
				dataSource = value;
				ReloadData ();
			}
		}

		public NSTableColumn[] TableColumns () => columns.ToArray ();

		public void AddColumn (NSTableColumn tableColumn)
		{
			columns.Add (tableColumn);
			ReloadData ();
		}

		// Asks the data source for the row count and the delegate ("tableView:viewForTableColumn:row:") for each cell view.
		public void ReloadData ()
		{
			foreach (var cell in cells)
				cell?.RemoveFromSuperview ();
			RowCount = dataSource?.GetRowCount (this) ?? 0;
			cells = new NSView [RowCount, columns.Count];
			for (int row = 0; row < RowCount; row++)
				for (int col = 0; col < columns.Count; col++) {
					// Views are made for every cell of every row at once, whereas AppKit asks only
					// for those in visible rows.
					var cell = NSObject.Send (Delegate, "tableView:viewForTableColumn:row:", this, columns [col], (nint)row) as NSView;
					cells [row, col] = cell;
					if (cell != null)
						AddSubview (cell);
				}
			if (SelectedRow >= RowCount)
				SelectedRow = -1;
			Tile ();
		}

		// Places the cells in their column and row, and gives the selected row's cells the dark background.
		void Tile ()
		{
			nfloat x = 0;
			for (int col = 0; col < columns.Count; col++) {
				for (int row = 0; row < RowCount; row++) {
					var cell = cells [row, col];
					if (cell == null)
						continue;
					cell.SetFrameOrigin (new CGPoint (x, row * RowHeight));
					var style = row == SelectedRow ? NSBackgroundStyle.Dark : NSBackgroundStyle.Light;
					if (cell is NSTableCellView tcv && tcv.BackgroundStyle != style)
						tcv.BackgroundStyle = style;
				}
				x += columns [col].Width;
			}
			SetFrameSize (new CGSize (x, RowCount * RowHeight));
		}

		public NSView GetView (nint column, nint row, bool makeIfNecessary) => row >= 0 && row < RowCount && column >= 0 && column < columns.Count ? cells [row, column] : null;

		// No nib registers cell views here, so there is never one to reuse.
		public NSView MakeView (string identifier, NSObject owner) => null;

		/// <summary>
		/// This returns a fresh empty row view that holds none of the cells, unlike AppKit, which
		/// returns the row's actual view.
		/// </summary>
		public NSTableRowView GetRowView (nint row, bool makeIfNecessary) => makeIfNecessary ? new NSTableRowView () : null;

		/// <summary>
		/// The extend flag is ignored: the selection is always the single given row, and an
		/// out-of-range row leaves it unchanged.
		/// </summary>
		public void SelectRow (nint row, bool byExtendingSelection)
		{
			if (row >= 0 && row < RowCount)
				SetSelection (row);
		}

		public void DeselectAll (NSObject sender) => SetSelection (-1);

		void SetSelection (nint row)
		{
			if (row == SelectedRow)
				return;
			SelectedRow = row;
			Tile ();
			Delegate?.SelectionDidChange (new NSNotification ());
		}

		public nfloat GetSizeToFitColumnWidthSimple (nint column)
		{
			nfloat width = 0;
			for (int row = 0; row < RowCount; row++)
				if (cells [row, column] != null && cells [row, column].FittingSize.Width > width)
					width = cells [row, column].FittingSize.Width;
			return width;
		}

		public void AutosizeColumnsSimple ()
		{
			for (int col = 0; col < columns.Count; col++)
				columns [col].Width = Delegate?.GetSizeToFitColumnWidth (this, col) ?? GetSizeToFitColumnWidthSimple (col);
			Tile ();
		}

		public CGRect RectForColumn (nint column)
		{
			nfloat x = 0;
			for (int col = 0; col < column; col++)
				x += columns [col].Width;
			return new CGRect (x, 0, columns [(int)column].Width, RowCount * RowHeight);
		}

		public CGRect RectForRow (nint row) => new CGRect (0, row * RowHeight, Frame.Width, RowHeight);

		public nint GetRow (CGPoint point)
		{
			var row = (nint)Math.Floor (point.Y / RowHeight);
			return point.Y >= 0 && row < RowCount ? row : -1;
		}

		public nint GetColumn (CGPoint point)
		{
			for (int col = 0; col < columns.Count; col++)
				if (point.X >= RectForColumn (col).Left && point.X < RectForColumn (col).Right)
					return col;
			return -1;
		}
	}
}
