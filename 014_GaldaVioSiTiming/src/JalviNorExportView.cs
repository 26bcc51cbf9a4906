/*
 * Builds an .xlsx workbook of per-course results for a multi-day event. Each simple linear course
 * gets a block with a bold course name, a row of control descriptions, a header row and one row
 * per competitor: placing, race number, name, membership UID, class, start and finish times of
 * day, total time and split totals under each control. The view is hidden unless the combined
 * event carries the multi-day results flag. WriteFile validates, asks for confirmation, then does
 * the whole export in a background process, shows a message on success and hands exceptions to the
 * application's logger. The nested Columns class fixes the column layout, and FemaleResult ranks
 * female finishers through the shared top-N result helper.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using System.Drawing;
using GaldaVio.SiTimingBase;
using System.Windows.Forms;
using GaldaVio.WinBase;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Linq;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public class JalviNorExportView : View<SiTiming>, IWriteFileView
    {
        /// <summary>
        /// Path of the workbook to write, read inside the background export delegate.
        /// </summary>
        private TextBoxBrowseFile filename;

        public JalviNorExportView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }
        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, false);
            filename.Label = "Filename";
            // Restricts the chosen file to the .xlsx format that ExcelPackage writes.
            filename.SetFileExtension(".xlsx");

            Button button = new Button(this);
            // Binds the button to the write-file action, which this view serves through its
            // WriteFile method.
            button.SetAction(WinAction.WriteFile);
        }
        public override string GetName()
        {
            return "JalviNor Export";
        }
        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();

            // Starts from the base result, so base conditions still hide the view, and adds the
            // requirement that the combined event is flagged for multi-day results.
            if (!DataTableCacheGet<CombinedEvent>().GetSpecialResultsFormat(SpecialResultsFormats.IsMultiDayResults))
            {
                canShowView = false;
            }

            return canShowView;
        }
        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            // Runs after the base open on every open, including a return from a child view.
            ClearView();
        }
        /// <summary>
        /// Column layout for the sheet: the constructor adds each column to the inherited columns
        /// collection in a fixed order, with the nine single columns first and a repeating block
        /// for the controls last.
        /// </summary>
        private class Columns : ExcelColumnsBase
        {
            public Column FemalePlacing { get; private set; }
            public Column Position { get; private set; }
            public Column RaceNo { get; private set; }
            public Column Name { get; private set; }
            public Column MembershipNumber { get; private set; }
            public Column Category { get; private set; }
            public Column Start { get; private set; }
            public Column Finish { get; private set; }
            public Column Time { get; private set; }
            public RepeatingColumn Controls { get; private set; }
            public Columns(int maxControls)
            {
                FemalePlacing = new Column(columns);
                Position = new Column(columns);
                RaceNo = new Column(columns);
                Name = new Column(columns);
                MembershipNumber = new Column(columns);
                Category = new Column(columns);
                Start = new Column(columns);
                Finish = new Column(columns);
                Time = new Column(columns);
                // The repeating block is sized to the longest course, so every control index of
                // any course has its own column; shorter courses leave the trailing control
                // columns empty.
                Controls = new RepeatingColumn(columns, maxControls);
            }
        }
        public void WriteFile()
        {
            // Nothing is asked or written if the view's inputs fail validation.
            if (ValidateView())
            {
                // The export runs only through the confirmation callback, so declining the
                // question writes no file.
                Application.ShowQuestion("Export " + GetName() + "?", delegate()
                {
                    Application.BackgroundProcess("Exporting",
                        delegate()
                        {
                            Event theEvent = DataTableCacheGet<Event>();

                            MembershipType membershipType = null;

                            // Takes the first membership type with the EMIT value; if the event
                            // has none, membershipType stays null and every UID cell is left
                            // empty.
                            foreach (MembershipType mt in theEvent.CombinedEvent.MembershipTypes)
                            {
                                if (mt.MembershipTypeValue == MembershipType.MembershipTypeEnum.EMIT)
                                {
                                    membershipType = mt;
                                    break;
                                }
                            }

                            Course[] allCourses = Course.GetCoursesForEvent(theEvent);

                            Dictionary<Course, CourseControl[]> courses = new Dictionary<Course, CourseControl[]>();

                            int maxControls = 0;

                            foreach (Course course in allCourses)
                            {
                                // Only simple linear courses are exported, because only their
                                // single variation can be mapped onto one fixed row of control
                                // columns; other courses are left out of the workbook entirely.
                                if (course.SimpleLinear)
                                {
                                    List<CourseControl> ccs = new List<CourseControl>();

                                    foreach (CourseControl cc in course.OnlyVariation)
                                    {
                                        // Keeps only control numbers 1 to 999, because 0 and 1000
                                        // stand for start and finish in the split handling below.
                                        // Example: a variation numbered 0, 31, 45, 1000 yields the
                                        // heading controls 31 and 45.
                                        if (cc.Number > 0 && cc.Number < 1000)
                                        {
                                            ccs.Add(cc);
                                        }
                                    }

                                    courses.Add(course, ccs.ToArray());

                                    // Tracks the widest course; courses with 12 and 18 numbered
                                    // controls give 18 control columns.
                                    maxControls = Math.Max(maxControls, ccs.Count);
                                }
                            }

                            Columns c = new Columns(maxControls);

                            // The using block disposes the package once Save has written the file.
                            using (ExcelPackage excelFile = ExcelHelper.CreateExcelFile(filename.Value))
                            {
                                ExcelWorksheet sheet = excelFile.Workbook.Worksheets.Add("Sheet1");

                                sheet.Cells.Style.Font.Name = "Arial";
                                sheet.Cells.Style.Font.Size = 10;

                                sheet.DefaultColWidth = 8.44;

                                sheet.Column(c.FemalePlacing.Number).Width = 5.44;

                                sheet.Column(c.Name.Number).Width = 27.44;

                                // Two increments before each course leave two blank rows, so the
                                // first course name lands on row 3, its descriptions on row 5, its
                                // headers on row 6 and its first result on row 7.
                                int row = 1;

                                foreach (Course course in courses.Keys)
                                {
                                    row++;
                                    row++;

                                    sheet.Cells[row, c.Name.Number].Value = course.Name;
                                    sheet.Cells[row, c.Name.Number].Style.Font.Bold = true;

                                    // One blank row between the course name and the control
                                    // descriptions.
                                    row++;

                                    row++;

                                    for (int ccCounter = 0; ccCounter < courses[course].Length; ccCounter++)
                                    {
                                        // Control descriptions sit one row above the header row,
                                        // aligned with the columns that later hold each control's
                                        // split totals.
                                        sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Value = courses[course][ccCounter].ControlMaster.ShortDescription;
                                        sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    }

                                    row++;

                                    sheet.Cells[row, c.Position.Number].Value = "Pl";
                                    sheet.Cells[row, c.Position.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    // Header cells get bold text with a thin red bottom border
                                    // through ApplyCourseHeadersStyle.
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Position.Number]);

                                    sheet.Cells[row, c.RaceNo.Number].Value = "No";
                                    sheet.Cells[row, c.RaceNo.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.RaceNo.Number]);

                                    sheet.Cells[row, c.Name.Number].Value = "Name";
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Name.Number]);

                                    sheet.Cells[row, c.MembershipNumber.Number].Value = "UID";
                                    sheet.Cells[row, c.MembershipNumber.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.MembershipNumber.Number]);

                                    sheet.Cells[row, c.Category.Number].Value = "Class";
                                    sheet.Cells[row, c.Category.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Category.Number]);

                                    sheet.Cells[row, c.Start.Number].Value = "Start";
                                    sheet.Cells[row, c.Start.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Start.Number]);

                                    sheet.Cells[row, c.Finish.Number].Value = "Finish";
                                    sheet.Cells[row, c.Finish.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Finish.Number]);

                                    sheet.Cells[row, c.Time.Number].Value = "Time";
                                    sheet.Cells[row, c.Time.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    ApplyCourseHeadersStyle(sheet.Cells[row, c.Time.Number]);

                                    for (int ccCounter = 0; ccCounter < courses[course].Length; ccCounter++)
                                    {
                                        // The header cell of each control column shows the
                                        // control's published code.
                                        sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Value = courses[course][ccCounter].ControlMaster.PublishedCode;
                                        sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        ApplyCourseHeadersStyle(sheet.Cells[row, c.Controls.Columns[ccCounter].Number]);
                                    }

                                    row++;

                                    // Fetches this course's results restricted to competitive
                                    // entries; the course argument is the only other filter set.
                                    EntryEvent[] results = EntryEvent.GetResults(course, null, null, null, false, false, false, null, false, false, null, null, false, false, false, null, null, CompetitiveFlags.Competitive, null);

                                    // Maps each of the top three female finishers to her female
                                    // Position; every other entry is absent from the dictionary.
                                    Dictionary<EntryEvent, Position> femalePositions = FemaleResult.GetFemaleResults(results, 3);

                                    foreach (EntryEvent result in results)
                                    {
                                        // ContainsKey is needed because most results have no
                                        // female entry; a placed finisher shows as, for example,
                                        // "2F".
                                        if (femalePositions.ContainsKey(result) && femalePositions[result].GotResult)
                                        {
                                            sheet.Cells[row, c.FemalePlacing.Number].Value = femalePositions[result].PositionOrdinal + "F";
                                            sheet.Cells[row, c.FemalePlacing.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                                        }

                                        // Placing is written only for competitive events and
                                        // entries with a result; a manual disqualification shows
                                        // "mk", which the footnote explains, and any other
                                        // non-finisher leaves the cell blank.
                                        if (!theEvent.CombinedEvent.NonCompetitiveEvent && result.Position != null && result.Position.GotResult)
                                        {
                                            sheet.Cells[row, c.Position.Number].Value = result.Position.PositionOrdinal;
                                        }
                                        else if (result.DisqManual)
                                        {
                                            sheet.Cells[row, c.Position.Number].Value = "mk";
                                        }

                                        if (result.Entry.RaceNumber != null)
                                        {
                                            sheet.Cells[row, c.RaceNo.Number].Value = result.Entry.RaceNumber.Value;
                                        }

                                        sheet.Cells[row, c.Name.Number].Value = result.Entry.Name;

                                        // The UID comes from the first competitor of the entry
                                        // only, and needs an EMIT membership type to exist.
                                        if (membershipType != null && result.Entry.Competitors.Length > 0)
                                        {
                                            string uid = result.Entry.Competitors[0].GetMembershipNumber(membershipType);

                                            long uidLong;

                                            // Numeric IDs are stored as numbers so Excel does not
                                            // treat them as text; "123456" becomes 123456, while a
                                            // value with letters stays a string.
                                            if (long.TryParse(uid, out uidLong))
                                            {
                                                sheet.Cells[row, c.MembershipNumber.Number].Value = uidLong;
                                            }
                                            else
                                            {
                                                sheet.Cells[row, c.MembershipNumber.Number].Value = uid;
                                            }

                                            sheet.Cells[row, c.MembershipNumber.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        }

                                        // The class column is filled only when the event defines a
                                        // category type.
                                        if (theEvent.CombinedEvent.CategoryType != null)
                                        {
                                            sheet.Cells[row, c.Category.Number].Value = result.Entry.Category;
                                            sheet.Cells[row, c.Category.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        }

                                        if (result.Result.TotalTime != null)
                                        {
                                            sheet.Cells[row, c.Time.Number].Value = result.Result.TotalTime.Value;
                                            // The HH:MM:SS format makes Excel show the stored time
                                            // as a clock value.
                                            sheet.Cells[row, c.Time.Number].Style.Numberformat.Format = "HH:MM:SS";
                                        }

                                        // Split routing by control number: 0 fills the start
                                        // column, 1000 the finish column, and any other number
                                        // goes to the matching control column of this course.
                                        foreach (StoredSplit split in result.Result.Splits)
                                        {
                                            StoredSplit storedSplit = split;

                                            if (storedSplit.CourseControlNumber != null)
                                            {
                                                // Start and finish use the split's time of day,
                                                // while controls use its running total.
                                                if (storedSplit.CourseControlNumber.Value == 0)
                                                {
                                                    if (storedSplit.TimeOfDay != null)
                                                    {
                                                        sheet.Cells[row, c.Start.Number].Value = storedSplit.TimeOfDay.Value;
                                                        sheet.Cells[row, c.Start.Number].Style.Numberformat.Format = "HH:MM:SS";
                                                        sheet.Cells[row, c.Start.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                                    }
                                                }
                                                else if (storedSplit.CourseControlNumber.Value == 1000)
                                                {
                                                    if (storedSplit.TimeOfDay != null)
                                                    {
                                                        sheet.Cells[row, c.Finish.Number].Value = storedSplit.TimeOfDay.Value;
                                                        sheet.Cells[row, c.Finish.Number].Style.Numberformat.Format = "HH:MM:SS";
                                                        sheet.Cells[row, c.Finish.Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                                    }
                                                }
                                                else if (storedSplit.Total != null)
                                                {
                                                    // Linear search over the course's filtered controls;
                                                    // a split whose number is not among them is dropped.
                                                    // Example: with controls 31 and 45, a split at 45
                                                    // fills the second control column.
                                                    for (int ccCounter = 0; ccCounter < courses[course].Length; ccCounter++)
                                                    {
                                                        if (courses[course][ccCounter].Number == storedSplit.CourseControlNumber.Value)
                                                        {
                                                            sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Value = storedSplit.Total.Value;
                                                            sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Style.Numberformat.Format = "HH:MM:SS";
                                                            sheet.Cells[row, c.Controls.Columns[ccCounter].Number].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                                            // Stops at the first matching control, so each split
                                                            // fills at most one cell.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Each result takes exactly one row.
                                        row++;
                                    }
                                }

                                // Leaves one blank row after the last course before the footnote
                                // explaining the "mk" marker.
                                row++;
                                sheet.Cells[row, c.Name.Number].Value = "mk = mandatory kit";
                                
                                row++;

                                // Writes the package to the path it was created with; no file
                                // appears if an exception is thrown before this.
                                excelFile.Save();
                            }
                        },
                        delegate()
                        {
                            // Runs only after the export delegate finishes; failures go to
                            // LogException instead.
                            Application.ShowMessage("File created.");
                        },
                        Application.LogException);
                    });
            }
        }

        /// <summary>
        /// Bold text with a thin red bottom border, applied to every header cell of each course
        /// block.
        /// </summary>
        private void ApplyCourseHeadersStyle(ExcelRangeBase cells)
        {
            cells.Style.Font.Bold = true;
            cells.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            cells.Style.Border.Bottom.Color.SetColor(Color.Red);
        }

        /// <summary>
        /// Adapter that lets the shared top-N result helper rank female finishers: it wraps an
        /// EntryEvent, the helper stores each assigned female Position through SetPosition, and
        /// GetFemaleResults reads it back. Only placed competitive entries are wrapped, so
        /// AreNonCompetitive and NoResult always answer false.
        /// </summary>
        private class FemaleResult : IResultWithTopN<FemaleResult.FemaleResultOptions>
        {
            private EntryEvent result;
            private Position position;

            public static Dictionary<EntryEvent, Position> GetFemaleResults(EntryEvent[] results, int topN)
            {
                List<FemaleResult> femaleResults = new List<FemaleResult>();

                foreach (EntryEvent result in results)
                {
                    // Only entries with a real overall position are candidates, which keeps
                    // Compare from reading a null Position.
                    if (!result.Event.CombinedEvent.NonCompetitiveEvent
                        && result.Position != null
                        && result.Position.GotResult)
                    {
                        GenderDateOfBirth[] genderDOBs = result.Entry.CompetitorGenderDOBs;

                        // Gender is taken from the first competitor only; an entry with no gender
                        // data is skipped.
                        if (genderDOBs.Length > 0)
                        {
                            if (genderDOBs[0].Gender != null && genderDOBs[0].Gender.Value == Gender.Female)
                            {
                                femaleResults.Add(new FemaleResult(result));
                            }
                        }
                    }
                }

                FemaleResult[] resultArray = femaleResults.ToArray();

                ResultHelperWithTopN<FemaleResult, FemaleResult.FemaleResultOptions> helper = new ResultHelperWithTopN<FemaleResult, FemaleResult.FemaleResultOptions>(Compare, new FemaleResult.FemaleResultOptions());

                // Sorting uses Compare, so the female ranking follows the overall placing order
                // before the helper assigns female positions.
                helper.SortAndSetPositions(resultArray);

                Dictionary<EntryEvent, Position> positions = new Dictionary<EntryEvent, Position>();

                // ReturnTopN limits the output to topN, which the export passes as 3.
                foreach (FemaleResult result in helper.ReturnTopN(resultArray, topN))
                {
                    positions.Add(result.result, result.position);
                }

                return positions;
            }

            private static int Compare(FemaleResult x, FemaleResult y, FemaleResultOptions options)
            {
                // Orders by overall position ordinal; entries tied overall compare equal.
                return x.result.Position.PositionOrdinal.CompareTo(y.result.Position.PositionOrdinal);
            }
            public FemaleResult(EntryEvent result)
            {
                this.result = result;
            }
            /// <summary>
            /// Stores the female position the helper assigns; the options argument is not used.
            /// </summary>
            public void SetPosition(Position position, FemaleResultOptions resultsOptions)
            {
                this.position = position;
            }

            public Position GetPosition(FemaleResultOptions resultsOptions)
            {
                return position;
            }

            public bool AreNonCompetitive(FemaleResultOptions resultsOptions)
            {
                return false;
            }

            public bool NoResult(FemaleResultOptions resultsOptions)
            {
                return false;
            }

            /// <summary>
            /// Empty options type, needed only to satisfy the helper's generic parameters.
            /// </summary>
            public class FemaleResultOptions : IResultsOptions
            {
            }
        }
    }
}
