/*
 * Builds a results CSV with one section per course. Each section has one column per reporting
 * control, showing the split time recorded there. WriteFile hands the filename control a delegate
 * that builds the CSV. The delegate first collects every course that has reporting controls and
 * finds the longest control list, which sizes the CSV. It then writes an event header block, and
 * for each collected course a title, a header row and one row per result. Each optional column is
 * chosen by the same event or course condition for both the header and the rows, so the cells stay
 * aligned.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// An export view that is limited to courses passing CourseAllowed and that writes its output
    /// through the IWriteFileView WriteFile method.
    /// </summary>
    public class ExportPublishingCSVView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView {
        private CsvControl filename;

        public ExportPublishingCSVView(SiTiming application, View parentView)
            : base(application, parentView, false) {
        }

        protected override void DelayedBuild() {
            this.filename = new GaldaVio.WinBase.CsvControl(this, false);
            this.filename.Label = "Filename";

            Button exportBtn = new Button(this);
            // The button is not kept in a field; its WinAction.WriteFile action is how the user
            // starts an export.
            exportBtn.SetAction(WinAction.WriteFile);
        }

        public override string GetName() {
            return "Presentable CSV Results";
        }

        public bool CourseAllowed(Course course) {
            // A course qualifies only if it has at least one splits-reporting control. WriteFile
            // applies the same test when it decides which courses get a section, so the two must
            // stay in step.
            return course.SplitsReportingCourse(null, false).Length > 0;
        }

        public void WriteFile() {
            // GetName is passed as the export's name, and the delegate returns the finished CSV to
            // the filename control.
            this.filename.WriteFile(this.GetName(), delegate {
                Event theEvent = this.DataTableCacheGet.Event;

                // Get all courses and numbers of controls that they use
                Course[] allCourses = Course.GetCoursesForEvent(theEvent);
                // The control list of each included course is computed once here and reused for
                // that course's header columns and for the split lookups in every row.
                Dictionary<Course, CourseControl[]> allCourseControls = new Dictionary<Course, CourseControl[]>();
                // Widest control list over all included courses; for example, courses with 8 and
                // 12 controls give 12.
                int maxCourseControls = 0;
                foreach (Course course in allCourses) {
                    CourseControl[] courseControls = course.SplitsReportingCourse(null, false);
                    if (courseControls.Length > 0) {
                        allCourseControls.Add(course, courseControls);
                        maxCourseControls = Math.Max(maxCourseControls, courseControls.Length);
                    }
                }

                // Header
                CSV CSV = new CSV(maxCourseControls + 13);
                // The CSV width above is the control count plus 13. Thirteen is the most
                // non-control columns a row can have: position, bib, surname, forename, category,
                // club, country, excluded, bonus, penalty, result, status and award level. With 12
                // controls that gives 25.
                CSV.AddPartLine(theEvent.Name);
                CSV.AddPartLine();
                CSV.AddPartLine("GaldaVio Event Timing Solutions - www.eventtiming.example");
                CSV.AddPartLine();
                CSV.AddPartLine();

                // For each course
                bool firstCourse = true;
                foreach (Course course in allCourseControls.Keys) {
                    // Course title
                    if (!firstCourse) {
                        CSV.AddPartLine();
                        CSV.AddPartLine();
                        CSV.AddPartLine();
                    }
                    firstCourse = false;

                    // Get results
                    EntryEvent[] results = EntryEvent.GetResults(course).ReturnValue;

                    // Check there are no calculation failures
                    bool gotCalculationFailures = false;
                    // A result whose elapsed and total times are both set but differ shows that
                    // adjustments were applied, for example 45:00 elapsed against 47:00 total. One
                    // such result adds the four adjustment columns for the whole course.
                    foreach (EntryEvent result in results) {
                        if (result.Result.ElapsedTime != null && result.Result.TotalTime != null && result.Result.ElapsedTime != result.Result.TotalTime) {
                            gotCalculationFailures = true;
                            break;
                        }
                    }

                    // Write headers
                    CSV.AddPartLine(course.Name);
                    // Surname and forename go in separate columns only when an entry holds at most
                    // one competitor and entries are not shown by entry name. Otherwise a single
                    // Name column uses the entry's display name.
                    bool onlyOneCompetitorPerEntry = theEvent.CombinedEvent.MaxNumberCompetitors == 1 && !theEvent.CombinedEvent.NameStyleType.UseEntryNames(1);
                    List<string> headers = new List<string>();
                    // The position column is left out when the event has a non-competitive sort
                    // order. The row loop checks the same condition.
                    if (theEvent.CombinedEvent.NonCompetitiveEventSortOrder == null) {
                        headers.Add("Pos");
                    }
                    if (theEvent.BibNumberApplies(true)) {
                        headers.Add(EntryEvent.BibNumberTypeLabel(theEvent, true));
                    }
                    if (onlyOneCompetitorPerEntry) {
                        headers.Add("Surname");
                        headers.Add("Forename");
                    }
                    else {
                        headers.Add("Name");
                    }
                    if (theEvent.CombinedEvent.CategoryType != null) {
                        headers.Add(theEvent.CombinedEvent.CategoryType.Label);
                    }
                    if (theEvent.CombinedEvent.ClubType != null) {
                        headers.Add(theEvent.CombinedEvent.ClubType.Label);
                    }
                    if (theEvent.CombinedEvent.UseCountry) {
                        headers.Add("Country");
                    }
                    // A control heading is its published number, a space, then its long name, or
                    // just the long name when there is no published number.
                    foreach (CourseControl courseControl in allCourseControls[course]) {
                        string str = "";
                        if (courseControl.PublishedNumber != null) {
                            str = courseControl.PublishedNumber + " ";
                        }
                        str += theEvent.ControlNamingModel.CourseControlNameLong(courseControl);
                        headers.Add(str);
                    }
                    if (gotCalculationFailures) {
                        headers.Add("Excluded");
                        headers.Add("Bonus");
                        headers.Add("Penalty");
                        headers.Add("Result");
                    }
                    headers.Add("Status");
                    if (course.GotAwards) {
                        headers.Add("Award Level");
                    }
                    // The order of these headers must match, column for column, the order in which
                    // each row's cells are added below.
                    CSV.AddPartLine(headers.ToArray());

                    // Write rows
                    foreach (EntryEvent result in results) {
                        List<string> rowData = new List<string>();

                        if (theEvent.CombinedEvent.NonCompetitiveEventSortOrder == null) {
                            if (result.Position != null) {
                                // A null position gives an empty cell, so the following columns
                                // keep their place.
                                rowData.Add(result.Position + "");
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                        }
                        if (theEvent.BibNumberApplies(true)) {
                            rowData.Add(result.BibNumberForDisplay(true).Number);
                        }
                        if (onlyOneCompetitorPerEntry) {
                            // Only the first competitor is read; onlyOneCompetitorPerEntry limits
                            // entries to one competitor here.
                            rowData.Add(result.Entry.Competitors[0].ForenameSurname.Surname);
                            rowData.Add(result.Entry.Competitors[0].ForenameSurname.Forename);
                        }
                        else {
                            rowData.Add(result.Entry.NameForDisplay);
                        }
                        if (theEvent.CombinedEvent.CategoryType != null) {
                            rowData.Add(result.Entry.Category);
                        }
                        if (theEvent.CombinedEvent.ClubType != null) {
                            rowData.Add(result.Club);
                        }
                        if (theEvent.CombinedEvent.UseCountry) {
                            rowData.Add(result.Country);
                        }
                        // For each reporting control, the first split with a matching control
                        // number gives that cell's Total. Splits whose published sequence is "*"
                        // are skipped. If no split matches, for example a missed control, the cell
                        // is left empty.
                        foreach (CourseControl controlToGet in allCourseControls[course]) {
                            TimeSpan? total = null;
                            foreach (StoredSplit split in result.Result.Splits) {
                                if ((split.CourseControlNumber != null) && (split.CourseControlNumber == controlToGet.Number) && split.PublishedSequence != "*") {
                                    total = split.Total;
                                    break;
                                }
                            }
                            if (total != null) {
                                rowData.Add(theEvent.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, total));
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                        }
                        if (gotCalculationFailures) {
                            // An adjustment of zero gives an empty cell rather than a zero time,
                            // so only the results that were adjusted show a value.
                            if (result.Result.TimeToExclude != TimeSpan.Zero) {
                                rowData.Add(theEvent.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.Result.TimeToExclude));
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                            if (result.Result.TotalTimeBonus != TimeSpan.Zero) {
                                rowData.Add(theEvent.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.Result.TotalTimeBonus));
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                            if (result.Result.TotalTimePenalty != TimeSpan.Zero) {
                                rowData.Add(theEvent.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.Result.TotalTimePenalty));
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                            if (result.Result.TotalTime != null) {
                                rowData.Add(theEvent.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, result.Result.TotalTime));
                            }
                            else {
                                rowData.Add(string.Empty);
                            }
                        }
                        // The status cell is empty unless the result is disqualified, in which
                        // case it holds the reason. A disqualified result also gets an empty award
                        // cell, so the row keeps the header's column count.
                        if (!result.Result.Disq) {
                            rowData.Add(string.Empty);
                            if (course.GotAwards) {
                                rowData.Add(AwardLevel.GetAwardLevel(result));
                            }
                        }
                        else {
                            rowData.Add(result.Result.DisqReason);
                            if (course.GotAwards) {
                                rowData.Add(string.Empty);
                            }
                        }

                        CSV.AddPartLine(rowData.ToArray());
                    }
                }

                return CSV;
            });
        }

        /// <summary>
        /// Explicit interface implementation that exposes the view's own DataTableCacheGet to
        /// callers that see the view as an ICourseTypeRestrictedView.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet {
            get {
                return this.DataTableCacheGet;
            }
        }
    }
}
