/*
 * Exports a CSV of control times for the competitors on one course variant. For each control it
 * gives the time of the matching course punch and the time of a later repeat punch at the same
 * code. Opening the view fills the course list for the current event. Changing the course refills
 * the variant list, which is hidden and preselected when the course has exactly one variant.
 * WriteFile validates the view, writes a header and then one line per entry whose result is for
 * the chosen variant, and saves the result through the filename control.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public class ExportControlTimesCSVView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private DropDownList<Course> course;
        /// <summary>
        /// Holds the variants of the selected course; its visibility and value are managed by
        /// RefreshVariants.
        /// </summary>
        private DropDownList<CourseVariant> variant;
        private CsvControl filename;
        
        public ExportControlTimesCSVView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            course = new DropDownList<Course>(this);
            course.Label = "Course";
            course.ChangeDelegate = ChangeCourse;

            variant = new DropDownList<CourseVariant>(this);
            variant.BlankMode = DropDownListBlankMode.AddBlankOption;
            variant.Label = "Variant";

            filename = new CsvControl(this, false, null);
            filename.Label = "Filename";

            Button ok = new Button(this);
            ok.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export Control Times CSV";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            List<DropDownList<Course>.DropDownListData> datas = new List<DropDownList<Course>.DropDownListData>();
            foreach (Course crs in Course.GetCoursesForEvent(DataTableCacheGet.Event))
            {
                datas.Add(new DropDownList<Course>.DropDownListData(crs.Name, crs));
            }
            // When the event has exactly one course it is selected automatically; otherwise a
            // blank option makes the user choose.
            course.BlankMode = datas.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
            course.Data = datas.ToArray();

            RefreshVariants();
        }

        private void ChangeCourse()
        {
            RefreshVariants();
        }

        /// <summary>
        /// With no course selected, the list is empty and hidden, and its value is null. With
        /// exactly one variant, the list is hidden and that variant is selected. With zero or
        /// several variants, the list is visible and its value is cleared.
        /// </summary>
        private void RefreshVariants()
        {
            bool needVariant = false;
            List<DropDownList<CourseVariant>.DropDownListData> datas = new List<DropDownList<CourseVariant>.DropDownListData>();
            CourseVariant only = null;
            if (course.Value != null)
            {
                foreach (CourseVariant variant in course.Value.Variants)
                {
                    datas.Add(new DropDownList<CourseVariant>.DropDownListData(variant.VariantName, variant));
                }
                if (datas.Count == 1)
                {
                    only = datas[0].Data;
                }
                else
                {
                    needVariant = true;
                }
            }

            variant.Data = datas.ToArray();
            variant.Visible = needVariant;
            variant.Value = only;
        }

        public void WriteFile()
        {
            // Stops before any file work when validation of the view's controls fails.
            if (!ValidateView())
            {
                return;
            }

            try
            {
                CourseControl[] crsControls = variant.Value.Controls;

                // Layout: column 0 holds the bib number, column 1 stays empty, column 2 the name,
                // column 3 the class, and control i uses columns 4+2i (Min) and 5+2i (Max). For
                // example, 3 controls give 4 + 3×2 = 10 columns.
                CSV csv = new CSV(4 + (crsControls.Length * 2));
                string[] headTemplate = csv.CreateLineTemplate();
                headTemplate[0] = EntryEvent.BibNumberTypeLabel(DataTableCacheGet.Event, false);
                headTemplate[2] = "Name";
                headTemplate[3] = "Class";
                for (int i = 0; i < crsControls.Length; i++)
                {
                    headTemplate[4 + (i * 2)] = crsControls[i].ControlMaster.PublishedCode + " Min";
                    headTemplate[5 + (i * 2)] = crsControls[i].ControlMaster.PublishedCode + " Max";
                }
                csv.AddLine(headTemplate);

                foreach (EntryEvent entryEvent in EntryEvent.GetEntriesByCourse(course.Value))
                {
                    if (entryEvent.GotResultData && entryEvent.Result.VariantName == variant.Value.VariantName)
                    {
                        string[] line = csv.CreateLineTemplate();
                        // The bib cell is filled only when bib numbers apply to the event;
                        // otherwise it keeps the template's value.
                        if (entryEvent.Event.BibNumberApplies(false))
                        {
                            line[0] = entryEvent.BibNumberForDisplay(false).Number;
                        }
                        line[2] = entryEvent.Entry.NameForDisplay;
                        line[3] = entryEvent.Class.Name;
                        for (int i = 0; i < crsControls.Length; i++)
                        {
                            // Scans the splits in order. A split whose course control number
                            // equals this control's number sets pmin; a later match overwrites it.
                            // After that, the scan stops at the next split with both a course
                            // control number and a punch status. Until then, any split with the
                            // same published code updates pmax. Example: code 31 as control 1 at
                            // 10:00, an extra 31 at 10:02, then control 2 with a status gives Min
                            // 10:00 and Max 10:02.
                            TimeSpan? pmin = null, pmax = null;
                            bool passedRequired = false;
                            foreach (StoredSplit split in entryEvent.Result.Splits)
                            {
                                if (split.CourseControlNumber != null && split.CourseControlNumber == crsControls[i].Number)
                                {
                                    pmin = split.TimeOfDay;
                                    passedRequired = true;
                                }
                                else if (passedRequired && split.CourseControlNumber != null && split.PunchStatus != null)
                                {
                                    break;
                                }
                                else if (passedRequired && !string.IsNullOrEmpty(split.PublishedCode) && split.PublishedCode == crsControls[i].ControlMaster.PublishedCode)
                                {
                                    pmax = split.TimeOfDay;
                                }
                            }
                            if (pmin != null)
                            {
                                // A control with no matching punch leaves its Min and Max cells as
                                // they were in the template.
                                line[4 + (i * 2)] = entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, pmin, true);
                            }
                            if (pmax != null)
                            {
                                line[5 + (i * 2)] = entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, pmax, true);
                            }
                        }
                        csv.AddLine(line);
                    }
                }

                // The file is saved only after every line is built. Any exception is logged, and
                // in that case the success message is skipped.
                filename.Save(csv);

                Application.ShowMessage("Exported times.");
            }
            catch (Exception ex)
            {
                Application.LogException(ex);
            }
        }
    }
}
