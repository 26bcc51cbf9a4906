using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;


namespace GaldaVio.WinBase
{
	/// <summary>
	/// A data grid, which is rendererd into a WinForms DataGridView. However no data is actually bound.
	/// </summary>
	public class GridNoData : Control
	{
		/// <summary>
		/// A row of display cells for GridNoData; it carries no data object, so clicking it cannot
		/// drill down to anything.
		/// </summary>
		public class GridNoDataRow
		{
			private GridCell[] cells;

			public GridNoDataRow(params GridCell[] cells)
			{
				// The array is kept as passed, not copied, so later changes by the caller show up
				// in the row.
				this.cells = cells;
			}

			public GridNoDataRow(params string[] cells)
			{
				this.cells = new GridCell[cells.Length];
				for(int i = 0; i < cells.Length; i++)
				{
					this.cells[i] = new GridCell(cells[i], null, null, null, null);
				}
			}

			public GridNoDataRow(string[] cells, Color? foreColour, Color? backColour)
			{
				this.cells = new GridCell[cells.Length];
				for(int i = 0; i < cells.Length; i++)
				{
					this.cells[i] = new GridCell(cells[i], foreColour, backColour, null, null);
				}
			}

			/// <summary>
			/// Either colour array may be null, meaning no colour for every cell; when not null it
			/// must be at least as long as cells, or indexing throws.
			/// </summary>
			public GridNoDataRow(string[] cells, Color[] foreColours, Color[] backColours)
			{
				this.cells = new GridCell[cells.Length];
				for (int i = 0; i < cells.Length; i++)
				{
					Color? foreColour = null;
					if (foreColours != null)
						foreColour = foreColours[i];
					Color? backColour = null;
					if (backColours != null)
						backColour = backColours[i];
					this.cells[i] = new GridCell(cells[i], foreColour, backColour, null, null);
				}
			}

			public GridCell[] Cells
			{
				get { return this.cells; }
			}
		}

		private GridControl gridControl;
		private int _nHeightAbsolute;
		private int _nHeightPercent;
		private string[] _strTitles;
		/// <summary>
		/// These three arrays always have one entry per column; Redimension keeps them in step with
		/// the column count.
		/// </summary>
		private int[] _nColumnWidths = new int[0];
		private bool[] _bColumnRightAligns = new bool[0];
		private bool[] _bColumnHides = new bool[0];
		private int minHeight = 80;

		/// <summary>
		/// Create a data grid
		/// </summary>
		public GridNoData(LayoutBase layoutBase, int columnCount)
			: base(layoutBase)
		{
			// Redimension runs before gridControl exists, so its null check skips the grid here
			// and only the local arrays are sized.
			this.Redimension(columnCount);
			this.gridControl = new GridControl(columnCount, new bool[columnCount], false);
			this.AddWinFormsControl(this.gridControl.InnerControl);
			this.FinishedAddingWinFormsControls();

			this.ResetTitles();
		}

		/// <summary>
		/// Set the number of columns 
		/// </summary>
		public void Redimension(int columnCount)
		{
			// New columns get a default width of 100 pixels; existing columns keep their widths,
			// and shrinking drops the trailing entries.
			Int32 beforeColumnCount = this._nColumnWidths.Length;
			Array.Resize(ref this._nColumnWidths, columnCount);
			Array.Resize(ref this._bColumnRightAligns, columnCount);
			Array.Resize(ref this._bColumnHides, columnCount);
			// Titles stay null until set, so they are only resized once they exist.
			if(this._strTitles != null)
			{
				Array.Resize(ref this._strTitles, columnCount);
			}

			for (int x = beforeColumnCount; x < columnCount; x++)
			{
				this._nColumnWidths[x] = 100;
			}
			if (this.gridControl != null)
				this.gridControl.Redimension(columnCount, new Boolean[columnCount]);
		}

