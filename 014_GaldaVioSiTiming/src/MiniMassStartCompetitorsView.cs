/*
 * Lists every SI-Card that has non-download punches in a mini-mass start, with one row per card.
 * Each row is coloured by the card's combined punch status and shows entry details when a card
 * record is linked. OpenView adapts the column visibility, titles and sort choices to the event's
 * settings on each open, then calls Refresh. Refresh groups the punches by card number, sorts them
 * by the chosen order and rebuilds the grid. The drill-down deletes all of a card's punches in one
 * transaction and refreshes afterwards.
 */
using GaldaVio.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.SiReader;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
public class MiniMassStartCompetitorsView : View<SiTiming>
{
	private ComboBox<EntryEvent.SortOrder> sortOrder;
	private Grid<MMSCompetitor> punches;

    public MiniMassStartCompetitorsView(SiTiming application, View parentView)
        : base(application, parentView)
    {
    }

    protected override void DelayedBuild()
    {
		this.sortOrder = new ComboBox<EntryEvent.SortOrder>(this);
		this.sortOrder.Label = "Sort By";
		// Any change of sort order rebuilds the whole grid through Refresh.
		this.sortOrder.ChangeDelegate = this.ChangeSortOrder;

		this.punches = new Grid<MMSCompetitor>(this, 8);
		// The drill-down acts as a delete button, not an edit link.
		this.punches.DrillDownImage = "Delete.gif";
		this.punches.DrillDownDelegate = this.Delete;
		this.punches.setColumnWidths(new int[] { 80, 90, 60, 150, 120, 50, 200, 200 });
    }

    public override string GetName()
    {
        return "Mini-Mass Start Competitors";
    }

    protected override bool CanShowView()
    {
        bool result = base.CanShowView();
		
		// The view is offered only when the event's start time precedence includes time of day.
		if (!this.DataTableCacheGet<Event>().StartTimePrecedence.ContainsPrecedence(TimePrecedence.TimeOfDay))
		{
			result = false;
		}

		return result;
    }

    protected override void OpenView(bool closingChildView)
    {
        base.OpenView(closingChildView);

		Event leEvent = this.DataTableCacheGet<Event>();
		// Column 2 is race number, 3 relay team, 4 club and 5 country; each is hidden when the
		// event lacks that setting.
		this.punches.setColumnHide(2, leEvent.RaceNumberType == null);
		this.punches.setColumnHide(3, !leEvent.IsRelay);
		this.punches.setColumnHide(4, leEvent.CombinedEvent.ClubType == null);
		this.punches.setColumnHide(5, !leEvent.CombinedEvent.UseCountry);

		string nameOrg = string.Empty;
		if (leEvent.CombinedEvent.ClubType != null)
		{
			nameOrg = leEvent.CombinedEvent.ClubType.Label;
		}
		// Column 1 has no title; Refresh uses it only to mark cards already downloaded.
		this.punches.SetTitles("SI-Card", string.Empty, "Race No.", "Relay Team", nameOrg, "Country", "Name", "Course/Class");

		// The list is rebuilt on every open, offers Race Number only when the event has a race
		// number type, and resets the order to SI-Card number.
		this.sortOrder.EmptyComboList();
		this.sortOrder.AddComboItem("SI-Card Number", EntryEvent.SortOrder.SiCardNumber);

		if (leEvent.RaceNumberType != null)
		{
			this.sortOrder.AddComboItem("Race Number", EntryEvent.SortOrder.RaceNumber);
		}

		this.sortOrder.AddComboItem("Name", EntryEvent.SortOrder.Name);
		this.sortOrder.Value = EntryEvent.SortOrder.SiCardNumber;

		this.Refresh();
    }

