/*
 * Holds the SI-Cards parent view and a reusable manual sort-order editor with three concrete
 * forms, for courses, classes and relay classes. SortIndexSortViewBase loads the items through
 * GetItems when the view opens and lets the user pick a grid row and swap it with its neighbour.
 * On save it writes each item's SortIndex through SaveItem inside one transaction. The subclasses
 * supply only the item list and the save call, and the class and relay class forms add a condition
 * for showing the view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;


namespace GaldaVio.SiTiming
{
    public class SiCardsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// Collects five card-related sub-views in its navigation panel.
        /// </summary>
        public SiCardsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            AddToNavigationPanel(new CardBreakdownView(application, this));
            AddToNavigationPanel(new ViewLostBrokenCardsView(application, this));
            AddToNavigationPanel(new PrintHireCardsView(application, this));
            AddToNavigationPanel(new PrintInactiveHireCardsView(application, this));
            AddToNavigationPanel(new DeallocateAllSiCardsView(application, this));
        }

        /// <summary>
        /// Empty override, so this view builds no controls of its own.
        /// </summary>
        protected override void DelayedBuild()
        {
        }


        public override string GetName()
        {
            return "SI-Cards";
        }
    }

    public abstract partial class SortIndexSortViewBase<T> : View<SiTiming, SiTimingDatabase, T>, ISaveView where T : DataTableCacheGetSingleton
    {
        /// <summary>
        /// The working copy that Move edits in place. It is filled on open and set to null on
        /// close, so it is valid only while the view is open.
        /// </summary>
        private ISortIndex[] itemsSorted;
        private static readonly System.Drawing.Color SelectedHighlightColour = System.Drawing.Color.Bisque;
        /// <summary>
        /// Index into itemsSorted of the highlighted row, or null when nothing is selected; it is
        /// cleared on every open.
        /// </summary>
        private int? selectedRow = null;
        private Button moveUp;
        private Button moveDown;
        private Grid<int> grid;

        public SortIndexSortViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// The grid row keys are the item indexes, so the drill-down hands SelectRow a position in
        /// itemsSorted.
        /// </summary>
        protected override void DelayedBuild()
        {
            LayoutPanel layoutPanelInstructions = new LayoutPanel(this, true);

            moveUp = new Button(layoutPanelInstructions);
            moveUp.SetImage("ToggleUp.gif");
            moveUp.Text = "Move Up";
            moveUp.ClickDelegate = new Button.ButtonClickDelegate(MoveUp);

            moveDown = new Button(layoutPanelInstructions);
            moveDown.SetImage("ToggleDown.gif");
            moveDown.Text = "Move Down";
            moveDown.ClickDelegate = new Button.ButtonClickDelegate(MoveDown);

            grid = new Grid<int>(this, 2);
            grid.setColumnWidths(30, 500);
            grid.DrillDownImage = "Reorder.gif";
            grid.DrillDownDelegate = new Grid<int>.GridDrillDownDelegate(SelectRow);
        }

        protected override Action[] Actions
        {
            get
            {
                // Adds to the base list one action that runs the remove-all save.
                return new List<Action>(base.Actions) { new Action("Remove all manual sorting", "DeleteAll.gif", RemoveAll) }.ToArray();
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

            itemsSorted = GetItems();

            selectedRow = null;
            RedrawGrid();
        }

        /// <summary>
        /// Enables Move Up only when a row after the first is selected, and Move Down only when a
        /// row before the last is selected. With 3 items and row 2 selected, the test 2 &lt; 2
        /// fails and Move Down is disabled. These states keep Move inside the array. Every row is
        /// then redrawn, with the selected one in the highlight colour and a blank first cell.
        /// </summary>
        private void RedrawGrid()
        {
            moveUp.Enabled = selectedRow.HasValue && selectedRow.Value > 0;
            moveDown.Enabled = selectedRow.HasValue && selectedRow.Value < itemsSorted.Length - 1;
            
            List<Grid<int>.GridRow> gridRows = new List<Grid<int>.GridRow>();
            for (int i = 0; i < itemsSorted.Length; i++)
            {
                System.Drawing.Color? colour = null;
                if (selectedRow.HasValue && selectedRow.Value == i)
                {
                    colour = SelectedHighlightColour;
                }
                gridRows.Add(new Grid<int>.GridRow(new string[] { string.Empty, itemsSorted[i].Name }, null, colour, i));
            }


            grid.SetData(gridRows.ToArray());
        }

        private void SelectRow(int rowPtr)
        {
            selectedRow = rowPtr;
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

        /// <summary>
        /// Swaps the selected item with its neighbour and moves the selection with it, so repeated
        /// clicks carry the same item along. It needs a selected row and relies on the button
        /// states to stay in range.
        /// </summary>
        private void Move(bool up)
        {
            int newPosition = selectedRow.Value;
            if (up)
            {
                newPosition--;
            }
            else
            {
                newPosition++;
            }

            // Move items
            ISortIndex temp = itemsSorted[selectedRow.Value];
            itemsSorted[selectedRow.Value] = itemsSorted[newPosition];
            itemsSorted[newPosition] = temp;

            selectedRow = newPosition;
            RedrawGrid();
        }

        /// <summary>
        /// The ISaveView entry point, which saves the current grid order.
        /// </summary>
        public void Save()
        {
            DoSave(false);
        }

        /// <summary>
        /// Sets every index to 0 through the same save path.
        /// </summary>
        private void RemoveAll()
        {
            DoSave(true);
        }

        /// <summary>
        /// All items are saved in one transaction and the view closes. Clearing sets every
        /// SortIndex to 0, otherwise rows get 1..n in grid order.
        /// </summary>
        private void DoSave(bool isRemoveAll)
        {
            RunTransactionShowErrorOrClose(delegate (DataTransaction transaction)
            {
                for (int rowPtr = 0; rowPtr < itemsSorted.Length; rowPtr++)
                {
                    ISortIndex item = itemsSorted[rowPtr];
                    item.SortIndex = isRemoveAll ? 0 : rowPtr + 1;
                    SaveItem(transaction, item);
                }
            });
        }

        protected abstract ISortIndex[] GetItems();

        protected abstract void SaveItem(DataTransaction transaction, ISortIndex item);
    }

    public class CourseSortView : SortIndexSortViewBase<DataTableCacheGetEvent>
    {
        public CourseSortView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override ISortIndex[] GetItems()
        {
            return Course.GetCoursesForEvent(DataTableCacheGet.Event);
        }

        protected override void SaveItem(DataTransaction transaction, ISortIndex item)
        {
            (item as Course).Save(transaction, false, false);
        }
    }

    public class ClassSortView : SortIndexSortViewBase<DataTableCacheGetEvent>
    {
        public ClassSortView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        /// <summary>
        /// Shown only when Class.AreAnyTrueClasses finds at least one true class in the event's
        /// class cache.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            if (!Class.AreAnyTrueClasses(DataTableCacheGet.Event.ClassCache))
            {
                canShowView = false;
            }
            return canShowView;
        }

        /// <summary>
        /// Loads the event's courses first because GetClassesForEventFast takes them as input.
        /// </summary>
        protected override ISortIndex[] GetItems()
        {
            Event eventObj = DataTableCacheGet.Event;
            Course[] courses = Course.GetCoursesForEvent(eventObj);

            return Class.GetClassesForEventFast(eventObj, courses);
        }

        protected override void SaveItem(DataTransaction transaction, ISortIndex item)
        {
            (item as Class).Save(transaction, false, false);
        }
    }

    public class RelayClassSortView : SortIndexSortViewBase<DataTableCacheGetEvent>
    {
        public RelayClassSortView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        /// <summary>
        /// Shown only for relay events.
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            if (!DataTableCacheGet.Event.IsRelay)
            {
                canShowView = false;
            }
            return canShowView;
        }

        protected override ISortIndex[] GetItems()
        {
            return RelayClass.GetClassesForEvent(DataTableCacheGet.Event);
        }

        protected override void SaveItem(DataTransaction transaction, ISortIndex item)
        {
            (item as RelayClass).Save(transaction, false, false);
        }
    }
}
