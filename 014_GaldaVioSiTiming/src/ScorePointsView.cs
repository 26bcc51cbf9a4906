using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Sets the score points of every control of a points course variant on one screen, instead of
    /// modifying each control in turn. Transition controls carry no points and are not listed.
    /// </summary>
    public class ScorePointsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCourseVariant>, ISaveView
    {
        private List<ControlRow> rows;

        public ScorePointsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            LayoutPanel row = new LayoutPanel(this, true);
            new Label(row).Text = "Control";
            new Label(row).Text = "Score Points";

            // Rows are created as needed and reused; extra ones are hidden.
            this.rows = new List<ControlRow>();
        }

        public override string GetName()
        {
            return "Score Points";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // Only courses using the points result method have score points, so the view is hidden
            // for any other method.
            if (this.DataTableCacheGet.CourseVariant.Course.ResultMethod != ResultMethod.Points)
            {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            List<CourseControl> controls = new List<CourseControl>();
            foreach (CourseControl courseControl in this.DataTableCacheGet.CourseVariant.Controls)
            {
                if (CourseControl.CanHavePoints(courseControl.ControlType))
                {
                    controls.Add(courseControl);
                }
            }
            // Rows grow to the largest control count seen and are never removed. For example,
            // after a 12-control variant, an 8-control variant leaves 4 rows hidden.
            while (this.rows.Count < controls.Count)
            {
                this.rows.Add(new ControlRow(this));
            }
            for (int i = 0; i < this.rows.Count; i++)
            {
                // Rows past the end of the list get a null control, which hides them and excludes
                // them from saving.
                this.rows[i].ShowData(i < controls.Count ? controls[i] : null);
            }
        }

        /// <summary>
        /// Only controls whose points changed are written.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                foreach (ControlRow row in this.rows)
                {
                    // Hidden rows have no control, so they are skipped here. The comparison keeps
                    // unchanged controls out of the transaction.
                    if (row.CourseControl != null && row.CourseControl.ScorePoints != row.ScorePoints)
                    {
                        row.CourseControl.ScorePoints = row.ScorePoints;
                        row.CourseControl.Save(transaction);
                    }
                }
            });
        }

        private class ControlRow
        {
            private CourseControl courseControl;
            private TextBoxText legend;
            private TextBoxInteger scorePoints;

            public ControlRow(ScorePointsView view)
            {
                LayoutPanel row = new LayoutPanel(view, true);
                this.legend = new TextBoxText(row);
                // The legend is for display only and cannot be edited.
                this.legend.Enabled = false;
                this.legend.Required = false;
                this.scorePoints = new TextBoxInteger(row);
                // Negative score points are refused.
                this.scorePoints.SetMinValue(0);
            }

            /// <summary>
            /// A null control hides the row.
            /// </summary>
            public void ShowData(CourseControl courseControl)
            {
                this.courseControl = courseControl;
                this.legend.Visible = courseControl != null;
                this.scorePoints.Visible = courseControl != null;
                // Only visible rows demand a value, so a hidden row never needs one.
                this.scorePoints.Required = courseControl != null;
                if (courseControl != null)
                {
                    this.legend.Value = courseControl.Legend;
                    this.scorePoints.Value = courseControl.ScorePoints;
                }
            }

            public CourseControl CourseControl
            {
                get { return this.courseControl; }
            }

            public int ScorePoints
            {
                // An empty box reads as 0.
                get { return this.scorePoints.Value ?? 0; }
            }
        }
    }
}