	private void Refresh()
	{
		MiniMassStart mms = this.DataTableCacheGet<MiniMassStart>();
		// Groups punches by card number, keeping the order in which they were read within each
		// card.
		Dictionary<CardNumber, List<NonDownloadPunch>> cardToPunch = new Dictionary<CardNumber, List<NonDownloadPunch>>();

		foreach (NonDownloadPunch punch in NonDownloadPunch.GetPunchesForMiniMassStart(mms))
		{
			if (!cardToPunch.ContainsKey(punch.CardNumber))
			{
				cardToPunch.Add(punch.CardNumber, new List<NonDownloadPunch>());
			}
			cardToPunch[punch.CardNumber].Add(punch);
		}

		var competitors = new List<MMSCompetitor>();
		foreach (CardNumber cardNumber in cardToPunch.Keys)
		{
			competitors.Add(new MMSCompetitor(cardNumber, cardToPunch[cardNumber].ToArray()));
		}

		MMSCompetitor[] arr = competitors.ToArray();

		EntryEvent.EntryEventSorter entrySorter = new EntryEvent.EntryEventSorter(mms.Event, new EntryEvent.SortOrder[] { this.sortOrder.Value });

		// Sorting by SI-Card compares the numeric card values. Any other order puts cards without
		// a linked SiCard first, then compares the linked entries with the entry sorter.
		Array.Sort(arr, (x, y) =>
		{
			if (this.sortOrder.Value == EntryEvent.SortOrder.SiCardNumber)
			{
				return x.CardNumber.AsInt.CompareTo(y.CardNumber.AsInt);
			}
			else
			{
				if (x.SiCard == null && y.SiCard == null)
				{
					return 0;
				}
				if (x.SiCard != null && y.SiCard == null)
				{
					return 1;
				}
				if (x.SiCard == null && y.SiCard != null)
				{
					return -1;
				}
				return entrySorter.Compare(x.SiCard.EntryEvent, y.SiCard.EntryEvent);
			}
		});

		var rows = new List<Grid<MMSCompetitor>.GridRow>();
		
		foreach (MMSCompetitor competitor in arr)
		{
			string[] rowCols = new string[this.punches.getColumnCount()];
			rowCols[0] = competitor.CardNumber.ToString();

			if (competitor.SiCard != null)
			{
				// Shows "(Downloaded)" once the card has been read at least once.
				if (competitor.SiCard.NumberDownloads > 0)
				{
					rowCols[1] = "(Downloaded)";
				}
				rowCols[2] = competitor.SiCard.EntryEvent.RaceNumberForDisplay;
				if (mms.Event.IsRelay)
				{
					rowCols[3] = competitor.SiCard.EntryEvent.RelayTeam.TeamName;
				}
				rowCols[4] = competitor.SiCard.EntryEvent.Club;
				rowCols[5] = competitor.SiCard.EntryEvent.Country;
				rowCols[6] = competitor.SiCard.EntryEvent.Entry.Name;

				// Shows the course name, followed by "/" and the class name when the class asks
				// for it; the cell stays empty without a class.
				string classNameDisplay = string.Empty;
				if (competitor.SiCard.EntryEvent.Class != null)
				{
					classNameDisplay = competitor.SiCard.EntryEvent.Class.Course.Name;
					if (competitor.SiCard.EntryEvent.Class.ShouldPrintClassName)
					{
						classNameDisplay += "/" + competitor.SiCard.EntryEvent.Class.Name;
					}
				}
				rowCols[7] = classNameDisplay;
			}

			rows.Add(new Grid<MMSCompetitor>.GridRow(rowCols,
				PunchDataHelper.StatusColour(competitor.PunchStatusAll),
				null,
				competitor));
		}

		this.punches.SetData(rows.ToArray());
	}

	private void ChangeSortOrder(EntryEvent.SortOrder sortOrder)
	{
		this.Refresh();
	}

	private void Delete(MMSCompetitor mmsComp)
    {
        this.Application.ShowQuestion("Delete all the punches for this SI-Card from the Mini-Mass Start?", delegate
        {
            this.Application.Database.RunTransaction(
                transaction =>
                {
					// For each punch the link record, when present, is deleted before the punch
					// itself, all in one transaction.
					foreach (NonDownloadPunch n in mmsComp.AllPunches)
					{
						SiCardNonDownloadPunch scnp = SiCardNonDownloadPunch.GetForNonDownloadPunch(n);
						if (scnp != null)
						{
							scnp.Delete(transaction, false);
						}
						n.Delete(transaction, false);
					}
                },
                this.Refresh,
                this.Application.LogException);
        });
    }

	/// <summary>
	/// Holds one card's punches and the SiCard, if any, that they link to. Equality and hashing
	/// depend only on the card number.
	/// </summary>
	private class MMSCompetitor
	{
		private readonly CardNumber cardNumber;
		private readonly NonDownloadPunch[] punches;
		private readonly SiCard siCard;

		public static bool operator ==(MMSCompetitor x, MMSCompetitor y)
        {
            // The casts to object make these comparisons reference checks, so they do not recurse
            // into this operator.
            if (x == (object)y) return true;

            if ((x == (object)null) ||
                (y == (object)null))
            {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(MMSCompetitor x, MMSCompetitor y)
        {
            return !(x == y);
        }

		public MMSCompetitor(CardNumber cardNumber, NonDownloadPunch[] punches)
		{
			this.cardNumber = cardNumber;
			this.punches = punches;

			// The SiCard comes from the first punch that has a link record and stays null when
			// none does.
			foreach (NonDownloadPunch punch in this.punches)
			{
				SiCardNonDownloadPunch scnp = SiCardNonDownloadPunch.GetForNonDownloadPunch(punch);
				if (scnp != null)
				{
					this.siCard = scnp.SiCard;
					break;
				}
			}
		}

		public CardNumber CardNumber                 { get { return this.cardNumber; } }
		public SiCard     SiCard                     { get { return this.siCard; } }
		public NonDownloadPunch[] AllPunches         { get { return this.punches; } }
		
		/// <summary>
		/// Returns the status shared by all the punches. Mixed statuses, or no punches at all, give
		/// OK; for example, two punches with different statuses yield OK.
		/// </summary>
		public PunchDataStatus PunchStatusAll
		{
			get
			{
				var statuses = new List<PunchDataStatus>();
				foreach (NonDownloadPunch punch in this.AllPunches)
				{
					if (!statuses.Contains(punch.PunchStatus))
					{
						statuses.Add(punch.PunchStatus);
					}
				}

				if (statuses.Count == 1)
				{
					return statuses[0];
				}

				return PunchDataStatus.OK;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is MMSCompetitor)
			{
				return this.Equals(obj as MMSCompetitor);
			}

			// Objects of any other type fall back to reference equality.
			return base.Equals(obj);
		}

		public bool Equals(MMSCompetitor other)
		{
			return (this.cardNumber == other.cardNumber);
		}

		public override int GetHashCode()
		{
			return this.cardNumber.GetHashCode();
		}
	}
}
}
