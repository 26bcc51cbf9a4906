using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// How far the event has got, course by course: entries, those with any punch data, those
    /// finished (all cards back or lost) and those still to finish, with a total row.
    /// </summary>
    public class ProgressSummaryView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
    {
        private DataLabel lastRefreshTime;
        private GridNoData grid;

        public ProgressSummaryView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.lastRefreshTime = new DataLabel(this);
            // Column 0 holds the course name and columns 1 to 4 hold counts, which is why only
            // those four are right-aligned.
            this.grid = new GridNoData(this, 5);
            this.grid.setColumnWidths(200, 80, 80, 80, 80);
            this.grid.SetTitles("Course", "Entries", "Started", "Finished", "Remaining");
            for (int column = 1; column < 5; column++)
            {
                this.grid.setColumnRightAlign(column, true);
            }
        }

        public override string GetName()
        {
            return "Progress Summary";
        }

        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Every open recomputes the counts and the timestamp, so the figures are never older
            // than the last time the view was shown.
            this.Refresh();
        }

        public void Refresh()
        {
            this.lastRefreshTime.Text = "Last Refreshed: " + System.DateTime.Now.ToString();
            Event theEvent = this.DataTableCacheGet.Event;
            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            Counts total = new Counts();
            foreach (Course course in Course.GetCoursesForEvent(theEvent))
            {
                // An entry is started if it has any punch data, and finished only if it has result
                // data and every card is back or lost. An entry can therefore count as started
                // without being finished.
                Counts counts = new Counts(EntryEvent.GetEntriesByCourse(course));
                total.Add(counts);
                rows.Add(counts.Row(course.Name));
            }
            // Entries not yet on a course still count towards the event's progress.
            Counts noCourse = new Counts(EntryEvent.GetEntriesNoClass(theEvent));
            // The no-course row appears only when it has entries. Empty counts would add nothing
            // to the total either way.
            if (noCourse.Entries > 0)
            {
                total.Add(noCourse);
                rows.Add(noCourse.Row("No Course"));
            }
            // The total row must come last, after every course and the no-course counts have been
            // added.
            rows.Add(total.Row("Total"));
            this.grid.SetData(rows.ToArray());
        }

        private class Counts
        {
            public int Entries;
            public int Started;
            public int Finished;

            public Counts()
            {
            }

            public Counts(EntryEvent[] entries)
            {
                foreach (EntryEvent entry in entries)
                {
                    this.Entries++;
                    if (entry.AnyData)
                    {
                        this.Started++;
                    }
                    if (entry.GotResultData && entry.AllReturnedOrLostBroken)
                    {
                        this.Finished++;
                    }
                }
            }

            public void Add(Counts other)
            {
                this.Entries += other.Entries;
                this.Started += other.Started;
                this.Finished += other.Finished;
            }

            public GridNoData.GridNoDataRow Row(string name)
            {
                // Remaining is entries minus finished, so it includes entries that have not
                // started. For example, 50 entries with 30 started and 20 finished gives 30
                // remaining.
                return new GridNoData.GridNoDataRow(name, this.Entries.ToString(), this.Started.ToString(),
                    this.Finished.ToString(), (this.Entries - this.Finished).ToString());
            }
        }
    }
}
