/*
 * Exports the relay team set-up of the current event as a CSV file, with one row per team: fixed
 * team columns followed by a block of leg columns for each entry event. WriteFile gives CsvControl
 * a delegate that makes two passes over the event's relay classes. The first pass collects each
 * class's teams and finds the largest leg count and the largest number of card numbers on any
 * entry event. Those two maxima size the Columns layout, which the header row and every team row
 * then share. The view is only offered for relay events.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class RelayTeamSetupExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        CsvControl exportFile;
        /// <summary>
        /// Used as the title passed to the CSV writer and as the start of the view name.
        /// </summary>
        string Name = "Relay Team Set-up";

        public RelayTeamSetupExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            // Attaches a notice to this view that the file format changed, dated to the layout
            // this code writes.
            Application.CreateFileFormatChangedWarning(this, new Constants.Date(2025, 4, 28), false);

            // The CSV control holds the chosen file and performs the write in WriteFile.
            exportFile = new CsvControl(this, false);
            exportFile.Label = "File";

            Button go = new Button(this);
            go.SetAction(WinAction.Print);
        }


        public override string GetName()
        {
            return Name + " Export";
        }


        protected override bool CanShowView()
        {
            bool showView = base.CanShowView();

            // Hides the export for events that are not relays, because every row depends on relay
            // classes and teams.
            if (!DataTableCacheGet.Event.IsRelay)
                showView = false;

            return showView;
        }


        public void WriteFile()
        {
            exportFile.WriteFile(Name,
            delegate ()
            {
                Event theEvent = DataTableCacheGet.Event;
                // Teams are fetched once per class here and reused when rows are written below, so
                // both passes see the same teams.
                Dictionary<RelayClass, RelayTeam[]> relayClass2Teams = new Dictionary<RelayClass, RelayTeam[]>();
                int numberEntryEvents = 0, numberCardNumbers = 0;
                foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(theEvent))
                {
                    relayClass2Teams.Add(relayClass, RelayTeam.GetTeamsInClass(relayClass));
                    // The leg block count is the largest NumEntryEvents across all classes. For
                    // example, classes with 3 and 4 legs give 4 blocks, and a 3-leg team leaves
                    // its fourth block empty.
                    numberEntryEvents = System.Math.Max(numberEntryEvents, relayClass.NumEntryEvents);
                    // The card slot count is the most card numbers on any entry event of any team.
                    // If one runner has 2 cards, every leg block gets 3 + 2 = 5 columns.
                    foreach (RelayTeam team in relayClass2Teams[relayClass])
                        foreach (EntryEvent ee in team.AllEntryEvents)
                            numberCardNumbers = System.Math.Max(numberCardNumbers, ee.CardNumbersForDisplay.Length);
                }

                // Builds the layout that gives every header and data cell its column index.
                Columns columnNumbers = new Columns(numberEntryEvents, numberCardNumbers);

                Base.CSV result = new Base.CSV(columnNumbers.NumberColumns);

                string[] headerLine = columnNumbers.Titles;
                // Overrides selected default titles. The category and club headers become "Unused"
                // when the event has no such type configured.
                headerLine[columnNumbers.NonCompetitive.Number] = "n/c";
                headerLine[columnNumbers.Category.Number] = theEvent.RelayCategoryType == null ? "Unused" : theEvent.RelayCategoryType.Label;
                headerLine[columnNumbers.Club.Number] = theEvent.CombinedEvent.ClubType == null ? "Unused" : theEvent.CombinedEvent.ClubType.Label;

                // Each leg block is titled Name, the event's category label, Gaffle, and then
                // "SI-Card" for every card slot from offset 3 onwards.
                for (int repeat = 0; repeat < columnNumbers.Legs.NumberRepeats; repeat++)
                {
                    headerLine[columnNumbers.Legs.GetColumn(repeat, 0).Number] = "Name";
                    headerLine[columnNumbers.Legs.GetColumn(repeat, 1).Number] = theEvent.CombinedEvent.CategoryType == null ? "Unused" : theEvent.CombinedEvent.CategoryType.Label;
                    headerLine[columnNumbers.Legs.GetColumn(repeat, 2).Number] = "Gaffle";
                    for (int siTag = 3; siTag < columnNumbers.Legs.NumberInPattern; siTag++)
                        headerLine[columnNumbers.Legs.GetColumn(repeat, siTag).Number] = "SI-Card";
                }

                result.AddLine(headerLine);

                foreach (RelayClass relayClass in relayClass2Teams.Keys)
                    foreach (RelayTeam relayTeam in relayClass2Teams[relayClass])
                    {
                        // Cells that are never assigned stay null, for example the leg blocks
                        // beyond a team's own entry events.
                        string[] teamDetails = new string[columnNumbers.NumberColumns];
                        teamDetails[columnNumbers.RelayClass.Number] = relayClass.Name;
                        teamDetails[columnNumbers.TeamNumber.Number] = relayTeam.TeamNumber.ToString();
                        teamDetails[columnNumbers.NonCompetitive.Number] = relayTeam.NonCompetitive ? "Y" : "N";
                        teamDetails[columnNumbers.TeamName.Number] = relayTeam.TeamName;
                        teamDetails[columnNumbers.Category.Number] = relayTeam.Category;
                        teamDetails[columnNumbers.Club.Number] = relayTeam.Club;
                        teamDetails[columnNumbers.Country.Number] = relayTeam.Country;

                        EntryEvent[] allocatedEvents = relayTeam.AllEntryEvents;
                        // Min keeps the writes inside the leg blocks that were laid out, even if a
                        // team has more entry events than there are blocks.
                        for (int repeat = 0; repeat < System.Math.Min(allocatedEvents.Length, columnNumbers.Legs.NumberRepeats); repeat++)
                        {
                            teamDetails[columnNumbers.Legs.GetColumn(repeat, 0).Number] = allocatedEvents[repeat].Entry.NameForDisplay;
                            teamDetails[columnNumbers.Legs.GetColumn(repeat, 1).Number] = allocatedEvents[repeat].Entry.Category;
                            // The Gaffle cell is left empty when the entry event has no class.
                            if (allocatedEvents[repeat].Class != null)
                                teamDetails[columnNumbers.Legs.GetColumn(repeat, 2).Number] = allocatedEvents[repeat].Class.Name;

                            // Cards fill slots from offset 3 in order. The first pass counted
                            // every entry event of every team, so the slots always fit.
                            for (int siTag = 0; siTag < allocatedEvents[repeat].CardNumbersForDisplay.Length; siTag++)
                                teamDetails[columnNumbers.Legs.GetColumn(repeat, 3 + siTag).Number] = allocatedEvents[repeat].CardNumbersForDisplay[siTag];
                        }

                        result.AddLine(teamDetails);
                    }

                return result;
            });
        }


        /// <summary>
        /// Column layout: seven single team columns followed by Legs, a pattern repeated once per
        /// leg.
        /// </summary>
        class Columns : ColumnsBase
        {
            public Columns(int maxEntryEvents, int maxNumberSiCards)
                : base(false)
            {
                RelayClass = new Column(columns);
                TeamNumber = new Column(columns);
                NonCompetitive = new Column(columns);
                TeamName = new Column(columns);
                Category = new Column(columns);
                Club = new Column(columns);
                Country = new Column(columns);
                // Each repeat is 3 fixed cells (name, category, gaffle) plus one cell per card
                // slot.
                Legs = new RepeatingColumnPattern(columns, maxEntryEvents, (3 + maxNumberSiCards));
            }

            public Column RelayClass { get; private set; }
            public Column TeamNumber { get; private set; }
            public Column NonCompetitive { get; private set; }
            public Column TeamName { get; private set; }
            public Column Category { get; private set; }
            public Column Club { get; private set; }
            public Column Country { get; private set; }
            public RepeatingColumnPattern Legs { get; private set; }
        }
    }
}
