/*
 * An abstract view that shows read-only details of the Entry taken from DataTableCacheGet, along
 * with a grid of that entry's EntryEvent rows. Subclasses must call BuildEntryMasterControls
 * before ShowEntryMasterData, because the second only writes into controls the first creates.
 * RedrawEntryEventsGrid fills a caller-supplied grid by asking four private helpers for each
 * column's title, width, visibility and cell value, all keyed on the column numbers of one
 * EntryEventsColumns instance. A delete sub-view is made in the constructor and handed out through
 * DeleteView, and subclasses may override NonCompLabel to tag the displayed name.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public abstract class ViewEntryViewBase: View<SiTiming>, IDeleteSubView
	{
		/// <summary>
		/// Created once in the constructor, with this view as its parent.
		/// </summary>
		private DeleteEntriesView deleteView;

		/// <summary>
		/// These controls stay null until BuildEntryMasterControls runs, and every one is disabled
		/// so the user can only read it.
		/// </summary>
		private TextBoxStatus bibNumberEntryMaster;
		private TextBoxText name;
		private TextBoxText membershipNumbers;
		private TextBoxText categoryEtc;
		private TextBoxText club;
		private TextBoxText country;
		private TextBoxText registrationNotes;
		private TextBoxText eligibility;
		private TextBoxText customFields;
		private TextBoxText entrySystemId;

		public ViewEntryViewBase(SiTiming application, View parentView) :
				base(application, parentView, false)
		{
			deleteView = new DeleteEntriesView(application, this, false);
		}

		/// <summary>
		/// Labels for the bib number, category and club boxes are left unset here because
		/// ShowEntryMasterData sets them from the event configuration on each call.
		/// </summary>
		protected void BuildEntryMasterControls()
		{
			bibNumberEntryMaster = new TextBoxStatus(this);
			bibNumberEntryMaster.Enabled = false;

			name = new TextBoxText(this);
			name.Label = "Name";
			name.Enabled = false;
			membershipNumbers = new TextBoxText(this);
			membershipNumbers.Label = "Membership Numbers";
			membershipNumbers.Enabled = false;
			categoryEtc = new TextBoxText(this);
			categoryEtc.Enabled = false;
			club = new TextBoxText(this);
			club.Enabled = false;
			country = new TextBoxText(this);
			country.Label = "Country";
			country.Enabled = false;
			registrationNotes = new TextBoxText(this);
			registrationNotes.Label = "Registration Notes";
			registrationNotes.Enabled = false;
			eligibility = new TextBoxText(this);
			eligibility.Label = "Eligibility";
			eligibility.Enabled = false;
			customFields = new TextBoxText(this);
			customFields.Label = "Custom Fields";
			customFields.Enabled = false;
			entrySystemId = new TextBoxText(this);
			entrySystemId.Label = "Entry System ID";
			entrySystemId.Enabled = false;
		}

		protected override bool OpenViewFromChildReshowData
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Each box's visibility follows the cached entry's CombinedEvent settings, so a box hidden
		/// for one entry can reappear when a different entry is shown.
		/// </summary>
		protected void ShowEntryMasterData()
		{
			Entry entry = DataTableCacheGet<Entry>();

			bibNumberEntryMaster.Visible =
					entry.CombinedEvent.BibNumberApplies(false);
			bibNumberEntryMaster.Label =
					Entry.BibNumberTypeLabel(entry.CombinedEvent, false);
			// When bib numbers do not apply, the box is hidden and keeps whatever value it held
			// before.
			if (entry.CombinedEvent.BibNumberApplies(false))
			{
				Application.TextBoxStatusDisplayBibNumber(bibNumberEntryMaster,
						entry.BibNumberForDisplay(false));
			}

			name.Value = entry.CombinedEvent.NameStyleType.
					EntryNameForListing(entry);
			// The name is suffixed only when a subclass supplies a label; for example, "Smith"
			// with label "NC" becomes "Smith (NC)".
			string nonCompLabel = this.NonCompLabel;
			if (!String.IsNullOrEmpty(nonCompLabel))
			{
				name.Value += " (" + nonCompLabel + ")";
			}
			membershipNumbers.Visible =
					entry.CombinedEvent.MembershipTypes.Length != 0;
			// Each membership type produces one group, with competitors' numbers joined by "/" and
			// groups joined by a space. For example, numbers 123 and 456 give "<type name>:
			// 123/456". Competitors with an empty number are skipped, but the group still appears
			// with nothing after ": ".
			List<string> memberNos = new List<String>();
			foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in
					entry.CombinedEvent.MembershipTypes)
			{
				List<string> nos = new List<string>();
				foreach (Competitor competitor in entry.Competitors)
				{
					if (!String.IsNullOrEmpty(competitor.GetMembershipNumber(
							membershipType)))
					{
						nos.Add(competitor.GetMembershipNumber(membershipType));
					}
				}
				memberNos.Add(
						MembershipTypeHelper.MembershipNumberName(membershipType) +
						": " + String.Join("/", nos.ToArray()));
			}
			membershipNumbers.Value = String.Join(" ", memberNos.ToArray());

			// Reset on every call because the three sections below may each set them. The first
			// section that applies supplies the box label, and later sections put their own name
			// as a prefix in the value instead.
			categoryEtc.Visible = false;
			categoryEtc.Label = String.Empty;
			List<string> catValues = new List<string>();
			if (entry.CombinedEvent.CategoryType != null)
			{
				categoryEtc.Visible = true;
				categoryEtc.Label = entry.CombinedEvent.CategoryType.Label;
				catValues.Add(entry.Category);
			}

			// Example: a category type plus handicap 5 gives the category type's label and the
			// value "<category>; Handicap: 5". With no category type, the label becomes "Handicap"
			// and the value is just "5".
			if (entry.CombinedEvent.AnyGotHandicapTypeConfig)
			{
				categoryEtc.Visible = true;
				string prefix = String.Empty;
				if (String.IsNullOrEmpty(categoryEtc.Label))
				{
					categoryEtc.Label = "Handicap";
				}
				else
				{
					prefix = "Handicap: ";
				}
				if (entry.Handicap.HasValue)
				{
					prefix += entry.Handicap.Value.ToString();
				}
				else
				{
					prefix += "-";
				}
				catValues.Add(prefix);
			}
			if (entry.CombinedEvent.UseGenderDOB)
			{
				categoryEtc.Visible = true;
				string prefix = String.Empty;
				if (String.IsNullOrEmpty(categoryEtc.Label))
				{
					categoryEtc.Label = "Gender/Date of Birth";
				}
				else
				{
					prefix = "Gender/Date of Birth: ";
				}
				// Gender and date of birth are concatenated with no separator between them. A
				// competitor with neither shows "-", and competitors are joined by ", ".
				List<string> genders = new List<string>();
				foreach (Competitor competitor in entry.Competitors)
				{
					string comp = String.Empty;
					if (competitor.Gender.HasValue)
					{
						comp += competitor.Gender.Value.ToString();
					}
					if (competitor.DateOfBirth.HasValue)
					{
						comp += competitor.DateOfBirth.Value.ToShortString();
					}
					if (String.IsNullOrEmpty(comp))
					{
						comp = "-";
					}
					genders.Add(comp);
				}
				prefix += String.Join(", ", genders.ToArray());
				catValues.Add(prefix);
			}
			categoryEtc.Value = String.Join("; ", catValues.ToArray());

			registrationNotes.Value = entry.RegistrationNotes;

			eligibility.Visible = entry.CombinedEvent.Eligibility.Length != 0;
			eligibility.Value = entry.EligibilityString;

			// Each custom field appears as "name: value", and the pairs are joined by "; ".
			customFields.Visible = entry.CombinedEvent.CustomFields.Length != 0;
			List<string> fields = new List<string>();
			foreach (CustomFieldsConfig.CustomFieldEvent customField in
					entry.CombinedEvent.CustomFields)
			{
				fields.Add(customField.CustomFieldName + ": " +
						entry.GetManualValueAsString(customField));
			}
			customFields.Value = String.Join("; ", fields.ToArray());

			// Entry system IDs across all competitors are joined by "/", and the box is hidden
			// when there are none.
			entrySystemId.Value =
					String.Join<int>("/", entry.EntrySystemIDsAllCompetitors);
			entrySystemId.Visible = entry.EntrySystemIDsAllCompetitors.Length != 0;

			// Club and country are hidden for relay events. The club label is updated only when a
			// club type exists; otherwise the box is hidden anyway.
			club.Visible = entry.CombinedEvent.ClubType != null &&
					!entry.CombinedEvent.IsRelay;
			if (entry.CombinedEvent.ClubType != null)
			{
				club.Label = entry.CombinedEvent.ClubType.Label;
			}
			club.Value = entry.Club;

			country.Visible = entry.CombinedEvent.UseCountry &&
					!entry.CombinedEvent.IsRelay;
			// The value is built even when the box is hidden, in the form "<code> - <country
			// name>".
			country.Value = entry.Country + " - " +
					Base.FlagsHelper.CountryName(entry.Country);
		}

		/// <summary>
		/// When currentEventOnly is true, only the cached Event's entry-events are listed.
		/// Otherwise every event of the cached CombinedEvent is walked, and an event with no
		/// EntryEvent still gets a placeholder row whose data item is null and whose only filled
		/// cell is the event name.
		/// </summary>
		protected void RedrawEntryEventsGrid(
				Grid<EntryEvent> grid, bool currentEventOnly)
		{
			// The helpers compare column indexes against this instance's Column.Number values, so
			// every call below is passed this same instance.
			EntryEventsColumns columns = new EntryEventsColumns();

			// Redimension comes first because the titles, widths and hides arrays are all sized to
			// NumberColumns.
			grid.Redimension(columns.NumberColumns);

			string[] headings =
					new string[columns.NumberColumns];
			int[] widths =
					new int[columns.NumberColumns];
			bool[] hides =
					new bool[columns.NumberColumns];
			for (int i = 0; i < columns.NumberColumns; ++i)
			{
				headings[i] = EntryEventTitle(columns, i);
				widths[i] = EntryEventWidth(columns, i);
				// Hidden is the inverse of applicable, so a column is hidden whenever
				// EntryEventApplicable returns false.
				hides[i] = !EntryEventApplicable(currentEventOnly, columns, i);
			}
			grid.SetTitles(headings);
			grid.setColumnWidths(widths);
			grid.SetColumnHides(hides);
			List<Grid<EntryEvent>.GridRow> rows
					= new List<Grid<EntryEvent>.GridRow>();
			if (currentEventOnly)
			{
				foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(
						DataTableCacheGet<Entry>(), DataTableCacheGet<Event>()))
				{
					GridCell[] values = new GridCell[columns.NumberColumns];
					for (int i = 0; i < columns.NumberColumns; ++i)
					{
						values[i] = EntryEventValue(entryEvent, columns, i);
					}
					rows.Add(new Grid<EntryEvent>.GridRow(entryEvent, values));
				}
			}
			else
			{
				foreach (Event eventt in DataTableCacheGet<CombinedEvent>().
						Events)
				{
					EntryEvent[] eventEvents = EntryEvent.GetForEntryMaster(
							DataTableCacheGet<Entry>(), eventt);
					if (eventEvents.Length == 0)
					{
						GridCell[] values =
								new GridCell[columns.NumberColumns];
						for (int i = 0; i < columns.NumberColumns; ++i)
						{
							if (i == columns.Event.Number)
							{
								values[i] = new GridCell(eventt.Name);
							}
							else
							{
								values[i] = GridCell.Empty;
							}
						}
						rows.Add(new Grid<EntryEvent>.GridRow(null, values));
					}
					else
					{
						foreach (EntryEvent entryEvent in eventEvents)
						{
							GridCell[] values = new GridCell[columns.
									NumberColumns];
							for (int i = 0; i < columns.NumberColumns; ++i)
							{
								values[i] = EntryEventValue(
										entryEvent, columns, i);
							}
							rows.Add(new Grid<EntryEvent>.GridRow(entryEvent,
									values));
						}
					}
				}
			}
			grid.SetData(rows.ToArray());
			// The height allows one extra row for the headings; for example, 3 data rows give 4 ×
			// RowHeight.
			grid.SetHeightAbsolute((rows.Count + 1) * grid.RowHeight);
		}

		/// <summary>
		/// The RecalcErrors column has an empty heading, and an unknown index also returns an empty
		/// string.
		/// </summary>
		private string EntryEventTitle(EntryEventsColumns columns,
				int columnNo)
		{
			if (columnNo == columns.EntryOrder.Number)
			{
				return "Entry";
			}
			if (columnNo == columns.Event.Number)
			{
				return "Event";
			}
			if (columnNo == columns.SiCards.Number)
			{
				return "SI-Cards(s)";
			}
			if (columnNo == columns.CourseClass.Number)
			{
				return "Course/Class";
			}
			if (columnNo == columns.BibNumber.Number)
			{
				return "Bib Number";
			}
			if (columnNo == columns.StartTime.Number)
			{
				return "Start Time";
			}
			if (columnNo == columns.Result.Number)
			{
				return "Result";
			}
			if (columnNo == columns.RecalcErrors.Number)
			{
				return String.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// An unknown index returns width 0.
		/// </summary>
		private int EntryEventWidth(EntryEventsColumns columns, int columnNo)
		{
			if (columnNo == columns.EntryOrder.Number)
			{
				return 50;
			}
			if (columnNo == columns.Event.Number)
			{
				return 150;
			}
			if (columnNo == columns.SiCards.Number)
			{
				return 100;
			}
			if (columnNo == columns.CourseClass.Number)
			{
				return 100;
			}
			if (columnNo == columns.BibNumber.Number)
			{
				return 100;
			}
			if (columnNo == columns.StartTime.Number)
			{
				return 100;
			}
			if (columnNo == columns.Result.Number)
			{
				return 100;
			}
			if (columnNo == columns.RecalcErrors.Number)
			{
				return 250;
			}
			return 0;
		}

		/// <summary>
		/// For EntryOrder, BibNumber and StartTime, single-event mode checks the cached Event,
		/// while all-events mode returns true if any event of the CombinedEvent qualifies. The
		/// Event column is shown only in all-events mode.
		/// </summary>
		private bool EntryEventApplicable(bool currentEventOnly,
				EntryEventsColumns columns, int columnNo)
		{
			if (columnNo == columns.EntryOrder.Number)
			{
				// EntryOrder is shown only when an entry may use more than one course, which is
				// when MaximumCoursesPerEntryToUse exceeds 1.
				if (currentEventOnly)
				{
					return DataTableCacheGet<Event>().
							MaximumCoursesPerEntryToUse > 1;
				}
				else
				{
					foreach (Event e in DataTableCacheGet<CombinedEvent>().
							Events)
					{
						if (e.MaximumCoursesPerEntryToUse > 1)
						{
							return true;
						}
					}
					return false;
				}
			}
			if (columnNo == columns.Event.Number)
			{
				return !currentEventOnly;
			}
			if (columnNo == columns.SiCards.Number)
			{
				return true;
			}
			if (columnNo == columns.CourseClass.Number)
			{
				return true;
			}
			if (columnNo == columns.BibNumber.Number)
			{
				if (currentEventOnly)
				{
					return DataTableCacheGet<Event>().
							BibNumberEntryEventOnlyApplies;
				}
				else
				{
					foreach (Event e in DataTableCacheGet<CombinedEvent>().
							Events)
					{
						if (e.BibNumberEntryEventOnlyApplies)
						{
							return true;
						}
					}
					return false;
				}
			}
			if (columnNo == columns.StartTime.Number)
			{
				if (currentEventOnly)
				{
					return DataTableCacheGet<Event>().UseAllocatedStartTimes;
				}
				else
				{
					foreach (Event e in DataTableCacheGet<CombinedEvent>().
							Events)
					{
						if (e.UseAllocatedStartTimes)
						{
							return true;
						}
					}
					return false;
				}
			}
			if (columnNo == columns.Result.Number)
			{
				return true;
			}
			if (columnNo == columns.RecalcErrors.Number)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Placeholder rows for events without entries never reach this method, since
		/// RedrawEntryEventsGrid builds their cells itself.
		/// </summary>
		private GridCell EntryEventValue(
				EntryEvent entryEvent, EntryEventsColumns columns,
				int columnNo)
		{
			if (columnNo == columns.EntryOrder.Number)
			{
				return new GridCell(entryEvent.EntryOrder.ToString());
			}
			if (columnNo == columns.Event.Number)
			{
				return new GridCell(entryEvent.Event.Name);
			}
			if (columnNo == columns.SiCards.Number)
			{
				List<string> cardNumbers = new List<string>();
				// Each card's number gets " (H)" when the card archive holds it with Hire status;
				// for example, a hired 12345 and an unhired 678 give "12345 (H)/678". A card
				// absent from the archive shows just its number.
				foreach (SiCard siCard in entryEvent.SiCards)
				{
					string s = siCard.CardNumber.ToString();
					CardArchive card = CardArchive.FindByCardNumber(
							this.Application.Database, siCard.CardNumber);
					if (card != null && card.Status == CardArchiveStatus.Hire)
					{
						s += " (H)";
					}
					cardNumbers.Add(s);
				}
				return new GridCell(
						String.Join("/", cardNumbers.ToArray()));
			}
			if (columnNo == columns.CourseClass.Number)
			{
				// An entry-event with no class shows "[Entry]" instead of a course.
				if (entryEvent.Class == null)
				{
					return new GridCell("[Entry]");
				}
				string text = entryEvent.Class.Course.Name;
				// The class name is appended in parentheses only when the class says it should be
				// printed.
				if (entryEvent.Class.ShouldPrintClassName)
				{
					text += " (" + entryEvent.Class.Name + ")";
				}
				return new GridCell(text);
			}
			if (columnNo == columns.BibNumber.Number)
			{
				return Application.GridCellDisplayBibNumber(
						entryEvent.BibNumberEntryEventOnly, null);
			}
			if (columnNo == columns.StartTime.Number)
			{
				// The start time is formatted as Hmmss, and the cell is empty when no start time
				// has been allocated.
				if (entryEvent.AllocatedStartTime != null)
				{
					return new GridCell(
							entryEvent.Event.FormatTimespanTimeOfDay(
							TimeFormatType.Hmmss, entryEvent.
							AllocatedStartTime, false));
				}
				else
				{
					return GridCell.Empty;
				}
			}
			if (columnNo == columns.Result.Number)
			{
				if (entryEvent.GotResultData)
				{
					return new GridCell(
							entryEvent.ResultValue(true, null, true));
				}
				else
				{
					return GridCell.Empty;
				}
			}
			if (columnNo == columns.RecalcErrors.Number)
			{
				return new GridCell(EntryEvent.
						ResultCalculationErrorTypeToString(
						entryEvent.ResultCalculationError));
			}
			return GridCell.Empty;
		}

		public View DeleteView
		{ get { return this.deleteView; } }

		protected virtual string NonCompLabel
		{ get { return string.Empty; } }

		/// <summary>
		/// Registers the eight grid columns, in this order, into the base class's column
		/// collection, and exposes each one so the helpers can compare indexes against its Number.
		/// </summary>
		private class EntryEventsColumns: Base.ColumnsBase
		{
			public EntryEventsColumns(): base(false)
			{
				EntryOrder = new Base.Column(columns);
				Event = new Base.Column(columns);
				SiCards = new Base.Column(columns);
				CourseClass = new Base.Column(columns);
				BibNumber = new Base.Column(columns);
				StartTime = new Base.Column(columns);
				Result = new Base.Column(columns);
				RecalcErrors = new Base.Column(columns);
			}

			public Base.Column EntryOrder
			{ get; private set; }
			public Base.Column Event
			{ get; private set; }
			public Base.Column SiCards
			{ get; private set; }
			public Base.Column CourseClass
			{ get; private set; }
			public Base.Column BibNumber
			{ get; private set; }
			public Base.Column StartTime
			{ get; private set; }
			public Base.Column Result
			{ get; private set; }
			public Base.Column RecalcErrors
			{ get; private set; }
		}
	}
}
