/*
 * Prints a sheet describing every course of the current event, one group per course titled with
 * the course's name. The print job adds a Courses title to the inherited titles and builds a group
 * for each course returned for the event. Each group has one column, and Rows assembles its plain
 * text lines from the course's distance, climb, control count, result method, start, classes,
 * penalties, awards and control sequences. Only courses with a single variant supply the finish
 * control, whose time limit and penalties are printed.
 */
using GaldaVio.Base;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;

namespace GaldaVio.SiTiming
{
    public class PrintCoursesView : PrintViewBase<SiTiming, SiTimingDatabase, 
        DataTableCacheGetEvent>
    {
        public PrintCoursesView(SiTiming application, View parentView)
            : base(application, parentView, "Courses")
        { }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            // The event is read from the cache when the job is created.
            return new PrintCourses(Application, printJobParameters, DataTableCacheGet.Event);
        }

        private class PrintCourses : SiTimingPrintJobEvent
        {
            public PrintCourses(Application application, PrintJobParameters printJobParameters, 
                Event eventObj)
                : base(application, printJobParameters, eventObj)
            { }

            protected override string[] Titles
            {
                get
                {
                    List<string> titles = new List<string>(base.Titles);
                    titles.Add("Courses");
                    return titles.ToArray();
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    List<CourseGroup> groups = new List<CourseGroup>();
                    // Groups follow the order GetCoursesForEvent returns them in.
                    foreach (Course course in Course.GetCoursesForEvent(eventObj))
                        groups.Add(new CourseGroup(this, course));
                    return groups.ToArray();
                }
            }

            private class CourseGroup : StandardFormatGroup<PrintCourses>
            {
                private Course course;

                public CourseGroup(PrintCourses printJob, Course course)
                    : base(printJob, course.Name)
                {
                    this.course = course;
                    // One column only. The reference is not kept because each row returns its
                    // whole line whatever column number is asked for.
                    new Column(columns);
                }

                protected override bool ColumnApplies(int columnNo)
                {
                    // With a single column there is nothing to hide or label, so every column
                    // applies and every title is empty.
                    return true;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    return string.Empty;
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    return Alignment.Left;
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<CourseGroupRow> rows = new List<CourseGroupRow>();
                        // Distance and climb lines appear only when set, so a course with neither
                        // starts with its control count or its result method.
                        if (course.Distance != null)
                            rows.Add(new CourseGroupRow(this, MeasurementsHelper.MeasurementToString(course.Distance)));
                        if (course.Climb != null)
                            rows.Add(new CourseGroupRow(this, MeasurementsHelper.MeasurementToString(course.Climb)));
                        CourseControl finishControl = null;
                        // The control count and the finish control are taken only when the course
                        // has exactly one variant. With several variants finishControl stays null,
                        // so neither the time-limit suffix nor the penalties are printed.
                        if (course.Variants.Length == 1)
                        {
                            rows.Add(new CourseGroupRow(this, 
                                course.FirstVariant.CountControlsBetweenStartAndFinish.ToString() + " controls"));
                            finishControl = course.FirstVariant.FinishControl;
                        }
                        // Always printed. For example, a legend L on a course with an elapsed time
                        // limit becomes L, a space, and then the limit formatted by the combined
                        // event inside parentheses.
                        string resultMethod = course.ResultMethodExtraOptions.Legend;
                        if (finishControl != null && finishControl.TimeLimitConfig != null)
                        {
                            resultMethod += " (";
                            // A time-of-day limit is formatted by the event itself, while an
                            // elapsed limit is formatted through the combined event.
                            if (finishControl.TimeLimitConfig.TimeLimitIsTimeOfDay)
                                resultMethod += PrintJob.eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, 
                                    finishControl.TimeLimitConfig.TimeLimit, false);
                            else
                                resultMethod += PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(
                                    TimeFormatType.Display, finishControl.TimeLimitConfig.TimeLimit);
                            resultMethod += ")";
                        }
                        rows.Add(new CourseGroupRow(this, resultMethod));
                        // The start line is added only when a common start control exists and has
                        // a description; for example, description D prints as "D Start".
                        ControlMaster startControl = course.CommonStartControlAllVariants;
                        if (startControl != null && !string.IsNullOrEmpty(startControl.Description))
                            rows.Add(new CourseGroupRow(this, startControl.Description + " Start"));
                        Class[] classes = Class.GetClassesForCourse(course);
                        // Class names are listed only when at least one true class exists. They
                        // are joined by "; " on one line under a Classes: heading.
                        if (Class.AreAnyTrueClasses(classes))
                        {
                            rows.Add(new CourseGroupRow(this, "Classes:"));
                            List<string> classNames = new List<string>();
                            foreach (Class classObj in classes)
                                classNames.Add(classObj.Name);
                            rows.Add(new CourseGroupRow(this, string.Join("; ", classNames.ToArray())));
                        }
                        if (finishControl != null && finishControl.TimeLimitConfig != null)
                        {
                            CourseControlConfig.CourseControlScorePenalty[] penalties = 
                                finishControl.TimeLimitConfig.CourseControlScorePenalty;
                            // Null and empty penalty arrays both skip the heading, so the heading
                            // never prints without entries beneath it.
                            if (penalties != null && penalties.Length > 0)
                            {
                                rows.Add(new CourseGroupRow(this, "Penalties:"));
                                foreach (CourseControlConfig.CourseControlScorePenalty penalty in penalties)
                                    rows.Add(new CourseGroupRow(this, 
                                        CourseControl.PenaltyDescription(PrintJob.eventObj, penalty)));
                            }
                        }
                        AwardLevel[] awardLevels = AwardLevel.GetAwardLevelsForCourse(course);
                        if (awardLevels.Length > 0)
                        {
                            rows.Add(new CourseGroupRow(this, "Awards:"));
                            // Each award line joins the level's record text, its time formatted as
                            // elapsed by the combined event, and its standard, separated by five
                            // spaces.
                            foreach (AwardLevel awardLevel in awardLevels)
                                rows.Add(new CourseGroupRow(this, awardLevel.RecordRepresentation + "     " 
                                    + PrintJob.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, 
                                    awardLevel.Time) + "     " + awardLevel.Standard));
                        }
                        // Each variant prints a heading and then its control legends joined by " -
                        // ". The heading is the variant name when there are several variants, and
                        // Controls: when there is only one.
                        foreach (CourseVariant variant in course.Variants)
                        {
                            List<string> legends = new List<string>();
                            foreach (CourseControl control in variant.Controls)
                                legends.Add(control.Legend);
                            if (course.Variants.Length > 1)
                                rows.Add(new CourseGroupRow(this, variant.VariantName));
                            else
                                rows.Add(new CourseGroupRow(this, "Controls:"));
                            rows.Add(new CourseGroupRow(this, string.Join(" - ", legends.ToArray())));
                        }
                        return rows.ToArray();
                    }
                }

                private class CourseGroupRow : GroupRow<CourseGroup>
                {
                    private string line;

                    public CourseGroupRow(CourseGroup group, string line)
                        : base(group)
                    {
                        this.line = line;
                    }

                    /// <summary>
                    /// The column number is ignored, which matches the single column the group
                    /// creates.
                    /// </summary>
                    public override string ColumnValue(int colNo)
                    {
                        return line;
                    }
                }
            }
        }
    }
}
