/*
 * Counts the SI-Cards used by the current event's entries and shows the totals as rows of a
 * three-column grid that holds no row objects. Each card is looked up in the archive by number and
 * counted as not archived, owned, hired from an organisation whose cards are to be collected, or
 * hired from another organisation. Per-organisation hire counts are kept in a dictionary, with a
 * name list that is sorted for display. The same pass counts entries with no cards and competitors
 * left without a card. Some rows appear only when their count is non-zero or the allocation mode
 * calls for them.
 */
using GaldaVio.WinBase;
using System.Collections.Generic;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class CardBreakdownView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        private GridNoData _objGrid;

        public CardBreakdownView(SiTiming application, View parentView) : base(application, parentView, false) { }

        protected override void DelayedBuild()
        {
            _objGrid = new GridNoData(this, 3);
            int[] colWidths = new int[] { 50, 300, 300 };
            _objGrid.setColumnWidths(colWidths);
        }

        public override string GetName()
        {
            return "SI-Card Breakdown";
        }

        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event _objEvent = DataTableCacheGet.Event;
            int totalCards = 0;
            int cardsNotInArchive = 0;
            int personalCards = 0;
            int hiredOtherOrganisation = 0;
            List<string> orgNames = new List<string>();
            // Keys are added to orgNames at the same time as to the dictionary. The list is sorted
            // later to order the per-organisation rows alphabetically.
            Dictionary<string, int> hiredCardsFromOrganisations = new Dictionary<string, int>();
            int entriesWithNoSiCardsCount = 0;
            int competitorsWithNoSiCardsCount = 0;
            foreach (EntryEvent completeEntry in EntryEvent.GetAllEntriesOnEventSiCardJoin(_objEvent))
            {
                SiCard[] thisCompetitorsCards = completeEntry.SiCards;
                if (thisCompetitorsCards.Length == 0)
                {
                    entriesWithNoSiCardsCount++;
                }

                // Reset for each entry. It holds the distinct competitors holding a card and is
                // filled only under specific-competitor allocation.
                List<Competitor> competitorsCounted = new List<Competitor>();
                foreach (SiCard thisSiCard in thisCompetitorsCards)
                {
                    totalCards++;
                    CardArchive cardArchive = CardArchive.FindByCardNumber(Application.Database, thisSiCard.CardNumber);
                    if (cardArchive == null)
                    {
                        cardsNotInArchive++;
                    }
                    else
                    {
                        // A card with any status other than Hire or Owned is counted only in
                        // totalCards, so the status rows need not add up to the total.
                        switch (cardArchive.Status)
                        {
                            case CardArchiveStatus.Hire:
                                // Hired cards whose organisation is not to be collected go into
                                // one combined count. Each of the others gets its own
                                // per-organisation row.
                                if (_objEvent.HireCardToBeCollected(cardArchive.OrganisationName) == false)
                                {
                                    hiredOtherOrganisation++;
                                }
                                else
                                {
                                    // The first card from an organisation adds its key with 0 and
                                    // records the name, so after the increment the count starts at
                                    // 1.
                                    if (hiredCardsFromOrganisations.ContainsKey(cardArchive.OrganisationName) == false)
                                    {
                                        hiredCardsFromOrganisations.Add(cardArchive.OrganisationName, 0);
                                        orgNames.Add(cardArchive.OrganisationName);
                                    }
                                    hiredCardsFromOrganisations[cardArchive.OrganisationName]++;
                                }
                                break;
                            case CardArchiveStatus.Owned:
                                personalCards++;
                                break;
                        }
                    }

                    // Checking Contains makes a competitor holding two cards count once.
                    if (_objEvent.CombinedEvent.CardAllocation.SpecificCompetitor == true
                        && competitorsCounted.Contains(thisSiCard.Competitor) == false)
                    {
                        competitorsCounted.Add(thisSiCard.Competitor);
                    }
                }
                
                // Under specific-competitor allocation, an entry of 3 competitors whose 2 cards
                // both belong to the same competitor adds 3 - 1 = 2. Otherwise the card count is
                // used, so 3 competitors with 2 cards add 1.
                competitorsWithNoSiCardsCount += completeEntry.Entry.Competitors.Length - (_objEvent.CombinedEvent.CardAllocation.SpecificCompetitor ? competitorsCounted.Count : thisCompetitorsCards.Length);
            }

            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            rows.Add(new GridNoData.GridNoDataRow(new string[] { totalCards.ToString(), "Total SI-Cards in Use", string.Empty }));
            rows.Add(new GridNoData.GridNoDataRow(new string[] { cardsNotInArchive.ToString(), "SI-Cards not in the Archive", string.Empty }));
            rows.Add(new GridNoData.GridNoDataRow(new string[] { personalCards.ToString(), "Personally Owned SI-Cards", string.Empty }));
            // The other-organisation row is shown only when at least one such card was found.
            if (hiredOtherOrganisation > 0)
            {
                rows.Add(new GridNoData.GridNoDataRow(new string[] { hiredOtherOrganisation.ToString(), "SI-Cards belonging to other Organisations", string.Empty }));
            }
            string[] organisations = orgNames.ToArray();
            // Sorting the names gives the per-organisation hire rows in alphabetical order. Counts
            // are then read back from the dictionary by name.
            System.Array.Sort(organisations);
            foreach (string organisation in organisations)
            {
                rows.Add(new GridNoData.GridNoDataRow(new string[] { hiredCardsFromOrganisations[organisation].ToString(), "Hired SI-Cards", organisation }));
            }
            rows.Add(new GridNoData.GridNoDataRow(new string[] { entriesWithNoSiCardsCount.ToString(), "Entries with no SI-Cards", string.Empty }));
            // The competitor row is left out when cards are allocated per entry.
            if (_objEvent.CombinedEvent.CardAllocation.PerEntry == false)
            {
                rows.Add(new GridNoData.GridNoDataRow(new string[] { competitorsWithNoSiCardsCount.ToString(), "Competitors with no SI-Cards", string.Empty }));
            }

            _objGrid.SetData(rows.ToArray());
        }
    }
}
