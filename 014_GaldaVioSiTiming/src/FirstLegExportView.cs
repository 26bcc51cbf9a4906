/*
 * Writes a CSV of first-leg times for every course of the current event. For each course, the
 * control lists of its variants yield a set of distinct legs, each running from the first control
 * numbered 0 to the control right after it. The entries on the course that have a result are
 * passed with each leg to LegTimeHelper.GetLegTimes, and each leg time returned becomes one CSV
 * row. CourseAllowed rejects courses whose start holds only manual precedence, and the button
 * bound to WinAction.WriteFile pairs with WriteFile, which builds and saves the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using View = GaldaVio.WinBase.View;
using Button = GaldaVio.WinBase.Button;


namespace GaldaVio.SiTiming
{
    public class FirstLegExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView
    {

        /// <summary>
        /// Created in DelayedBuild, so it is null until the view has been built; WriteFile saves
        /// through it.
        /// </summary>
        private CsvControl filename;

        public FirstLegExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }
        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false, null);
            this.filename.Label = "Filename";

            // The button only carries the WriteFile action; the export itself runs in WriteFile.
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }


        public override string GetName()
        {
            return "First Leg Times Export";
        }
        /// <summary>
        /// Returns false only when the course start contains Manual precedence and nothing else;
        /// any other mix keeps the course.
        /// </summary>
        public bool CourseAllowed(Course course)
        {
            return !course.StartOnlyContainsPrecedence(TimePrecedence.Manual);
        }

        public void WriteFile()
        {
            // Validation gates the whole export; when it fails nothing is built or saved.
            if (this.ValidateView())
            {
                try
                {
                    Event eventObj = this.DataTableCacheGet.Event;

                    // Ten fixed columns. The club and category titles stay at the template value
                    // when the event has no such type, and the same conditions gate the data cells
                    // below so every row keeps the layout.
                    CSV csv = new CSV(10);
                    string[] columns = csv.CreateLineTemplate();
                    columns[0] = "Pos";
                    columns[1] = EntryEvent.BibNumberTypeLabel(eventObj, false);
                    columns[2] = "Name";
                    if (eventObj.CombinedEvent.ClubType != null)
                    {
                        columns[3] = eventObj.CombinedEvent.ClubType.Label;
                    }
                    columns[4] = "Country";
                    if (eventObj.CombinedEvent.CategoryType != null)
                    {
                        columns[5] = eventObj.CombinedEvent.CategoryType.Label;
                    }
                    columns[6] = "CourseClass";
                    columns[7] = "Time";
                    columns[8] = "From";
                    columns[9] = "To";
                    csv.Titles = columns;

                    Course[] courses = Course.GetCoursesForEvent(eventObj);

                    foreach (Course course in courses)
                    {
                        // Distinct legs of this course, collected across all variants; Contains
                        // relies on Leg equality, so a leg shared by two variants is listed once.
                        List<LegTimeHelper.Leg> legs = new List<LegTimeHelper.Leg>();
                        foreach (CourseVariant cv in course.Variants)
                        {
                            CourseControl prevCont = null;
                            // Each variant adds at most one leg: controls are passed over until
                            // one with Number 0 is seen, and the control after it closes the leg,
                            // after which both branches stop the scan. Example: controls numbered
                            // 0, 1, 2 with codes 100, 31, 32 give the leg 100 to 31.
                            foreach (CourseControl cc in cv.Controls)
                            {
                                if (prevCont != null)
                                {
                                    LegTimeHelper.Leg leg = new LegTimeHelper.Leg(prevCont.ControlMaster.PublishedCode, cc.ControlMaster.PublishedCode);
                                    if (legs.Contains(leg))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        legs.Add(leg);
                                        break;
                                    }
                                }
                                if (cc.Number == 0)
                                {
                                    prevCont = cc;
                                }
                            }
                            // else we stick with the old prevCont
                        }


                        // Entries on the course are reduced to those with a result before any leg
                        // times are computed.
                        EntryEvent[] entryEvs = EntryEvent.GetEntriesByCourse(course);
                        entryEvs = EntryEvent.FilterThoseWithResult(entryEvs, false);

                        foreach (LegTimeHelper.Leg leg in legs)
                        {
                            // Every LegTime returned for the leg becomes one row carrying its
                            // position and leg split.
                            LegTimeHelper.LegTime[] lts = LegTimeHelper.GetLegTimes(leg, entryEvs);
                            foreach (LegTimeHelper.LegTime lt in lts)
                            {
                                string[] line = csv.CreateLineTemplate();
                                line[0] = lt.Position.PositionOrdinal.ToString();
                                // Bib, club, country and category cells are filled only when the
                                // event uses them; otherwise they keep the template value.
                                if (eventObj.BibNumberApplies(false))
                                {
                                    line[1] = lt.EntryEvent.BibNumberForDisplay(false).Number;
                                }
                                line[2] = lt.EntryEvent.Entry.NameForDisplay;
                                if (eventObj.CombinedEvent.ClubType != null)
                                {
                                    line[3] = lt.EntryEvent.Club;
                                }
                                if (eventObj.CombinedEvent.UseCountry)
                                {
                                    line[4] = lt.EntryEvent.Country;
                                }
                                if (eventObj.CombinedEvent.CategoryType != null)
                                {
                                    line[5] = lt.EntryEvent.Entry.Category;
                                }
                                line[6] = lt.EntryEvent.Class.Name;
                                // Time is the leg split, not the race time, formatted with the
                                // event's display format for CSV.
                                line[7] = eventObj.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, lt.Split.Leg);
                                // From and To are each joined with slashes, so a leg whose from
                                // side holds codes 31 and 131 prints as 31/131.
                                line[8] = String.Join("/", leg.PublishedCodeFrom);
                                line[9] = String.Join("/", leg.PublishedCodeTo);

                                csv.AddLine(line);
                            }
                        }
                    }

                    // The file is saved once, after all courses; any exception while building or
                    // saving is logged, and then the success message is not shown.
                    this.filename.Save(csv);
                    this.Application.ShowMessage("CSV created.");
                }
                catch (Exception ex)
                {
                    this.Application.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that gives the course-restriction contract the same event
        /// cache the view itself uses.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get
            {
                return this.DataTableCacheGet;
            }
        }


    }
}
