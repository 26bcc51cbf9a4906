/*
 * Lists recent punches at a lap-end control, adding lap time, lap number, fastest lap, lap
 * section, elapsed and remaining time taken from the competitor's stored splits. OpenViewShowData
 * walks every course variant of the event to collect the lap-end control masters for the
 * drop-down. The same walk sets the showSectionNames, showElapsed and showRemaining flags.
 * EnabledColumns turns the three optional columns on from those flags, and GetResult fills the
 * added cells for each punch. Through its interfaces the view needs the ReplayOrFinish licence
 * product and accepts only courses with lap controls.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
	public class RecentLapsView : SiTimingRecentPunchScoreboardExtended, ILicenceRestrictedView, ICourseTypeRestrictedView {
		/// <summary>
		/// One static column set is shared by every instance, so the column numbers it hands out
		/// match across the width, alignment, name, result and enabled-column overrides.
		/// </summary>
		private static ColumnsExtended columns = new ColumnsExtended();
		/// <summary>
		/// These three flags are recomputed on each OpenViewShowData and decide which optional
		/// columns EnabledColumns adds.
		/// </summary>
		private bool showSectionNames;
		private bool showElapsed;
		private bool showRemaining;
		private DropDownList<ControlMaster> lapEnd;

		public RecentLapsView(SiTiming application, View parentView, bool testing) : base(application, parentView, columns, testing) {
		}

		protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl) {
			Label[] labelSet = base.CreateSelectionControls(scoreboardControl);
			
			this.lapEnd = new DropDownList<ControlMaster>(this);
			this.lapEnd.BlankMode = DropDownListBlankMode.AddBlankOption;
			this.lapEnd.Label = "Lap End Control";
			return labelSet;
		}

		public override string GetName() {
			string name = "Recent Laps";
			if (this.testing) {
				name += " (Test)";
			}
			return name;
		}

		protected override string ScoreboardTitle {
			get {
				return this.GetName();
			}
		}

		public LicenceDetails.Products LicenceProductRequired() {
			return LicenceDetails.Products.ReplayOrFinish;
		}

		public bool CourseAllowed(Course course) {
			return course.GotLapControls;
		}

		protected override void OpenViewShowData() {
			List<ControlMaster> endMasters = new List<ControlMaster>();
			// The flags are reset first so that columns switched on for earlier event data do not
			// stay on.
			this.showSectionNames = false;
			this.showElapsed = false;
			this.showRemaining = false;

			foreach (Course course in Course.GetCoursesForEvent(this.DataTableCacheGet.Event)) {
				foreach (CourseVariant courseVariant in course.Variants) {
					CourseControl startControl = courseVariant.StartControl;
					// Elapsed is shown once any variant has a start control whose time precedence
					// uses some source other than punching alone.
					if (startControl != null && !TimePrecedenceHelper.OnlyContainsSource(startControl.TimePrecedence, TimePrecedence.Punching)) {
						this.showElapsed = true;
					}

					int splitCount = 0;
					// Only sections whose first control has the ControlType.None bit count here;
					// the last control of each such section is taken as a lap end.
					foreach (CourseControl[] section in CalculatedResult.SplitCourseIntoSections(courseVariant.Controls)) {
						if ((section[0].ControlType & ControlType.None) > 0) {
							splitCount++;
							if (section[section.Length - 1].TimeLimitConfig != null) {
								this.showRemaining = true;
							}
							// Several variants can share one end control, so the Contains check
							// keeps each master in the list only once.
							if (!endMasters.Contains(section[section.Length - 1].ControlMaster)) {
								endMasters.Add(section[section.Length - 1].ControlMaster);
							}
						}
					}
					// Section names are worth showing only when some single variant has two or
					// more counted sections.
					if (splitCount > 1) {
						this.showSectionNames = true;
					}
				}
			}
			// With one lap-end control the list is hidden and uses PickFirstOnClear instead of a
			// blank option. With none it is hidden and keeps the blank option. With two or more it
			// is shown with a blank option.
			this.lapEnd.Visible = endMasters.Count > 1;
			this.lapEnd.BlankMode = endMasters.Count == 1 ? DropDownListBlankMode.PickFirstOnClear : DropDownListBlankMode.AddBlankOption;
			this.lapEnd.SetDataDirect(endMasters.ToArray());

			base.OpenViewShowData();
		}

		protected override ControlMaster GetControlMasterForRecent() {
			return this.lapEnd.Value;
		}

		/// <summary>
		/// Only this view's own columns get fixed widths here; any other column number falls
		/// through to the base.
		/// </summary>
		protected override int GetDefaultWidth(int columnNo) {
			if (columnNo == columns.LastLap.Number) {
				return 10;
			}
			if (columnNo == columns.LapNumber.Number) {
				return 9;
			}
			if (columnNo == columns.FastestLap.Number) {
				return 10;
			}
			if (columnNo == columns.LapSectionName.Number) {
				return 12;
			}
			if (columnNo == columns.Elapsed.Number) {
				return 10;
			}
			if (columnNo == columns.Remaining.Number) {
				return 10;
			}
			return base.GetDefaultWidth(columnNo);
		}

		protected override bool GetRightAlign(int columnNo) {
			if (columnNo == columns.LastLap.Number || columnNo == columns.LapNumber.Number || columnNo == columns.FastestLap.Number || columnNo == columns.Elapsed.Number || columnNo == columns.Remaining.Number) {
				return true;
			}
			return base.GetRightAlign(columnNo);
		}

		protected override string GetColumnNameForColumnSelector(int columnNo) {
			if (columnNo == columns.LastLap.Number) {
				return "Last Lap";
			}
			if (columnNo == columns.LapNumber.Number) {
				return "Lap";
			}
			if (columnNo == columns.FastestLap.Number) {
				return "Fastest Lap";
			}
			if (columnNo == columns.LapSectionName.Number) {
				return "Lap Section";
			}
			if (columnNo == columns.Elapsed.Number) {
				return "Elapsed";
			}
			if (columnNo == columns.Remaining.Number) {
				return "Remaining";
			}
			return base.GetColumnNameForColumnSelector(columnNo);
		}

		/// <summary>
		/// Starts from the base row, then finds the first stored split whose time of day equals the
		/// punch's calculated time and that has both a lap count and a lap time. If no such split
		/// exists, the whole row is dropped by returning null. A null base row is passed through
		/// unchanged.
		/// </summary>
		protected override ScoreboardResult[] GetResult(PunchBaseToSiCard punch) {
			ScoreboardResult[] result = base.GetResult(punch);
			if (result != null) {
				StoredSplit? lastSplit = null;
				if (punch.SiCard.EntryEvent.GotResultData) {
					foreach (StoredSplit split in punch.SiCard.EntryEvent.Result.Splits) {
						if (split.TimeOfDay == punch.Punch.CalculatedTimeOfDay && split.Laps.HasValue && split.LapTime.HasValue) {
							lastSplit = split;
							break;
						}
					}
				}

				if (!lastSplit.HasValue) {
					result = null;
				} else {
					result[columns.LastLap.Number] = new ScoreboardResult(punch.SiCard.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lastSplit.Value.LapTime));
					// The lap count is formatted with CommonFunctions.SmartPosition, not printed
					// as a plain number.
					result[columns.LapNumber.Number] = new ScoreboardResult(CommonFunctions.SmartPosition(lastSplit.Value.Laps.Value));
					// The fastest lap is searched only within the same lap section as this split;
					// the cell is blank when none is found.
					StoredSplit? fastestSplit = LapSectionHelper.GetFastestLapEntry(punch.SiCard.EntryEvent.Result, lastSplit.Value.LapSectionName);
					result[columns.FastestLap.Number] = new ScoreboardResult(fastestSplit.HasValue ? punch.SiCard.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, fastestSplit.Value.LapTime) : string.Empty);
					result[columns.LapSectionName.Number] = new ScoreboardResult(lastSplit.Value.LapSectionName ?? string.Empty);
					result[columns.Elapsed.Number] = new ScoreboardResult(punch.SiCard.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, lastSplit.Value.Elapsed));

					string remaining = string.Empty;
					// The time limit is looked up on the control of the competitor's own course
					// variant, matched by variant name, whose number equals the split's course
					// control number.
					if (this.showRemaining) {
						foreach (CourseVariant courseVariant in punch.SiCard.EntryEvent.Class.Course.Variants) {
							if (courseVariant.VariantName == punch.SiCard.EntryEvent.Result.VariantName) {
								foreach (CourseControl courseControl in courseVariant.Controls) {
									if (courseControl.Number == lastSplit.Value.CourseControlNumber.Value && courseControl.TimeLimitConfig != null) {
										// A time-of-day limit is taken from the split's time of
										// day. Otherwise the limit is a duration taken from
										// elapsed time; for example, a 3:00:00 limit with 2:45:10
										// elapsed gives 0:14:50.
										if (courseControl.TimeLimitConfig.TimeLimitIsTimeOfDay) {
											if (lastSplit.Value.TimeOfDay.HasValue) {
												remaining = punch.SiCard.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, courseControl.TimeLimitConfig.TimeLimit - lastSplit.Value.TimeOfDay.Value);
											}
										} else {
											if (lastSplit.Value.Elapsed.HasValue) {
												remaining = punch.SiCard.EntryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, courseControl.TimeLimitConfig.TimeLimit - lastSplit.Value.Elapsed.Value);
											}
										}
									}
								}
							}
						}
					}
					// This cell is always set, and it stays empty when no limit applies or
					// showRemaining is off.
					result[columns.Remaining.Number] = new ScoreboardResult(remaining);
				}
			}
			return result;
		}

		protected override int[] EnabledColumns() {
			// This local list hides the static field of the same name, so the column set is
			// reached through RecentLapsView.columns below.
			List<int> columns = new List<int>(base.EnabledColumns());
			columns.Add(RecentLapsView.columns.LastLap.Number);
			columns.Add(RecentLapsView.columns.LapNumber.Number);
			columns.Add(RecentLapsView.columns.FastestLap.Number);
			if (this.showSectionNames) {
				columns.Add(RecentLapsView.columns.LapSectionName.Number);
			}
			if (this.showElapsed) {
				columns.Add(RecentLapsView.columns.Elapsed.Number);
			}
			if (this.showRemaining) {
				columns.Add(RecentLapsView.columns.Remaining.Number);
			}
			return columns.ToArray();
		}

		/// <summary>
		/// Explicit interface implementation that hands ICourseTypeRestrictedView the base class's
		/// event cache.
		/// </summary>
		DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet {
			get {
				return base.DataTableCacheGet;
			}
		}

		private class ColumnsExtended : Columns {
			public Column LastLap { get; private set; }
			public Column LapNumber { get; private set; }
			public Column FastestLap { get; private set; }
			public Column LapSectionName { get; private set; }
			public Column Elapsed { get; private set; }
			public Column Remaining { get; private set; }

			public ColumnsExtended() {
				LastLap = new Column(columns);
				LapNumber = new Column(columns);
				FastestLap = new Column(columns);
				LapSectionName = new Column(columns);
				Elapsed = new Column(columns);
				Remaining = new Column(columns);
			}
		}
	}
}
