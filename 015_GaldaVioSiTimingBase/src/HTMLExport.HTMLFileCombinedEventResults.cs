/*
 * Builds the HTML results tables for a combined event, where each competitor's results from
 * several events are put together for one course or class. AddTable first gets the standings from
 * CombinedEventResult.CalcResults and logs any errors. It then lays out the columns through
 * HTMLFileCombinedEventResultsColumns and fills a ColumnInformation array indexed by column
 * number. Last, it writes one row per result. Row filling adds certificate, photo and bib cells
 * only where that array's entry is not null.
 */
namespace GaldaVio.SiTimingBase
{
	using System.Collections.Generic;
	using GaldaVio.Base;
	using GaldaVio.SiTimingBase.HTMLExportConfig;

	public partial class HTMLExport
	{
		private partial class HTMLFileCombinedEventResults : HTMLFileIndividualResults
		{
			/// <summary>
			/// The same course or class can get several tables: categories, eligibility and
			/// isHandicap are passed to CalcResults, isHandicap also puts the handicap name in the
			/// title, and mainResults goes on to column and title creation.
			/// </summary>
			private void AddTable(
					HTMLExportCourseClassSettings courseClassSettings,
					CombinedEventClass combinedEventCourseClass,
					bool mainResults = false,
					CategoryResultsCategories categories = null,
					EligibilityFieldResult eligibility = null,
					bool isHandicap = false)
			{
				// Errors come back alongside the results and are only logged, so a table is still
				// built from whatever ReturnValue holds.
				var combinedEventResults = CombinedEventResult.CalcResults(combinedEventCourseClass, categories, eligibility, false, isHandicap, null, false, false, null, null, CompetitiveFlags.Results, null, false);
				foreach (var errorMsg in combinedEventResults.Errors)
				{
					this.coordinator.logMessage(errorMsg);
				}

				// Only the eligibility and custom fields used by these results get columns, and
				// their counts size the repeating columns.
				var eligibilityFieldsInUse = this.GetEligibilityFieldsInUse(combinedEventResults.ReturnValue);
				var customFieldsInUse = this.GetCustomFieldsInUse(combinedEventResults.ReturnValue);

				HTMLFileCombinedEventResultsColumns col = new HTMLFileCombinedEventResultsColumns(
					eligibilityFieldsInUse.Length,
					customFieldsInUse.Length,
					combinedEventCourseClass.EventDetails.Length);
				// The base call fills the common columns, and the code below sets the entries for
				// columns specific to combined events.
				HTMLFile.ColumnInformation[] ci = this.CreateColumnInformation(
						col,
						Entry.BibNumberTypeLabel(this.eventObj.CombinedEvent, true),
						this.eventObj.CombinedEvent.NameStyleType.ShowCompetitorNames(combinedEventResults.ReturnValue),
						eligibilityFieldsInUse,
						customFieldsInUse,
						mainResults);

				// Each event owns a pair of columns: slot 0 holds the event result and slot 1 its
				// position, and both get the same TitleInfo, so 3 events give 6 columns.
				for (int e = 0; e < combinedEventCourseClass.EventDetails.Length; e++)
				{
					TitleInfo eventTitle = new TitleInfo(combinedEventCourseClass.EventDetails[e].EventTitle, col.Event.NumberInPattern, Alignment.Centre);
					ci[col.Event.GetColumn(e, 0).Number] = new ColumnInformation(
						Alignment.Right,
						eventTitle,
						this.DetailsSetEvents,
						null,
						null,
						null,
						combinedEventCourseClass.ShowPosition);
					if (combinedEventCourseClass.ShowPosition)
					{
						SortInfo[] sortInfos;
						// When combined standings follow every event, the position cell holds both
						// the event position and the combined position after that event, so two
						// sort keys are offered instead of one.
						if (!combinedEventCourseClass.IncludeCombinedAfterEveryEvent)
						{
							sortInfos = new SortInfo[] { new SortInfo("Event", null) };
						}
						else
						{
							sortInfos = new SortInfo[] { new SortInfo("Event", "E"), new SortInfo("Combined", "C") };
						}

						ci[col.Event.GetColumn(e, 1).Number] = new ColumnInformation(
							Alignment.Left,
							eventTitle,
							this.DetailsSetEvents,
							null,
							null,
							sortInfos,
							false,
							e == combinedEventCourseClass.EventDetails.Length - 1);
					}
				}

				// Total is always set, but Total Time and the two handicap columns are set only
				// under conditions that the row code repeats, so headings and cells line up.
				ci[col.Total.Number] = new ColumnInformation(
					Alignment.Right,
					new TitleInfo(combinedEventCourseClass.LabelForTotal));
				if (combinedEventCourseClass.TotalTimeColumnApplies)
				{
					ci[col.TotalTime.Number] = new ColumnInformation(
						Alignment.Right,
						new TitleInfo("Total Time"));
				}

				if (HandicapTypeHelper.HandicapResultsApply(combinedEventCourseClass) != HandicapTypeHelper.HandicapResultType.None)
				{
					ci[col.Handicap.Number] = new ColumnInformation(
						Alignment.Right,
						new TitleInfo(HandicapTypeHelper.HandicapName(combinedEventCourseClass)),
						this.DetailsSetGeneral);
					ci[col.HandicapResult.Number] = new ColumnInformation(
						Alignment.Right,
						new TitleInfo(HandicapTypeHelper.HandicapName(combinedEventCourseClass) + " " + combinedEventCourseClass.LabelForTotal),
						this.DetailsSetGeneral);
				}

				// Position improvement needs both a starting event and no non-competitive sort
				// order, and the row code repeats this same double check.
				if (combinedEventCourseClass.ShowPositionImprovementFromEventPtr.HasValue)
				{
					if (!this.eventObj.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
					{
						var positionImprovementTitle = new TitleInfo(combinedEventCourseClass.ShowPositionImprovementFromLabel, col.PositionImprovementFrom.NumberInPattern, Alignment.Centre);
						ci[col.PositionImprovementFrom.GetColumn(0, 0).Number] = new ColumnInformation(
							Alignment.Right,
							positionImprovementTitle,
							this.DetailsSetEvents);
						ci[col.PositionImprovementFrom.GetColumn(0, 1).Number] = new ColumnInformation(
							Alignment.Left,
							positionImprovementTitle,
							this.DetailsSetEvents,
							sortInfo: new SortInfo[] { new SortInfo("Improvement", null) });
					}
				}

				var ht = new HTMLFileTable(this, this.courseClassHelper.GetTitle(combinedEventCourseClass.Name, combinedEventCourseClass.CourseBased, mainResults, categories, isHandicap ? HandicapTypeHelper.HandicapName(combinedEventCourseClass) : null, eligibility, courseClassSettings), ci);
				foreach (CombinedEventResult itemFromOverallList in combinedEventResults.ReturnValue)
				{
					HTMLFileTable.HTMLFileTableRow htr = new HTMLFileTable.HTMLFileTableRow(ht);

					this.FillIndividualDetails(col, htr, eligibilityFieldsInUse, customFieldsInUse, itemFromOverallList.Entry);

					// Certificates are offered only to entries whose results are OK across all
					// events, and the link carries the entry ID, the course-based flag and the
					// grouping name.
					if (ci[col.Certificate.Number] != null
							&& itemFromOverallList.OKOverallAllEvents)
					{
						var parms = new List<KeyValuePair<string, string>>();
						parms.Add(new KeyValuePair<string, string>("entryid", itemFromOverallList.Entry.ID.ToString()));
						parms.Add(new KeyValuePair<string, string>("coursebased", itemFromOverallList.CombinedEventClass.CourseBased.ToString()));
						parms.Add(new KeyValuePair<string, string>("courseclassname", itemFromOverallList.CombinedEventClass.Name));
						this.AddCertificateContent(htr, col.Certificate.Number, parms.ToArray());
					}

					if (ci[col.Photos.Number] != null)
					{
						this.AddPhotosContent(htr, col.Photos.Number, itemFromOverallList.Entry.BibNumberForDisplay(true).Number);
					}

					// The overall position is left out when the combined event has a
					// non-competitive sort order.
					if (this.eventObj.CombinedEvent.NonCompetitiveEventSortOrder == null)
					{
						htr.AddSortablePositionContent(col.Position.Number, itemFromOverallList.Position);
					}

					if (ci[col.BibNumber.Number] != null)
					{
						htr.AddBibNumberContent(col.BibNumber.Number, itemFromOverallList.Entry.BibNumberForDisplay(true));
					}

					if (HandicapTypeHelper.HandicapResultsApply(combinedEventCourseClass) != HandicapTypeHelper.HandicapResultType.None)
					{
						// Entries without a handicap leave both handicap cells empty.
						if (itemFromOverallList.Entry.Handicap != null)
						{
							htr.AddContent(col.Handicap.Number, itemFromOverallList.Entry.Handicap.ToString());
							htr.AddContent(col.HandicapResult.Number, itemFromOverallList.OverallResultDisplay(true));
						}
					}

					// cellClasses collects the CSS classes for the result cell, so a winning event
					// result that was discarded gets "fastest discarded".
					for (int e = 0; e < combinedEventCourseClass.EventDetails.Length; e++)
					{
						var cellClasses = new List<string>();

						// vvvvvvvvvvvvv   Event position: vvvvvvvvvvvvv
						string overallPositionClasses = null;
						if (combinedEventCourseClass.ShowPosition)
						{
							// vvvvvvvvvvvvv   set up ready vvvvvvvvvvvvv
							string eventPositionClasses = null;
							// A position counts as first only if it exists, has a result and its
							// ordinal is 1, and its "fastest" class styles both the position cell
							// and the result cell.
							if (itemFromOverallList.EventPosition(e) != null)
							{
								if (itemFromOverallList.EventPosition(e).GotResult)
								{
									if (itemFromOverallList.EventPosition(e).PositionOrdinal == 1)
									{
										eventPositionClasses = "fastest";
										cellClasses.Add(eventPositionClasses);
									}
								}
							}

							// ^^^^^^^^^^^^^   set up ready ^^^^^^^^^^^^^
							// -------------   Do the stuff   -------------
							if (!combinedEventCourseClass.IncludeCombinedAfterEveryEvent)
							{
								htr.AddSortablePositionContent(col.Event.GetColumn(e, 1).Number, itemFromOverallList.EventPosition(e), null, eventPositionClasses);
							}
							else
							{
								// The combined position after event e gets its own "fastest" flag,
								// which is reused for the second line of the result cell, and it
								// stays null when positions are hidden or
								// combined-after-every-event is off.
								if (itemFromOverallList.OverallPosition(e) != null)
								{
									if (itemFromOverallList.OverallPosition(e).GotResult)
									{
										if (itemFromOverallList.OverallPosition(e).PositionOrdinal == 1)
										{
											overallPositionClasses = "fastest";
										}
									}
								}

								htr.AddMultiLineSortablePositionContent(
									col.Event.GetColumn(e, 1).Number,
									new Position[] { itemFromOverallList.EventPosition(e), itemFromOverallList.OverallPosition(e) },
									new string[] { eventPositionClasses, overallPositionClasses });
							}
						}
						// ^^^^^^^^^^^^^   Event position ^^^^^^^^^^^^^

						string eventResult = itemFromOverallList.EventResultDisplay(false, e);
						// Discarded and disq are added only when there is a result string, so a
						// blank cell carries at most "fastest".
						if (!string.IsNullOrEmpty(eventResult))
						{
							if (itemFromOverallList.Discarded(e))
							{
								cellClasses.Add("discarded");
							}

							if (!itemFromOverallList.GotResultAndNotDisq(e))
							{
								cellClasses.Add("disq");
							}
						}

						// vvvvvvvvvvvvv   Event result: vvvvvvvvvvvvv
						if (!combinedEventCourseClass.IncludeCombinedAfterEveryEvent)
						{
							htr.AddContent(col.Event.GetColumn(e, 0).Number, eventResult, cssClass: string.Join(" ", cellClasses.ToArray()));
						}
						else
						{
							// Two lines are written: the event result styled by cellClasses, then
							// the combined result after event e styled only by the
							// combined-position flag.
							htr.AddMultiLineContent(
								col.Event.GetColumn(e, 0).Number,
								new string[] { eventResult, itemFromOverallList.OverallResultDisplay(false, e) },
								new string[] { string.Join(" ", cellClasses.ToArray()), overallPositionClasses });
						}

						// ^^^^^^^^^^^^^   Event result ^^^^^^^^^^^^^
					}

					htr.AddContent(col.Total.Number, itemFromOverallList.OverallResultDisplay(false));
					if (combinedEventCourseClass.TotalTimeColumnApplies)
					{
						var ts = itemFromOverallList.TotalTime();
						// A missing total time shows as "-".
						htr.AddContent(col.TotalTime.Number, ts != null ? this.eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, ts) : "-");
					}

					if (combinedEventCourseClass.ShowPositionImprovementFromEventPtr.HasValue)
					{
						if (!this.eventObj.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
						{
							string positionImprovementClasses = null;
							// This uses the same first-place test as event positions, and the
							// class styles both the improvement value and its position.
							if (itemFromOverallList.PositionImprovementPosition != null)
							{
								if (itemFromOverallList.PositionImprovementPosition.GotResult)
								{
									if (itemFromOverallList.PositionImprovementPosition.PositionOrdinal == 1)
									{
										positionImprovementClasses = "fastest";
									}
								}
							}

							htr.AddContent(col.PositionImprovementFrom.GetColumn(0, 0).Number, itemFromOverallList.PositionImprovementFormatted, cssClass: positionImprovementClasses);
							htr.AddSortablePositionContent(col.PositionImprovementFrom.GetColumn(0, 1).Number, itemFromOverallList.PositionImprovementPosition, cssClass: positionImprovementClasses);
						}
					}
				}
			}

			/// <summary>
			/// Indexes the combined event's result courses and classes by name. Dictionary.Add
			/// throws on a repeated name within one dictionary.
			/// </summary>
			private class CourseClassHelperCombinedEvent : HTMLFileEvent.CourseClassHelperBase
			{
				private Dictionary<string, CombinedEventClass> courseLookup = new Dictionary<string, CombinedEventClass>();

				private Dictionary<string, CombinedEventClass> classLookup = new Dictionary<string, CombinedEventClass>();

				public CourseClassHelperCombinedEvent(Event eventInFocus)
						: base(eventInFocus.CombinedEvent)
				{
					// true asks for course-based groupings and false for class-based ones, and
					// they go into separate dictionaries, so a course and a class may share a
					// name.
					foreach (var crs in CombinedEventClass.GetCoursesClassesForResults(eventInFocus, true).ReturnValue)
					{
						this.courseLookup.Add(crs.Name, crs);
					}

					foreach (var cls in CombinedEventClass.GetCoursesClassesForResults(eventInFocus, false).ReturnValue)
					{
						this.classLookup.Add(cls.Name, cls);
					}
				}

				/// <summary>
				/// An unknown name gives null instead of an exception.
				/// </summary>
				public CombinedEventClass GetCourseClass(bool courseBased, string name)
				{
					if (courseBased)
					{
						return this.courseLookup.ContainsKey(name) ? this.courseLookup[name] : null;
					}
					else
					{
						return this.classLookup.ContainsKey(name) ? this.classLookup[name] : null;
					}
				}

				public override bool MoreThanOneCourse => this.courseLookup.Count > 1;

				public override bool AnyClasses => this.classLookup.Count > 0;
			}

			/// <summary>
			/// Column layout for combined-event tables, with every column created against the
			/// shared columns collection in the order written here.
			/// </summary>
			private class HTMLFileCombinedEventResultsColumns : HTMLFileIndividualResultsColumns
			{
				public RepeatingColumnPattern Event
				{
					get;
					private set;
				}

				public Column Total
				{
					get;
					private set;
				}

				public Column TotalTime
				{
					get;
					private set;
				}

				public Column Handicap
				{
					get;
					private set;
				}

				public Column HandicapResult
				{
					get;
					private set;
				}

				public RepeatingColumnPattern PositionImprovementFrom
				{
					get;
					private set;
				}

				public HTMLFileCombinedEventResultsColumns(int numEligibilityFields, int numCustomFields, int numEvents)
				{
					this.Certificate = new Column(this.columns);
					this.Photos = new Column(this.columns);
					this.Position = new Column(this.columns);
					this.BibNumber = new Column(this.columns);
					this.Name = new Column(this.columns);
					this.CompetitorNames = new Column(this.columns);
					this.Club = new Column(this.columns);
					this.Country = new Column(this.columns);
					this.Category = new Column(this.columns);

					// This makes numEvents groups of two, where index 0 is the result and index 1
					// the position, as AddTable uses them.
					this.Event = new RepeatingColumnPattern(this.columns, numEvents, 2);
					this.Total = new Column(this.columns);
					// TotalTime, Handicap and HandicapResult are always allocated, but AddTable
					// gives them headings only when they apply.
					this.TotalTime = new Column(this.columns); // TotalTime
					this.Eligibility = new RepeatingColumn(this.columns, numEligibilityFields);
					this.CustomField = new RepeatingColumn(this.columns, numCustomFields);

					this.Handicap = new Column(this.columns); // Handicap
					this.HandicapResult = new Column(this.columns); // HandicapResult

					// This is a single group of two: the improvement value and its position.
					this.PositionImprovementFrom = new RepeatingColumnPattern(this.columns, 1, 2);
				}
			}
		}
	}
}
