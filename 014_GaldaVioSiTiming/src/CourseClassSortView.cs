/*
 * Shows the courses, or the classes, of the current event as a grid in their current order and
 * lets the user reorder them, then writes each position back as a sort index. OpenViewShowData
 * loads the shared array coursesClassesOrdered. SelectRow marks a row, and MoveUp and MoveDown
 * swap the marked item with its neighbour in that array; RedrawGrid rebuilds the grid and button
 * states from the array after every change. Save writes 1-based positions inside one data
 * transaction, and the remove-all action writes zero to every item instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class CourseClassSortView : View<SiTiming>, ISaveView
    {
        private static readonly Color SelectedHighlightColour = Color.Bisque;

        /// <summary>
        /// True for courses and false for classes; it picks which list is loaded, whether the view
        /// can open and which concrete type each item is cast to on save.
        /// </summary>
        private bool isCourse;

        private ICourseClass[] coursesClassesOrdered;
        /// <summary>
        /// Index into coursesClassesOrdered of the highlighted row, or null when nothing is
        /// selected.
        /// </summary>
        private int? selectedRow;

        private Button moveUp;
        private Button moveDown;
        private Grid<int> grid;

        public CourseClassSortView(SiTiming application, View parentView, bool isCourse)
            : base(application, parentView, false)
        {
            this.isCourse = isCourse;
        }

        protected override void DelayedBuild()
        {
            LayoutPanel layoutMoveButtons = new LayoutPanel(this, true);
            moveUp = new Button(layoutMoveButtons);
            moveUp.SetImage("ToggleUp.gif");
            moveUp.Text = "Move Up";
            moveUp.ClickDelegate = MoveUp;
            moveDown = new Button(layoutMoveButtons);
            moveDown.SetImage("ToggleDown.gif");
            moveDown.Text = "Move Down";
            moveDown.ClickDelegate = MoveDown;
            grid = new Grid<int>(this, 2);
            grid.setColumnWidths(new int[] { 30, 500 });
            grid.DrillDownImage = "Reorder.gif";
            // The drill-down click is the only place selectedRow is set from the grid.
            grid.DrillDownDelegate = SelectRow;
        }

        protected override Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>(base.Actions);
                actions.Add(new Action("Remove all manual sorting?", "DeleteAll.gif", RemoveAll));
                return actions.ToArray();
            }
        }

        public override string GetName()
        {
            return "Sort Order";
        }

        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            // Classes are only offered when the event's class cache holds true classes; courses
            // skip this check.
            if (!isCourse)
            {
                if (!Class.AreAnyTrueClasses(DataTableCacheGet<Event>().ClassCache))
                {
                    canShowView = false;
                }
            }
            return canShowView;
        }

        protected override void CloseView()
        {
            base.CloseView();
            // Dropped on close, so OpenViewShowData must run before the next RedrawGrid.
            this.coursesClassesOrdered = null;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event eventObj = DataTableCacheGet<Event>();
            Course[] coursesCache = Course.GetCoursesForEvent(eventObj);
            if (isCourse)
            {
                this.coursesClassesOrdered = coursesCache;
            }
            else
            {
                this.coursesClassesOrdered = Class.GetClassesForEventFast(eventObj, coursesCache);
            }
            // Clearing the selection on each open also leaves both move buttons disabled.
            this.selectedRow = null;
            RedrawGrid();
        }

        private void RedrawGrid()
        {
            // Up needs a row above and down needs a row below; e.g. with 4 items and row 3
            // selected, only Move Up is enabled. These checks keep Move's index inside the array.
            moveUp.Enabled = (selectedRow.HasValue && selectedRow.Value > 0);
            moveDown.Enabled = (selectedRow.HasValue && selectedRow.Value < coursesClassesOrdered.Length - 1);
            List<Grid<int>.GridRow> gridRows = new List<Grid<int>.GridRow>();
            for (int itemPtr = 0; itemPtr < coursesClassesOrdered.Length; itemPtr++)
            {
                Color? backColour = null;
                if (selectedRow != null && selectedRow.Value == itemPtr)
                {
                    backColour = SelectedHighlightColour;
                }
                // Each row carries its array index as its int value, so the drill-down hands that
                // index back to SelectRow.
                gridRows.Add(new Grid<int>.GridRow(new string[] { String.Empty, coursesClassesOrdered[itemPtr].Name }, null, backColour, itemPtr));
            }
            grid.SetData(gridRows.ToArray());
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
            // The cast needs a selection; Move is only reached through the move buttons, which
            // RedrawGrid enables only for a selected row with a neighbour in that direction.
            int moveToPtr = (int)this.selectedRow;
            if (up)
            {
                moveToPtr = moveToPtr - 1;
            }
            else
            {
                moveToPtr = moveToPtr + 1;
            }
            // Swaps with the neighbour and keeps the selection on the moved item; e.g. selecting 2
            // and moving up swaps items 2 and 1 and then selects 1.
            ICourseClass item = coursesClassesOrdered[(int)selectedRow];
            coursesClassesOrdered[(int)selectedRow] = coursesClassesOrdered[moveToPtr];
            coursesClassesOrdered[moveToPtr] = item;
            this.selectedRow = moveToPtr;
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

        private void DoSave(bool isRemoveAll)
        {
            Command = GaldaVio.WinBase.View.ActionView.Save;
            // The delegate reads the array itself, so the order saved is the one the array holds
            // when the delegate runs.
            DataTransactionDelegate transactionDelegate = delegate(DataTransaction transaction)
            {
                for (int itemPtr = 0; itemPtr < coursesClassesOrdered.Length; itemPtr++)
                {
                    ICourseClass itemToSet = coursesClassesOrdered[itemPtr];
                    if (isRemoveAll)
                    {
                        itemToSet.SortIndex = 0;
                    }
                    else
                    {
                        // Positions are stored 1-based; e.g. three items get 1, 2 and 3, which
                        // keeps them apart from the zero written by the remove-all action.
                        itemToSet.SortIndex = itemPtr + 1;
                    }
                    // Items are held as ICourseClass, so each one is cast back to the concrete
                    // type that OpenViewShowData loaded in order to call that type's Save.
                    if (isCourse)
                    {
                        Course course = itemToSet as Course;
                        course.Save(transaction, false, false);
                    }
                    else
                    {
                        Class cls = itemToSet as Class;
                        cls.Save(transaction, false, false);
                    }
                }
            };
            // Transaction
            DataTransaction.Start(this, Command, transactionDelegate,
                SavedReport(CoursesClasses.CaptionName(isCourse)), true, null);
        }
    }
}
