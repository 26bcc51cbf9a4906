/*
 * Exports the results for one staged course as an .xlsx workbook in the EWS layout. The view
 * collects a membership type, a course and a file name. WriteFile then runs in the background: it
 * builds an "Overall" sheet plus one sheet for each stage key that is not a single stage, and
 * saves them all with CSVPlus.SaveExcelFile. Each row starts with the BasicColumns cells, filled
 * by FillRiderDetails and the row's own result, and is followed by a time and position pair for
 * each shown key, written by AddStageResults. The view can be shown only when the event has the
 * EWS special results format turned on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using OfficeOpenXml.Style;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Saves the full results for the selected course as an EWS spreadsheet.
	/// </summary>
	public class ExportEWSFormatView : View<SiTiming>, IWriteFileView, ICourseTypeRestrictedView
	{
		/// <summary>
		/// Optional choice; when it is left blank, FillRiderDetails leaves the EWSNumber column
		/// empty.
		/// </summary>
		private DropDownList<SiTimingBase.MembershipType> membershipType;
		private DropDownList<SiTimingBase.Course> course;
		private TextBoxBrowseFile file;

		public ExportEWSFormatView(SiTiming application, View parentView)
			: base(application, parentView, false)
		{
		}

		protected override void DelayedBuild()
		{
			this.membershipType = new DropDownList<SiTimingBase.MembershipType>(this);
			// The blank option together with Required = false lets the export run without a
			// membership type.
			this.membershipType.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.membershipType.Required = false;
			this.membershipType.Label = "Membership Type";

			this.course = new DropDownList<SiTimingBase.Course>(this);
			this.course.Label = "Course";
			
			this.file = new TextBoxBrowseFile(this, false);
			this.file.Label = "File";
			// Output is restricted to .xlsx because the sheets are written with SaveExcelFile, not
			// as plain CSV.
			this.file.SetFileExtension(new string[] { ".xlsx" });

			Button cmdWrite = new Button(this);
			cmdWrite.SetAction(WinAction.WriteFile);
		}

		/// <summary>
		/// The title of this view
		/// </summary>
		/// <returns>view name</returns>
		public override string GetName()
		{
			return "Export EWS Spreadsheet";
		}

		public bool CourseAllowed(Course course)
		{
			// Only courses with stages qualify, since the export is built from per-stage keys and
			// stage names.
			return course.UseStages;
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			// Hides the view unless the event's combined event has the EWS special results format
			// enabled, even when the base check allows it.
			if (!this.DataTableCacheGet<CombinedEvent>().GetSpecialResultsFormat(SpecialResultsFormats.EWS))
			{
				canShow = false;
			}
			return canShow;
		}

		/// <summary>
		/// Prepare this view for showing. Runs before the view is shown.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event thisEvent = DataTableCacheGet<Event>();


			List<DropDownList<MembershipType>.DropDownListData> membershipTypeData =
				new List<DropDownList<MembershipType>.DropDownListData>();
			foreach(MembershipType mem in thisEvent.CombinedEvent.MembershipTypes)
			{
				membershipTypeData.Add(new DropDownList<MembershipType>.DropDownListData(mem.Name, mem));
			}
			this.membershipType.Data = membershipTypeData.ToArray();

			// If there is nothing here, then we just forget about this.
			this.membershipType.Visible = membershipTypeData.Count > 0;
			// A single membership type is preselected so that the numbers are exported without the
			// user choosing it.
			if (membershipTypeData.Count == 1)
			{
				this.membershipType.Value = membershipTypeData[0].Data;
			}


			List<DropDownList<Course>.DropDownListData> courseData = new List<DropDownList<Course>.DropDownListData>();
			foreach (SiTimingBase.Course cou in SiTimingBase.Course.GetCoursesForEvent(thisEvent))
			{
				courseData.Add(new DropDownList<Course>.DropDownListData(cou.Name, cou));
			}
			this.course.Data = courseData.ToArray();

			// If there is only one course, and they are all included since we have the event level provided, then just use that one.
			this.course.Visible = (courseData.Count != 1);
			if (courseData.Count == 1)
			{
				this.course.Value = courseData[0].Data;
			}
		}

		/// <summary>
		/// Write the file with the given name
		/// </summary>
		public void WriteFile()
		{
			// Nothing runs unless validation passes, which includes the required course list. The
			// work itself runs through BackgroundProcess, which is given the export delegate, a
			// delegate that shows the completion message, and the application's exception logger.
			if (this.ValidateView())
			{
				this.Application.BackgroundProcess(
					"Exporting",
					delegate() {
						List<CSVPlus.Cell> featuresHeaderLine = new List<CSVPlus.Cell>();
						// Header cells follow the enum's declared order, so each (int)BasicColumns
						// value used as a cell index lines up with its header. The stage columns
						// start right after the last enum member.
						foreach (BasicColumns col in Enum.GetValues(typeof(BasicColumns)))
						{
							featuresHeaderLine.Add(
								new CSVPlus.Cell(
									CommonFunctions.FormatEnumName(col.ToString()), false, false, null, null, null));
						}

						string[] stageNames = this.course.Value.StageNames;
						StageTimeKey[] allKeys = StageTimeKey.GetKeysSpecialResultsFormats(
							this.course.Value, null, true, true);

						List<CSVPlus> csvLines = new List<CSVPlus>();

						// Results are fetched once per class and reused for every stage sheet.
						// Dictionary.Add throws if a class is added twice.
						Dictionary<Class, EntryEvent[]> classResults = new Dictionary<Class, EntryEvent[]>();

						// Create the first line, group 0 (overall) line
						List<StageTimeKey> keys = new List<StageTimeKey>();
						// The overall sheet shows every key except qualification results.
						foreach(StageTimeKey key in allKeys)
						{
							if (key.KeyType != StageTimeKeyType.FromStageQualificationResult)
							{
								keys.Add(key);
							}
						}
						List<CSVPlus.Cell> overallHeaderLine = new List<CSVPlus.Cell>();
						overallHeaderLine.AddRange(featuresHeaderLine);
						foreach (StageTimeKey key in keys)
						{
							// Every key takes two columns, time then position; AddStageResults
							// writes to the same layout.
							overallHeaderLine.Add(new CSVPlus.Cell(key.Title + " Time", false, false, null, null, null));
							overallHeaderLine.Add(new CSVPlus.Cell(key.Title + " Pos", false, false, null, null, null));
						}
						CSVPlus overallResultsLines = new CSVPlus("Overall", overallHeaderLine.Count);
						csvLines.Add(overallResultsLines);
						overallResultsLines.AddLine(overallHeaderLine.ToArray());


						// And the lines per class
						foreach (Class classForCourse in Class.GetClassesForCourse(this.course.Value))
						{
							EntryEvent[] entryEvents = EntryEvent.GetResults(
								classForCourse,
								null, null, null, false, false, false, null, false, false, null, allKeys, false,
								false, null, false, null, null, CompetitiveFlags.AllEntryEvents);
							classResults.Add(classForCourse, entryEvents);

							foreach (EntryEvent entryEvent in entryEvents)
							{
								// Cells that are never set stay null, giving empty cells; the
								// array length matches the sheet's column count.
								CSVPlus.Cell[] resultLine = new CSVPlus.Cell[overallResultsLines.ColumnCount];
								FillRiderDetails(entryEvent, resultLine);

								// The Pos column holds the position ordinal, or the
								// disqualification reason when there is no result, or nothing.
								if (entryEvent.Position.GotResult)
								{
									resultLine[0] = new CSVPlus.Cell(
										entryEvent.Position.PositionOrdinal, false, false, null, null, null);
								}
								else if (entryEvent.Result.Disq)
								{
									resultLine[0] = new CSVPlus.Cell(
										entryEvent.Result.DisqReason, false, false, null, null, null);

								}

								StoredResultAt res = entryEvent.Result;
								// A disqualified entry gets no time even if a total time is
								// stored.
								if (res.TotalTime.HasValue && !entryEvent.Result.Disq)
								{
									resultLine[(int)BasicColumns.Time] = new CSVPlus.Cell(
										entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
											TimeFormatType.ResultsReport, entryEvent.Result.TotalTime), false, false, null, null, null);
								}
								if (entryEvent.TimeBehind != null)
								{
									// The gap is written with a leading "+" and only when the
									// total time behind has a value.
									if (entryEvent.TimeBehind.Time(TimeBehindSettings.ShowTotalTimeBehind).HasValue)
										resultLine[(int)BasicColumns.Gap] = new CSVPlus.Cell(
											"+" + entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
												TimeFormatType.ResultsReport,
												entryEvent.TimeBehind.Time(TimeBehindSettings.ShowTotalTimeBehind).Value),
											false, false, null, null, null);
								}
								// The Penalties cell is written only for a positive total; zero
								// penalties leave it empty.
								if (entryEvent.Result.TotalTimePenalty > TimeSpan.Zero)
								{
									resultLine[(int)BasicColumns.Penalties] = new CSVPlus.Cell(
										entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
											TimeFormatType.ResultsReport, entryEvent.Result.TotalTimePenalty),
										false, false, null, null, null);
								}

								this.AddStageResults(entryEvent, keys.ToArray(), resultLine);

								overallResultsLines.AddLine(resultLine);
							}
						}

						// Sort into Points and Stages
						List<StageTimeKey> pointsKeys = new List<StageTimeKey>();
						List<StageTimeKey> stageKeys = new List<StageTimeKey>();
						// Keys are walked in order. Each single-stage key is collected, and any
						// other key closes a sheet. For example, with keys A and B (single
						// stages), C (another type) and D (a qualification result): C gives an "S"
						// sheet showing A and B, and D gives an "O" sheet showing A, B and C.
						foreach (StageTimeKey key in allKeys)
						{
							if (key.KeyType != StageTimeKeyType.FromStageQualificationResult)
							{
								pointsKeys.Add(key);
							}

							// Single-stage keys get no sheet of their own and are shown on the
							// next non-single-stage key's sheet.
							if (key.KeyType == StageTimeKeyType.FromSingleStage)
							{
								stageKeys.Add(key);
							}
							else
							{
								List<CSVPlus.Cell> stageHeaderLine = new List<CSVPlus.Cell>();
								stageHeaderLine.AddRange(featuresHeaderLine);

								StageTimeKey[] keysToShow;
								if (key.KeyType == StageTimeKeyType.FromStageQualificationResult)
								{
									// A qualification sheet shows every non-qualification key seen
									// so far, not only those since the last sheet.
									keysToShow = pointsKeys.ToArray();
								}
								else
								{
									// Other keys show only the single stages collected since the
									// previous sheet. The current key is not among them.
									keysToShow = stageKeys.ToArray();
								}

								foreach (StageTimeKey stageKey in keysToShow)
								{
									stageHeaderLine.Add(
										new CSVPlus.Cell(stageKey.Title + " Time", false, false, null, null, null));
									stageHeaderLine.Add(
										new CSVPlus.Cell(stageKey.Title + " Pos", false, false, null, null, null));
								}
								// New Sheet
								string sheetName;
								if (key.KeyType == StageTimeKeyType.FromStageQualificationResult)
								{
									// The sheet number is the key's 1-based place in the course's
									// stage names. For example, the second stage gives "O2", and a
									// stage name that is not found gives index -1 and so "O0".
									sheetName = "O" + (Array.IndexOf(stageNames, key.StageName) + 1);
								}
								else
								{
									sheetName = "S" + (Array.IndexOf(stageNames, key.StageName) + 1);
								}

								CSVPlus stageResultsLines = new CSVPlus(sheetName, stageHeaderLine.Count);
								csvLines.Add(stageResultsLines);
								stageResultsLines.AddLine(stageHeaderLine.ToArray());

								// This time we work by class
								foreach (Class classForCourse in classResults.Keys)
								{
									List<EntryEvent> results = new List<EntryEvent>();
									foreach (EntryEvent entryEvent in classResults[classForCourse])
									{
										// Entries with no position for this key are left off the
										// sheet. This also keeps the sort comparison below from
										// meeting a null position.
										if (entryEvent.StageTimes.GetPosition(key) != null)
										{
											results.Add(entryEvent);
										}
									}

									EntryEvent[] stageSortedResults = results.ToArray();
									// Rows within each class are ordered by the key's SortIndex,
									// not by their order in the overall results.
									Array.Sort(stageSortedResults,
										delegate(EntryEvent x, EntryEvent y)
										{
											return x.StageTimes.GetPosition(key).SortIndex.CompareTo(
												y.StageTimes.GetPosition(key).SortIndex);
										});

									foreach (EntryEvent entryEvent in stageSortedResults)
									{
										CSVPlus.Cell[] resultLine = new CSVPlus.Cell[stageResultsLines.ColumnCount];
										FillRiderDetails(entryEvent, resultLine);

										// The Pos column uses this key's own position or
										// disqualification, not the overall one.
										if (entryEvent.StageTimes.GetPosition(key).GotResult)
										{
											resultLine[0] = new CSVPlus.Cell(
												entryEvent.StageTimes.GetPosition(key).PositionOrdinal, 
												false, false, null, null, null);
										}
										else if (entryEvent.StageTimes.Disq(key))
										{
											resultLine[0] = new CSVPlus.Cell(
												entryEvent.StageTimes.DisqReason(key), false, false, null, null, null);

										}

										if (entryEvent.StageTimes.TimeTaken(key).HasValue && !entryEvent.StageTimes.Disq(key))
										{
											resultLine[(int)BasicColumns.Time] =
												new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
													TimeFormatType.ResultsReport,
													entryEvent.StageTimes.TimeTaken(key)),
													false, false, null, null, null);
										}
										if (entryEvent.StageTimes.GetTimeBehind(key) != null)
										{
											if (entryEvent.StageTimes.GetTimeBehind(key).Time(TimeBehindSettings.ShowTotalTimeBehind).HasValue)
												resultLine[(int)BasicColumns.Gap] = new CSVPlus.Cell(
													"+" + entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
														TimeFormatType.ResultsReport,
														entryEvent.StageTimes.GetTimeBehind(key).Time(TimeBehindSettings.ShowTotalTimeBehind).Value),
													false, false, null, null, null);
										}
										if (entryEvent.StageTimes.Penalty(key) > TimeSpan.Zero)
										{
											resultLine[(int)BasicColumns.Penalties] =
												new CSVPlus.Cell(entryEvent.Event.CombinedEvent.FormatTimespanElapsedForCSV(
													TimeFormatType.ResultsReport, entryEvent.StageTimes.Penalty(key)),
													false, false, null, null, null);
										}

										this.AddStageResults(entryEvent, keysToShow, resultLine);

										stageResultsLines.AddLine(resultLine);
									}
								}

								// Clear for next iteration
								stageKeys.Clear();
							}
						}

						CSVPlus.SaveExcelFile(this.file.Value, csvLines.ToArray());
					},
					delegate() { this.Application.ShowMessage("File exported."); },
					((SiTiming)this.Application).LogException);
			}
		}

		private void FillRiderDetails(EntryEvent entryEvent, CSVPlus.Cell[] line)
		{
			line[(int)BasicColumns.PlateNumber] = new CSVPlus.Cell(
				entryEvent.RaceNumberForDisplay, false, false, null, null, null);
			line[(int)BasicColumns.Category] = new CSVPlus.Cell(
				entryEvent.Class.Name, false, false, null, null, null);
			
			// Only the first competitor's name is used, and only when the event uses competitor
			// names and the entry has at least one competitor.
			if (entryEvent.Entry.CombinedEvent.NameStyleType.UseCompetitorNames && entryEvent.Entry.Competitors.Length > 0)
			{
				line[(int)BasicColumns.Surname] = new CSVPlus.Cell(
					entryEvent.Entry.Competitors[0].ForenameSurname.Surname, false, false, null, null, null);
				line[(int)BasicColumns.FirstName] = new CSVPlus.Cell(
					entryEvent.Entry.Competitors[0].ForenameSurname.Forename, false, false, null, null, null);
			}
			if (entryEvent.Event.CombinedEvent.UseCountry)
			{
				line[(int)BasicColumns.Country] = new CSVPlus.Cell(
					entryEvent.Entry.Country, false, false, null, null, null);
			}
			// The team is written only when the event has a club type set.
			if (entryEvent.Event.CombinedEvent.ClubType != null)
			{
				line[(int)BasicColumns.Team] = new CSVPlus.Cell(
					entryEvent.Entry.Club, false, false, null, null, null);
			}
			// The EWS number is taken from the first competitor for the chosen membership type;
			// with no type chosen the cell stays empty.
			if (this.membershipType.Value != null && entryEvent.Entry.Competitors.Length > 0)
			{
				line[(int)BasicColumns.EWSNumber] = new CSVPlus.Cell(
					entryEvent.Entry.Competitors[0].GetMembershipNumber(this.membershipType.Value),
					false, false, null, null, null);
			}

		}

		private void AddStageResults(EntryEvent entryEvent, StageTimeKey[] keys, CSVPlus.Cell[] line)
		{
			// Stage pairs start after the fixed columns. With the 11 BasicColumns members, key
			// index 2 writes its time at column 15 and its position at 16.
			int resultsCount = Enum.GetValues(typeof(BasicColumns)).Length;

			for (int keyIndex = 0; keyIndex < keys.Length; keyIndex++)
			{
				Position pos = entryEvent.StageTimes.GetPosition(keys[keyIndex]);
				// A first place sets both formatting flags on the time and position cells; the
				// header cells pass false for both.
				bool bestTime = pos != null && pos.GotResult && pos.PositionOrdinal == 1;

				line[resultsCount + (2 * keyIndex)] = new CSVPlus.Cell(
					entryEvent.StageTimes.ResultForDisplay(keys[keyIndex]), bestTime, bestTime, null, null, null);

				// The time cell is always written, but the position cell only when there is a
				// result, so it stays empty otherwise.
				if (pos != null && pos.GotResult)
				{
					line[resultsCount + (2 * keyIndex) + 1] = new CSVPlus.Cell(
						pos.PositionOrdinal, bestTime, bestTime, null, null, null);
				}
			}
		}

		/// <summary>
		/// Columns inserted at the start of the results file.
		/// </summary>
		private enum BasicColumns
		{
			/// <summary>
			/// The Position this rider finished in.
			/// </summary>
			Pos,
			/// <summary>
			/// The rider's plate number.
			/// </summary>
			PlateNumber,
			/// <summary>
			/// The rider's category
			/// </summary>
			Category,
			/// <summary>
			/// The rider's surname
			/// </summary>
			Surname,
			/// <summary>
			/// The rider's first name
			/// </summary>
			FirstName,
			/// <summary>
			/// The rider's country
			/// </summary>
			Country,
			/// <summary>
			/// The rider's team name
			/// </summary>
			Team,
			/// <summary>
			/// The rider's membership number
			/// </summary>
			EWSNumber,
			/// <summary>
			/// The rider's finish time
			/// </summary>
			Time,
			/// <summary>
			/// The rider's gap to the leader after this finish
			/// </summary>
			Gap,
			/// <summary>
			/// The total of any penalties the rider incurred
			/// </summary>
			Penalties,
		}
	}
}
