/*
 * Prints a list of hire cards that were allocated to entries in the combined event but hold no
 * data, so they can be found and collected. GetInactiveHireCards builds that list from each
 * entry's cards for this event. It keeps only cards that the card archive lists as Hire and that
 * the event says are to be collected from their organisation. It then sorts them with the order
 * picked in the drop-down. The print group adds one row per card. When the combined event has more
 * than one previous event, it also adds one repeating column per event, showing how that card was
 * used there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PrintInactiveHireCardsView : PrintViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        /// <summary>
        /// The choices come from GetSortOrderData, so BibNumber is offered only when the event uses
        /// bib numbers.
        /// </summary>
        private DropDownList<InactiveHireCard.SortOrder> sortOrder;

        public PrintInactiveHireCardsView(SiTiming application, View parentView)
            : base(application, parentView, "Inactive Hire Cards")
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.sortOrder = new DropDownList<InactiveHireCard.SortOrder>(this);
            sortOrder.Label = "Sort by";
            sortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // The choices are rebuilt each time the view opens, because whether bib numbers apply
            // depends on the current event.
            this.sortOrder.SetDataDirect(InactiveHireCard.GetSortOrderData(this.DataTableCacheGet.Event));

            // Only cards whose archive status is Hire can be listed, so with no such records the
            // printout would be empty; this warns ahead of printing.
            if (CardArchive.RecordsInArchive(this.Application.Database, CardArchiveStatus.Hire) == 0)
            {
                this.Application.ShowError("There are no hire cards listed in the Archive!");
            }
        }

        protected override PrintJobBase Print(PrintJobParameters printJobParameters)
        {
            Event eventObj = this.DataTableCacheGet.Event;
            // The list is built and sorted when the job is printed, using the sort order selected
            // at that moment.
            return new PrintInactiveHireCards(this.Application, printJobParameters, eventObj, InactiveHireCard.GetInactiveHireCards(eventObj, this.sortOrder.Value));
        }

        /// <summary>
        /// Pairs an entry's SiCard with its archive record, so card number and entry details come
        /// from the card and the label comes from the archive.
        /// </summary>
        private class InactiveHireCard
        {
            private SiCard siCard;
            private CardArchive cardArchive;

            public static InactiveHireCard.SortOrder[] GetSortOrderData(Event eventObj)
            {
                List<InactiveHireCard.SortOrder> sortOrderList = new List<InactiveHireCard.SortOrder>();
                foreach (InactiveHireCard.SortOrder sortOrder in Enum.GetValues(typeof(InactiveHireCard.SortOrder)))
                {
                    InactiveHireCard.SortOrder by = sortOrder;
                    bool flag;
                    // Every sort order is offered except BibNumber, which is offered only when
                    // BibNumberApplies(false) holds for the event.
                    if (by == InactiveHireCard.SortOrder.BibNumber)
                    {
                        flag = eventObj.BibNumberApplies(false);
                    }
                    else
                    {
                        flag = true;
                    }
                    if (flag)
                    {
                        sortOrderList.Add(sortOrder);
                    }
                }

                return sortOrderList.ToArray();
            }

            public static GaldaVio.SiTimingBase.EntryEventKey[] GetEntryEventKeys(Event eventObj)
            {
                // The keys come from the combined event's previous events for this event, and each
                // key becomes one repeating print column.
                GaldaVio.SiTimingBase.EntryEventKey[] keys = GaldaVio.SiTimingBase.EntryEventKey.GetKeys(eventObj.CombinedEvent.PreviousEvents(eventObj, true));

                // With zero or one key, an empty array is returned, so the printout gets no
                // per-event columns at all. For example, a single-day event prints only the fixed
                // columns.
                if (keys.Length > 1)
                {
                    return keys;
                }

                return new GaldaVio.SiTimingBase.EntryEventKey[0];
            }

            public static InactiveHireCard[] GetInactiveHireCards(Event eventObj, SortOrder sortOrder)
            {
                List<InactiveHireCard> inactiveHireCardList = new List<InactiveHireCard>();
                
                foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent))
                {
                    // Duplicate card numbers are tracked only within one entry, so the same card
                    // number on two different entries gives two rows.
                    List<int> cardNumbers = new List<int>();

                    foreach (EntryEvent entryEventObj in EntryEvent.GetForEntryMaster(entry, eventObj))
                    {
                        foreach (SiCard siCard in entryEventObj.SiCards)
                        {
                            // Only cards with no data are candidates; a card that has any data is
                            // skipped without an archive lookup.
                            if (!siCard.AnyData)
                            {
                                CardArchive cardArchive = CardArchive.FindByCardNumber(eventObj.Database, siCard.CardNumber);
                                // A card needs an archive record with status Hire, and the event
                                // must want hire cards from that organisation collected. A card
                                // number already listed for this entry is not added again.
                                if (cardArchive != null && cardArchive.Status == CardArchiveStatus.Hire && eventObj.HireCardToBeCollected(cardArchive.OrganisationName) && !cardNumbers.Contains(siCard.CardNumber))
                                {
                                    inactiveHireCardList.Add(new InactiveHireCard(siCard, cardArchive));
                                    cardNumbers.Add(siCard.CardNumber);
                                }
                            }
                        }
                    }
                }

                InactiveHireCard[] inactiveHireCards = inactiveHireCardList.ToArray();
                // The Sorter is built once per list, so the name sorter it may create is reused
                // for every comparison.
                Array.Sort(inactiveHireCards, new Sorter(eventObj, sortOrder));

                return inactiveHireCards;
            }
            
            private InactiveHireCard(SiCard siCard, CardArchive cardArchive)
            {
                this.siCard = siCard;
                this.cardArchive = cardArchive;
            }

            public EntryEvent EntryEvent
            {
                get
                {
                    return this.siCard.EntryEvent;
                }
            }

            public Competitor Competitor
            {
                get
                {
                    return this.siCard.Competitor;
                }
            }

            public int CardNumber
            {
                get
                {
                    return this.siCard.CardNumber;
                }
            }

            public int? CardLabel
            {
                get
                {
                    return this.cardArchive.CardLabel;
                }
            }

            /// <summary>
            /// Finds the entry event that belongs to this card's entry for the given key, then
            /// looks for a card there with the same number. It returns null when the entry has no
            /// entry event for that key or no card with that number.
            /// </summary>
            public SiCard GetSiCardForEntryEventKey(GaldaVio.SiTimingBase.EntryEventKey entryEventKey)
            {
                EntryEvent entryEventObj = GaldaVio.SiTimingBase.EntryEvent.GetForEntryMaster(this.EntryEvent.Entry, entryEventKey);
                if (entryEventObj != null)
                {
                    foreach (SiCard siCard in entryEventObj.SiCards)
                    {
                        if (siCard.CardNumber == this.siCard.CardNumber)
                        {
                            return siCard;
                        }
                    }
                }

                return null;
            }

            public enum SortOrder { CardNumber, CardLabel, BibNumber, Name };

            /// <summary>
            /// Compares two cards by the single field chosen when it is constructed.
            /// </summary>
            private class Sorter : IComparer<InactiveHireCard>
            {
                private SortOrder sortOrder;
                /// <summary>
                /// This is created only for the Name order and stays null otherwise; Compare reads
                /// it only in the Name case.
                /// </summary>
                private Entry.EntrySorter nameSorter;

                public Sorter(Event eventObj, SortOrder sortOrder)
                {
                    this.sortOrder = sortOrder;

                    switch (this.sortOrder)
                    {
                        case SortOrder.Name:
                            this.nameSorter = new Entry.EntrySorter(eventObj.CombinedEvent, Entry.SortOrder.Name);
                            break;

                        default:
                            break;
                    }
                }

                public int Compare(InactiveHireCard x, InactiveHireCard y)
                {
                    switch (this.sortOrder)
                    {
                        case SortOrder.CardNumber:
                            return x.CardNumber.CompareTo(y.CardNumber);

                        case SortOrder.CardLabel:
                            // Labelled cards come before unlabelled ones, and two unlabelled cards
                            // count as equal. For example, labels 5, none and 3 sort as 3, 5,
                            // none.
                            if (!x.CardLabel.HasValue && !y.CardLabel.HasValue)
                            {
                                return 0;
                            }
                            else if (x.CardLabel.HasValue && !y.CardLabel.HasValue)
                            {
                                return -1;
                            }
                            else if (!x.CardLabel.HasValue && y.CardLabel.HasValue)
                            {
                                return 1;
                            }
                            else
                            {
                                return x.CardLabel.Value.CompareTo(y.CardLabel.Value);
                            }

                        case SortOrder.BibNumber:
                            // The comparison uses the entry event's display bib number, which is
                            // looked up without the competitor. The Bib Number column instead
                            // shows SiCard.BibNumberForDisplay with the competitor.
                            return BibNumberTable.CompareBibNumbers(x.EntryEvent.BibNumberForDisplay(false), y.EntryEvent.BibNumberForDisplay(false), false);

                        case SortOrder.Name:
                            return this.nameSorter.Compare(x.EntryEvent.Entry, y.EntryEvent.Entry);

                        default:
                            // Only the four listed orders are handled; any other value throws
                            // instead of leaving the order undefined.
                            throw new InvalidOperationException("Unknown sort order: " + this.sortOrder.ToString());
                    }
                }
            }
        }

        private class PrintInactiveHireCards : SiTimingPrintJobEvent
        {
            private InactiveHireCard[] inactiveHireCards;

            public PrintInactiveHireCards(Application application, PrintJobParameters printJobParameters, Event eventObj, InactiveHireCard[] inactiveHireCards)
                : base(application, printJobParameters, eventObj)
            {
                this.inactiveHireCards = inactiveHireCards;
            }

            protected override string[] Titles
            {
                get
                {
                    // The base titles are kept and this report's title is added after them.
                    List<string> titles = new List<string>(base.Titles);
                    titles.Add("Inactive Hire Cards");
                    return titles.ToArray();
                }
            }

            protected override Group[] Groups
            {
                get
                {
                    return new Group[] { new PrintInactiveHireCardsGroup(this) };
                }
            }

            private class PrintInactiveHireCardsGroup : StandardFormatPrintJob.StandardFormatGroup<PrintInactiveHireCards>
            {
                private Column SiCard { get; set; }
                private Column CardLabel { get; set; }
                private Column BibNumber { get; set; }
                private Column Name { get; set; }
                private Column Competitor { get; set; }
                private RepeatingColumn EntryEvents { get; set; }
                /// <summary>
                /// These keys are the same array for the column titles and for the row values, so
                /// the repeat index from a column number picks the same event in both.
                /// </summary>
                private GaldaVio.SiTimingBase.EntryEventKey[] entryEventKeys;

                public PrintInactiveHireCardsGroup(PrintInactiveHireCards printJob)
                    : base(printJob, null)
                {
                    this.entryEventKeys = InactiveHireCard.GetEntryEventKeys(printJob.eventObj);

                    this.SiCard = new Column(this.columns);
                    this.CardLabel = new Column(this.columns);
                    this.BibNumber = new Column(this.columns);
                    this.Name = new Column(this.columns);
                    this.Competitor = new Column(this.columns);
                    // The repeat count equals the number of keys, so it is zero when
                    // GetEntryEventKeys returned an empty array.
                    this.EntryEvents = new RepeatingColumn(this.columns, this.entryEventKeys.Length);
                }

                protected override GroupRow[] Rows
                {
                    get
                    {
                        List<PrintInactiveHireCardsGroupRow> groupRows = new List<PrintInactiveHireCardsGroupRow>();
                        foreach (InactiveHireCard inactiveHireCard in this.PrintJob.inactiveHireCards)
                        {
                            groupRows.Add(new PrintInactiveHireCardsGroupRow(this, inactiveHireCard));
                        }

                        return groupRows.ToArray();
                    }
                }

                /// <summary>
                /// Every per-event column, plus the card number, label and name columns, always
                /// print. Bib Number prints only when the event uses bib numbers, and Competitor
                /// only when cards are allocated to specific competitors. Any other column number
                /// is left out.
                /// </summary>
                protected override bool ColumnApplies(int columnNo)
                {
                    if (this.EntryEvents.ContainsColumnNo(columnNo))
                    {
                        return true;
                    }

                    if (columnNo == this.SiCard.Number) return true;

                    if (columnNo == this.CardLabel.Number) return true;

                    if (columnNo == this.BibNumber.Number)
                    {
                        return this.PrintJob.eventObj.BibNumberApplies(false);
                    }

                    if (columnNo == this.Name.Number) return true;

                    if (columnNo == this.Competitor.Number)
                    {
                        return this.PrintJob.eventObj.CombinedEvent.CardAllocation.SpecificCompetitor;
                    }

                    return false;
                }

                protected override Alignment ColumnAlign(int columnNo)
                {
                    return Alignment.Left;
                }

                protected override string ColumnTitle(int columnNo)
                {
                    if (this.EntryEvents.ContainsColumnNo(columnNo))
                    {
                        // The repeat index taken from the column number picks the previous event
                        // whose title heads this column.
                        return this.entryEventKeys[this.EntryEvents.GetRepeatPtrFromColumnNumber(columnNo)].Title;
                    }

                    if (columnNo == this.SiCard.Number) return "SI-Card Number";

                    if (columnNo == this.CardLabel.Number) return "SI-Card Label";

                    if (columnNo == this.BibNumber.Number)
                    {
                        return GaldaVio.SiTimingBase.SiCard.BibNumberTypeLabel(this.PrintJob.eventObj, false);
                    }

                    if (columnNo == this.Name.Number) return "Name";

                    if (columnNo == this.Competitor.Number) return "Competitor";

                    return string.Empty;
                }

                /// <summary>
                /// One printed line for one inactive hire card, answering each column by number.
                /// </summary>
                private class PrintInactiveHireCardsGroupRow : Group<PrintInactiveHireCards>.GroupRow<PrintInactiveHireCardsGroup>
                {
                    private InactiveHireCard inactiveHireCard;

                    public PrintInactiveHireCardsGroupRow(PrintInactiveHireCardsGroup group, InactiveHireCard inactiveHireCard)
                        : base(group)
                    {
                        this.inactiveHireCard = inactiveHireCard;
                    }

                    public override string ColumnValue(int columnNo)
                    {
                        if (this.Group.EntryEvents.ContainsColumnNo(columnNo))
                        {
                            // This looks up the card with the same number on the entry for that
                            // column's previous event.
                            GaldaVio.SiTimingBase.SiCard siCard = this.inactiveHireCard.GetSiCardForEntryEventKey(this.Group.entryEventKeys[this.Group.EntryEvents.GetRepeatPtrFromColumnNumber(columnNo)]);

                            // A blank cell means the entry had no entry event for that key or no
                            // card with this number there.
                            if (siCard != null)
                            {
                                return SafetyCard.CardUseLegend(siCard);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }

                        if (columnNo == this.Group.SiCard.Number) return this.inactiveHireCard.CardNumber.ToString();

                        // An unlabelled card prints as an empty cell, which matches how CardLabel
                        // sorting puts it last.
                        if (columnNo == this.Group.CardLabel.Number)
                        {
                            if (this.inactiveHireCard.CardLabel.HasValue)
                            {
                                return this.inactiveHireCard.CardLabel.Value.ToString();
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }

                        if (columnNo == this.Group.BibNumber.Number)
                        {
                            // The bib number shown takes the competitor into account, which may be
                            // null for cards not allocated to one.
                            return GaldaVio.SiTimingBase.SiCard.BibNumberForDisplay(this.inactiveHireCard.EntryEvent, this.inactiveHireCard.Competitor, false).Number;
                        }

                        if (columnNo == this.Group.Name.Number) return this.inactiveHireCard.EntryEvent.Entry.NameForDisplay;

                        // Competitor is null when the card has no specific competitor, and then
                        // the cell is left empty.
                        if (columnNo == this.Group.Competitor.Number)
                        {
                            if (this.inactiveHireCard.Competitor != null)
                            {
                                return this.inactiveHireCard.Competitor.CompetitorRepresentation(false);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }

                        return string.Empty;
                    }
                }
            }
        }
    }
}
