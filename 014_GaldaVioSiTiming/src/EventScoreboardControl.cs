/*
 * Links an interim-results selector and a course/class selection helper to a scoreboard, and
 * answers the scoreboard's questions for each column: its title, default width, alignment, whether
 * it starts selected, which columns a course shows, and what each result row's cells contain.
 * ColumnsBasic fixes the set and order of columns once, sizing its repeating columns from the
 * event's custom fields and the largest lap-section count of any course. The call order matters:
 * construct with a view, call CreateControls to build the helper and the InterimResultsControl,
 * then OpenControl to store the columns, before any per-column or per-row method runs, since all
 * of them read the stored columns. Whether an interim point is chosen (interimResults.Value
 * non-null) widens which lap, location and time-behind columns a course shows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base = GaldaVio.Base;
using Constants = GaldaVio.Constants;
using Data = GaldaVio.Data;
using Drawing = System.Drawing;
using SIBase = GaldaVio.SiTimingBase;
using WinBase = GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	// Scoreboard functionality: this class links an InterimResultsControl with a Scoreboard to enable display of interim results
	// and columns that relate to interim results.
	public class EventScoreboardControl
	{
		// Columns
		public class ColumnsBasic : Base.ColumnsBase
		{
			/// <summary>
			/// Largest lap-section count over all courses that are lap-based or have lap controls;
			/// it sets how many FastestLap columns exist so every such course's sections fit.
			/// Example: laps courses with 1 and 3 sections give 3 FastestLap columns, and a course
			/// with neither stays at 0.
			/// </summary>
			private int maxNumberLapSections;
			
			public Base.Column Position { get; private set; }
			public Base.Column BibNumber { get; private set; }
			public Base.Column Name { get; private set; }
			public Base.Column CompetitorNames { get; private set; }
			public Base.Column Club { get; private set; }
			public Base.Column Country { get; private set; }
			public Base.Column Eligibility { get; private set; }
			public Base.RepeatingColumn CustomField { get; private set; }
			public Base.Column Course { get; private set; }
			public Base.Column Class { get; private set; }
			public Base.Column Category { get; private set; }
			public Base.Column Active { get; private set; }
			public Base.Column Time { get; private set; }
			public Base.Column TimeBehind { get; private set; }
			public Base.Column Score { get; private set; }
			public Base.Column Laps { get; private set; }
			public Base.Column LastLocation { get; private set; }
			public Base.Column TimeOfDay { get; private set; }
			public Base.Column AwardLevel { get; private set; }
			public Base.Column StartWave { get; private set; }
			public Base.RepeatingColumn FastestLap { get; private set; }
			public Base.Column LastLap { get; private set; }
			public Base.Column LastLapSectionName { get; private set; }
			public Base.Column ExcludedExcess { get; private set; }
			public Base.Column LiaisonExcess { get; private set; }
			public Base.Column TotalPenalty { get; private set; }
			public Base.Column TotalBonus { get; private set; }

			/// <summary>
			/// allCourses should include every course later passed to EnabledColumnsPerCourse or
			/// reached through FillResultRow, because their lap-section indexes go into
			/// FastestLap.Columns. When autoAddFinalColumns is false, StartWave through TotalBonus
			/// stay null until AddFinalColumns is called, and the lookup methods below dereference
			/// them.
			/// </summary>
			public ColumnsBasic(SIBase.Event eventObj, SIBase.Course[] allCourses, bool autoAddFinalColumns = true)
				: base(false)
			{
				maxNumberLapSections = 0;
				foreach (SIBase.Course course in allCourses)
				{
					// Only the single variant's section count is read, through OnlyVariant.
					if (course.ResultMethod == SIBase.ResultMethod.Laps || course.GotLapControls)
					{
						maxNumberLapSections = Math.Max(maxNumberLapSections, course.OnlyVariant.NumberLapSections);
					}
				}

				// Add columns
				Position = new Base.Column(columns);
				// Each column is built on the shared columns collection, so the order of these
				// statements is the column order.
				BibNumber = new Base.Column(columns);
				Name = new Base.Column(columns);
				CompetitorNames = new Base.Column(columns);
				Club = new Base.Column(columns);
				Country = new Base.Column(columns);
				Eligibility = new Base.Column(columns);
				// Repeats once per visible custom field, so with no visible fields this adds no
				// columns, and the index x used later maps to VisibleCustomFields[x].
				CustomField = new Base.RepeatingColumn(columns, eventObj.CombinedEvent.VisibleCustomFields.Length);
				Course = new Base.Column(columns);
				Class = new Base.Column(columns);
				Category = new Base.Column(columns);
				Active = new Base.Column(columns);
				Time = new Base.Column(columns);
				TimeBehind = new Base.Column(columns);
				Score = new Base.Column(columns);
				// Add Laps after Score. so column ordering stays the same when updated.
				Laps = new Base.Column(columns);
				LastLocation = new Base.Column(columns);
				TimeOfDay = new Base.Column(columns);
				AwardLevel = new Base.Column(columns);
				if (autoAddFinalColumns)
				{
					AddFinalColumns();
				}
			}

			/// <summary>
			/// Must run once, after the constructor has computed maxNumberLapSections, since
			/// FastestLap is sized from it; a derived class passing false to the constructor can
			/// add its own columns first and then call this.
			/// </summary>
			protected void AddFinalColumns()
			{
				StartWave = new Base.Column(columns);
				FastestLap = new Base.RepeatingColumn(columns, maxNumberLapSections);
				LastLap = new Base.Column(columns);
				LastLapSectionName = new Base.Column(columns);
				ExcludedExcess = new Base.Column(columns);
				LiaisonExcess = new Base.Column(columns);
				TotalPenalty = new Base.Column(columns);
				TotalBonus = new Base.Column(columns);
			}
		}

		// Private variables
		private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;// Shared lists of courses and classes
		/// <summary>
		/// Created in CreateControls; its Value being non-null means an interim point is selected,
		/// which GotLaps and EnabledColumnsPerCourse use to add lap, location and time-behind
		/// columns.
		/// </summary>
		private InterimResultsControl interimResults;
		protected WinBase.View<SiTiming, SIBase.SiTimingDatabase, DataTableCacheGetEvent> view;
		/// <summary>
		/// Null until OpenControl is called.
		/// </summary>
		private ColumnsBasic columns;
		
		// Constructor
		public EventScoreboardControl(WinBase.View<SiTiming, SIBase.SiTimingDatabase, DataTableCacheGetEvent> view)
		{
			this.view = view;
		}

		// Create control and link to scoreboard
		public virtual WinBase.SerialPortConnectionControl[] CreateControls(InterimResultsControl.ChangeInterimResultsDelegate changeResultsAt)
		{
			// The helper must exist before the InterimResultsControl that takes it, and its
			// AppliesDelegate can only be set once interimResults exists, since it points at
			// interimResults.CourseApplies.
			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(view);
			interimResults = new InterimResultsControl(view, courseClassSelectionHelper, true);
			interimResults.ChangeResultsAtDelegate = changeResultsAt;
			courseClassSelectionHelper.AppliesDelegate = new CourseClassSelectionHelper<DataTableCacheGetEvent>.CourseAppliesDelegate(interimResults.CourseApplies);
			// Returns one entry wrapping the interim-results control, flagged DisableOnConnect.
			return new WinBase.SerialPortConnectionControl[] { new WinBase.SerialPortConnectionControl(interimResults, WinBase.SerialPortConnectionControlEnabledType.DisableOnConnect, null) };
		}
		
		// For use externally
		public CourseClassSelectionHelper<DataTableCacheGetEvent> CourseClassSelectionHelper { get { return courseClassSelectionHelper; } }
		public InterimResultsControl InterimResults { get { return interimResults; } }

		// For use externally
		public virtual void OpenControl(ColumnsBasic columns)
		{
			// Stores the column layout that every lookup and FillResultRow reads, then configures
			// the interim-results control.
			this.columns = columns;
			interimResults.Configure(true);
		}
		
		// Column headers
		public string GetTitle(int columnNo, SIBase.ICourseClass courseClass)
		{
			// The repeating columns are tested first because each covers a range of column
			// numbers; the repeat pointer is the index within that range, used here as an index
			// into VisibleCustomFields.
			if (columns.CustomField.ContainsColumnNo(columnNo))
			{
				return view.DataTableCacheGet.Event.CombinedEvent.VisibleCustomFields[columns.CustomField.GetRepeatPtrFromColumnNumber(columnNo)].CustomFieldName;
			}
			else if (columns.FastestLap.ContainsColumnNo(columnNo))
			{
				// The lap-section name comes from the single variant, so with no course/class or
				// more than one variant the generic title is used; otherwise a course whose
				// section 0 is named, say, Loop gives "Fastest Loop Lap".
				if (courseClass == null || courseClass.CourseDetails.Variants.Length > 1)
				{
					return "Fastest Lap";
				}
				else
				{
					return "Fastest " + courseClass.CourseDetails.OnlyVariant.LapSectionNameForReporting(columns.FastestLap.GetRepeatPtrFromColumnNumber(columnNo)) + " Lap";
				}
			}
			else if (columnNo == columns.Position.Number)
			{
				return "Pos.";
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				// The bib column title comes from the event's bib number type label.
				return SIBase.EntryEvent.BibNumberTypeLabel(view.DataTableCacheGet.Event, true);
			}
			else if (columnNo == columns.Name.Number)
			{
				return "Name";
			}
			else if (columnNo == columns.CompetitorNames.Number)
			{
				return "Competitor Names";
			}
			else if (columnNo == columns.Course.Number)
			{
				return "Course";
			}
			else if (columnNo == columns.Class.Number)
			{
				return "Class";
			}
			else if (columnNo == columns.Category.Number)
			{
				// Category and Club titles use the event's configured type label, or empty when
				// that type is not set.
				if (view.DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
				{
					return view.DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.Active.Number)
			{
				return "Status";
			}
			else if (columnNo == columns.Club.Number)
			{
				if (view.DataTableCacheGet.Event.CombinedEvent.ClubType != null)
				{
					return view.DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.Country.Number)
			{
				// Country gets a title only for the combined view where no course/class is given;
				// per-course views get an empty header.
				if (courseClass == null)
				{
					return "Country";
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.Eligibility.Number)
			{
				// With exactly one eligibility the column is headed by that eligibility's name,
				// otherwise by the generic word.
				if (view.DataTableCacheGet.Event.CombinedEvent.Eligibility.Length == 1)
				{
					return view.DataTableCacheGet.Event.CombinedEvent.Eligibility[0].Name;
				}
				else
				{
					return "Eligibility";
				}
			}
			else if (columnNo == columns.Time.Number)
			{
				return "Time";
			}
			else if (columnNo == columns.TimeBehind.Number)
			{
				return "Behind";
			}
			else if (columnNo == columns.Score.Number)
			{
				string retString = "Score";
				if (courseClass != null)
				{
					// Only points settings 0 are read; a non-empty currency replaces "Score" as
					// the header.
					SIBase.IPointsSettings ps = courseClass.CourseDetails.GetPointsSettings(0);
					if (!String.IsNullOrEmpty(ps.Currency))
					{
						retString = ps.Currency;
					}
				}
				return retString;
			}
			else if (columnNo == columns.Laps.Number)
			{
				return "Laps";
			}
			else if (columnNo == columns.LastLocation.Number)
			{
				return "Last Location";
			}
			else if (columnNo == columns.TimeOfDay.Number)
			{
				return "Time of Day";
			}
			else if (columnNo == columns.AwardLevel.Number)
			{
				return "Award";
			}
			else if (columnNo == columns.StartWave.Number)
			{
				return "Start Wave";
			}
			else if (columnNo == columns.LastLap.Number)
			{
				return "Last Lap";
			}
			else if (columnNo == columns.LastLapSectionName.Number)
			{
				return "Last Lap Section";
			}
			else if (columnNo == columns.ExcludedExcess.Number)
			{
				return "Excl Excess";
			}
			else if (columnNo == columns.LiaisonExcess.Number)
			{
				return "Liaison Excess";
			}
			else if (columnNo == columns.TotalPenalty.Number)
			{
				return "Penalty";
			}
			else if (columnNo == columns.TotalBonus.Number)
			{
				return "Bonus";
			}
			// Column numbers that match none of the columns get an empty title.
			return string.Empty;
		}
		
		// Fixed column widths (in number of characters)
		public int GetDefaultWidth(int columnNo)
		{
			// Widths are counts of characters; repeating columns share one width for every repeat.
			if (columns.CustomField.ContainsColumnNo(columnNo))
			{
				return 12;
			}
			else if (columns.FastestLap.ContainsColumnNo(columnNo))
			{
				return 10;
			}
			else if (columnNo == columns.Position.Number)
			{
				return 5;
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				return 8;
			}
			else if (columnNo == columns.Name.Number)
			{
				return 19;
			}
			else if (columnNo == columns.CompetitorNames.Number)
			{
				return 19;
			}
			else if (columnNo == columns.Course.Number)
			{
				return 11;
			}
			else if (columnNo == columns.Class.Number)
			{
				return 11;
			}
			else if (columnNo == columns.Category.Number)
			{
				return 6;
			}
			else if (columnNo == columns.Active.Number)
			{
				return 6;
			}
			else if (columnNo == columns.Club.Number)
			{
				// Club width is delegated to SiTimingScoreboard.DefaultClubWidth for the combined
				// event.
				return SiTimingScoreboard.DefaultClubWidth(view.DataTableCacheGet.Event.CombinedEvent);
			}
			else if (columnNo == columns.Country.Number)
			{
				return 3;
			}
			else if (columnNo == columns.Eligibility.Number)
			{
				return 6;
			}
			else if (columnNo == columns.Time.Number)
			{
				return 9;
			}
			else if (columnNo == columns.TimeBehind.Number)
			{
				return 9;
			}
			else if (columnNo == columns.Score.Number)
			{
				return 9;
			}
			else if (columnNo == columns.Laps.Number)
			{
				return 9;
			}
			else if (columnNo == columns.LastLocation.Number)
			{
				return 12;
			}
			else if (columnNo == columns.TimeOfDay.Number)
			{
				return 10;
			}
			else if (columnNo == columns.AwardLevel.Number)
			{
				return 9;
			}
			else if (columnNo == columns.StartWave.Number)
			{
				return 12;
			}
			else if (columnNo == columns.LastLap.Number)
			{
				return 10;
			}
			else if (columnNo == columns.LastLapSectionName.Number)
			{
				return 12;
			}
			else if (columnNo == columns.ExcludedExcess.Number)
			{
				return 9;
			}
			else if (columnNo == columns.LiaisonExcess.Number)
			{
				return 9;
			}
			else if (columnNo == columns.TotalPenalty.Number)
			{
				return 9;
			}
			else if (columnNo == columns.TotalBonus.Number)
			{
				return 9;
			}
			return 100;    // Which will be limited to the max size of the list view
		}
		
		// Determines if you want a column to be right aligned (numerics). This is additional to the above.
		public bool GetRightAlign(int columnNo)
		{
			// Fastest-lap repeats, time, score, laps, last lap, both excess columns, penalty and
			// bonus are right-aligned; every other column, including TimeBehind and TimeOfDay,
			// returns false.
			if (columns.FastestLap.ContainsColumnNo(columnNo) || columnNo == columns.Time.Number || columnNo == columns.Score.Number || columnNo == columns.Laps.Number || columnNo == columns.LastLap.Number || columnNo == columns.ExcludedExcess.Number || columnNo == columns.LiaisonExcess.Number || columnNo == columns.TotalPenalty.Number || columnNo == columns.TotalBonus.Number)
			{
				return true;
			}
			return false;
		}

		public bool ColumnSelectedByDefault(int columnNo)
		{
			// Penalty and bonus start unselected even though EnabledColumnsPerCourse always lists
			// them.
			if (columnNo == columns.TotalPenalty.Number || columnNo == columns.TotalBonus.Number)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Lap-based courses always show lap columns; courses that only have lap controls show them
		/// only while an interim point is selected.
		/// </summary>
		private bool GotLaps(SIBase.Course course)
		{
			return course.ResultMethod == SIBase.ResultMethod.Laps || (course.GotLapControls && interimResults.Value != null);
		}

		// Initial column selection
		public int[] EnabledColumnsPerCourse(SIBase.Course course, bool courseBased)
		{
			// The list keeps insertion order and is not sorted, so the returned numbers are not in
			// column order.
			List<int> enabledNumbers = new List<int> { columns.Name.Number, columns.Time.Number, columns.TotalPenalty.Number, columns.TotalBonus.Number };		// Fix the ordering of these columns so the number of available columns is independent of course or event settings
			// Position is left out when the combined event has a non-competitive sort order.
			if (!course.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue)
			{
				enabledNumbers.Add(columns.Position.Number);
			}
			if (course.Event.BibNumberApplies(true))
			{
				enabledNumbers.Add(columns.BibNumber.Number);
			}
			if (courseBased)
			{
				// The Class column is only offered in course-based views, and only when at least
				// one class on this course counts as a true class per Class.AreAnyTrueClasses.
				List<SIBase.Class> relevantClasses = new List<SIBase.Class>();
				foreach (SIBase.Class cl in this.courseClassSelectionHelper.AllClasses)
				{
					if (cl.Course == course)
					{
						relevantClasses.Add(cl);
					}
				}
				if (SIBase.Class.AreAnyTrueClasses(relevantClasses.ToArray()))
				{
					enabledNumbers.Add(columns.Class.Number);
				}
			}
			if (course.Event.CombinedEvent.NameStyleShowCompetitorNameAnyNumberCompetitors())
			{
				enabledNumbers.Add(columns.CompetitorNames.Number);
			}
			if (course.Event.CombinedEvent.CategoryType != null)
			{
				enabledNumbers.Add(columns.Category.Number);
			}
			if (course.Event.CombinedEvent.ClubType != null)
			{
				enabledNumbers.Add(columns.Club.Number);
			}
			if (course.Event.CombinedEvent.UseCountry)
			{
				enabledNumbers.Add(columns.Country.Number);
			}
			if (course.Event.CombinedEvent.Eligibility.Length > 0)
			{
				enabledNumbers.Add(columns.Eligibility.Number);
			}
			if (course.StartContainsMiniMassWithWaveNames())
			{
				enabledNumbers.Add(columns.StartWave.Number);
			}
			// Status is left out only when the event both uses non-download data (Yes) and allows
			// multiple downloads; any other combination adds it.
			if (course.Event.UseNonDownloadData != SIBase.UseNonDownloadData.Yes || course.Event.NumberDownloads != SIBase.NumberDownloads.Multiple)
			{ 
				enabledNumbers.Add(columns.Active.Number);
			}
			// Relies on CustomField having been built with the same VisibleCustomFields length;
			// indexes past that would throw.
			for (int x = 0; x < course.Event.CombinedEvent.VisibleCustomFields.Length; ++x)
			{
				enabledNumbers.Add(columns.CustomField.Columns[x].Number);
			}

			// Add Laps after Score. so column ordering stays the same when updated.
			if (course.ResultMethod == SIBase.ResultMethod.Points)
			{
				enabledNumbers.Add(columns.Score.Number);
			}
			
			// Last location and time of day apply to time courses, or to any course while an
			// interim point is selected if its start includes punching or sprinter time
			// precedence.
			if (course.ResultMethod == SIBase.ResultMethod.Time || (interimResults.Value != null && (course.StartContainsPrecedence(SIBase.TimePrecedence.Punching) || course.StartContainsPrecedence(SIBase.TimePrecedence.Sprinter))))
			{
				enabledNumbers.Add(columns.LastLocation.Number);
				enabledNumbers.Add(columns.TimeOfDay.Number);
			}
			if (course.GotAwards)
			{
				enabledNumbers.Add(columns.AwardLevel.Number);
			}
			if (course.GotExcludedLimits(false))
			{
				enabledNumbers.Add(columns.ExcludedExcess.Number);
			}
			if (course.GotExcludedLimits(true))
			{
				enabledNumbers.Add(columns.LiaisonExcess.Number);
			}
			// CanDoTimeBehind is told whether an interim point is selected, so the answer can
			// differ for the same course.
			if (course.CanDoTimeBehind(interimResults.Value != null))
			{
				enabledNumbers.Add(columns.TimeBehind.Number);
			}
			if (GotLaps(course))
			{
				// Add laps columns
				enabledNumbers.Add(columns.Laps.Number);
				// Adds one fastest-lap column per section of this course; this needs the course's
				// section count to be no more than maxNumberLapSections from ColumnsBasic.
				for (int x = 0; x < course.OnlyVariant.NumberLapSections; ++x)
				{
					enabledNumbers.Add(columns.FastestLap.Columns[x].Number);
				}
				enabledNumbers.Add(columns.LastLap.Number);
				// The last-lap section name only adds information when the course has more than
				// one lap section.
				if (course.OnlyVariant.NumberLapSections > 1)
				{
					enabledNumbers.Add(columns.LastLapSectionName.Number);
				}
			}

			// Copies the list into an array in the same order it was built.
			int[] retVal = new int[enabledNumbers.Count];
			enabledNumbers.CopyTo(retVal);
			return retVal;
		}

		// Fill the data for one result row
		public void FillResultRow(WinBase.ScoreboardResult[] row, SIBase.EntryEvent entryEvent, SIBase.InterimResultSettings irs, bool addColours = false)
		{
			// Work out the overall colour
			Drawing.Color? overallInverseBackColour = null;
			// Colour priority: no class gives red, otherwise any not-downloaded count gives blue,
			// otherwise a disqualified result at the chosen interim point gives red; without
			// addColours every cell gets a null inverse back colour.
			if (addColours)
			{
				if (entryEvent.Class == null)
				{
					overallInverseBackColour = Drawing.Color.Red;
				}
				else if (entryEvent.NotDownloadedCount > 0)
				{
					overallInverseBackColour = Drawing.Color.Blue;
				}
				else if (entryEvent.GotResultData && entryEvent.GetResultAt(irs).Disq)
				{
					overallInverseBackColour = Drawing.Color.Red;
				}
			}

			// Cells this method does not assign keep whatever the caller's row already held; the
			// row must be indexed by column number, so it needs at least as many cells as there
			// are columns.
			row[columns.Name.Number] = new WinBase.ScoreboardResult(entryEvent.Entry.NameForDisplay, null, overallInverseBackColour);
			row[columns.Category.Number] = new WinBase.ScoreboardResult(entryEvent.Entry.Category, null, overallInverseBackColour);
			row[columns.Eligibility.Number] = new WinBase.ScoreboardResult(entryEvent.Entry.EligibilityString, null, overallInverseBackColour);
			if (entryEvent.Position != null)
			{
				// Position is only written when the entry has one, leaving the cell untouched for
				// unplaced entries.
				row[columns.Position.Number] = new WinBase.ScoreboardResult(entryEvent.Position.ToString(), null, overallInverseBackColour);
			}
			if (entryEvent.Event.BibNumberApplies(true))
			{
				row[columns.BibNumber.Number] = new WinBase.ScoreboardResult(entryEvent.BibNumberForDisplay(true).Number, null, overallInverseBackColour);
			}
			if (entryEvent.Event.CombinedEvent.NameStyleType.ShowCompetitorNames(entryEvent.Entry.Competitors.Length))
			{
				row[columns.CompetitorNames.Number] = new WinBase.ScoreboardResult(String.Join(", ", entryEvent.Entry.CompetitorNamesForDisplay), null, overallInverseBackColour);
			}
			if (entryEvent.Event.CombinedEvent.ClubType != null)
			{
				row[columns.Club.Number] = new WinBase.ScoreboardResult(entryEvent.Club, null, overallInverseBackColour);
			}
			if (entryEvent.Event.CombinedEvent.UseCountry)
			{
				// The Country cell holds a flag image filename instead of text and gets no colour;
				// ImageColumns lists this column for that reason.
				row[columns.Country.Number] = new WinBase.ScoreboardResult(Base.FlagsHelper.GetFlagFilename(entryEvent.Country));
			}
			for (int x = 0; x < entryEvent.Event.CombinedEvent.VisibleCustomFields.Length; ++x)
			{
				// Custom field x is written to repeat x, matching the header order from GetTitle.
				row[columns.CustomField.Columns[x].Number] = new WinBase.ScoreboardResult(entryEvent.Entry.GetManualValueAsString(entryEvent.Event.CombinedEvent.VisibleCustomFields[x]), null, overallInverseBackColour);
			}
			// "Active" is shown only while the event is not final for results and the entry has
			// not had everything returned or marked lost/broken.
			if (!entryEvent.Event.FinalForResults && !entryEvent.AllReturnedOrLostBroken)
			{
				row[columns.Active.Number] = new WinBase.ScoreboardResult("Active", null, overallInverseBackColour);
			}
			// Every course-dependent cell below needs a class; entries without one only get the
			// identity cells above.
			if (entryEvent.Class != null)
			{
				row[columns.Course.Number] = new WinBase.ScoreboardResult(entryEvent.Class.Course.Name, null, overallInverseBackColour);
				row[columns.Class.Number] = new WinBase.ScoreboardResult(entryEvent.Class.Name, null, overallInverseBackColour);
				// The stored result at the chosen interim point is fetched once and reused for the
				// time, wave, location, score, lap and excess cells.
				SIBase.StoredResultAt sra = entryEvent.GetResultAt(irs);
				SIBase.ResultTime time = entryEvent.ResultTime(irs, sra);
				row[columns.Time.Number] = new WinBase.ScoreboardResult(time.FormatString, null, overallInverseBackColour);
				row[columns.TimeBehind.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimeBehind(entryEvent.TimeBehind, Base.TimeBehindSettings.Place), null, overallInverseBackColour);
				row[columns.StartWave.Number] = new WinBase.ScoreboardResult(sra.StartWaveName, null, overallInverseBackColour);
				// Location and time of day come from the last split for interim results and are
				// skipped when there is none.
				if (sra.LastSplitInterimResults != null)
				{
					row[columns.LastLocation.Number] = new WinBase.ScoreboardResult(sra.LastSplitInterimResults.Value.ControlNameShort, null, overallInverseBackColour);
					row[columns.TimeOfDay.Number] = new WinBase.ScoreboardResult(entryEvent.Event.FormatTimespanTimeOfDay(SIBase.TimeFormatType.Display, sra.LastSplitInterimResults.Value.TimeOfDay, false), null, overallInverseBackColour);
				}
				if (entryEvent.Class.Course.GotAwards)
				{
					row[columns.AwardLevel.Number] = new WinBase.ScoreboardResult(SIBase.AwardLevel.GetAwardLevel(entryEvent), null, overallInverseBackColour);
				}
				if (entryEvent.Class.Course.ResultMethod == SIBase.ResultMethod.Points)
				{
					row[columns.Score.Number] = new WinBase.ScoreboardResult(entryEvent.Class.Course.FormatPoints(sra.FinalScore, false), null, overallInverseBackColour);
				}
				// Uses the same GotLaps test as EnabledColumnsPerCourse so lap cells are filled
				// exactly when those columns are offered.
				if (GotLaps(entryEvent.Class.Course))
				{
					// Laps columns
					row[columns.Laps.Number] = new WinBase.ScoreboardResult(entryEvent.Class.Course.FormatLaps(sra.LapsScore), null, overallInverseBackColour);
					// Singles
					for (int x = 0; x < entryEvent.Class.Course.OnlyVariant.NumberLapSections; ++x)
					{
						// The fastest lap is looked up by section name for each section index; a
						// section with no lap or no lap time leaves its cell untouched.
						SIBase.StoredSplit? fastestLap = SIBase.LapSectionHelper.GetFastestLapEntry(sra, entryEvent.Class.Course.OnlyVariant.LapSectionNameForReporting(x));
						if (fastestLap != null && fastestLap.Value.LapTime != null)
						{
							row[columns.FastestLap.Columns[x].Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, fastestLap.Value.LapTime.Value), null, overallInverseBackColour);
						}
					}
					// The last lap is taken across all sections; its section name is written even
					// when that lap has no lap time.
					SIBase.StoredSplit? lastLap = SIBase.LapSectionHelper.GetLastLapSplitAnySection(sra);
					if (lastLap != null)
					{
						if (lastLap.Value.LapTime != null)
						{
							row[columns.LastLap.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, lastLap.Value.LapTime.Value), null, overallInverseBackColour);
						}
						row[columns.LastLapSectionName.Number] = new WinBase.ScoreboardResult(lastLap.Value.LapSectionName, null, overallInverseBackColour);
					}
				}
				// Excess, penalty and bonus cells are only filled when non-zero, so a zero value
				// leaves the cell as the caller supplied it.
				if (sra.ExcludedExcess != TimeSpan.Zero)
				{
					row[columns.ExcludedExcess.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, sra.ExcludedExcess), null, overallInverseBackColour);
				}
				if (sra.LiaisonExcess != TimeSpan.Zero)
				{
					row[columns.LiaisonExcess.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, sra.LiaisonExcess), null, overallInverseBackColour);
				}
				if (sra.TotalTimePenalty != TimeSpan.Zero)
				{
					row[columns.TotalPenalty.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, sra.TotalTimePenalty), null, overallInverseBackColour);
				}
				if (sra.TotalTimeBonus != TimeSpan.Zero)
				{
					row[columns.TotalBonus.Number] = new WinBase.ScoreboardResult(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(SIBase.TimeFormatType.Display, sra.TotalTimeBonus), null, overallInverseBackColour);
				}
			}
		}
		
		/// <summary>
		/// Lists the columns whose cells hold image filenames; only Country, matching the flag
		/// filename written in FillResultRow.
		/// </summary>
		public int[] ImageColumns
		{
			get
			{
				return new int[] { columns.Country.Number };
			}
		}
	}
}
