/*
 * Prints one competitor's splits sheet, or routes a team course to a team result sheet instead.
 * The static PrintSplitsPrinter builds the print job and creates the private instance. The
 * constructor fetches the stored result and the optional handicap result once. The Header, Groups
 * and Footer overrides then read those values when the base report renders them. The header holds
 * the overall result, score and penalty details, card rows and start or finish times. The groups
 * supply one table of splits. The footer adds stage, activity, lap, time-limit, next-start and
 * speed summaries ahead of the base footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Base.Measurements;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase {
	public class PrintSplits : PrintSplitsEntryBase {
		#region static

		/// <summary>
		/// The job title is the sheet type, then the bib number if there is one, then the display
		/// name, e.g. "Splits 42 " followed by the name. Interim settings are rejected for team
		/// sheets, so nothing prints in that case.
		/// </summary>
		public static void PrintSplitsPrinter(Application application, ConnectionString printer, EntryEvent entry, InterimResultSettings irs = null, SplitsPrintOptions? splitsPrintOptionsOverride = null) {
			var name = entry.Class.Course.TeamResultSheetApplies ? "Team Result Sheet " : "Splits ";
			var number = entry.BibNumberForDisplay(true).Number;
			if (!string.IsNullOrEmpty(number)) {
				name += number + " ";
			}
			name += entry.Entry.NameForDisplay;
			var printJobParameters = new PrintJobParameters(printer, name, PrintOrientation.Portrait, requiresColor: true);

			if (!entry.Class.Course.TeamResultSheetApplies) {
				var print = new PrintSplits(application, printJobParameters, entry, irs, splitsPrintOptionsOverride);
				print.Print();
			} else {
				if (irs != null) {
					throw new ArgumentException("Cannot do interim results on a Team Result Sheet.");
				}
				CalculatedResult.PrintTeamResultSheet(application, printJobParameters, entry);
			}
		}

		/// <summary>
		/// Private, so instances come only from PrintSplitsPrinter. The result and the handicap
		/// result are computed here with irs and reused by every override below.
		/// </summary>
		PrintSplits(Application application, PrintJobParameters printJobParameters, EntryEvent entry, InterimResultSettings irs, SplitsPrintOptions? splitsPrintOptionsOverride)
			: base(application, printJobParameters, entry, irs, splitsPrintOptionsOverride) {

			this.resultAt = entry.GetResultAt(irs);
			this.handicapResult = entry.ResultForCombination(true, irs);
		}
		#endregion

		StoredResultAt resultAt;
		/// <summary>
		/// May be null. The header adds the handicap line only when it is set.
		/// </summary>
		ResultForCombination handicapResult;

		protected override string VariantName {
			get { return resultAt.VariantName; }
		}

		protected override Item[][] Header {
			get {
				var result = new List<Item[]>(base.Header);
				result.Add(Gap);

				var prefix = string.Empty;
				var content = string.Empty;
				// A disqualified entry leaves prefix empty and shows either the reason or
				// "Active", with no award level.
				if (!resultAt.Disq) {

					// A result method not listed here leaves prefix and content empty, so a blank
					// title line is still added.
					switch (entry.Class.Course.ResultMethod) {
					case ResultMethod.Time:
						prefix = "Time: ";
						content = entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTime);
						break;

					case ResultMethod.Points:
						prefix = "Score: ";
						content = entry.Class.Course.FormatPoints(resultAt.FinalScore, true);
						break;

					case ResultMethod.Laps:
						prefix = "Laps: ";
						content = entry.Class.Course.FormatLaps(resultAt.LapsScore);
						break;

					case ResultMethod.LiveEventMonitor:
						prefix = "Time: ";
						content = entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTime);
						// Live monitoring appends the long name of the last control reached, when
						// known.
						if (resultAt.LastSplitInterimResults != null) {
							content += " at " + resultAt.LastSplitInterimResults.Value.ControlNameLong;
						}
						break;
					}
					if (entry.Class.Course.GotAwards) {
						content += " " + AwardLevel.GetAwardLevel(entry);
					}
				} else {
					content = entry.ShouldShowDisqReason ? resultAt.DisqReason : "Active";
				}

				result.Add(Item.CreateFullWidthText(MinorTitleFont, prefix + content, Alignment.Left, true));

				if (handicapResult != null) {
					// Reuses the prefix chosen above, so a time course reads "<handicap name>
					// Time: <handicap result>".
					result.Add(Item.CreateFullWidthText(MinorTitleFont, HandicapTypeHelper.HandicapName(entry.Class) + " " + prefix + handicapResult.Representation(false), Alignment.Left, true));
				}

				result.Add(Gap);

				var detailPairs = new List<KeyValuePair<string, string>>();

				if (entry.Class.Course.ResultMethod == ResultMethod.Points) {
					detailPairs.Add(new KeyValuePair<string, string>("Points", resultAt.Score.ToString()));
				}
				if (entry.Class.Course.ResultMethod == ResultMethod.Points || entry.Class.Course.ResultMethod == ResultMethod.Laps) {
					detailPairs.Add(new KeyValuePair<string, string>("Time", entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTime)));
				}

				if (entry.Class.Course.ResultMethod == ResultMethod.Points) {
					// A bonus is stored as a negative penalty, so the sign is flipped. Penalty -5
					// shows "Bonus 5", Penalty 3 shows "Penalty -3", and 0 shows "Penalty 0".
					var displayPenalty = resultAt.Penalty * -1;
					if (displayPenalty > 0) {
						detailPairs.Add(new KeyValuePair<string, string>("Bonus", displayPenalty.ToString()));
					} else {
						detailPairs.Add(new KeyValuePair<string, string>("Penalty", displayPenalty.ToString()));
					}
					// Manual adjustments are looked up once per points setting. Missing or zero
					// values are skipped, and several settings can add repeated "Manual Bonus"
					// labels.
					foreach (var pointsSettings in entry.Class.Course.PointsSettings) {
						var bonusAdjust = entry.GetManualValue(ManualValuePrototype.FixedNamePointsBonusAdjust(pointsSettings)) as ManualValueDecimal;
						if (bonusAdjust != null && bonusAdjust.Value != 0) {
							detailPairs.Add(new KeyValuePair<string, string>("Manual Bonus", bonusAdjust.Value.ToString()));
						}

						var penaltyAdjust = entry.GetManualValue(ManualValuePrototype.FixedNamePointsPenaltyAdjust(pointsSettings)) as ManualValueDecimal;
						if (penaltyAdjust != null && penaltyAdjust.Value != 0) {
							detailPairs.Add(new KeyValuePair<string, string>("Manual Penalty", penaltyAdjust.Value.ToString()));
						}
					}
				}
				if (resultAt.TotalTimeBonus != TimeSpan.Zero) {
					detailPairs.Add(new KeyValuePair<string, string>("Total Bonus", entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimeBonus)));
				}
				if (resultAt.TotalTimePenalty != TimeSpan.Zero) {
					detailPairs.Add(new KeyValuePair<string, string>("Total Penalty", entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, resultAt.TotalTimePenalty)));
				}

				// These adjustments are looked up by fixed name. A value of any type other than
				// seconds is ignored.
				var timeBonusAdjust = entry.GetManualValue("TimeBonusAdjust") as ManualValueSeconds;
				if (timeBonusAdjust != null && timeBonusAdjust.ValueAsTimeSpan != TimeSpan.Zero) {
					detailPairs.Add(new KeyValuePair<string, string>("Manual Bonus", entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timeBonusAdjust.ValueAsTimeSpan)));
				}
				var timePenaltyAdjust = entry.GetManualValue("TimePenaltyAdjust") as ManualValueSeconds;
				if (timePenaltyAdjust != null && timePenaltyAdjust.ValueAsTimeSpan != TimeSpan.Zero) {
					detailPairs.Add(new KeyValuePair<string, string>("Manual Penalty", entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, timePenaltyAdjust.ValueAsTimeSpan)));
				}

				// The detail grid and its trailing gap appear only when at least one pair was
				// collected.
				if (detailPairs.Count > 0) {
					result.AddRange(FormatHeaderItems(GridFont, true, detailPairs.ToArray()));
					result.Add(Gap);
				}


				var cardRows = PrintSplitsHeaderHelper.SiCardNumberRows(entry);
				foreach (var row in cardRows) {
					result.Add(Item.CreateFullWidthText(GridFont, row, Alignment.Left, true));
				}

				result.Add(Gap);

				// Only the first pass (RepeatCount 0) through the start and finish controls prints
				// time lines. Later laps through them do not.
				foreach (var split in resultAt.Splits) {
					if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.StartControlNumber && split.RepeatCount == 0) {
						result.AddRange(PrintSplitsAllStartOrFinishTimes(split.TimeSources, false));
					}
					if (split.CourseControlNumber != null && split.CourseControlNumber == CourseControl.FinishControlNumber && split.RepeatCount == 0) {
						result.AddRange(PrintSplitsAllStartOrFinishTimes(split.TimeSources, true));
					}
				}

				return result.ToArray();
			}
		}

		protected override PrintReportBase.Group[] Groups {
			get {
				var result = new List<PrintSplitsGroup>();

				// With SuppressSplitTimes set, an empty array is returned and no splits table
				// prints.
				if (!entry.Event.GetSplitsPrintOption(SplitsPrintOptions.SuppressSplitTimes)) {
					var extraColumnType = ExtraColumnType.None;
					switch (entry.Class.Course.ResultMethod) {
					case ResultMethod.Time:
						// Time courses get a Laps column only if some split is a repeat visit.
						foreach (var split in resultAt.Splits) {
							if (split.RepeatCount > 0) {
								extraColumnType = ExtraColumnType.Laps;
								break;
							}
						}
						break;

					case ResultMethod.Points:
						extraColumnType = ExtraColumnType.Points;
						break;

					case ResultMethod.Laps:
						extraColumnType = ExtraColumnType.Laps;
						break;
					}

					result.Add(new PrintSplitsGroup(this, extraColumnType, resultAt.Splits));
				}

				return result.ToArray();
			}
		}

		/// <summary>
		/// Splits the detailed stage time keys into blocks, and the footer puts a gap before each
		/// block. A first pass records, per stage name, whether the stage has any Run keys and any
		/// Sector keys. A new block starts when the stage name changes and either stage has such
		/// keys. It also starts when the run number changes inside a stage that has both kinds.
		/// With no keys, one empty block is returned, so the footer prints a lone gap.
		/// </summary>
		StageTimeKey[][] GetStageTimeKeysStructured() {
			var keys = StageTimeKey.GetKeysDetail(entry, irs);

			var stageNameIncludesRun = new Dictionary<string, bool>();
			var stageNameIncludesNonRun = new Dictionary<string, bool>();

			foreach (var key in keys) {
				// Both dictionaries are filled together, so the lookups in the second loop find
				// every stage name.
				if (!stageNameIncludesRun.ContainsKey(key.StageName)) {
					stageNameIncludesRun.Add(key.StageName, false);
					stageNameIncludesNonRun.Add(key.StageName, false);
				}
				if (key.KeyType == StageTimeKeyType.Run) {
					stageNameIncludesRun[key.StageName] = true;
				}
				if (key.KeyType == StageTimeKeyType.Sector) {
					stageNameIncludesNonRun[key.StageName] = true;
				}
			}

			var structure = new List<StageTimeKey[]>();
			var subStructure = new List<StageTimeKey>();
			StageTimeKey prevKey = null;
			bool newGroup;
			foreach (var key in keys) {
				newGroup = false;
				if (prevKey != null) {
					if (prevKey.StageName != key.StageName) {
						if (stageNameIncludesRun[key.StageName] || stageNameIncludesNonRun[key.StageName]
																|| stageNameIncludesRun[prevKey.StageName] || stageNameIncludesNonRun[prevKey.StageName]) {
							newGroup = true;
						}
					} else {
						if (prevKey.RunNumber != key.RunNumber) {
							if (stageNameIncludesRun[key.StageName] && stageNameIncludesNonRun[key.StageName]) {
								newGroup = true;
							}
						}
					}
				}
				if (newGroup) {
					structure.Add(subStructure.ToArray());
					subStructure.Clear();
				}
				subStructure.Add(key);
				prevKey = key;
			}
			// Flushes the last open block, which the loop never closes.
			structure.Add(subStructure.ToArray());

			return structure.ToArray();
		}

		protected override Item[][] Footer {
			get {
				var result = new List<Item[]>();

				// Stages
				if (entry.Class.Course.UseStages) {
					foreach (var stageTimeKeys in GetStageTimeKeysStructured()) {
						AddFooterGap(result);
						foreach (var key in stageTimeKeys) {
							result.Add(PrintFooterSummaryPair(key.Title, entry.StageTimes.ResultForDisplay(key)));
						}
					}
					foreach (var penalty in StagePenalty.Get(entry)) {
						var title = penalty.StageName + " Penalty";
						if (!string.IsNullOrEmpty(penalty.Description)) {
							title += " (" + penalty.Description + ")";
						}
						// suppressZeros is false, so a zero penalty still shows its formatted
						// value.
						result.Add(PrintFooterSummaryPair(title, penalty.Value, suppressZeros: false));
					}

					if (resultAt.LiaisonExcess != TimeSpan.Zero) {
						result.Add(PrintFooterSummaryPair("Liaison Excess", resultAt.LiaisonExcess, suppressZeros: false));
					}

					if (resultAt.ExcludedExcess != TimeSpan.Zero) {
						result.Add(PrintFooterSummaryPair("Excluded Excess", resultAt.ExcludedExcess, suppressZeros: false));
					}

					if (entry.Class.Course.StageOptions.ShowJourneyTime) {
						result.Add(PrintFooterSummaryPair("Journey Time", resultAt.JourneyTime, suppressZeros: false));
					}
				}

				// Activities
				if (entry.Event.GetActivityOption(ActivityOptions.UseActivityReporting)) {
					AddFooterGap(result);
					foreach (var activity in entry.Class.Course.Activities(irs)) {
						result.Add(PrintFooterSummaryPair(activity, entry.GetActivityTime(activity).TotalTime, suppressZeros: false));
					}
				}

				// Laps
				foreach (var split in resultAt.Splits) {
					if (split.Laps != null) {
						string title = "Lap " + split.Laps.Value;
						if (!string.IsNullOrEmpty(split.LapSectionName)) {
							title = split.LapSectionName + " " + title;
						}
						if (eventObj.CanShowCompetitorRepresentationOnSplit && !string.IsNullOrEmpty(split.CompetitorRepresentation)) {
							title += " (" + split.CompetitorRepresentation + ")";
						}
						result.Add(PrintFooterSummaryPair(title, split.LapTime, suppressZeros: false));
					}
				}

				// Points only time limits
				if (entry.Class.Course.ResultMethod == ResultMethod.Points) {
					var timeLimitControls = entry.Class.Course.TimeLimitControls;
					if (timeLimitControls.Length > 0) {
						AddFooterGap(result);
						foreach (var control in timeLimitControls) {
							var controlNameShort = entry.Event.ControlNamingModel.CourseControlNameShort(control);
							var stats = entry.GetTimeLimitStats(control.Number);
							result.Add(PrintFooterSummaryPair(controlNameShort + " Points", stats.Score.ToString()));
							result.Add(PrintFooterSummaryPair(controlNameShort + " Time", stats.TimeTaken, suppressZeros: false));
							// The same sign flip as in the header: a negative stored penalty
							// prints as a bonus.
							var displayPenalty = stats.Penalty * -1;
							if (displayPenalty > 0) {
								result.Add(PrintFooterSummaryPair(controlNameShort + " Bonus", displayPenalty.ToString()));
							} else {
								result.Add(PrintFooterSummaryPair(controlNameShort + " Penalty", displayPenalty.ToString()));
							}
						}
					}
				}

				// Next event start time
				bool currentKeyReached = false;
				// Skips keys up to and including this entry's own event. It then prints the start
				// time for the next event only, and only if the competitor has an entry there with
				// a start list time. If the current key is never found, nothing prints.
				foreach (var eventKey in EntryEventKey.GetKeys(eventObj.CombinedEvent.FutureEvents(eventObj, true))) {
					if (!currentKeyReached) {
						if (eventKey == entry.EntryEventKey) {
							currentKeyReached = true;
						}
						continue;
					}
					var nextEntry = EntryEvent.GetForEntryMaster(entry.Entry, eventKey);
					if (nextEntry == null) {
						break;
					}
					if (!nextEntry.StartListTime.HasValue) {
						break;
					}
					AddFooterGap(result);
					result.Add(Item.CreateFullWidthText(GridFont, "Your start time for " + eventKey.Title + " is " + eventKey.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, nextEntry.StartListTime), Alignment.Left, true));
					break;
				}

				// Speed
				if (entry.Event.GetSplitsPrintOption(SplitsPrintOptions.IncludeAverageSpeed)) {
					var averageSpeed = entry.AverageSpeed;
					if (averageSpeed != null) {
						// With no distance, no units, or units other than kilometres or miles, the
						// unit stays empty. Math.Round rounds midpoints to even, so 12.5 prints as
						// 12.
						var displayUnit = "";
						if (entry.Class.Course.Distance != null && entry.Class.Course.Distance.Units != null) {
							switch (entry.Class.Course.Distance.Units.Value) {
							case UnitOfMeasure.Kilometres:
								displayUnit = "km/h";
								break;
							case UnitOfMeasure.Miles:
								displayUnit += "mph";
								break;
							}
						}
						AddFooterGap(result);
						result.Add(Item.CreateFullWidthText(GridFont, "Average speed of " + Math.Round(averageSpeed.Value).ToString() + " " + displayUnit, Alignment.Left, suppressBorders: false));
					}
				}

				// The base footer always comes after this class's own footer items.
				result.AddRange(base.Footer);

				return result.ToArray();
			}
		}

		/// <summary>
		/// A null time, or a zero time when suppressZeros is set, gives a title line with no value.
		/// </summary>
		Item[] PrintFooterSummaryPair(string title, TimeSpan? time, bool suppressZeros = false) {
			string value = null;
			if (time != null) {
				if (!suppressZeros || time.Value != TimeSpan.Zero) {
					value = eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, time.Value);
				}
			}
			return PrintFooterSummaryPair(title, value);
		}

		Item[] PrintFooterSummaryPair(string title, string value) {
			var result = new List<Item>();
			// The title takes the page width less 80 and the value sits right-aligned in the last
			// 80. An empty value leaves only the title.
			result.Add(Item.CreateText(GridFont, title + ":", Alignment.Left, PageWidth - 80));
			if (!string.IsNullOrEmpty(value)) {
				result.Add(Item.CreateText(GridFont, value, Alignment.Right, 80));
			}
			return result.ToArray();
		}

		Item[][] PrintSplitsAllStartOrFinishTimes(StoredTimeSource[] sources, bool isFinish) {
			var result = new List<Item[]>();

			// A single source prints one "Start Time:" or "Finish Time:" line, or nothing if it
			// has no time. Zero or several sources take the list branch, so zero sources print
			// just the heading and a gap.
			if (sources.Length == 1) {
				if (sources[0].Time.HasValue) {
					result.Add(Item.CreateFullWidthText(GridFont, (isFinish ? "Finish" : "Start") + " Time: " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, sources[0].Time), Alignment.Left, suppressBorders: false));
				}
			} else {
				result.Add(Item.CreateFullWidthText(GridFont, (isFinish ? "Finish" : "Start") + " Times:", Alignment.Left, suppressBorders: false));

				var filteredSources = new List<StoredTimeSource>();

				foreach (var source in sources) {
					if (source.Time != null) {
						filteredSources.Add(source);
					}
				}

				bool used = true;
				// The first source that has a time is the one marked "[used]"; sources without a
				// time are dropped before marking.
				foreach (var source in filteredSources) {
					var timeStamp = CommonFunctions.FormatEnumName(source.Source.ToString()) + ": " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, source.Time);
					if (!string.IsNullOrEmpty(source.WaveName)) {
						timeStamp += " (" + source.WaveName + ")";
					}
					if (used) {
						timeStamp += " [used]";
						used = false;
					}
					result.Add(Item.CreateFullWidthText(GridFont, timeStamp, Alignment.Left, suppressBorders: false));
				}

				result.Add(Gap);
			}

			return result.ToArray();
		}
		#region Group classes

		/// <summary>
		/// Selects what the splits table's third column shows; None hides that column.
		/// </summary>
		enum ExtraColumnType {
			None,
			Points,
			Laps
		}

		/// <summary>
		/// The four columns are created in display order. Each Column's Number is what ColumnValue,
		/// ColumnTitle and ColumnAlign compare against.
		/// </summary>
		class PrintSplitsGroup : StandardFormatGroup<PrintSplits> {
			ExtraColumnType extraColumnType;
			StoredSplit[] splits;

			Column Control { get; set; }

			Column Extra { get; set; }

			Column Leg { get; set; }

			Column Elapsed { get; set; }

			public PrintSplitsGroup(PrintSplits printJob, ExtraColumnType extraColumnType, StoredSplit[] splits)
				: base(printJob) {
				this.extraColumnType = extraColumnType;
				this.splits = splits;
				this.Control = new Column(this.columns);
				this.Extra = new Column(this.columns);
				this.Leg = new Column(this.columns);
				this.Elapsed = new Column(this.columns);
			}

			protected override GroupRow[] Rows {
				get {
					var result = new List<PrintSplitsGroupRow>();
					foreach (var split in splits) {
						// Splits flagged SuppressSplit get no row, though they still feed the
						// header and footer loops.
						if (split.SuppressSplit) {
							continue;
						}
						result.Add(new PrintSplitsGroupRow(this, split));
					}
					return result.ToArray();
				}
			}

			class PrintSplitsGroupRow : GroupRow<PrintSplitsGroup> {
				StoredSplit split;

				public PrintSplitsGroupRow(PrintSplitsGroup group, StoredSplit split)
					: base(group) {
					this.split = split;
				}

				public override string ColumnValue(int colNo) {
					if (colNo == Group.Control.Number) {
						// Builds e.g. "<sequence> <long name> [excl] <error>", with the marker and
						// the error added only when present.
						var result = split.PublishedSequence;
						result += " " + split.ControlNameLong;
						if (split.ExcludedTime != null) {
							result += " [excl]";
						}
						if (!string.IsNullOrEmpty(split.Error)) {
							result += " " + split.Error;
						}
						return result;
					}

					if (colNo == Group.Extra.Number) {
						var result = string.Empty;
						switch (Group.extraColumnType) {
						case ExtraColumnType.Points:
							// Shows net points, e.g. Points 30 with PenaltyPoints 10 prints 20.
							result = (split.Points - split.PenaltyPoints).ToString();
							break;

						case ExtraColumnType.Laps:
							if (split.Laps != null) {
								result = split.Laps.Value.ToString();
							}
							break;
						}
						return result;
					}

					if (colNo == Group.Leg.Number) {
						return PrintJob.entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg);
					}

					if (colNo == Group.Elapsed.Number) {
						return PrintJob.entry.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed);
					}

					return string.Empty;
				}
			}

			protected override bool ColumnApplies(int columnNo) {
				// Every column applies except Extra, which is hidden when its type is None.
				return columnNo != Extra.Number || extraColumnType != ExtraColumnType.None;
			}

			protected override string ColumnTitle(int colNo) {
				if (colNo == Control.Number) {
					return "Control";
				} else if (colNo == Extra.Number) {
					// The Extra title comes from the enum name, giving "Points" or "Laps".
					return CommonFunctions.FormatEnumName(extraColumnType.ToString());
				} else if (colNo == Leg.Number) {
					return "Leg";
				} else if (colNo == Elapsed.Number) {
					return "Elapsed";
				} else {
					return string.Empty;
				}
			}

			protected override Alignment ColumnAlign(int colNo) {
				if (colNo == Extra.Number || colNo == Leg.Number || colNo == Elapsed.Number) {
					return Alignment.Right;
				} else {
					return Alignment.Left;
				}
			}

			protected override int? ColumnFillRow {
				get { return Control.Number; }
			}
		}
		#endregion
	}
}
