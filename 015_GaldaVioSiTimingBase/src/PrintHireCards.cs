/*
 * Builds the hire-card print job for one event. The Groups getter walks every entry and its SI
 * cards. Depending on the include flags, it collects rows for cards whose archive record has hire
 * status, for entries or competitors still without a card, or both. The rows are sorted by
 * PrintHireCardsDataSorter. When page breaks are both allowed and requested, the rows are split
 * into groups wherever CompareBasic says two neighbours differ. Each group takes its title from
 * its first row, builds one table row per item, and hides columns that the event's settings do not
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Print out cards for hire. A card is considered for hire if its CardArchive status is 'hire'.
	/// </summary>
	public class PrintHireCards : SiTimingPrintJobEvent
	{
		/// <summary>
		/// Bits are tested separately in Groups, so a value of 3 lists both allocated hire cards
		/// and entries still needing one.
		/// </summary>
		[Flags]
		public enum DataInclude
		{
			EntriesNeedingHireCardAllocating = 1,
			EntriesWithHireCardAllocated = 2,
		}

		/// <summary>
		/// Only Owner and Club permit page breaks (see SortOrderAllowPageBreaks); every other order
		/// always yields a single group.
		/// </summary>
		public enum SortOrder
		{
			SiCard,
			Owner,
			BibNumber,
			Name,
			Club,
		}

		private DataInclude include;
		private SortOrder sortOrder;
		private bool pageBreaks;

		/// <summary>
		/// Can we do page breaks with this sort order?
		/// </summary>
		public static bool SortOrderAllowPageBreaks(SortOrder sortOrder)
		{
			switch (sortOrder)
			{
			case SortOrder.Owner:
			case SortOrder.Club:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public PrintHireCards(Application application, PrintJobParameters printJobParameters, Event eventObj, DataInclude include, SortOrder sortOrder, bool pageBreaks) : base(application, printJobParameters, eventObj)
		{
			this.include = include;
			this.sortOrder = sortOrder;
			this.pageBreaks = pageBreaks;
		}

		protected override string[] Titles
		{
			get
			{
				// Appends to the base titles rather than replacing them.
				List<string> titles = new List<string>(base.Titles);
				titles.Add("Hire Cards");

				return titles.ToArray();
			}
		}

		protected override bool NewPageAfterEachGroup
		{
			get
			{
				// Both conditions must hold, so Name order with pageBreaks true still prints one
				// untitled group; group titles read this property too.
				return SortOrderAllowPageBreaks(this.sortOrder) && this.pageBreaks;
			}
		}

		/// <summary>
		/// Our contents, divided into groups
		/// </summary>
		protected override Group[] Groups
		{
			get
			{
				// Get all the data we need and put into a list.

				List<PrintHireCardsData> data = new List<PrintHireCardsData>();

				foreach (EntryEvent entryEvent in EntryEvent.GetAllEntriesOnEventSiCardJoin(this.eventObj))
				{
					// Reset for each entry. It only records competitors that already hold a card
					// under specific-competitor allocation, and it is read only in that branch
					// below.
					List<Competitor> seenCompetitors = new List<Competitor>();

					foreach (SiCard siCard in entryEvent.SiCards)
					{
						if (this.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor && !seenCompetitors.Contains(siCard.Competitor))
						{
							seenCompetitors.Add(siCard.Competitor);
						}

						// An allocated card is listed only if the archive lookup finds its number
						// and the status is Hire; cards missing from the archive or with another
						// status are skipped.
						if ((this.include & DataInclude.EntriesWithHireCardAllocated) > 0)
						{
							CardArchive archive = CardArchive.FindByCardNumber(this.eventObj.Database, siCard.CardNumber);

							// Only 'Hire' cards from the archive
							if (archive != null && archive.Status == CardArchiveStatus.Hire)
							{
								data.Add(new PrintHireCardsData(siCard, archive));
							}
						}
					}

					// How many needs-a-card rows an entry produces depends on the allocation mode.
					if ((this.include & DataInclude.EntriesNeedingHireCardAllocating) > 0)
					{
						if (this.eventObj.CombinedEvent.CardAllocation.PerEntry)
						{
							// Per-entry allocation: one row, and only when the entry has no card
							// at all.
							if (entryEvent.SiCards.Length == 0)
							{
								data.Add(new PrintHireCardsData(entryEvent));
							}
						}
						else if (!this.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
						{
							// One row per missing card, none tied to a competitor; e.g. 3
							// competitors and 1 card give 2 rows, and if cards equal or outnumber
							// competitors the loop does not run.
							for (int i = 0; i < entryEvent.Entry.Competitors.Length - entryEvent.SiCards.Length; i++)
							{
								data.Add(new PrintHireCardsData(entryEvent));
							}
						}
						else
						{
							// Specific-competitor allocation: one row for each competitor not seen
							// on any of the entry's cards, carrying that competitor for the bib
							// lookup.
							foreach (Competitor comp in entryEvent.Entry.Competitors)
							{
								if (!seenCompetitors.Contains(comp))
								{
									data.Add(new PrintHireCardsData(entryEvent, comp));
								}
							}
						}
					}
				}

				// Sort the data appropriately

				PrintHireCardsDataSorter dataSorter = new PrintHireCardsDataSorter(this.eventObj, this.sortOrder);
				PrintHireCardsData[] dataArray = data.ToArray();
				// Sorting uses the full Compare, which breaks ties by name, while grouping below
				// uses only CompareBasic; rows equal on the key therefore stay adjacent.
				Array.Sort(dataArray, dataSorter);

				// Divide the data into groups

				List<PrintHireCardsGroup> groups = new List<PrintHireCardsGroup>();

				// Without page breaks all rows go into one group, even when there are none; with
				// page breaks an empty array produces no groups.
				if (!this.NewPageAfterEachGroup)
				{
					groups.Add(new PrintHireCardsGroup(this, dataArray));
				}
				else
				{
					List<PrintHireCardsData> currentGroupData = new List<PrintHireCardsData>();

					foreach (PrintHireCardsData item in dataArray)
					{
						bool newGroup = false;

						if (currentGroupData.Count > 0)
						{
							PrintHireCardsData lastData = currentGroupData[currentGroupData.Count - 1];
							// Because the array is sorted by this same key, checking only against
							// the previous item finds every boundary; e.g. in Club order, clubs A,
							// A, B give groups [A, A] and [B].
							newGroup = dataSorter.CompareBasic(lastData, item) != 0;
						}

						// If we've got a new group then make the old one and clear our list
						if (newGroup)
						{
							groups.Add(new PrintHireCardsGroup(this, currentGroupData.ToArray()));
							currentGroupData.Clear();
						}

						// Continue adding to the group and repeat
						currentGroupData.Add(item);
					}

					if (currentGroupData.Count > 0)
					{
						// And the last group
						groups.Add(new PrintHireCardsGroup(this, currentGroupData.ToArray()));
					}
				}

				return groups.ToArray();
			}
		}

		/// <summary>
		/// Data we need to print a hire card
		/// </summary>
		private class PrintHireCardsData
		{
			/// <summary>
			/// A row built from a card fills all four fields from it. A row built from an entry
			/// leaves SiCard and Archive null, and Competitor is null unless one is passed; a null
			/// SiCard marks a row still needing a card.
			/// </summary>
			private EntryEvent entryEvent;
			private Competitor competitor;

			private SiCard sicard;
			private CardArchive archive;

			public PrintHireCardsData(SiCard sicard, CardArchive archive)
			{
				this.entryEvent = sicard.EntryEvent;
				this.competitor = sicard.Competitor;
				this.sicard = sicard;
				this.archive = archive;
			}

			public PrintHireCardsData(EntryEvent entryEvent, Competitor competitor = null)
			{
				this.entryEvent = entryEvent;
				this.competitor = competitor;
			}

			public EntryEvent EntryEvent
			{
				get
				{
					return this.entryEvent;
				}
			}

			public Competitor Competitor
			{
				get
				{
					return this.competitor;
				}
			}

			public SiCard SiCard
			{
				get
				{
					return this.sicard;
				}
			}

			public CardArchive Archive
			{
				get
				{
					return this.archive;
				}
			}

			public BibNumberAndColour BibNumberForDisplay(bool forPublic)
			{
				// Competitor may be null here for per-entry and shortfall rows.
				return SiTimingBase.SiCard.BibNumberForDisplay(this.EntryEvent, this.Competitor, forPublic);
			}
		}

		/// <summary>
		/// Class for sorting <see cref="PrintHireCardsData"/>.
		/// </summary>
		private class PrintHireCardsDataSorter : IComparer<PrintHireCardsData>
		{
			/// <summary>
			/// Sub-sorters are created lazily by the properties below, and one instance of each is
			/// reused across all comparisons.
			/// </summary>
			private Event eventObj;
			private SortOrder sortOrder;

			private EntryEvent.EntryEventSorter clubSorter;
			private Entry.EntrySorter nameSorter;
			private CardArchive.CardArchiveSorter archiveSorter;

			public PrintHireCardsDataSorter(Event eventObj, SortOrder sortOrder)
			{
				this.eventObj = eventObj;
				this.sortOrder = sortOrder;
			}

			public int Compare(PrintHireCardsData x, PrintHireCardsData y)
			{
				int result = this.CompareBasic(x, y);
				// Ties on the chosen key fall back to entry name; for Name order that would repeat
				// the same comparison, so it is skipped.
				if (result == 0 && this.sortOrder != SortOrder.Name)
				{
					result = this.NameSorter.Compare(x.EntryEvent.Entry, y.EntryEvent.Entry);
				}
				return result;
			}

			public int CompareBasic(PrintHireCardsData x, PrintHireCardsData y)
			{
				switch (this.sortOrder)
				{
				case SortOrder.SiCard:
					// Rows with a card sort before rows without one, and two cards compare by card
					// number.
					if (x.SiCard == null && y.SiCard == null)
					{
						return 0;
					}
					else if (x.SiCard != null && y.SiCard == null)
					{
						return -1;
					}
					else if (x.SiCard == null && y.SiCard != null)
					{
						return 1;
					}
					else
					{
						return x.SiCard.CardNumber.CompareTo(y.SiCard.CardNumber);
					}
				case SortOrder.Owner:
					// Unlike SiCard order, rows without an archive sort first here; two archives
					// compare using the archive sorter's Name order.
					if (x.Archive == null && y.Archive == null)
					{
						return 0;
					}
					else if (x.Archive != null && y.Archive == null)
					{
						return 1;
					}
					else if (x.Archive == null && y.Archive != null)
					{
						return -1;
					}
					else
					{
						return this.ArchiveSorter.Compare(x.Archive, y.Archive);
					}
				case SortOrder.BibNumber:
					return BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(true), y.BibNumberForDisplay(true), false);
				case SortOrder.Name:
					return this.NameSorter.Compare(x.EntryEvent.Entry, y.EntryEvent.Entry);
				case SortOrder.Club:
					return this.ClubSorter.Compare(x.EntryEvent, y.EntryEvent);
				default:
					// Reached only for values outside the five declared sort orders.
					throw new InvalidOperationException("Unknown hire card sort order: " + this.sortOrder);
				}
			}

			private EntryEvent.EntryEventSorter ClubSorter
			{
				get
				{
					// Built on first use, so a sorter is only created when the active order needs
					// it.
					if (this.clubSorter == null)
					{
						this.clubSorter = new EntryEvent.EntryEventSorter(this.eventObj, new EntryEvent.SortOrder[] { EntryEvent.SortOrder.Club });
					}
					return this.clubSorter;
				}
			}

			private Entry.EntrySorter NameSorter
			{
				get
				{
					if (this.nameSorter == null)
					{
						this.nameSorter = new Entry.EntrySorter(this.eventObj.CombinedEvent, new Entry.SortOrder[] { Entry.SortOrder.Name });
					}
					return this.nameSorter;
				}
			}

			private CardArchive.CardArchiveSorter ArchiveSorter
			{
				get
				{
					if (this.archiveSorter == null)
					{
						this.archiveSorter = new CardArchive.CardArchiveSorter(new CardArchive.SortOrder[] { CardArchive.SortOrder.Name });
					}
					return this.archiveSorter;
				}
			}
		}

		/// <summary>
		/// A set of print hire cards data in the same group
		/// </summary>
		private class PrintHireCardsGroup : StandardFormatPrintJob.StandardFormatGroup<PrintHireCards>
		{
			private PrintHireCardsData[] data;

			private static string Title(PrintHireCards printJob, PrintHireCardsData[] data)
			{
				// Returns null when page breaks are off or the group is empty. Otherwise the first
				// row stands for the whole group, since all its rows compare equal on the key; an
				// Owner group without an archive shows "<No Owner>".
				if (!printJob.NewPageAfterEachGroup || data.Length == 0)
				{
					return null;
				}

				switch (printJob.sortOrder)
				{
				case SortOrder.Owner:
					if (data[0].Archive == null)
					{
						return "<No Owner>";
					}
					else
					{
						return data[0].Archive.OrganisationName;
					}
				case SortOrder.Club:
					return data[0].EntryEvent.Club;
				default:
					return null;
				}
			}

			private Column SiCard
			{
				get;
				set;
			}

			private Column BibNumber
			{
				get;
				set;
			}

			private Column Name
			{
				get;
				set;
			}

			private Column Club
			{
				get;
				set;
			}

			private Column Country
			{
				get;
				set;
			}

			private Column Owner
			{
				get;
				set;
			}

			public PrintHireCardsGroup(PrintHireCards printJob, PrintHireCardsData[] data) : base(printJob, Title(printJob, data))
			{
				// All six columns are created for every group; ColumnApplies later hides bib, club
				// and country according to event settings.
				this.SiCard = new Column(this.columns);
				this.BibNumber = new Column(this.columns);
				this.Name = new Column(this.columns);
				this.Club = new Column(this.columns);
				this.Country = new Column(this.columns);
				this.Owner = new Column(this.columns);

				this.data = data;
			}

			/// <summary>
			/// Each group contains rows
			/// </summary>
			protected override Group.GroupRow[] Rows
			{
				get
				{
					List<PrintHireCardsGroupRow> rows = new List<PrintHireCardsGroupRow>();

					foreach (PrintHireCardsData data in this.data)
					{
						rows.Add(new PrintHireCardsGroupRow(this, data));
					}

					return rows.ToArray();
				}
			}

			/// <summary>
			/// Does a column apply?
			/// </summary>
			protected override bool ColumnApplies(int columnNo)
			{
				// SI-Card, Name and Owner always show. Bib follows BibNumberApplies(true), Club
				// needs a club type, and Country needs UseCountry.
				if (columnNo == this.SiCard.Number)
				{
					return true;
				}
				else if (columnNo == this.BibNumber.Number)
				{
					return this.PrintJob.eventObj.BibNumberApplies(true);
				}
				else if (columnNo == this.Name.Number)
				{
					return true;
				}
				else if (columnNo == this.Club.Number)
				{
					return this.PrintJob.eventObj.CombinedEvent.ClubType != null;
				}
				else if (columnNo == this.Country.Number)
				{
					return this.PrintJob.eventObj.CombinedEvent.UseCountry;
				}
				else if (columnNo == this.Owner.Number)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			protected override Alignment ColumnAlign(int columnNo)
			{
				return Alignment.Left;
			}

			/// <summary>
			/// Column titles
			/// </summary>
			protected override string ColumnTitle(int columnNo)
			{
				if (columnNo == this.SiCard.Number)
				{
					return "SI-Card";
				}
				else if (columnNo == this.BibNumber.Number)
				{
					return SiTimingBase.SiCard.BibNumberTypeLabel(this.PrintJob.eventObj, true);
				}
				else if (columnNo == this.Name.Number)
				{
					return "Name";
				}
				else if (columnNo == this.Club.Number)
				{
					// Checks for null again, matching ColumnApplies, so the title lookup cannot
					// dereference a missing club type.
					if (this.PrintJob.eventObj.CombinedEvent.ClubType != null)
					{
						return this.PrintJob.eventObj.CombinedEvent.ClubType.Label;
					}
					else
					{
						return string.Empty;
					}
				}
				else if (columnNo == this.Country.Number)
				{
					return "Country";
				}
				else if (columnNo == this.Owner.Number)
				{
					return "Owner";
				}
				else
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// One of our groups rows
			/// </summary>
			private class PrintHireCardsGroupRow : GroupRow<PrintHireCardsGroup>
			{
				private PrintHireCardsData data;
				public PrintHireCardsGroupRow(PrintHireCardsGroup group, PrintHireCardsData data) : base(group)
				{
					this.data = data;
				}

				public override string ColumnValue(int columnNo)
				{
					if (columnNo == this.Group.SiCard.Number)
					{
						// Rows without a card print "Hire". Otherwise the card number is formatted
						// with the archive's card label as short code, or a null label when there
						// is no archive; rows that Groups builds from a card always carry one.
						return data.SiCard == null ? "Hire" : CardArchive.FormatCardNumberWithShortCode(data.SiCard.CardNumber, data.Archive == null ? null : data.Archive.CardLabel);
					}
					else if (columnNo == this.Group.BibNumber.Number)
					{
						return this.data.BibNumberForDisplay(true).Number;
					}
					else if (columnNo == this.Group.Name.Number)
					{
						return this.data.EntryEvent.Entry.NameForDisplay;
					}
					else if (columnNo == this.Group.Club.Number)
					{
						return this.data.EntryEvent.Club;
					}
					else if (columnNo == this.Group.Country.Number)
					{
						return this.data.EntryEvent.Country;
					}
					else if (columnNo == this.Group.Owner.Number)
					{
						// Blank for rows with no archive, which covers every needs-a-card row.
						return this.data.Archive == null ? string.Empty : this.data.Archive.OrganisationName;
					}
					else
					{
						return string.Empty;
					}
				}
			}
		}
	}
}