		/// <summary>
		/// Height rule: an absolute height wins, then a percentage of the bounds, else the full
		/// bounds, never below minHeight. For example, 50 percent of 300 pixels gives 150; 20
		/// percent of 300 gives 60, raised to the default minimum of 80.
		/// </summary>
		override protected int Resize(Rectangle bounds)
		{
			this.gridControl.InnerControl.Location = bounds.Location;
			this.gridControl.InnerControl.Width = bounds.Width;

			int height;
			if(this._nHeightAbsolute > 0)
			{
				height = this._nHeightAbsolute;
			}

			else if(this._nHeightPercent > 0)
			{
				height = this._nHeightPercent * bounds.Height/100;
			}

			else {
				height = bounds.Height;
			}

			// The returned height is what the layout uses, so the grid can be taller than the
			// space offered.
			height = Math.Max(height, this.minHeight);

			this.gridControl.InnerControl.Height = height;

			return height;
		}

		/// <summary>
		/// Set the value of the title labels font size
		/// </summary>
		/// <param name="nSize"></param>
		public void setLabelFontSize(int nSize)
		{
			this.gridControl.FontSize = nSize;
			this.ResetTitles();
		}

		/// <summary>
		/// Get the number of columns
		/// </summary>
		public Int32 getColumnCount()
		{
			return this.gridControl.ColumnCount;
		}

		override protected void SetVisible(bool visible)
		{
			this.gridControl.InnerControl.Visible = visible;
		}

		override protected void SetEnabled(bool enabled)
		{
			this.gridControl.InnerControl.Enabled = enabled;
		}

		override public bool SetFocus()
		{
            return gridControl.InnerControl.Focus();
        }

		override protected void DoClear()
		{
			this.gridControl.Render(new GridControl.GridControlRow[]{});
		}

		override protected internal bool Validate()
		{
			//nothing to validate as user cannot enter anything
			return true;
		}

		/// <summary>
		/// Gets an array of integers that specifies width of columns. 
		/// Negative integers are percentages. Positive integers are pixels. 
		/// Zero means adjust to content.
		/// </summary>
		public int[] getColumnWidths()
		{
			return this._nColumnWidths;
		}

		private void ResetTitles()
		{
			this.gridControl.SetTitles(this._strTitles, this._nColumnWidths, this._bColumnRightAligns, this._bColumnHides, null, null);
		}

		/// <summary>
		/// Sets the value of the columnWidth array.
		/// </summary>
		/// <param name="nColumnWidths">Number of values must equal number of columns specified.</param>
		public void setColumnWidths(params int[] nColumnWidths)
		{
			// The new array replaces the old one without a copy, and its length must match or the
			// column arrays fall out of step.
			if (nColumnWidths.Length != this.gridControl.ColumnCount)
			{
				throw new Exception("Incorrect number of columns for sizes.");
			}
			this._nColumnWidths = nColumnWidths;
			this.ResetTitles();
		}

		/// <summary>
		/// Sets the titles of the columns
		/// </summary>
		/// <param name="strTitles">Must be the same number as columns in the grid. </param>
		public void SetTitles(params string[] strTitles)
		{
			// Null is allowed and clears the titles; any other array must have one title per
			// column.
			if (strTitles != null && strTitles.Length != this.gridControl.ColumnCount)
			{
				throw new Exception("Incorrect number of columns for titles.");
			}
			this._strTitles = strTitles;
			this.ResetTitles();
		}

		/// <summary>
		/// Gets or sets the titles of the columns.
		/// </summary>
		public String[] Titles
		{
			get { return this._strTitles; }
			set { this.SetTitles(value); }
		}

		/// <summary>
		/// Sets whether a column should be right aligned, such as for numeric data.
		/// </summary>
		/// <param name="nColumn">Column number, starting with zero.</param>
		/// <param name="bRightAlign"></param>
		public void setColumnRightAlign(int nColumn, Boolean bRightAlign)
		{
			//check that col num is within range
			if(nColumn > this.gridControl.ColumnCount - 1)
			{
				throw new Exception("Right align column specified is outside the range.");
			}
			this._bColumnRightAligns[nColumn] = bRightAlign;
			this.ResetTitles();
			
		}

