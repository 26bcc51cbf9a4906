/*
 * Lets the user reorder items by selecting a grid row and moving it up or down, then writes the
 * order back as sort indices. Subclasses supply the items through GetItems and store each one
 * through SaveItem. itemsSorted holds the working order and selectedRow the highlighted row.
 * Saving numbers items from one in list order, and the remove-all action sets every index to zero;
 * both write every item inside one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public abstract class SortIndexSortViewBase
			: View<SiTiming>, ISaveView
	{
		/// <summary>
		/// Working order, loaded on open and cleared on close; moves change only this array until a
		/// save.
		/// </summary>
		private ISortIndex[] itemsSorted;
		/// <summary>
		/// Index into itemsSorted of the highlighted row, or null when nothing is selected.
		/// </summary>
		private int? selectedRow;

		private static readonly Color SelectedHighlightColour
				= Color.Bisque;

		private Button moveUp;
		private Button moveDown;
		private Grid<int> grid;

		public SortIndexSortViewBase(SiTiming application,
				View parentView)
				: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			LayoutPanel leftPanel = new LayoutPanel(this, true);
			moveUp = new Button(leftPanel);
			moveUp.SetImage("ToggleUp.gif");
			moveUp.Text = "Move Up";
			moveUp.ClickDelegate = new Button.ButtonClickDelegate(MoveUp);
			moveDown = new Button(leftPanel);
			moveDown.SetImage("ToggleDown.gif");
			moveDown.Text = "Move Down";
			moveDown.ClickDelegate = new Button.ButtonClickDelegate(MoveDown);

			grid = new Grid<int>(this, 2);
			grid.setColumnWidths(30, 500);
			grid.DrillDownImage = "Reorder.gif";
			grid.DrillDownDelegate
				= new Grid<int>.GridDrillDownDelegate(SelectRow);
		}

		protected override View.Action[] Actions
		{
			get
			{
				List<View.Action> actions
					= new List<View.Action>(base.Actions);
				actions.Add(new View.Action(
						"Remove all manual sorting" ,
						"DeleteAll.gif",
						new View.ActionDelegate(RemoveAll)));
				return actions.ToArray();
			}
		}

		public override string GetName()
		{
			return "Sort Order";
		}

		protected override void CloseView()
		{
			base.CloseView();
			itemsSorted = null;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// The selection is reset because the reloaded items may differ from those shown
			// before.
			itemsSorted = GetItems();
			selectedRow = null;
			RedrawGrid();
		}

		private void RedrawGrid()
		{
			// A button is enabled only when the move stays in range: up needs a row above and down
			// a row below. With 3 items, selecting row 2 disables down.
			moveUp.Enabled = selectedRow.HasValue && selectedRow > 0;
			moveDown.Enabled = selectedRow.HasValue
					&& selectedRow < itemsSorted.Length - 1;

			List<Grid<int>.GridRow> rows = new List<Grid<int>.GridRow>();
			for (int rowPtr = 0; rowPtr < itemsSorted.Length; rowPtr++)
			{
				Color? rowColour = null;
				if (selectedRow.HasValue && selectedRow.Value == rowPtr)
				{
					rowColour = SelectedHighlightColour;
				}
				// The row's index is its grid key, which SelectRow receives when the row is
				// drilled into.
				rows.Add(new Grid<int>.GridRow(new string[] {
						String.Empty,
						this.itemsSorted[rowPtr].Name
					}, null, rowColour, rowPtr));
			}
			grid.SetData(rows.ToArray());
		}

		private void SelectRow(int rowPtr)
		{
			this.selectedRow = rowPtr;
			RedrawGrid();
		}

		private void MoveUp()
		{
			Move(true);
		}

		private void MoveDown()
		{
			Move(false);
		}
		
		private void Move(bool up)
		{
			// Relies on RedrawGrid's button enabling: it is only reached with a selected row whose
			// neighbour in that direction exists.
			int newRowPtr = selectedRow.Value;
			if (up)
			{
				newRowPtr--;
			}
			else
			{
				newRowPtr++;
			}

			// Swaps the item with its neighbour and moves the selection with it. Example: A, B, C
			// with B selected, moved up, gives B, A, C with row 0 selected.
			ISortIndex tmp = itemsSorted[selectedRow.Value];
			itemsSorted[selectedRow.Value] = itemsSorted[newRowPtr];
			itemsSorted[newRowPtr] = tmp;
			this.selectedRow = newRowPtr;
			RedrawGrid();
		}

		public void Save()
		{
			DoSave(false);
		}
		
		private void RemoveAll()
		{
			DoSave(true);
		}

		protected abstract ISortIndex[] GetItems();

		protected abstract void SaveItem(DataTransaction transaction, ISortIndex item);
		
		private void DoSave(bool isRemoveAll)
		{
			Application.Database.RunTransaction(delegate(DataTransaction transaction)
				{
					for (int rowPtr = 0; rowPtr < itemsSorted.Length; rowPtr++)
					{
						ISortIndex item = itemsSorted[rowPtr];
						if (isRemoveAll)
						{
							item.SortIndex = 0;
						}
						else
						{
							// Indices start at one, so zero is left as the value RemoveAll writes
							// when manual sorting is cleared.
							item.SortIndex = rowPtr + 1;
						}
						SaveItem(transaction, item);
					}
				}, null, Application.LogException);
		}
		
		
	}
}
