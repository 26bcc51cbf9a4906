/*
 * Shows, in a read-only grid, the course-number table that Course.GetCombinedEventCourseNumbers
 * builds for the cached event, and lets the user write that same table to a CSV file. The view is
 * hidden for a single event. Showing and writing each call the builder afresh, so the file holds
 * the table as it stands at write time, not the grid's copy.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.Base;
    using GaldaVio.WinBase;
    using System;
    using System.Collections.Generic;

    public class CombinedEventCoursesView : GaldaVio.WinBase.View<SiTiming, GaldaVio.SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private CsvControl filename;
        private GridNoData grid;

        public CombinedEventCoursesView(SiTiming application, GaldaVio.WinBase.View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false, null);
            this.filename.Label = "Filename";
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
            // Starts with 2 columns; OpenViewShowData resizes it to the table's column count.
            this.grid = new GridNoData(this, 2);
        }

        public override string GetName()
        {
            return "Combined Event Courses";
        }

        protected override bool CanShowView()
        {
            bool flag = base.CanShowView();
            if (base.DataTableCacheGet.Event.CombinedEvent.IsSingleEvent)
            {
                flag = false;
            }
            return flag;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            CSV combinedEventCourseNumbers = GaldaVio.SiTimingBase.Course.GetCombinedEventCourseNumbers(base.DataTableCacheGet.Event);
            // The grid takes its shape and titles from the table, then gets one row per table
            // line, with no object attached to the rows.
            this.grid.Redimension(combinedEventCourseNumbers.ColumnCount);
            this.grid.SetTitles(combinedEventCourseNumbers.Titles);
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (string[] strArray in combinedEventCourseNumbers.Lines)
            {
                rows.Add(new GridNoData.GridNoDataRow(strArray));
            }
            this.grid.SetData(rows.ToArray());
        }
        
        public void WriteFile()
        {
            // Nothing is written unless ValidateView passes.
            if (base.ValidateView())
            {
                // Any exception from building or saving is logged. The success message shows only
                // when Save returns without throwing.
                try
                {
                    this.filename.Save(GaldaVio.SiTimingBase.Course.GetCombinedEventCourseNumbers(base.DataTableCacheGet.Event));
                    base.Application.ShowMessage("File written.");
                }
                catch (Exception exception)
                {
                    base.Application.LogException(exception);
                }
            }
        }
    }
}