		/// <summary>
		/// Sets the right aligns of the columns
		/// </summary>
		/// <param name="rightAligns">Must be the same number as columns in the grid. </param>
		public void SetColumnRightAligns(Boolean[] rightAligns)
		{
			//check that there is one right align per column
			if(rightAligns.Length != this.gridControl.ColumnCount)
			{
				throw new Exception("Incorrect number of columns for right aligns.");
			}
			this._bColumnRightAligns = rightAligns;
			this.ResetTitles();
		}

		/// <summary>
		/// Sets whether a column should be hidden from display.
		/// </summary>
		/// <param name="nColumn">Column number, starting with zero</param>
		/// <param name="bHide"></param>
		public void setColumnHide(int nColumn, Boolean bHide)
		{
			//check that col num is within range
			if(nColumn > this.gridControl.ColumnCount - 1)
			{
				throw new Exception("Hide column specified is outside the range.");
			}
			this._bColumnHides[nColumn] = bHide;
			this.ResetTitles();
		}

		/// <summary>
		/// Sets the column hidden values.
		/// </summary>
		/// <param name="hides">Must be the same number as columns in the grid. </param>
		public void SetColumnHides(Boolean[] hides)
		{
			//check that there is one hide per column
			if(hides.Length != this.gridControl.ColumnCount)
			{
				throw new Exception("Incorrect number of columns for hides.");
			}
			this._bColumnHides = hides;
			this.ResetTitles();
		}

		public int RowHeight
		{
			set { this.gridControl.RowHeight = value;  }
			get { return this.gridControl.RowHeight; }
		}
		 
	
		public void SetRowHeightForTextSize(int textSize)
		{
			// Row height is two and a half times the text size, using integer division: a size of
			// 9 gives 22.
			RowHeight = textSize * 5 / 2;
		}

		/// <summary>
		/// Set an absolute height to the display.
		/// </summary>
		/// <param name="nHeight">Number of pixels</param>
		public void SetHeightAbsolute(int nHeight)
		{
			// Any positive absolute height takes precedence over the percentage set in
			// SetHeightPercentage.
			this._nHeightAbsolute = nHeight;
		}

		/// <summary>
		/// Set the height of the display as a percentage of the available height.
		/// </summary>
		public void SetHeightPercentage(int percent)
		{
			this._nHeightPercent = percent;
		}

		public int MinHeight
		{
			set { this.minHeight = value; }
		}

		/// <summary>
		/// Sets the rows for displaying. The titles
		/// of the columns will not be changed.
		/// </summary>
		/// <param name="data"></param>
		public void SetData(GridNoDataRow[] data)
		{
			// A null data array renders an empty grid, like DoClear.
			List<GridControl.GridControlRow> allRows = new List<GridControl.GridControlRow>();

			if (data != null)
			{
				foreach (GridNoDataRow gridNoDataRow in data)
				{
					// A null image is passed, so these rows show no drill-down image.
					allRows.Add(new GridControl.GridControlRow(null, gridNoDataRow.Cells));
				}
			}

			this.gridControl.Render(allRows.ToArray());
		}

		/// <summary>
		/// Gets or sets whether cell grid lines should appear.
		/// </summary>
		public Boolean GridLines
		{
			set
			{
				this.gridControl.InnerControl.CellBorderStyle = value ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.None;
				this.gridControl.InnerControl.ColumnHeadersBorderStyle = value ? DataGridViewHeaderBorderStyle.Single : DataGridViewHeaderBorderStyle.None;
			}
		}

		public Boolean HideScrollBarsOnRefresh
		{
			set { this.gridControl.HideScrollBarsOnRefresh = value; }
		}

		protected void SetGridDrillDownDelegate(GridControl.GridControlDrillDownDelegate drillDown)
		{
			this.gridControl.DrillDownDelegate = drillDown;
		}
		
