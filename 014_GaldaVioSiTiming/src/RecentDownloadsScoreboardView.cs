/*
 * Shows a scoreboard of recent card downloads, optionally tied to one download control master,
 * using the recent-punch scoreboard base. It builds an extended column set: the basic columns plus
 * registration notes, card number, hire, SIAC battery and competitor. Which columns are enabled
 * depends on admin mode and on whether any true class exists. Each refresh clears two per-cycle
 * stores, results computed per course/class results set and entries already shown, and then turns
 * each recent punch into a row or null. Admin mode also shows unidentified cards and entries
 * lacking a class, a results set or result data, and fills the hire and battery columns.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    public class RecentDownloadsScoreboardView : SiTimingRecentPunchScoreboard
    {
        private ColumnsExtended columns;
        private RecentScoreboardControl recentScoreboardControl;
        private ControlMasterHardwareSelector downloadControlMaster;
        private CheckBox adminMode;
        /// <summary>
        /// Caches computed results per results set within one refresh, so that several downloads in
        /// the same set compute those results only once.
        /// </summary>
        private Dictionary<CourseClassResultsSet, EntryEventResults> resultsSetsDoneThisCycle = new Dictionary<CourseClassResultsSet, EntryEventResults>();
        /// <summary>
        /// Entries already given a row in this refresh; outside admin mode this stops an entry from
        /// appearing twice.
        /// </summary>
        private List<EntryEvent> resultsShowingThisCycle = new List<EntryEvent>();

        public RecentDownloadsScoreboardView(SiTiming application, View parentView, bool testing) : base(application, parentView, 1, testing)
        {
            // Created in the constructor because both CreateSelectionControls and OpenViewShowData
            // use it.
            recentScoreboardControl = new RecentScoreboardControl(this);
        }

        protected override Label[] CreateSelectionControls(ScoreboardControl scoreboardControl)
        {
            Label[] res = base.CreateSelectionControls(scoreboardControl);

            // A change of the interim results setting recalculates the enabled columns.
            recentScoreboardControl.CreateControls(new InterimResultsControl.ChangeInterimResultsDelegate(ChangeResultsAt));

            downloadControlMaster = new ControlMasterHardwareSelector(this);
            downloadControlMaster.Label = "Download Control Master";

            adminMode = new CheckBox(this);
            // Toggling admin mode recalculates the enabled columns, since the admin-only columns
            // depend on it.
            adminMode.Text = "For Admin use? Includes all downloads including undentified and those with no result, no course/class etc";
            adminMode.ChangeDelegate = ChangeAdminMode;

            return res;
        }

        public override string GetName()
        {
            string res = "Recent Downloads";

            if (testing)
            {
                res += " (Test)";
            }

            return res;
        }

        /// <summary>
        /// Order matters: courses are loaded before the columns are built from AllCourses, and
        /// those columns exist before OpenControl and Redimension use them. The download master
        /// selector is also configured for control-unit stations before the base class runs.
        /// </summary>
        protected override void OpenViewShowData()
        {
            recentScoreboardControl.CourseClassSelectionHelper.GetCourses();
            columns = new ColumnsExtended(DataTableCacheGet.Event, recentScoreboardControl.CourseClassSelectionHelper.AllCourses);
            recentScoreboardControl.OpenControl(columns);

            // Resizes the base scoreboard to the extended column count so that rows from GetResult
            // fit.
            base.Redimension(columns.NumberColumns);

            downloadControlMaster.Configure(this, new StationMode[] { StationMode.ControlUnit });
            
            base.OpenViewShowData();
        }

        private void ChangeResultsAt()
        {
            AdjustDisabledColumns();
        }

        private void ChangeAdminMode()
        {
            AdjustDisabledColumns();
        }

        /// <summary>
        /// Gives names to the five extended columns and delegates every other column to the recent
        /// scoreboard control.
        /// </summary>
        protected override string GetColumnNameForColumnSelector(int columnNo)
        {
            if(columnNo == columns.RegistrationNotes.Number)
            {
                return "Registration Notes";
            }
            if(columnNo == columns.CardNumber.Number)
            {
                return "SI-Card";
            }
            if (columnNo == columns.HireCard.Number)
            {
                return "Hire";
            }
            if (columnNo == columns.SiacBattery.Number)
            {
                return "SIAC";
            }
            if (columnNo == columns.Competitor.Number)
            {
                return "Competitor";
            }
            return recentScoreboardControl.GetTitle(columnNo, null);
        }

        protected override int GetDefaultWidth(int columnNo)
        {
            if (columnNo == columns.RegistrationNotes.Number)
            {
                return 15;
            }
            if (columnNo == columns.CardNumber.Number)
            {
                return 6;
            }
            if (columnNo == columns.HireCard.Number)
            {
                return 4;
            }
            if (columnNo == columns.SiacBattery.Number)
            {
                return 6;
            }
            if (columnNo == columns.Competitor.Number)
            {
                return 15;
            }
            return recentScoreboardControl.GetDefaultWidth(columnNo);
        }

        protected override bool GetRightAlign(int columnNo)
        {
            return recentScoreboardControl.GetRightAlign(columnNo);
        }

        protected override bool ColumnSelectedByDefault(int columnNo)
        {
            // Registration notes are always enabled but start unselected, so the user must tick
            // them to see them.
            if(columnNo == columns.RegistrationNotes.Number)
            {
                return false;
            }
            return recentScoreboardControl.ColumnSelectedByDefault(columnNo);
        }

        /// <summary>
        /// Starts from the control's enabled columns and removes Active, LastLocation, TimeOfDay
        /// and LastLap. It always adds Course and RegistrationNotes, and adds Class only when it is
        /// missing and a true class exists. Admin mode adds card, hire and battery columns.
        /// Competitor is added as well when cards go to specific competitors and more than one
        /// competitor is allowed.
        /// </summary>
        protected override int[] EnabledColumns()
        {
            List<int> cols = new List<int>(recentScoreboardControl.EnabledColumns());
            // remove ones we don't want
            if (cols.Contains(columns.Active.Number))
            {
                // Each removal is guarded by Contains, so a column that is already absent is
                // simply skipped.
                cols.Remove(columns.Active.Number);
            }
            if (cols.Contains(columns.LastLocation.Number))
            {
                cols.Remove(columns.LastLocation.Number);
            }
            if (cols.Contains(columns.TimeOfDay.Number))
            {
                cols.Remove(columns.TimeOfDay.Number);
            }
            if(cols.Contains(columns.LastLap.Number))
            {
                cols.Remove(columns.LastLap.Number);
            }

            // add others in
            cols.Add(columns.Course.Number);
            if (!cols.Contains(columns.Class.Number) && recentScoreboardControl.AnyTrueClasses) // only if someone has a true class
            {
                cols.Add(columns.Class.Number);
            }
            cols.Add(columns.RegistrationNotes.Number);
            if (adminMode.Value)
            {
                cols.Add(columns.CardNumber.Number);
                cols.Add(columns.HireCard.Number);
                cols.Add(columns.SiacBattery.Number);
                if (DataTableCacheGet.Event.CombinedEvent.CardAllocation.SpecificCompetitor && DataTableCacheGet.Event.CombinedEvent.MaxNumberCompetitors > 1)
                {
                    cols.Add(columns.Competitor.Number);
                }
            }

            return cols.ToArray();
        }

        protected override ScoreboardParameters GetParameters
        {
            get
            {
                ScoreboardParameters parameters = base.GetParameters;
                // Copies the control's image column list onto the base parameters so that those
                // columns are drawn as images.
                parameters.ImageColumns = recentScoreboardControl.ImageColumns;
                return parameters;
            }
        }

        protected override ControlMaster GetControlMasterForRecent()
        {
            return downloadControlMaster.Value;
        }

        protected override string ScoreboardTitle
        {
            get
            {
                string res = "Recent downloads";
                // The master's long name is added only when the selector is visible and has a
                // value.
                if(downloadControlMaster.ShouldBeVisible() && downloadControlMaster.Value != null)
                {
                    res += " at " + DataTableCacheGet.Event.ControlNamingModel.ControlMasterNameLong(downloadControlMaster.Value);
                }
                return res;
            }
        }

        protected override ScoreboardResultsSetsTransfer RefreshResults(int? topN)
        {
            // Cleared before each refresh. Otherwise results and shown entries from the previous
            // cycle would be reused or would hide rows.
            resultsSetsDoneThisCycle.Clear();
            resultsShowingThisCycle.Clear();
            return base.RefreshResults(topN);
        }

        /// <summary>
        /// Returns null to leave a punch off the scoreboard; otherwise the array is sized to every
        /// extended column.
        /// </summary>
        protected override ScoreboardResult[] GetResult(PunchBaseToSiCard punch)
        {
            ScoreboardResult[] res = new ScoreboardResult[columns.NumberColumns];

            // Punches that are not downloads are never shown.
            if(!(punch.Punch is DownloadPunch))
            {
                res = null;
            }
            else if (punch.SiCard == null)
            {
                // An unidentified card is hidden unless admin mode is on. In admin mode only the
                // Name cell is set, in red.
                if (!adminMode.Value)
                {
                    res = null;
                }
                else
                {
                    res[columns.Name.Number] = new ScoreboardResult("Unidentified", null, Color.Red, null, null);
                }
            }
            else
            {
                CourseClassResultsSet resultsSet = recentScoreboardControl.GetResultsSet(punch.SiCard.EntryEvent);
                // Outside admin mode an entry needs a class, a results set and result data to be
                // shown.
                if(!adminMode.Value && (punch.SiCard.EntryEvent.Class == null || resultsSet == null || !punch.SiCard.EntryEvent.GotResultData))
                {
                    res = null;
                }
                else
                {
                    // No point showing it a second time
                    if(!adminMode.Value && resultsShowingThisCycle.Contains(punch.SiCard.EntryEvent)) // only way it's shown twice is if they have multiple punch cards
                    {
                        res = null;
                    }
                    else
                    {
                        // Also recorded in admin mode, though only non-admin mode uses it to
                        // suppress repeats.
                        if(!resultsShowingThisCycle.Contains(punch.SiCard.EntryEvent))
                        {
                            resultsShowingThisCycle.Add(punch.SiCard.EntryEvent);
                        }
                        EntryEvent entryEvent = punch.SiCard.EntryEvent;
                        InterimResultSettings interimResultSettings = null;
                        if (resultsSet != null)
                        {
                            EntryEventResults results;
                            // Results are computed once per set per refresh. For example, five
                            // downloads in one set compute them once and read the cache four
                            // times.
                            if (resultsSetsDoneThisCycle.ContainsKey(resultsSet))
                            {
                                results = resultsSetsDoneThisCycle[resultsSet];
                            }
                            else
                            {
                                results = recentScoreboardControl.GetResults(resultsSet, recentScoreboardControl.InterimResults.Value);
                                resultsSetsDoneThisCycle.Add(resultsSet, results);
                            }
                            // When the entry appears in the computed results, their interim
                            // settings are used. Otherwise the punch's entry is used with null
                            // settings.
                            foreach(EntryEvent entryEventTmp in results.ReturnValue)
                            {
                                if(entryEventTmp == punch.SiCard.EntryEvent)
                                {
                                    entryEvent = entryEventTmp;
                                    interimResultSettings = results.InterimResultSettings;
                                    break;
                                }
                            }
                        }
                        // Fills the basic columns first; the extra cells below are then written
                        // into the same array.
                        recentScoreboardControl.FillResultRow(res, entryEvent, interimResultSettings, adminMode.Value);

                        // Registration notes
                        res[columns.RegistrationNotes.Number] = new ScoreboardResult(entryEvent.Entry.RegistrationNotes, null, null, null, null);

                        // card number
                        res[columns.CardNumber.Number] = new ScoreboardResult(punch.Punch.CardNumber.ToString(), null, null, null, null);

                        // Competitor
                        if (DataTableCacheGet.Event.CombinedEvent.CardAllocation.SpecificCompetitor && punch.SiCard != null)
                        {
                            // This cell is filled outside admin mode too, but the Competitor
                            // column is enabled only in admin mode.
                            res[columns.Competitor.Number] = new ScoreboardResult(punch.SiCard.Competitor.CompetitorRepresentation(true), null, null, null, null);
                        }

                        // Now stuff only in admin mode
                        if (adminMode.Value)
                        {
                            // attempt to establish if the card is hired
                            CardArchiveMessage archiveMessage = CardArchiveMessage.GetMessage(DataTableCacheGet.Event, entryEvent, punch.Punch.CardNumber, !adminMode.Value);
                            // Inside this branch the last argument to GetMessage is always false,
                            // because admin mode is on here.
                            if (archiveMessage.HirePrompt)
                            {
                                res[columns.HireCard.Number] = new ScoreboardResult("H", null, Color.Red, null, null);
                            }

                            // SIAC battery level
                            CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(punch.Punch, DataTableCacheGet.Event.Date);
                            // The battery cell stays empty when no status can be derived for the
                            // punch; otherwise its colour comes from the status.
                            if (batteryStatus != null)
                            {
                                res[columns.SiacBattery.Number] = new ScoreboardResult(batteryStatus.Value.ToString().FormatEnumName(), null, CardBatteryLevel.BatteryStatusColour(batteryStatus), null, null);
                            }
                        }
                    }
                }
            }

            return res;
        }

        protected override string Title(int columnNo)
        {
            // The Country column holds images, so its header text is blank.
            if (columnNo == columns.Country.Number)
            {
                return ""; // images
            }
            return base.Title(columnNo);
        }

        // Class which contains all column definitions
        private class ColumnsExtended : EventScoreboardControl.ColumnsBasic
        {
            public Column RegistrationNotes
            {
                get;
                private set;
            }
            public Column CardNumber
            {
                get;
                private set;
            }
            public Column HireCard
            {
                get;
                private set;
            }
            public Column SiacBattery
            {
                get;
                private set;
            }
            public Column Competitor
            {
                get;
                private set;
            }

            /// <summary>
            /// The five extra columns are created after the base constructor, in the inherited
            /// columns collection. GetResult sizes rows from NumberColumns and writes these cells
            /// by their Number.
            /// </summary>
            public ColumnsExtended(Event eventObj, Course[] allCourses)
                : base(eventObj, allCourses, true)
            {
                RegistrationNotes = new Column(columns);
                CardNumber = new Column(columns);
                HireCard = new Column(columns);
                SiacBattery = new Column(columns);
                Competitor = new Column(columns);
            }
        }
    }
}
