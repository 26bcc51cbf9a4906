using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// One row per UKOL ranking class showing the course found by class name and a drop-down to
    /// override it; a blank override keeps the default. Laid out as the award level overrides.
    /// </summary>
    public class UKOLOverrideView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        private List<UKOLClassRow> rows;

        public UKOLOverrideView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // The header row is built before the class rows so that its three labels sit above the
            // three columns each row adds.
            LayoutPanel row = new LayoutPanel(this, true);
            new Label(row).Text = "UKOL Class";
            new Label(row).Text = "Default";
            new Label(row).Text = "Override";

            this.rows = new List<UKOLClassRow>();
            foreach (string ukolClassName in UKOLHelper.GetClasses())
            {
                this.rows.Add(new UKOLClassRow(this, ukolClassName));
            }
        }

        public override string GetName()
        {
            return "UKOL Courses";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // The view is hidden for events that UKOL rankings do not apply to.
            if (!UKOLHelper.EventApplies(this.DataTableCacheGet.Event))
            {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // One helper serves every row, so all defaults and overrides are read from the same
            // event state.
            UKOLHelper ukolHelper = new UKOLHelper(this.DataTableCacheGet.Event);
            foreach (UKOLClassRow row in this.rows)
            {
                row.ShowData(ukolHelper);
            }
        }

        /// <summary>
        /// Each course keeps the list of UKOL classes overridden to it, so every course is written
        /// with the classes now pointing at it, and courses no row points at are cleared.
        /// </summary>
        public void Save()
        {
            // All courses are written in one transaction, so a failure leaves every course
            // unchanged.
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                foreach (Course course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event))
                {
                    List<string> ukolClasses = new List<string>();
                    foreach (UKOLClassRow row in this.rows)
                    {
                        // A row with a blank override matches no course. Its class is therefore
                        // removed from every course's list and falls back to the default found by
                        // class name.
                        if (row.OverrideCourse == course)
                        {
                            ukolClasses.Add(row.UKOLClassName);
                        }
                    }
                    // Every course is rewritten even if nothing changed. This is how a class moved
                    // to a new course is removed from its old one.
                    course.UKOLClasses = ukolClasses.ToArray();
                    course.Save(transaction, false, false);
                }
            });
        }

        private class UKOLClassRow
        {
            private string ukolClassName;
            private TextBoxText defaultCourse;
            private DropDownList<Course> overrideCourse;

            public UKOLClassRow(UKOLOverrideView view, string ukolClassName)
            {
                this.ukolClassName = ukolClassName;

                LayoutPanel row = new LayoutPanel(view, true);
                TextBoxText name = new TextBoxText(row);
                name.Enabled = false;
                name.Required = false;
                name.Value = ukolClassName;
                this.defaultCourse = new TextBoxText(row);
                this.defaultCourse.Enabled = false;
                this.defaultCourse.Required = false;
                this.overrideCourse = new DropDownList<Course>(row);
                // The blank option means "no override".
                this.overrideCourse.BlankMode = DropDownListBlankMode.AddBlankOption;
                this.overrideCourse.Required = false;
            }

            public void ShowData(UKOLHelper ukolHelper)
            {
                Course defaultCourse = ukolHelper.GetCourseDefault(this.ukolClassName);
                this.defaultCourse.Value = defaultCourse == null ? string.Empty : defaultCourse.Name;

                List<DropDownList<Course>.DropDownListData> data = new List<DropDownList<Course>.DropDownListData>();
                foreach (Course course in ukolHelper.AllCourses)
                {
                    data.Add(new DropDownList<Course>.DropDownListData(course.Name, course));
                }
                this.overrideCourse.Data = data.ToArray();
                Course overrideCourse = ukolHelper.GetCourseOverride(this.ukolClassName);
                // With no stored override the drop-down stays on its blank option.
                if (overrideCourse != null)
                {
                    this.overrideCourse.Value = overrideCourse;
                }
            }

            public string UKOLClassName
            {
                get { return this.ukolClassName; }
            }

            /// <summary>
            /// Null when no override is chosen.
            /// </summary>
            public Course OverrideCourse
            {
                // ValueSelected is false while the blank option is chosen.
                get { return this.overrideCourse.ValueSelected ? this.overrideCourse.Value : null; }
            }
        }
    }
}
