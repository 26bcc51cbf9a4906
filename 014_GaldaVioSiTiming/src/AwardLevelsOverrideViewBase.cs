/*
 * Shows one row per course or per class of the current event, with its name, a read-only default
 * award level and a drop-down to override it, and saves every override in one transaction.
 * Subclasses supply the drop-down choices, the default text, the current override and how to write
 * a value back, and each row calls back into them. DelayedBuild must run before OpenViewShowData,
 * because it creates the header and the row list. Rows are reused between openings and are only
 * ever added, so a shorter list hides the extra rows instead of removing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class AwardLevelsOverrideViewBase<T> : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        /// <summary>
        /// True lists courses under a Course heading; false lists classes and lets CanShowView hide
        /// the view when the event has no true classes.
        /// </summary>
        bool isCourse;
        List<CourseClassRow> rows;

        public AwardLevelsOverrideViewBase(SiTiming application, View parentView, bool isCourse) : base(application, parentView, false)
        {
            this.isCourse = isCourse;
        }

        protected override void DelayedBuild()
        {
            LayoutPanel row = new LayoutPanel(this, true);
            new Label(row).Text = isCourse ? "Course" : "Class";
            new Label(row).Text = "Default";
            new Label(row).Text = "Override";

            rows = new List<CourseClassRow>();
        }

        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            if (!isCourse && !Class.AreAnyTrueClasses(DataTableCacheGet.Event.ClassCache)) { ret = false; }

            return ret;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event evt = DataTableCacheGet.Event;
            Course[] courses = Course.GetCoursesForEvent(evt);
            // A Course[] can be used as an ICourseClass[] through array covariance; in class mode
            // the course array is passed on to the class lookup.
            ICourseClass[] courseClasses = isCourse ? (ICourseClass[])courses : Class.GetClassesForEventFast(evt, courses);

            // Rows only grow. For example, if an event with 5 classes is followed by one with 3,
            // rows 0 to 2 get those classes and rows 3 and 4 get null, which hides them and makes
            // Save skip them.
            while (courseClasses.Length > rows.Count)
            {
                // Choices are fetched when a row is created, not again on later showings.
                rows.Add(new CourseClassRow(this, GetDataForOverride()));
            }

            for (int l = 0; l < rows.Count; l++)
            {
                if (courseClasses.Length > l)
                {
                    rows[l].ShowData(courseClasses[l]);
                }
                else
                {
                    rows[l].ShowData(null);
                }
            }
        }

        public void Save()
        {
            // The method group resolves to the private overload that takes a DataTransaction, so
            // all rows are written inside one transaction.
            RunTransactionShowErrorOrClose(Save);
        }

        private void Save(DataTransaction transaction)
        {
            foreach (CourseClassRow r in rows)
            {
                // Hidden surplus rows hold null and are skipped; every shown row is written,
                // whether or not its value changed.
                if (r.CourseClass != null)
                {
                    UpdateCourseClass(transaction, r.CourseClass, r.OverrideValue);
                }
            }
        }

        protected abstract T[] GetDataForOverride();
        protected abstract string GetDefaultValue(ICourseClass courseClass);
        protected abstract T GetOverrideValue(ICourseClass courseClass);
        protected abstract void UpdateCourseClass(DataTransaction transaction, ICourseClass courseClass, T overrideValue);

        /// <summary>
        /// One line on screen. The name and default boxes are disabled display fields, and the
        /// override drop-down offers a blank option plus the subclass's choices.
        /// </summary>
        class CourseClassRow
        {
            AwardLevelsOverrideViewBase<T> view;
            ICourseClass courseClass;
            TextBoxText name;
            TextBoxText defaultValue;
            DropDownList<T> overrideValue;

            public CourseClassRow(AwardLevelsOverrideViewBase<T> view, T[] data)
            {
                this.view = view;

                LayoutPanel row = new LayoutPanel(view, true);
                name = new TextBoxText(row);
                name.Enabled = false;
                name.Required = false;
                defaultValue = new TextBoxText(row);
                defaultValue.Enabled = false;
                defaultValue.Required = false;
                overrideValue = new DropDownList<T>(row);
                overrideValue.BlankMode = DropDownListBlankMode.AddBlankOption;
                overrideValue.Required = false;
                overrideValue.SetDataDirect(data);
            }

            /// <summary>
            /// Null hides all three controls and leaves their old values in place; otherwise the
            /// fields are filled through the view's abstract getters.
            /// </summary>
            public void ShowData(ICourseClass courseClass)
            {
                this.courseClass = courseClass;

                name.Visible = courseClass != null;
                defaultValue.Visible = courseClass != null;
                overrideValue.Visible = courseClass != null;

                if (courseClass != null)
                {
                    name.Value = courseClass.Name;
                    defaultValue.Value = view.GetDefaultValue(courseClass);
                    overrideValue.Value = view.GetOverrideValue(courseClass);
                }
            }

            public ICourseClass CourseClass
            {
                get { return courseClass; }
            }

            public T OverrideValue
            {
                get { return overrideValue.Value; }
            }

        }

    }

}
