/*
 * Shows a read mass start time and lets the user pick which mass-start courses receive it, then
 * writes that time into each selected course variant's start control and recalculates those
 * courses. Callers first pass the time to ShowMassStartTime, which stores it, refreshes the course
 * list and sets visibility. ValidateCoursesSelected flags an empty selection. Save writes inside
 * one transaction, then recalculates and calls afterSave. The stored massStartTime decides what
 * the list holds, what is shown and whether Save writes anything.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using System.Linq;
using System.Collections.Generic;
using static GaldaVio.Data.Database;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
    public class MassStartTimeReadControl
    {
        View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;

        TextBoxText massStartTimeBox;
        CheckBoxList<Course> massStartTimeCourses;

        PunchDateTime massStartTime;

        public MassStartTimeReadControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view)
        {
            this.view = view;

            massStartTimeBox = new TextBoxText(view);
            massStartTimeBox.Label = "Mass Start Time";
            massStartTimeBox.Enabled = false;
            massStartTimeBox.Required = false;

            massStartTimeCourses = new CheckBoxList<Course>(view, CheckBoxListStyle.Vertical);
            massStartTimeCourses.Label = "Courses to Apply";
            massStartTimeCourses.GetData = GetCourseData;
        }

        /// <summary>
        /// Lists only the current event's courses whose start includes Mass precedence, each
        /// unchecked. With no time set it returns an empty array, which keeps the list hidden.
        /// </summary>
        CheckBoxList<Course>.CheckBoxListData[] GetCourseData()
        {
            List<CheckBoxList<Course>.CheckBoxListData> data = new List<CheckBoxList<Course>.CheckBoxListData>();

            if (massStartTime != null)
            {
                foreach (Course course in Course.GetCoursesForEvent(view.DataTableCacheGet.Event))
                {
                    if (course.StartContainsPrecedence(TimePrecedence.Mass))
                    {
                        data.Add(new CheckBoxList<Course>.CheckBoxListData(course.Name, course, false));
                    }
                }
            }

            return data.ToArray();
        }

        public void ShowMassStartTime(PunchDateTime massStartTime)
        {
            this.massStartTime = massStartTime;

            // The refresh must come before the visibility check below, which reads Data.Length
            // built from the new time.
            massStartTimeCourses.RefreshData();

            massStartTimeBox.Visible = this.massStartTime != null;
            massStartTimeBox.Value = this.massStartTime != null ? this.massStartTime.ToString() : string.Empty;

            massStartTimeCourses.Visible = this.massStartTime != null && massStartTimeCourses.Data.Length > 0;
        }

        public bool ValidateCoursesSelected
        {
            get
            {
                bool isValid = true;

                // An empty selection fails and puts the error text on the list.
                if (massStartTimeCourses.Value.Length == 0)
                {
                    massStartTimeCourses.ValidationError = "Please select a value.";
                    isValid = false;
                }

                return isValid;
            }
        }

        public void Save(AfterSaveDelegate afterSave, TransactionFailDelegate failDelegate)
        {
            // With no time or no chosen course nothing is written, but afterSave still runs so the
            // caller carries on.
            if (massStartTime == null || massStartTimeCourses.Value.Length == 0)
            {
                afterSave();
                return;
            }

            view.RunTransaction(delegate (DataTransaction transaction)
            {
                // The punch time is resolved once against the event into a TimeSpan, and every
                // selected course gets that same value.
                TimeSpan massStartTimeLoc = PunchDataHelper.ResolvedPunchTimeSpanBasic(massStartTime, view.DataTableCacheGet.Event);

                foreach (Course course in massStartTimeCourses.Value)
                {
                    foreach (CourseVariant variant in course.Variants)
                    {
                        CourseControl startControl = variant.StartControl;

                        // Variants without a start control are skipped.
                        if (startControl != null)
                        {
                            foreach (CourseControlConfig.CourseControlTimePrecedence precedence in startControl.TimePrecedence)
                            {
                                // Only the first Mass entry of each start control is updated and
                                // saved, because break ends the loop.
                                if (precedence.Source == TimePrecedence.Mass)
                                {
                                    precedence.MassStartTime = massStartTimeLoc;

                                    startControl.Save(transaction, false, false);

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            , delegate ()
            {
                // Runs after the transaction, so each selected course is recalculated with the
                // saved time before afterSave.
                foreach (Course course in massStartTimeCourses.Value)
                {
                    course.Recalc(failDelegate);
                }

                afterSave();
            }, failDelegate);
        }

        public delegate void AfterSaveDelegate();
    }
}