		protected void Render(GridControl.GridControlRow[] rows)
		{
			this.gridControl.Render(rows);
		}
	}

	/// <summary>
	///  A data grid extended to allow GridRows, which have a data object attached to each row.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class Grid<T> : GridNoData
	{
		public delegate void GridDrillDownDelegate(T data);

		/// <summary>
		/// A row that carries a data object of type T, handed to the drill-down delegate when the
		/// row is clicked.
		/// </summary>
		public class GridRow : GridNoData.GridNoDataRow
		{
			private T data;
			private string drillDownImage;

			public GridRow(string[] cells, T data)
				: base(cells)
			{
				this.data = data;
			}

			public GridRow(T data, params string[] cells)
				: base(cells)
			{
				this.data = data;
			}

			public GridRow(T data, params GridCell[] cells)
				: base(cells)
			{
				this.data = data;
			}

			public GridRow(string[] cells, Color? foreColour, Color? backColour, T data)
				: base(cells, foreColour, backColour)
			{
				this.data = data;
			}

			public GridRow(string[] cells, Color[] foreColours, Color[] backColours, T data)
				: base(cells, foreColours, backColours)
			{
				this.data = data;
			}

			public T Data
			{
				get	{	return this.data;	}
			}

			public string DrillDownImage
			{
				get { return this.drillDownImage; }
				set { this.drillDownImage = value; }
			}
		}

		/// <summary>
		/// Holds one data object per rendered row, in render order, so a clicked row number indexes
		/// straight into it.
		/// </summary>
		private List<T> _objData = new List<T>();

		private GridDrillDownDelegate drillDownDelegate;

		string drillDownImage = "Forward.gif";

		/// <summary>
		/// Creates a data grid
		/// </summary>
		public Grid(LayoutBase layoutBase, int columnCount)
			: base(layoutBase, columnCount)
		{
		}

		/// <summary>
		///  Sets the rows to rows of GridRow type, which includes an associated data object with each row.
		/// </summary>
		/// <param name="gridRows"></param>
		public void SetData(GridRow[] gridRows)
		{
			// The list is cleared and refilled in the same order as the rows, keeping row numbers
			// aligned with data.
			this._objData.Clear();

			List<GridControl.GridControlRow> allRows = new List<GridControl.GridControlRow>();
			foreach (GridRow gridRow in gridRows)
			{
				this._objData.Add(gridRow.Data);
				string drillDownImage = gridRow.DrillDownImage;
				// A row without its own image falls back to the grid-wide image, by default
				// Forward.gif.
				if (String.IsNullOrEmpty(drillDownImage))
					drillDownImage = this.drillDownImage;
				allRows.Add(new GridControl.GridControlRow(drillDownImage, gridRow.Cells));
			}

			this.Render(allRows.ToArray());
		}

		/// <summary>
		/// The data list is cleared too, so GotData turns false and stale rows can no longer be
		/// drilled into.
		/// </summary>
		override protected void DoClear()
		{
			base.DoClear();
			this._objData.Clear();
		}

		public Boolean GotData
		{
			get
			{
				return (this._objData.Count > 0);
			}
		}

		/// <summary>
		/// Setting null removes the handler from the grid; otherwise the grid calls DrillDown,
		/// which looks up the row's data.
		/// </summary>
		public GridDrillDownDelegate DrillDownDelegate
		{
			set 
			{
				this.drillDownDelegate = value; 
				if(value == null)
				{
					this.SetGridDrillDownDelegate(null);
				}
				else
				{
					this.SetGridDrillDownDelegate(new GridControl.GridControlDrillDownDelegate(DrillDown));
				}
			}
		}

		public string DrillDownImage
		{
			set { this.drillDownImage = value; }
		}

		private void DrillDown(int rowNumber)
		{
			// Messages are cleared before the delegate runs, so any message it shows is not wiped
			// straight away.
			this.LayoutBase.ContainingView.Application.ClearMessages();

			drillDownDelegate(this._objData[rowNumber]);
		}
		
	}
}
