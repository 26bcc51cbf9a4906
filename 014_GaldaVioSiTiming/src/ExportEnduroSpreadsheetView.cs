/*
 * Exports enduro results for one stage-based course to an .xlsx workbook, optionally adding a
 * membership number column for a chosen membership type. OpenViewShowData fills the course and
 * membership drop-downs from the current event. WriteFile validates the view, then runs DoWork in
 * the background and FollowUp afterwards. DoWork first builds an "Overall" sheet, fetching each
 * class's results once into allResults, then reuses those results for one sheet per stage or total
 * key. Every row starts with the BasicColumns cells filled by FillRiderDetails, followed by
 * time/position pairs written by AddStageResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    public class ExportEnduroSpreadsheetView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView, ICourseTypeRestrictedView {
				/// <summary>
				/// The member order fixes both the header order and each cell's column index, and
				/// stage pairs start right after the last member: with these 11 members, the first
				/// stage pair lands in columns 11 and 12.
				/// </summary>
				private enum BasicColumns {
					Pos,
					PlateNumber,
					Category,
					Surname,
					FirstName,
					Country,
					Team,
					MembershipNumber,
					Time,
					Gap,
					Penalties,
				}
				private DropDownList<MembershipTypeConfig> membershipType;
        private DropDownList<Course> course;
        private TextBoxBrowseFile file;

        public ExportEnduroSpreadsheetView(SiTiming application, View parentView) : base(application, parentView, false) {
        }

        protected override void DelayedBuild() {
            // The blank option makes the membership type optional; if none is chosen, the
            // membership column keeps its generic header and stays empty.
            membershipType = new DropDownList<MembershipTypeConfig>(this) { BlankMode = DropDownListBlankMode.AddBlankOption, Required = false, Label = "Membership Type" };
            course = new DropDownList<Course>(this) { Label = "Course" };
            
            file = new TextBoxBrowseFile(this, false) { Label = "File" };
            // The export is always written as an Excel workbook by CSVPlus.SaveExcelFile, so only
            // that extension is offered.
            file.SetFileExtension(new string[] { ".xlsx" });
            new Button(this).SetAction(WinAction.WriteFile);
        }

        public override string GetName() {
            return "Export Enduro Spreadsheet";
        }

        /// <summary>
        /// Limits this view to courses that use stages, since the export is built around stage time
        /// keys.
        /// </summary>
        public bool CourseAllowed(Course course) {
            return course.UseStages;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            Event event_ = DataTableCacheGet.Event;

            List<DropDownList<MembershipTypeConfig>.DropDownListData> membershipTypeData = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();
            foreach (MembershipTypeConfig mtc in event_.CombinedEvent.MembershipTypes) {
                membershipTypeData.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(mtc.Name, mtc));
            }
            membershipType.Data = membershipTypeData.ToArray();
            // The list is hidden when the event has no membership types, and it is preselected
            // when there is exactly one.
            membershipType.Visible = membershipTypeData.Count > 0;
            if (membershipTypeData.Count == 1) {
                membershipType.Value = membershipTypeData[0].Data;
            }

            List<DropDownList<Course>.DropDownListData> courseData = new List<DropDownList<Course>.DropDownListData>();
            foreach (Course thisCourse in Course.GetCoursesForEvent(event_)) {
                courseData.Add(new DropDownList<Course>.DropDownListData(thisCourse.Name, thisCourse));
            }
            course.Data = courseData.ToArray();
            // The list is hidden only when there is exactly one course, which is then preselected;
            // with zero or several courses the user must choose.
            course.Visible = courseData.Count != 1;
            if (courseData.Count == 1) {
                course.Value = courseData[0].Data;
            }
        }

        /// <summary>
        /// Fills the identity columns of a row, and any column the event does not use stays null.
        /// Name and membership number come only from the first competitor, and only when the entry
        /// has at least one.
        /// </summary>
        private void FillRiderDetails(EntryEvent entryEvent, CSVPlus.Cell[] line) {
            line[(int)BasicColumns.PlateNumber] = new CSVPlus.Cell(entryEvent.BibNumberForDisplay(true).Number);
            line[(int)BasicColumns.Category] = new CSVPlus.Cell(entryEvent.Class.Name);
            if (entryEvent.Entry.CombinedEvent.NameStyleType.UseCompetitorNames && entryEvent.Entry.Competitors.Length > 0) {
                line[(int)BasicColumns.Surname] = new CSVPlus.Cell(entryEvent.Entry.Competitors[0].ForenameSurname.Surname);
                line[(int)BasicColumns.FirstName] = new CSVPlus.Cell(entryEvent.Entry.Competitors[0].ForenameSurname.Forename);
            }
            if (entryEvent.Event.CombinedEvent.UseCountry) {
                line[(int)BasicColumns.Country] = new CSVPlus.Cell(entryEvent.Entry.Country);
            }
            if (entryEvent.Event.CombinedEvent.ClubType != null) {
                line[(int)BasicColumns.Team] = new CSVPlus.Cell(entryEvent.Entry.Club);
            }
            if (membershipType.Value != null && entryEvent.Entry.Competitors.Length > 0) {
                line[(int)BasicColumns.MembershipNumber] = new CSVPlus.Cell(entryEvent.Entry.Competitors[0].GetMembershipNumber(membershipType.Value));
            }
        }

        /// <summary>
        /// Writes the time for key i at column offset+2i and its position at offset+2i+1; for
        /// example, with 11 basic columns, key 2 goes to columns 15 and 16. The row must have room
        /// for every pair, which holds because each sheet's header adds exactly two cells per key
        /// passed here.
        /// </summary>
        private void AddStageResults(EntryEvent entryEvent, StageTimeKey[] keys, CSVPlus.Cell[] line) {
            int offset = Enum.GetValues(typeof(BasicColumns)).Length;
            for(int i = 0; i < keys.Length; i++) {
                Position keyPos = entryEvent.StageTimes.GetPosition(keys[i]);
                // True only for the rider placed first on this key; the same flag is passed as
                // both extra arguments of each Cell. The position cell stays empty when there is
                // no result.
                bool keyConfirmed = keyPos != null && keyPos.GotResult && keyPos.PositionOrdinal == 1;
                line[offset + 2 * i] = new CSVPlus.Cell(
                    entryEvent.StageTimes.ResultForDisplay(keys[i]),
                    keyConfirmed,
                    keyConfirmed
                );
                if (keyPos != null && keyPos.GotResult) {
                    line[offset + 2 * i + 1] = new CSVPlus.Cell(
                        keyPos.PositionOrdinal,
                        keyConfirmed,
                        keyConfirmed
                    );
                }
            }
        }


        /// <summary>
        /// Explicit interface member that exposes the base class's event cache to
        /// ICourseTypeRestrictedView users.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet {
            get { return base.DataTableCacheGet; }
        }

        public void WriteFile() {
            // Validation runs before the background job because DoWork reads course.Value without
            // a null check.
            if (ValidateView()) {
                Application.BackgroundProcess("Exporting", DoWork, FollowUp, Application.LogException);
            }
        }

        private void DoWork() {
            List<CSVPlus.Cell> basicHeaderLine = new List<CSVPlus.Cell>();
            foreach (BasicColumns bc in Enum.GetValues(typeof(BasicColumns))) {
                // Each header comes from the enum name. When a membership type is selected, the
                // MembershipNumber header is replaced by that type's own number name.
                string headerText = CommonFunctions.FormatEnumName(bc.ToString());
                if (bc == BasicColumns.MembershipNumber && membershipType.ValueSelected) {
                    headerText = MembershipTypeHelper.MembershipNumberName(membershipType.Value);
                }
                basicHeaderLine.Add(new CSVPlus.Cell(headerText));
            }
            List<string> stageNames = new List<string>(course.Value.StageNames);
            // The same key set drives both the results query below and the columns and sheets
            // built from it.
            StageTimeKey[] keys = StageTimeKey.GetKeysSpecialResultsFormats(course.Value, null, true, true);

            List<CSVPlus> csvs = new List<CSVPlus>();

            Dictionary<Class, EntryEvent[]> allResults = new Dictionary<Class, EntryEvent[]>();

            // Total keys are left out, so the overall sheet gets a time/position pair for each
            // non-total key.
            List<StageTimeKey> extendedKeysList = new List<StageTimeKey>();
            foreach (StageTimeKey key in keys) {
                if (key.KeyType != StageTimeKeyType.Total) {
                    extendedKeysList.Add(key);
                }
            }
            // overall
            List<CSVPlus.Cell> overallHeaderLine = new List<CSVPlus.Cell>();
            overallHeaderLine.AddRange(basicHeaderLine);
            foreach (StageTimeKey timeKey in extendedKeysList) {
                overallHeaderLine.Add(new CSVPlus.Cell(timeKey.Title + " Time"));
                overallHeaderLine.Add(new CSVPlus.Cell(timeKey.Title + " Pos"));
            }

            CSVPlus overall = new CSVPlus("Overall", overallHeaderLine.Count);
            csvs.Add(overall);
            overall.AddLine(overallHeaderLine.ToArray());

            foreach (Class class_ in Class.GetClassesForCourse(course.Value)) {
                // Results are fetched once per class and kept in allResults, so the stage sheets
                // reuse the same entries without a second query.
                EntryEvent[] results = EntryEvent.GetResults(class_, null, null, null, false, false, false, null, CalcLegPositions.No, false, false, (InterimResultSettings irs) => {
                    return keys;
                }).ReturnValue;
                allResults.Add(class_, results);
                foreach (EntryEvent entryEvent in results) {
                    CSVPlus.Cell[] line = new CSVPlus.Cell[overall.ColumnCount];
                    FillRiderDetails(entryEvent, line);
                    // Pos holds the ordinal when there is a result, otherwise the disqualification
                    // reason, otherwise nothing.
                    if (entryEvent.Position.GotResult) {
                        line[(int)BasicColumns.Pos] = new CSVPlus.Cell(entryEvent.Position.PositionOrdinal);
                    } else if (entryEvent.Result.Disq) {
                        line[(int)BasicColumns.Pos] = new CSVPlus.Cell(entryEvent.Result.DisqReason);
                    }
                    // A disqualified rider gets no time, even when a total time exists.
                    if (entryEvent.Result.TotalTime != null && !entryEvent.Result.Disq) {
                        line[(int)BasicColumns.Time] = new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.Result.TotalTime));
                    }
                    if (entryEvent.TimeBehind != null) {
                        if (entryEvent.TimeBehind.Time() != null) {
                            // The gap is shown with a leading "+" so it reads as time behind the
                            // leader.
                            line[(int)BasicColumns.Gap] = new CSVPlus.Cell("+" + entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.TimeBehind.Time().Value));
                        }
                    }
                    if (entryEvent.Result.TotalTimePenalty > TimeSpan.Zero) {
                        line[(int)BasicColumns.Penalties] = new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.Result.TotalTimePenalty));
                    }
                    AddStageResults(entryEvent, extendedKeysList.ToArray(), line);
                    overall.AddLine(line);
                }
            }

            // legs
            List<StageTimeKey> legKeys = new List<StageTimeKey>();
            List<StageTimeKey> stageKeys = new List<StageTimeKey>();
            foreach (StageTimeKey key in keys) {
                if (key.KeyType != StageTimeKeyType.Total) {
                    legKeys.Add(key);
                }
                if (key.KeyType == StageTimeKeyType.Cumulative) {
                    stageKeys.Add(key);
                    continue;
                }
                List<CSVPlus.Cell> headerLine = new List<CSVPlus.Cell>();
                headerLine.AddRange(basicHeaderLine);
                StageTimeKey[] keysForHeader;
                if (key.KeyType == StageTimeKeyType.Total) {
                    keysForHeader = legKeys.ToArray();
                } else {
                    keysForHeader = stageKeys.ToArray();
                }
                foreach (StageTimeKey timeKey in keysForHeader) {
                    headerLine.Add(new CSVPlus.Cell(timeKey.Title + " Time"));
                    headerLine.Add(new CSVPlus.Cell(timeKey.Title + " Pos"));
                }
                string id;
                if (key.KeyType == StageTimeKeyType.Total) {
                    id = "O";
                } else {
                    id = "S";
                }
                // The sheet name is "O" or "S" plus the 1-based index of the key's stage name in
                // the course; a name that is not found gives IndexOf -1, so the suffix becomes 0.
                id += (stageNames.IndexOf(key.StageName) + 1).ToString();
                CSVPlus stageCSV = new CSVPlus(id, headerLine.Count);
                csvs.Add(stageCSV);
                stageCSV.AddLine(headerLine.ToArray());
                // Only riders holding a position for this key are listed, and rows are grouped by
                // class in the order the classes were stored.
                foreach (Class class_ in allResults.Keys) {
                    List<EntryEvent> resultsForKey = new List<EntryEvent>();
                    foreach (EntryEvent entryEvent in allResults[class_]) {
                        if (entryEvent.StageTimes.GetPosition(key) != null) {
                            resultsForKey.Add(entryEvent);
                        }
                    }
                    EntryEvent[] classResultArray = resultsForKey.ToArray();
                    // Within a class, rows follow the SortIndex of each rider's position on this
                    // key.
                    Array.Sort(classResultArray, (x, y) => x.StageTimes.GetPosition(key).SortIndex.CompareTo(y.StageTimes.GetPosition(key).SortIndex));
                    foreach (EntryEvent entryEvent in classResultArray) {
                        CSVPlus.Cell[] line = new CSVPlus.Cell[stageCSV.ColumnCount];
                        FillRiderDetails(entryEvent, line);
                        // Same Pos, Time, Gap and Penalties rules as the overall sheet, but using
                        // this key's stage values.
                        if (entryEvent.StageTimes.GetPosition(key).GotResult) {
                            line[(int)BasicColumns.Pos] = new CSVPlus.Cell(entryEvent.StageTimes.GetPosition(key).PositionOrdinal);
                        } else if (entryEvent.StageTimes.Disq(key)) {
                            line[(int)BasicColumns.Pos] = new CSVPlus.Cell(entryEvent.StageTimes.DisqReason(key));
                        }
                        if (entryEvent.StageTimes.TimeTaken(key) != null && !entryEvent.StageTimes.Disq(key)) {
                            line[(int)BasicColumns.Time] = new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.StageTimes.TimeTaken(key)));
                        }
                        if (entryEvent.StageTimes.GetTimeBehind(key) != null) {
                            if (entryEvent.StageTimes.GetTimeBehind(key).Time() != null) {
                                line[(int)BasicColumns.Gap] = new CSVPlus.Cell("+" + entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.StageTimes.GetTimeBehind(key).Time().Value));
                            }
                        }
                        if (entryEvent.StageTimes.Penalty(key) > TimeSpan.Zero) {
                            line[(int)BasicColumns.Penalties] = new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, entryEvent.StageTimes.Penalty(key)));
                        }
                        AddStageResults(entryEvent, keysForHeader, line);
                        stageCSV.AddLine(line);
                    }
                }
                // Clearing here makes the next non-total sheet list only the cumulative keys that
                // appear after this key.
                stageKeys.Clear();
            }
            // Sheets are saved in the order they were added: Overall first, then one sheet per
            // key.
            CSVPlus.SaveExcelFile(file.Value, csvs.ToArray());
        }

        /// <summary>
        /// Runs after the background export finishes.
        /// </summary>
        private void FollowUp() {
            Application.ShowMessage("File exported.");

        }
    }
}
