/*
 * Builds a grid that checks each competitor's membership number against one or more
 * membership-detail sources and flags any mismatches. DelayedBuild creates the filter controls and
 * the grid. Opening the view rebuilds the status and sort choices and sizes the columns. The first
 * start then loads the rows through Refresh. LoadData collects entries, and AddEntryToData turns
 * each competitor into a MembershipCheckDetails row whose Status flags are found by number lookup
 * or, failing that, by name and gender/date-of-birth searches. RefreshGrid then marks duplicates,
 * sorts, filters by the ticked statuses and writes totals, while subclasses supply the membership
 * type, the detail sources and the drill-down through the abstract members.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	public abstract partial class MembershipCheckViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IRefreshView
	{
		/// <summary>
		/// Chosen at construction: when true, rows come from every entry on the combined event, no
		/// result-level dropdown is created and the course/class column is hidden; when false, rows
		/// come from this event's classes and are filtered by result level.
		/// </summary>
		protected readonly bool combinedEventVersion;

		/// <summary>
		/// Column layout for the current number of found-detail sources; it stays null until
		/// OpenViewShowData builds it, and LoadData, RefreshGrid and the column callbacks all read
		/// it.
		/// </summary>
		private Columns columns = null;

		/// <summary>
		/// Set when the view is opened so that OpenViewStartAction loads the data once, then
		/// cleared.
		/// </summary>
		private bool refreshOnOpen = false;

		/// <summary>
		/// Entry whose row was drilled into; ReloadChangedData uses it to re-read just that entry
		/// when control comes back from the child view, then clears it.
		/// </summary>
		private Entry entryDrillDown = null;

		private CheckBoxList<Status> statusesToShow;

		private DropDownList<SortOrder> sortBy;

		private DropDownList<ResultLevel> resultLevel;

		private DataLabel totals;

		private Grid<MembershipCheckDetails> grid;

		public MembershipCheckViewBase(SiTiming application, View parentView, bool combinedEventVersion)
			: base(application, parentView, false)
		{
			this.combinedEventVersion = combinedEventVersion;
		}

		#region Inner classes

		/// <summary>
		/// The fixed columns are created in declaration order, followed by a pattern of four
		/// columns repeated once per found-detail source. Within each repeat, PatternPtr 0 to 3 is
		/// name, club, country and level, which is the order ColumnTitle, ColumnWidth,
		/// ColumnApplies and ColumnValue switch on.
		/// </summary>
		class Columns : ColumnsBase
		{
			public Columns(int numberOfFoundDetails)
				: base(false)
			{
				Name = new Column(columns);
				MembershipNumber = new Column(columns);
				BibNumber = new Column(columns);
				CourseClass = new Column(columns);
				Category = new Column(columns);
				Club = new Column(columns);
				Country = new Column(columns);
				Status = new Column(columns);
				FoundDetails = new RepeatingColumnPattern(columns, numberOfFoundDetails, 4);
			}

			public Column Name { get; private set; }
			public Column MembershipNumber { get; private set; }
			public Column BibNumber { get; private set; }
			public Column CourseClass { get; private set; }
			public Column Category { get; private set; }
			public Column Club { get; private set; }
			public Column Country { get; private set; }
			public Column Status { get; private set; }
			public RepeatingColumnPattern FoundDetails { get; private set; }
		}

		/// <summary>
		/// Common read-only view of a person record, whether it comes from a competitor or from a
		/// membership source. ColumnValue and AddEntryToData compare and display records only
		/// through these members.
		/// </summary>
		protected abstract class MembershipCheckDetailsBase
		{
			private MembershipTypeConfig membershipType;

			public MembershipCheckDetailsBase(MembershipTypeConfig membershipType)
			{
				this.membershipType = membershipType;
			}

			public abstract Guid ID { get; }
			public abstract string MembershipNumber { get; }
			public abstract ForenameSurname Name { get; }
			public abstract string Club { get; }
			public abstract string Country { get; }
			public abstract Gender? Gender { get; }
			public abstract Date? DateOfBirth { get; }

			public MembershipTypeConfig MembershipType
			{
				get
				{
					return membershipType;
				}
			}

			/// <summary>
			/// Worked out on every read from the membership number, using the membership type's
			/// level rules, so it follows any change to the number.
			/// </summary>
			public string MembershipLevel
			{
				get
				{
					return MembershipTypeHelper.GetMembershipLevelFromMembershipNumber(MembershipType, MembershipNumber);
				}
			}
		}

		/// <summary>
		/// Adapts a Competitor to the common record shape. Club and country are read from the
		/// competitor's entry, not from the competitor.
		/// </summary>
		protected class MembershipCheckDetailsCompetitor : MembershipCheckDetailsBase
		{
			private Competitor competitor;

			public MembershipCheckDetailsCompetitor(MembershipTypeConfig membershipType, Competitor competitor)
				: base(membershipType)
			{
				this.competitor = competitor;
			}

			public Competitor Competitor
			{
				get
				{
					return competitor;
				}
			}

			public override Guid ID
			{
				get { return competitor.ID; }
			}

			public override string MembershipNumber
			{
				get { return competitor.GetMembershipNumber(MembershipType); }
			}

			public override ForenameSurname Name
			{
				get { return competitor.ForenameSurname; }
			}

			public override string Club
			{
				get { return competitor.Entry.Club; }
			}

			public override string Country
			{
				get { return competitor.Entry.Country; }
			}

			public override Gender? Gender
			{
				get { return competitor.Gender; }
			}

			public override Date? DateOfBirth
			{
				get { return competitor.DateOfBirth; }
			}
		}

		/// <summary>
		/// One grid row: the competitor, its check result flags, the records found by membership
		/// number (one slot per source, null where none matched), the records found by name or
		/// gender/date-of-birth, and the entry for this event (null in the combined-event version).
		/// </summary>
		protected class MembershipCheckDetails : MembershipCheckDetailsCompetitor
		{
			private Status status;
			private MembershipCheckDetailsBase[] foundDetails;
			private MembershipCheckDetailsBase[] foundAlternativeDetails;
			private EntryEvent entryThisEvent;

			public MembershipCheckDetails(MembershipTypeConfig membershipType, Competitor competitor, Status status, MembershipCheckDetailsBase[] foundDetails, MembershipCheckDetailsBase[] foundAlternativeDetails, EntryEvent entryThisEvent)
				: base(membershipType, competitor)
			{
				this.status = status;
				this.foundDetails = foundDetails;
				this.foundAlternativeDetails = foundAlternativeDetails;
				this.entryThisEvent = entryThisEvent;
			}

			public void SetDuplicate(bool isDuplicate)
			{
				// Flips the DuplicateNumber bit only when its current state differs from the one
				// asked for, so repeated calls are harmless. For example, isDuplicate true with
				// the bit clear makes the test true and XOR sets the bit; a second call with true
				// leaves it set. RefreshGrid relies on this to clear the flag once a number is no
				// longer shared.
				if (isDuplicate == ((status & Status.DuplicateNumber) == 0))
				{
					status ^= Status.DuplicateNumber;
				}
			}

			public Status Status
			{
				get
				{
					return status;
				}
			}

			public MembershipCheckDetailsBase[] FoundDetails
			{
				get
				{
					return foundDetails;
				}
			}

			public MembershipCheckDetailsBase[] FoundAlternativeDetails
			{
				get
				{
					return foundAlternativeDetails;
				}
			}

			public string CourseClassName
			{
				get
				{
					// In the combined-event version no event entry is kept, so the cell is blank.
					if (entryThisEvent == null)
					{
						return string.Empty;
					}
					else if (entryThisEvent.Class == null)
					{
						// The entry is on this event but has no class yet.
						return "[Entry]";
					}
					else
					{
						// Course name, with the class name added in brackets when the class asks
						// for it; for example course "Blue" with class "M21" gives "Blue (M21)".
						string result = entryThisEvent.Class.Course.Name;
						if (entryThisEvent.Class.ShouldPrintClassName)
						{
							result += " (" + entryThisEvent.Class.Name + ")";
						}
						return result;
					}
				}
			}

			public BibNumberAndColour BibNumberForDisplay(bool forPublic)
			{
				// Uses the event-level bib when an event entry is known, otherwise the
				// competitor's own bib.
				if (entryThisEvent != null)
				{
					return SiCard.BibNumberForDisplay(entryThisEvent, Competitor, forPublic);
				}
				else
				{
					return Competitor.BibNumberForDisplay(forPublic);
				}
			}

			public EntryEvent EntryThisEvent
			{
				get
				{
					return entryThisEvent;
				}
			}
		}
		#endregion

		#region Statuses

		/// <summary>
		/// Filter for the non-combined version only; AddEntryToData applies it against each entry's
		/// result on this event.
		/// </summary>
		private enum ResultLevel
		{
			All,
			Starters,
			ClassifiedFinishers
		}

		private enum SortOrder
		{
			BibNumber,
			Name,
			MembershipNumber,
			Category,
			Status
		}

		/// <summary>
		/// Each check result is a separate bit, so one row can carry several problems at once, such
		/// as NameWrong | ClubWrong = 0x0208. OK is zero, meaning no bit is set. The Found* values
		/// are set only by the name-based search, which runs when no source matched by number.
		/// </summary>
		[Flags]
		protected enum Status
		{
			OK = 0x0000,
			NumberMissing = 0x0001,
			NumberNotFound = 0x0002,
			DuplicateNumber = 0x0004,
			NameWrong = 0x0008,
			GenderWrong = 0x0010,
			DateOfBirthWrong = 0x0020,
			YearOfBirthWrong = 0x0040,
			LevelNotGiven = 0x0080,
			LevelWrong = 0x0100,
			ClubWrong = 0x0200,
			CountryWrong = 0x0400,
			FoundName = 0x0800,
			FoundNameGenderMatch = 0x1000,
			FoundNameYearOfBirthMatch = 0x2000,
			FoundNameDateOfBirthMatch = 0x4000,
			FoundExactGenderDateOfBirthMatch = 0x8000
		}

		protected static string StatusToString(CombinedEvent combinedEvent, Status status)
		{
			if (status == Status.OK)
			{
				return "OK";
			}
			else
			{
				var l = new List<string>();
				// OK is zero, so (status & OK) is never above zero and "OK" can only come from the
				// branch above; every other set bit adds one phrase, in enum value order.
				foreach (Status s in Enum.GetValues(typeof(Status)))
				{
					if ((status & s) > 0)
					{
						switch (s)
						{
							case Status.ClubWrong:
								// The club flag takes its wording from the event's club type
								// label, not from the enum name.
								l.Add(combinedEvent.ClubType.Label + " Wrong");
								break;

							default:
								l.Add(CommonFunctions.FormatEnumName(s.ToString()));
								break;
						}
					}
				}

				// For example, NameWrong | ClubWrong becomes the formatted NameWrong name followed
				// by "; " and the club label with " Wrong".
				return string.Join("; ", l.ToArray());
			}
		}
		#endregion

		/// <summary>
		/// The grid is first built with room for a single found-detail source; OpenViewShowData
		/// resizes it once NumberOfFoundDetails is known.
		/// </summary>
		protected override void DelayedBuild()
		{
			statusesToShow = new CheckBoxList<Status>(this, CheckBoxListStyle.Vertical);
			statusesToShow.Label = "Status";
			statusesToShow.ChangeDelegate = ChangeStatusesToShow;

			sortBy = new DropDownList<SortOrder>(this);
			sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			sortBy.Label = "Sort by";
			sortBy.ChangeDelegate = ChangeSortBy;

			// The result-level dropdown exists only in the per-event version. AddEntryToData reads
			// it only in that branch, so it is never touched while null.
			if (!combinedEventVersion)
			{
				resultLevel = new DropDownList<ResultLevel>(this);
				resultLevel.BlankMode = DropDownListBlankMode.PickFirstOnClear;
				resultLevel.SetDataDirect((ResultLevel[])Enum.GetValues(typeof(ResultLevel)));
				resultLevel.Label = "Show";
				resultLevel.ChangeDelegate = ChangeResultLevel;
			}

			totals = new DataLabel(this);

			grid = new Grid<MembershipCheckDetails>(this, new Columns(1).NumberColumns);
			grid.DrillDownDelegate = StartDrillDown;
		}

		/// <summary>
		/// Rebuilds choices that depend on the event and membership type, and sizes the columns,
		/// but leaves the data load to OpenViewStartAction through refreshOnOpen.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			refreshOnOpen = true;
			entryDrillDown = null;

			RefillStatuses();
			RefillSortBy();

			// NumberOfFoundDetails decides how many repeats of the four-column pattern exist; the
			// found-detail arrays built in AddEntryToData use the same count, and ColumnValue
			// indexes them by repeat number.
			columns = new Columns(NumberOfFoundDetails);
			grid.Redimension(columns.NumberColumns);
		}

		/// <summary>
		/// Coming back from a drill-down re-reads only the affected entry instead of reloading
		/// everything, then re-sorts and redraws.
		/// </summary>
		protected override void OpenViewFromChildShowData()
		{
			base.OpenViewFromChildShowData();

			ReloadChangedData();
			RefreshGrid();
		}

		protected override void OpenViewStartAction()
		{
			base.OpenViewStartAction();
			// Runs the full load only on the first start after an open; later starts keep the
			// current rows.
			if (refreshOnOpen)
			{
				refreshOnOpen = false;
				Refresh();
			}
		}

		// Start of statuses

		private void RefillStatuses()
		{
			// The current ticks are captured before the list is replaced, so statuses still shown
			// keep their tick while newly shown ones start unticked.
			var selected = new List<Status>(statusesToShow.Value);

			var valueWhenAllSelected = new List<Status>();

			Event eventObj = DataTableCacheGet.Event;
			var data = new List<CheckBoxList<Status>.CheckBoxListData>();
			foreach (Status status in Enum.GetValues(typeof(Status)))
			{
				bool visible;
				switch (status)
				{
					case Status.GenderWrong:
					case Status.DateOfBirthWrong:
					case Status.YearOfBirthWrong:
					case Status.FoundNameGenderMatch:
					case Status.FoundNameYearOfBirthMatch:
					case Status.FoundNameDateOfBirthMatch:
					case Status.FoundExactGenderDateOfBirthMatch:
						// Gender and date-of-birth results can only be raised when the combined
						// event records them, so they are offered only then.
						visible = eventObj.CombinedEvent.UseGenderDOB;
						break;

					case Status.LevelNotGiven:
					case Status.LevelWrong:
						// Level results need a membership type that defines levels.
						visible = MembershipType != null && MembershipType.Levels != null;
						break;

					case Status.ClubWrong:
						visible = eventObj.CombinedEvent.ClubType != null;
						break;

					case Status.CountryWrong:
						visible = eventObj.CombinedEvent.UseCountry;
						break;

					default:
						visible = true;
						break;
				}

				if (visible)
				{
					// Each item is labelled with the same text StatusToString uses in the Status
					// column.
					data.Add(new CheckBoxList<Status>.CheckBoxListData(StatusToString(eventObj.CombinedEvent, status), status, false));
					if (selected.Contains(status))
					{
						valueWhenAllSelected.Add(status);
					}
				}
			}
			statusesToShow.Data = data.ToArray();
			statusesToShow.Value = valueWhenAllSelected.ToArray();
		}

		/// <summary>
		/// Called by subclasses when the membership type changes: the status list and the
		/// membership-number sort label depend on it, and the rows must be recomputed against the
		/// new type.
		/// </summary>
		protected void ChangeMembershipType()
		{
			RefillStatuses();
			RefillSortBy();
			Refresh();
		}

		// Start of sortBy

		private bool BibNumberApplies(bool forPublic)
		{
			// A bib number counts as in use when there is a non-empty label for it; this decides
			// the bib sort option, the bib column and the bib tie-breaks in RefreshGrid.
			return !string.IsNullOrEmpty(BibNumberTypeLabel(forPublic));
		}

		private string BibNumberTypeLabel(bool forPublic)
		{
			// The combined version asks the competitor-level label on the combined event, the
			// other version the event-level one.
			if (combinedEventVersion)
			{
				return Competitor.BibNumberTypeLabel(DataTableCacheGet.Event.CombinedEvent, forPublic);
			}
			else
			{
				return SiCard.BibNumberTypeLabel(DataTableCacheGet.Event, forPublic);
			}
		}

		private void RefillSortBy()
		{
			Event eventObj = DataTableCacheGet.Event;
			var data = new List<DropDownList<SortOrder>.DropDownListData>();
			// Options are added only when they apply. For example, an event with no bib label and
			// no category type offers just Name, the membership number and Status.
			if (BibNumberApplies(false))
			{
				data.Add(new DropDownList<SortOrder>.DropDownListData(BibNumberTypeLabel(false), SortOrder.BibNumber));
			}
			data.Add(new DropDownList<SortOrder>.DropDownListData("Name", SortOrder.Name));
			string membershipNumberName = "Membership Number";
			if (MembershipType != null)
			{
				// The membership-number option uses the type's own name for its number when a type
				// is set.
				membershipNumberName = MembershipTypeHelper.MembershipNumberName(MembershipType);
			}
			data.Add(new DropDownList<SortOrder>.DropDownListData(membershipNumberName, SortOrder.MembershipNumber));
			if (eventObj.CombinedEvent.CategoryType != null)
			{
				data.Add(new DropDownList<SortOrder>.DropDownListData(eventObj.CombinedEvent.CategoryType.Label, SortOrder.Category));
			}
			data.Add(new DropDownList<SortOrder>.DropDownListData("Status", SortOrder.Status));
			sortBy.Data = data.ToArray();
		}

		/// <summary>
		/// Sorting and status filtering work on rows already loaded, so they only redraw.
		/// </summary>
		private void ChangeSortBy()
		{
			RefreshGrid();
		}

		/// <summary>
		/// The result level is applied while rows are built, so a change needs a full reload.
		/// </summary>
		private void ChangeResultLevel()
		{
			Refresh();
		}

		private void ChangeStatusesToShow()
		{
			RefreshGrid();
		}

		// Start of grid

		private string ColumnTitle(int columnNo)
		{
			// Found-detail columns are checked first; the pointers give which source (RepeatPtr),
			// used for the title prefix, and which of the four fields (PatternPtr).
			if (columns.FoundDetails.ContainsColumnNo(columnNo))
			{
				RepeatingColumnPattern.Pointers ptrs = columns.FoundDetails.GetPointersFromColumnNumber(columnNo);
				string prefix = FoundDetailsTitle(ptrs.RepeatPtr) + " ";
				switch (ptrs.PatternPtr)
				{
					case 0:
						return prefix + "Name";

					// Without a club type the title is empty; ColumnApplies hides this column in
					// that case.
					case 1:
						if (DataTableCacheGet.Event.CombinedEvent.ClubType != null)
						{
							return prefix + DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
						}
						else
						{
							return string.Empty;
						}

					case 2:
						return prefix + "Country";

					case 3:
						return prefix + "Level";

					default:
						return string.Empty;
				}
			}
			else if (columnNo == columns.Name.Number)
			{
				return "Entry Name";
			}
			else if (columnNo == columns.MembershipNumber.Number)
			{
				if (MembershipType != null)
				{
					return MembershipTypeHelper.MembershipNumberName(MembershipType);
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				return BibNumberTypeLabel(false);
			}
			else if (columnNo == columns.CourseClass.Number)
			{
				return "Course/Class";
			}
			else if (columnNo == columns.Category.Number)
			{
				if (DataTableCacheGet.Event.CombinedEvent.CategoryType != null)
				{
					return DataTableCacheGet.Event.CombinedEvent.CategoryType.Label;
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.Club.Number)
			{
				if (DataTableCacheGet.Event.CombinedEvent.ClubType != null)
				{
					return DataTableCacheGet.Event.CombinedEvent.ClubType.Label;
				}
				else
				{
					return string.Empty;
				}
			}
			else if (columnNo == columns.Country.Number)
			{
				return "Country";
			}
			else if (columnNo == columns.Status.Number)
			{
				return "Status";
			}
			else
			{
				return string.Empty;
			}
		}

		private int ColumnWidth(int columnNo)
		{
			// Found-detail columns reuse the widths of the matching fixed columns.
			if (columns.FoundDetails.ContainsColumnNo(columnNo))
			{
				switch (columns.FoundDetails.GetPointersFromColumnNumber(columnNo).PatternPtr)
				{
					case 0:
						return 170; // Name

					case 1:
						return 200; // Club

					case 2:
						return 50; // Country

					case 3:
						return 100; // Level

					default:
						return 0;
				}
			}
			else if (columnNo == columns.Name.Number)
			{
				return 170;
			}
			else if (columnNo == columns.MembershipNumber.Number)
			{
				return 120;
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				return 80;
			}
			else if (columnNo == columns.CourseClass.Number)
			{
				return 120;
			}
			else if (columnNo == columns.Category.Number)
			{
				return 80;
			}
			else if (columnNo == columns.Club.Number)
			{
				return 200;
			}
			else if (columnNo == columns.Country.Number)
			{
				return 50;
			}
			else if (columnNo == columns.Status.Number)
			{
				return 400;
			}
			else
			{
				return 0;
			}
		}

		private bool ColumnRightAlign(int columnNo)
		{
			if (columnNo == columns.MembershipNumber.Number)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Columns that return false are hidden in LoadData, so titles that come out empty when a
		/// feature is off are never seen.
		/// </summary>
		private bool ColumnApplies(int columnNo)
		{
			if (columns.FoundDetails.ContainsColumnNo(columnNo))
			{
				switch (columns.FoundDetails.GetPointersFromColumnNumber(columnNo).PatternPtr)
				{
					case 0:
						return true; // Name

					case 1:
						return DataTableCacheGet.Event.CombinedEvent.ClubType != null;

					case 2:
						return DataTableCacheGet.Event.CombinedEvent.UseCountry;

					case 3:
						return MembershipType != null && MembershipType.Levels != null;

					default:
						return false;
				}
			}
			else if (columnNo == columns.Name.Number)
			{
				return true;
			}
			else if (columnNo == columns.MembershipNumber.Number)
			{
				return true;
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				return BibNumberApplies(false);
			}
			else if (columnNo == columns.CourseClass.Number)
			{
				// There is no per-event entry in the combined version, so CourseClassName would
				// always be empty there.
				return !combinedEventVersion;
			}
			else if (columnNo == columns.Club.Number)
			{
				return DataTableCacheGet.Event.CombinedEvent.ClubType != null;
			}
			else if (columnNo == columns.Category.Number)
			{
				return DataTableCacheGet.Event.CombinedEvent.CategoryType != null;
			}
			else if (columnNo == columns.Country.Number)
			{
				return DataTableCacheGet.Event.CombinedEvent.UseCountry;
			}
			else if (columnNo == columns.Status.Number)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private GridCell ColumnValue(MembershipCheckDetails details, int columnNo)
		{
			// A source that did not match by number leaves a null slot, which shows as blank cells
			// across its four columns; when the number is missing every slot is null.
			if (columns.FoundDetails.ContainsColumnNo(columnNo))
			{
				RepeatingColumnPattern.Pointers ptrs = columns.FoundDetails.GetPointersFromColumnNumber(columnNo);
				if (details.FoundDetails[ptrs.RepeatPtr] == null)
				{
					return GridCell.Empty;
				}
				else
				{
					switch (ptrs.PatternPtr)
					{
						case 0:
							return new GridCell(DataTableCacheGet.Event.CombinedEvent.NameStyleType.CompetitorNameForDisplay(details.FoundDetails[ptrs.RepeatPtr].Name));

						case 1:
							return new GridCell(details.FoundDetails[ptrs.RepeatPtr].Club);

						case 2:
							return new GridCell(details.FoundDetails[ptrs.RepeatPtr].Country);

						case 3:
							return new GridCell(details.FoundDetails[ptrs.RepeatPtr].MembershipLevel);

						default:
							return GridCell.Empty;
					}
				}
			}
			else if (columnNo == columns.Name.Number)
			{
				return new GridCell(DataTableCacheGet.Event.CombinedEvent.NameStyleType.CompetitorNameForDisplay(details.Name));
			}
			else if (columnNo == columns.MembershipNumber.Number)
			{
				return new GridCell(details.MembershipNumber);
			}
			else if (columnNo == columns.BibNumber.Number)
			{
				if (BibNumberApplies(false))
				{
					return Application.GridCellDisplayBibNumber(details.BibNumberForDisplay(false));
				}
				else
				{
					return GridCell.Empty;
				}
			}
			else if (columnNo == columns.CourseClass.Number)
			{
				return new GridCell(details.CourseClassName);
			}
			else if (columnNo == columns.Category.Number)
			{
				// Category, club and country cells show what the entry holds, while the
				// found-detail columns show what each source holds, so a mismatch can be compared
				// side by side.
				return new GridCell(details.Competitor.Entry.Category);
			}
			else if (columnNo == columns.Club.Number)
			{
				return new GridCell(details.Competitor.Entry.Club);
			}
			else if (columnNo == columns.Country.Number)
			{
				return new GridCell(details.Competitor.Entry.Country);
			}
			else if (columnNo == columns.Status.Number)
			{
				return new GridCell(StatusToString(DataTableCacheGet.Event.CombinedEvent, details.Status));
			}
			else
			{
				return GridCell.Empty;
			}
		}

		// Start of data

		public void Refresh()
		{
			// The load must come first, because RefreshGrid only sorts, flags and shows rows
			// already in data.
			LoadData();
			RefreshGrid();
		}

		private void LoadData()
		{
			// Column settings are worked out again on every load, so changes in club, category,
			// country or level settings show up.
			data.Clear();

			string[] titles = new string[columns.NumberColumns];
			int[] widths = new int[columns.NumberColumns];
			bool[] rightAligns = new bool[columns.NumberColumns];
			bool[] hides = new bool[columns.NumberColumns];
			for (int i = 0; i < columns.NumberColumns; ++i)
			{
				titles[i] = ColumnTitle(i);
				widths[i] = ColumnWidth(i);
				rightAligns[i] = ColumnRightAlign(i);
				hides[i] = !ColumnApplies(i);
			}
			grid.Titles = titles;
			grid.setColumnWidths(widths);
			grid.SetColumnRightAligns(rightAligns);
			grid.SetColumnHides(hides);

			// With no membership type set, the grid keeps its headers and shows no rows.
			if (MembershipType != null)
			{
				if (combinedEventVersion)
				{
					foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(DataTableCacheGet.Event.CombinedEvent))
					{
						AddEntryToData(entry);
					}
				}
				else
				{
					// Only classes the subclass accepts are walked. AddEntryToData checks the
					// class again for entries met through other paths such as ReloadChangedData.
					foreach (Class classObj in Class.GetClassesForEventFast(DataTableCacheGet.Event, Course.GetCoursesForEvent(DataTableCacheGet.Event)))
					{
						if (IncludeClass(classObj))
						{
							foreach (EntryEvent entryEvent in EntryEvent.GetEntriesByClass(classObj, (Dictionary<Guid, StoredResultCacheItem>)null))
							{
								AddEntryToData(entryEvent.Entry);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the entry filters and then adds one row per competitor on the entry. It is used
		/// both by the full load and by the single-entry reload after a drill-down.
		/// </summary>
		private void AddEntryToData(Entry entry)
		{
			// Check that entry still matches filter
			bool include;
			EntryEvent entryThisEvent = null;

			if (combinedEventVersion)
			{
				include = true;
			}
			else
			{
				// Looks up the entry's record for the current event; an entry with none is left
				// out.
				entryThisEvent = EntryEvent.GetForEntryMaster(entry, new EntryEventKey(DataTableCacheGet.Event, 1));
				if (entryThisEvent == null)
				{
					include = false;
				}
				else
				{
					switch (resultLevel.Value)
					{
						case ResultLevel.All:
							include = true;
							break;

						case ResultLevel.Starters:
							// For example, with Starters an entry with no result data is dropped;
							// with ClassifiedFinishers a disqualified result is dropped as well.
							include = entryThisEvent.GotResultData;
							break;

						case ResultLevel.ClassifiedFinishers:
							include = entryThisEvent.GotResultData && !entryThisEvent.Result.Disq;
							break;

						default:
							throw new ApplicationException("Unknown result level.");
					}
					if (include && !IncludeClass(entryThisEvent.Class))
					{
						include = false;
					}
					if (include && !IncludeEntry(entryThisEvent))
					{
						include = false;
					}
				}
			}

			if (include)
			{
				foreach (Competitor competitor in entry.Competitors)
				{
					// Membership number
					string membershipNumber = competitor.GetMembershipNumber(MembershipType);
					Status status = Status.OK;
					string membershipLevel = null;
					// Level checks run only when the membership type defines levels; an empty
					// level from the number raises LevelNotGiven, and LevelWrong is checked later
					// against each source.
					if (MembershipType.Levels != null)
					{
						membershipLevel = MembershipTypeHelper.GetMembershipLevelFromMembershipNumber(MembershipType, membershipNumber);
						if (string.IsNullOrEmpty(membershipLevel))
						{
							status |= Status.LevelNotGiven;
						}
					}

					// One slot per source, in the same order as the found-detail column repeats;
					// slots stay null where nothing matched.
					MembershipCheckDetailsBase[] foundDetails = new MembershipCheckDetailsBase[NumberOfFoundDetails];
					bool searchByName = true;
					// A missing number sets NumberMissing and leaves searchByName true, so the
					// competitor is still looked up by name.
					if (string.IsNullOrEmpty(membershipNumber))
					{
						status |= Status.NumberMissing;
					}
					else
					{
						bool anyFound = false;
						for (int detailsPtr = 0; detailsPtr < NumberOfFoundDetails; ++detailsPtr)
						{
							// Every source is searched by number; a match in any one of them turns
							// off the name search, and the checks below are ORed together across
							// all sources that matched.
							foundDetails[detailsPtr] = FindDetailsByNumber(detailsPtr, membershipNumber);
							if (foundDetails[detailsPtr] != null)
							{
								anyFound = true;
								searchByName = false; // ignore it as we have matched by number

								if (foundDetails[detailsPtr].Name != competitor.ForenameSurname)
								{
									status |= Status.NameWrong;
								}
								// Each comparison is made only when both sides have a value, so
								// missing data never raises a Wrong flag.
								if (competitor.Gender != null && foundDetails[detailsPtr].Gender != null && competitor.Gender != foundDetails[detailsPtr].Gender)
								{
									status |= Status.GenderWrong;
								}
								if (competitor.DateOfBirth != null && foundDetails[detailsPtr].DateOfBirth != null)
								{
									if (competitor.DateOfBirth != foundDetails[detailsPtr].DateOfBirth)
									{
										status |= Status.DateOfBirthWrong;
										// A different date sets DateOfBirthWrong, and a different
										// year sets YearOfBirthWrong as well. For example,
										// 1990-05-01 against 1990-06-01 sets only the first flag,
										// while 1990-05-01 against 1991-05-01 sets both.
										if (competitor.DateOfBirth.Value.Year != foundDetails[detailsPtr].DateOfBirth.Value.Year)
										{
											status |= Status.YearOfBirthWrong;
										}
									}
								}
								if (MembershipType.Levels != null && !string.IsNullOrEmpty(membershipLevel) && membershipLevel != foundDetails[detailsPtr].MembershipLevel)
								{
									status |= Status.LevelWrong;
								}
								if (!string.IsNullOrEmpty(foundDetails[detailsPtr].Club) && entry.CombinedEvent.ClubType != null && foundDetails[detailsPtr].Club != competitor.Entry.Club)
								{
									status |= Status.ClubWrong;
								}
								if (!string.IsNullOrEmpty(foundDetails[detailsPtr].Country) && entry.CombinedEvent.UseCountry && foundDetails[detailsPtr].Country != competitor.Entry.Country)
								{
									status |= Status.CountryWrong;
								}
							}
						}
						// NumberNotFound means a number was given but no source matched it; the
						// name search then runs.
						if (!anyFound)
						{
							status |= Status.NumberNotFound;
						}
					}

					var r = new List<MembershipCheckDetailsBase>();
					if (searchByName)
					{
						// Runs when there is no number or no source matched it. Every result goes
						// into one list across all sources and is shown through
						// FoundAlternativeDetails.
						for (int detailsPtr = 0; detailsPtr < NumberOfFoundDetails; ++detailsPtr)
						{
							// Fuzzier matching
							var foundExactIDs = new List<Guid>();
							foreach (MembershipCheckDetailsBase match in FindDetailsByName(detailsPtr, competitor.ForenameSurname))
							{
								r.Add(match);
								status |= Status.FoundName;
								// Each name match can add FoundNameGenderMatch, and either
								// FoundNameDateOfBirthMatch or FoundNameYearOfBirthMatch; the date
								// match rules out the year-only flag for that match.
								if (match.Gender != null && competitor.Gender != null && match.Gender == competitor.Gender)
								{
									status |= Status.FoundNameGenderMatch;
								}
								if (match.DateOfBirth != null && competitor.DateOfBirth != null)
								{
									if (match.DateOfBirth == competitor.DateOfBirth)
									{
										status |= Status.FoundNameDateOfBirthMatch;
									}
									else if (match.DateOfBirth.Value.Year == competitor.DateOfBirth.Value.Year)
									{
										status |= Status.FoundNameYearOfBirthMatch;
									}
								}
								if (match.Gender != null && competitor.Gender != null && match.Gender == competitor.Gender && match.DateOfBirth != null && competitor.DateOfBirth != null && match.DateOfBirth.Value == competitor.DateOfBirth.Value)
								{
									status |= Status.FoundExactGenderDateOfBirthMatch;
									// IDs of name matches that also agree on gender and full date
									// of birth are recorded so the gender/date search below does
									// not list them twice for this source.
									foundExactIDs.Add(match.ID);
								}
							}

							// The gender and date-of-birth search needs both values on the
							// competitor, and catches people whose name is written differently.
							if (competitor.Gender != null && competitor.DateOfBirth != null)
							{
								foreach (MembershipCheckDetailsBase match in FindDetailsByGenderDateOfBirth(detailsPtr, competitor.Gender.Value, competitor.DateOfBirth.Value))
								{
									if (!foundExactIDs.Contains(match.ID))
									{
										r.Add(match);
										status |= Status.FoundExactGenderDateOfBirthMatch;
										foundExactIDs.Add(match.ID);
									}
								}
							}
						}
					}
					MembershipCheckDetailsBase[] foundOnNameDetails = r.ToArray();

					data.Add(new MembershipCheckDetails(MembershipType, competitor, status, foundDetails, foundOnNameDetails, entryThisEvent));
				}
			}
		}

		private void StartDrillDown(MembershipCheckDetails details)
		{
			// The entry is remembered before drilling down so ReloadChangedData can refresh its
			// rows on return.
			entryDrillDown = details.Competitor.Entry;
			DrillDown(details);
		}

		private void ReloadChangedData()
		{
			if (entryDrillDown != null)
			{
				// Remove from data
				foreach (MembershipCheckDetails details in data.ToArray())
				{
					if (details.Competitor.Entry == entryDrillDown)
					{
						data.Remove(details);
					}
				}

				// Refetch from database in case matches change etc.
				Entry entry = Entry.GetById(DataTableCacheGet.Event.CombinedEvent, entryDrillDown.ID);
				if (entry != null)
				{
					AddEntryToData(entry);
				}
				entryDrillDown = null;
			}
		}

		private void RefreshGrid()
		{
			// Works on a copy, so sorting never reorders the loaded data list.
			MembershipCheckDetails[] tmp = data.ToArray();

			// Duplicate numbers
			var membershipNumbers = new List<string>();
			var membershipNumbersDupes = new List<string>();
			foreach (MembershipCheckDetails details in tmp)
			{
				// Numbers are compared with the level part removed, so two numbers that differ
				// only in level count as the same member. A repeat goes into the dupes list once,
				// and empty numbers are never counted.
				string tmpNumber = MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(MembershipType, details.MembershipNumber);
				if (!string.IsNullOrEmpty(tmpNumber))
				{
					if (!membershipNumbers.Contains(tmpNumber))
					{
						membershipNumbers.Add(tmpNumber);
					}
					else if (!membershipNumbersDupes.Contains(tmpNumber))
					{
						membershipNumbersDupes.Add(tmpNumber);
					}
				}
			}
			foreach (MembershipCheckDetails details in tmp)
			{
				// Every row is set again, not only the duplicates, because Status persists in the
				// row between redraws and the flag must be cleared when the other holder has gone.
				details.SetDuplicate(membershipNumbersDupes.Contains(MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(MembershipType, details.MembershipNumber)));
			}

			// Sort
			Event eventObj = DataTableCacheGet.Event;
			// The entry sorters are built once here rather than inside the comparison.
			var nameSorter = new Entry.EntrySorter(eventObj.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.Name });
			var membershipNumberSorter = new Entry.EntrySorter(eventObj.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.MembershipNumber });
			var categorySorter = new Entry.EntrySorter(eventObj.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.Category });
			// Every order ends with the competitor comparison, so rows that tie on the chosen key
			// still come out in a fixed order.
			Array.Sort<MembershipCheckDetails>(tmp, (x, y) =>
			{
				var result = 0;
				switch (sortBy.Value)
				{
					case SortOrder.BibNumber:
						result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
						break;

					case SortOrder.Name:
						result = nameSorter.Compare(x.Competitor.Entry, y.Competitor.Entry);
						break;

					case SortOrder.MembershipNumber:
						result = membershipNumberSorter.Compare(x.Competitor.Entry, y.Competitor.Entry);
						break;

					case SortOrder.Category:
						result = categorySorter.Compare(x.Competitor.Entry, y.Competitor.Entry);
						if (result == 0)
						{
							if (BibNumberApplies(false))
							{
								result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
							}
							else
							{
								result = nameSorter.Compare(x.Competitor.Entry, y.Competitor.Entry);
							}
						}
						break;

					case SortOrder.Status:
						// Flags compare by their numeric value: OK (0) comes first, NumberMissing
						// (1) before NumberNotFound (2), and NameWrong | ClubWrong (0x0208) after
						// NameWrong alone (0x0008).
						result = x.Status.CompareTo(y.Status);
						if (result == 0)
						{
							if (BibNumberApplies(false))
							{
								result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
							}
							else
							{
								result = nameSorter.Compare(x.Competitor.Entry, y.Competitor.Entry);
							}
						}
						break;
				}

				if (result == 0)
				{
					result = x.Competitor.CompareTo(y.Competitor);
				}
				return result;
			});

			// Display rows
			Status statusesToShowFlags = statusesToShow.ValueFlags;
			// OK is zero, so it can never match through the AND below; a separate check shows OK
			// rows when OK is ticked. For example, with only NameWrong ticked, a NameWrong |
			// ClubWrong row is shown and an OK row is not.
			bool showWhenAllSelected = new List<Status>(statusesToShow.Value).Contains(Status.OK);
			var totalNames = new List<string>();
			var totalCounts = new Dictionary<string, int>();
			var l = new List<Grid<MembershipCheckDetails>.GridRow>();
			foreach (MembershipCheckDetails details in tmp)
			{
				// Total numbers
				string totalName = TotallingLegend(details);
				if (!string.IsNullOrEmpty(totalName))
				{
					if (!totalNames.Contains(totalName))
					{
						totalNames.Add(totalName);
						totalCounts.Add(totalName, 0);
					}
					++totalCounts[totalName];
				}

				// Rows
				if (((statusesToShowFlags & details.Status) > 0) || (details.Status == Status.OK && showWhenAllSelected))
				{
					GridCell[] row = new GridCell[columns.NumberColumns];
					for (int i = 0; i < columns.NumberColumns; ++i)
					{
						row[i] = ColumnValue(details, i);
					}
					l.Add(new Grid<MembershipCheckDetails>.GridRow(details, row));
				}
			}
			grid.SetData(l.ToArray());

			// Totals
			string[] sorted = totalNames.ToArray();
			// Legends are listed in sorted order, not in the order first seen, for example "Total
			// A: 3    Total B: 1", and the label is hidden when there is nothing to count.
			Array.Sort(sorted);
			var l2 = new List<string>();
			foreach (string name in sorted)
			{
				l2.Add("Total " + name + ": " + totalCounts[name]);
			}
			totals.Text = string.Join("    ", l2.ToArray());
			totals.Visible = totalCounts.Count > 0;
		}

		/// <summary>
		/// When this is null, LoadData adds no rows, the level statuses and level columns are
		/// hidden, and the membership-number title and sort label use defaults.
		/// </summary>
		protected abstract MembershipTypeConfig MembershipType { get; }

		/// <summary>
		/// Number of membership-detail sources; it sets both the count of four-column repeats and
		/// the size of each row's by-number array.
		/// </summary>
		protected abstract int NumberOfFoundDetails { get; }

		/// <summary>
		/// Text placed before each found-detail column title for the given source.
		/// </summary>
		protected abstract string FoundDetailsTitle(int detailsPtr);

		protected abstract bool IncludeClass(Class classObj);

		protected abstract bool IncludeEntry(EntryEvent entry);

		/// <summary>
		/// Returns null when the source has no record for the number; AddEntryToData and
		/// ColumnValue both depend on that null.
		/// </summary>
		protected abstract MembershipCheckDetailsBase FindDetailsByNumber(int detailsPtr, string membershipNumber);

		protected abstract MembershipCheckDetailsBase[] FindDetailsByName(int detailsPtr, ForenameSurname name);

		protected abstract MembershipCheckDetailsBase[] FindDetailsByGenderDateOfBirth(int detailsPtr, Gender gender, Date dateOfBirth);

		/// <summary>
		/// Name of the total a row counts towards; null or empty leaves the row out of the totals.
		/// </summary>
		protected abstract string TotallingLegend(MembershipCheckDetails details);

		protected abstract void DrillDown(MembershipCheckDetails details);

		/// <summary>
		/// The rows loaded so far, one per competitor; only LoadData, AddEntryToData and
		/// ReloadChangedData change its membership, while RefreshGrid changes only the duplicate
		/// flag on each row.
		/// </summary>
		private List<MembershipCheckDetails> data = new List<MembershipCheckDetails>();
	}
}
