/*
 * Polls a web results service for one named event and turns each returned result into confirmed
 * non-download punches on the matching competitor's card. An auto-refresh controller drives the
 * cycle. StartStop saves the inputs and locks them while running, and Refresh runs ImportResults
 * in the background, ending through EndAsyncronousRefresh or RefreshFailed. ImportResults matches
 * each result to exactly one card by exact competitor name, builds start, control and finish
 * punches from the time offsets, and drops punches already stored. It saves the rest in one
 * transaction per card through SavePunches and logs the outcome for each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class MapRunApiReaderView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent>
    {
        private ServiceUrlControl serviceUrl;
        private TextBoxText mapRunEventName;
        /// <summary>
        /// This controller owns the polling timer; DelayedBuild wires its StartQuestions, StartStop
        /// and Refresh callbacks to this view.
        /// </summary>
        private AutoRefreshController refreshController;
        private LogWindow logWindow;

        public MapRunApiReaderView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // The service address is kept in the ini file under the given key, with a built-in
            // default. OpenViewShowData loads it and SaveValues stores it.
            serviceUrl = new ServiceUrlControl(this, "MapRunApiUrl", "https://p.fne.com.au:8886/resultsGetPublicForEventv2");
            mapRunEventName = new TextBoxText(this);
            mapRunEventName.Label = "MapRun Event Name";
            refreshController = new AutoRefreshController(this, false, false);
            refreshController.SetRange(60, 15, 900, 1);
            // Starting auto-refresh goes through the URL control's own StartQuestions callback.
            refreshController.StartQuestions = serviceUrl.StartQuestions;
            refreshController.StartStop = StartStop;
            refreshController.Refresh = Refresh;
            logWindow = new LogWindow(this, true);
        }

        public override string GetName()
        {
            return "MapRun API Reader";
        }

        /// <summary>
        /// The view is offered only when the event takes non-download data, cards are allocated to
        /// specific competitors and competitor names are used. The import needs all three, because
        /// it finds cards by exact competitor name.
        /// </summary>
        protected override bool CanShowView()
        {
            var result = base.CanShowView();
            Event eventMaster = DataTableCacheGet.Event;
            if (eventMaster.UseNonDownloadData != UseNonDownloadData.Yes)
                result = false;
            if (!eventMaster.CombinedEvent.CardAllocation.SpecificCompetitor)
                result = false;
            if (!eventMaster.CombinedEvent.NameStyleType.UseCompetitorNames)
                result = false;
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The URL comes from the ini file, while the event name comes from the event's stored
            // config, so each event keeps its own name.
            serviceUrl.ReadFromIni();
            mapRunEventName.Value = DataTableCacheGet.Event.Config.MapRunEventName;
        }

        private void StartStop(bool nowRunning)
        {
            // Inputs are saved only when starting, and they stay disabled while running, so every
            // timer refresh uses the same URL and event name.
            if (nowRunning)
                SaveValues();
            RedrawSmoothly(delegate()
            {
                serviceUrl.Enabled = !nowRunning;
                mapRunEventName.Enabled = !nowRunning;
            });
        }

        private bool Refresh(bool fromTimer)
        {
            // A manual refresh saves the current inputs first; timer refreshes rely on the values
            // saved when polling started.
            if (!fromTimer)
                SaveValues();
            // The blank line separates this run's messages from those of the previous run in the
            // log.
            logWindow.LogMessage("");
            // ImportResults runs in the background. On success the controller's
            // EndAsyncronousRefresh closes the cycle; on an exception RefreshFailed logs the error
            // and then closes it.
            Application.BackgroundProcess("Importing", ImportResults, refreshController.EndAsyncronousRefresh, RefreshFailed);
            return true;
        }

        /// <summary>
        /// This is the JSON body returned by the service. DataContractJsonSerializer matches these
        /// member names to the JSON keys, so renaming a member stops that field from being read.
        /// </summary>
        [DataContract]
        private class ResultsResponse
        {
            [DataMember]
            public bool errorFlag { get; set; }

            [DataMember]
            public string statusMessage { get; set; }

            [DataMember]
            public bool warningFlag { get; set; }

            [DataMember]
            public string warningMessage { get; set; }

            [DataMember]
            public Result[] results { get; set; }
        }

        /// <summary>
        /// Holds one competitor's result. ImportResults reads only the names, StartPunchTimeLocal,
        /// FinishPunchTimeLocal, TotalTimeSecs and the two punch arrays, which must have equal
        /// length.
        /// </summary>
        [DataContract]
        private class Result
        {
            [DataMember]
            public int Id { get; set; }

            [DataMember]
            public string Surname { get; set; }

            [DataMember]
            public string Firstname { get; set; }

            [DataMember]
            public string Gender { get; set; }

            [DataMember]
            public int YearOfBirth { get; set; }

            [DataMember]
            public string TrackStartDateTimeUTC { get; set; }

            [DataMember]
            public string StartPunchTimeLocal { get; set; }

            [DataMember]
            public string FinishPunchTimeLocal { get; set; }

            [DataMember]
            public string TotalTimehhmmss { get; set; }

            [DataMember]
            public int TotalTimeSecs { get; set; }

            [DataMember]
            public string Classifier { get; set; }

            [DataMember]
            public string ClubName { get; set; }

            [DataMember]
            public int GrossScore { get; set; }

            [DataMember]
            public int NetScore { get; set; }

            [DataMember]
            public string MapRunVersion { get; set; }

            [DataMember]
            public float Distance { get; set; }

            [DataMember]
            public string Pacemmss { get; set; }

            [DataMember]
            public float PaceMins { get; set; }

            /// <summary>
            /// Holds control IDs, some with a " (Extra)" suffix and some starting with F for a
            /// finish. Each is paired by index with punchTimeAfterStartSecs.
            /// </summary>
            [DataMember]
            public string[] punchControlIds { get; set; }

            /// <summary>
            /// Holds seconds after the start punch, paired by index with punchControlIds.
            /// </summary>
            [DataMember]
            public int[] punchTimeAfterStartSecs { get; set; }
        }

        /// <summary>
        /// A cache setter that reloads one SiCard by looking it up under its entry event.
        /// ImportResults creates it before saving a card and calls RemoveFromCache afterwards.
        /// </summary>
        private class DataTableCacheSetSiCard : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, SiCard>
        {
            private DataTableCacheGetEvent dataTableCacheGet;
            private Guid entryEventId;

            public DataTableCacheSetSiCard(MapRunApiReaderView view, SiCard siCard)
                : base(view, siCard)
            {
                this.dataTableCacheGet = view.DataTableCacheGet;
                // Only the entry event's ID is kept, so DoRefresh looks the entry event up again
                // in the current event each time.
                this.entryEventId = siCard.EntryEvent.ID;
            }

            /// <summary>
            /// Returns null when the event, the entry event or a card with this ID is missing;
            /// otherwise it returns the card whose ID matches.
            /// </summary>
            override protected DataTable DoRefresh(Guid id)
            {
                Event eventMaster = dataTableCacheGet.Event;
                if (eventMaster == null)
                    return null;
                var entryEvent = EntryEvent.GetById(eventMaster, entryEventId);
                if (entryEvent == null)
                    return null;
                foreach (SiCard siCard in entryEvent.SiCards)
                    if (siCard.ID == id)
                        return siCard;
                return null;
            }
        }

        /// <summary>
        /// Exposes the cached SiCard table through GetDataTable; SavePunches uses it to link each
        /// new punch to the card.
        /// </summary>
        private class DataTableCacheGetSiCard : DataTableCacheGetEvent
        {
            public DataTableCacheGetSiCard(View view)
                : base(view)
            {
            }

            public SiCard SiCard
            {
                get { return GetDataTable<SiCard>(); }
            }
        }

        private void ImportResults()
        {
            // The event name is URL-escaped and a null name becomes empty. For example, "Club
            // Night 3" is sent as eventName=Club%20Night%203.
            var requestUrl = serviceUrl.Value + "?" + "eventName=" + Uri.EscapeDataString(mapRunEventName.Value ?? "");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);	//Pass web service url and create HttpWebRequest
            request.Method = "GET";
            ResultsResponse resultsResponse = null;
            // GetWebResponse is given OK as the expected status, and the whole body is
            // deserialised before any result is handled.
            using (var response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
            using (var stream = response.GetResponseStream())
                resultsResponse = (ResultsResponse)(new DataContractJsonSerializer(typeof(ResultsResponse)).ReadObject(stream));
            // An error flag ends the import with its status message. A warning is logged, but the
            // results are still processed.
            if (resultsResponse == null)
                logWindow.LogMessage(string.Format("Null response!"));
            else if (resultsResponse.errorFlag)
                logWindow.LogMessage(resultsResponse.statusMessage);
            else
            {
                if (resultsResponse.warningFlag)
                    logWindow.LogMessage(resultsResponse.warningMessage);
                if (resultsResponse.results == null || resultsResponse.results.Length == 0)
                    logWindow.LogMessage("No results");
                else
                {
                    SiCard siCard = null;
                    string details;
                    var eventMaster = DataTableCacheGet.Event;
                    // Counts results whose punches were all stored already; one summary line
                    // reports it at the end.
                    int showHasBeenImported = 0;
                    // Holds cards already handled in this run. A second result that resolves to
                    // the same card is refused instead of importing its punches twice.
                    List<SiCard> processed = new List<SiCard>();
                    foreach (var result in resultsResponse.results)
                    {
                        // siCard and details are reset for each result. details keeps the reason
                        // from the last competitor tried and is shown only when no card is found.
                        siCard = null;
                        details = "not found";
                        var forenameSurname = new ForenameSurname(result.Firstname, result.Surname);
                        var nameForError = eventMaster.CombinedEvent.NameStyleType.CompetitorNameForDisplay(forenameSurname);
                        // Every competitor with exactly this name is tried. One whose entry has
                        // zero or several entry events for this event is skipped with a reason.
                        foreach (var competitor in Entry.GetByCompetitorNameExact(eventMaster.CombinedEvent, forenameSurname))
                        {
                            var entryEvents = EntryEvent.GetForEntryMaster(competitor.Entry, eventMaster);
                            if (entryEvents.Length == 0)
                            {
                                details = "found but no entry for this Event.";
                                continue;
                            }
                            if (entryEvents.Length > 1)
                            {
                                details = "found but has multiple entries for this Event.";
                                continue;
                            }
                            // Only cards assigned to this competitor count. siCard carries over
                            // between same-named competitors, so a second matching card logs a
                            // duplicate and the first card is kept.
                            foreach (var sci in entryEvents[0].SiCards)
                            {
                                if (sci.Competitor != competitor)
                                    continue;
                                if (siCard != null)
                                {
                                    logWindow.LogMessage(string.Format("{0} exists more than once!", nameForError));
                                    break;
                                }
                                siCard = sci;
                            }
                            if (siCard == null)
                            {
                                details = string.Format("no SI-Card");
                                continue;
                            }
                        }
                        if (siCard == null)
                            logWindow.LogMessage(string.Format("{0} {1}", nameForError, details));
                        else
                        {
                            // StartPunchTimeLocal is parsed as a time of day, and every other
                            // punch time is an offset from it.
                            var startTime = TimeFunctions.ParseTimeSpan(result.StartPunchTimeLocal, "HH:MM:SS");
                            // Nothing is imported when the start time is missing, the punch arrays
                            // are null or of different lengths, or the card was already handled in
                            // this run.
                            if (startTime == null)
                                logWindow.LogMessage(string.Format("{0} no start time", nameForError));
                            else if (result.punchControlIds == null || result.punchTimeAfterStartSecs == null || result.punchControlIds.Length != result.punchTimeAfterStartSecs.Length)
                                logWindow.LogMessage(string.Format("{0} bad punch data", nameForError));
                            else if (processed.Contains(siCard))
                                logWindow.LogMessage(string.Format("{0} has already been processed - duplicate name?", nameForError));
                            else
                            {
                                processed.Add(siCard);
                                var punches = new List<PunchData>();
                                // The start punch is added first, at the parsed start time
                                // converted for the event by ParseManualEntry.
                                punches.Add(new PunchData(siCard.CardNumber, PunchDateTime.ParseManualEntry(startTime.Value, eventMaster), StationMode.Start));
                                for (int i = 0; i < result.punchControlIds.Length; i++)
                                {
                                    // For example, a start of 10:00:00 with an offset of 125 gives
                                    // a punch at 10:02:05.
                                    var segtimetime = PunchDateTime.ParseManualEntry(startTime.Value + TimeSpan.FromSeconds(result.punchTimeAfterStartSecs[i]), eventMaster);
                                    string resultPunchControlIdsI = result.punchControlIds[i];
                                    // A " (Extra)" suffix is stripped, so "31 (Extra)" becomes
                                    // control 31. IDs starting with F become finish punches, and
                                    // any other non-numeric ID is logged and skipped.
                                    if (resultPunchControlIdsI.EndsWith(" (Extra)"))
                                        resultPunchControlIdsI = resultPunchControlIdsI.Substring(0, resultPunchControlIdsI.Length - " (Extra)".Length);
                                    if (resultPunchControlIdsI.StartsWith("F"))
                                        punches.Add(new PunchData(siCard.CardNumber, segtimetime, StationMode.Finish));
                                    else
                                    {
                                        int controlCode;
                                        if (!int.TryParse(resultPunchControlIdsI, out controlCode))
                                            logWindow.LogMessage(string.Format("{0} non-numeric control {1}", nameForError, resultPunchControlIdsI));
                                        else
                                            punches.Add(new PunchData(siCard.CardNumber, segtimetime, controlCode, StationMode.Control));
                                    }
                                }
                                // When a finish time is reported, a finish punch is added at the
                                // start plus TotalTimeSecs; for example, 10:00:00 plus 1800 gives
                                // 10:30:00. This punch is added even if the punch list already
                                // produced a finish.
                                if (!string.IsNullOrEmpty(result.FinishPunchTimeLocal))
                                    punches.Add(new PunchData(siCard.CardNumber, PunchDateTime.ParseManualEntry(startTime.Value + TimeSpan.FromSeconds(result.TotalTimeSecs), eventMaster), StationMode.Finish));
                                // Punches are marked Confirmed before they are compared with
                                // stored punches and saved.
                                foreach (var punch in punches)
                                    punch.PunchStatus = PunchDataStatus.Confirmed;

                                //remove existing punches which are the same as the to-be-imported punches
                                var punchesNonDownload = siCard.PunchesNonDownload(true);
                                int punchesRemovedCount = 0;
                                // The loop runs over a ToArray copy because matching punches are
                                // removed from the list inside it.
                                if (punchesNonDownload.Length > 0)
                                    foreach (var punch in punches.ToArray())
                                    {
                                        bool existsAlready = false;
                                        foreach (var punchNonDownload in punchesNonDownload)
                                        {
                                            var matches = true;
                                            // A stored punch matches only when the station modes
                                            // agree, the control codes agree (both absent also
                                            // counts) and the resolved times compare equal. Any
                                            // difference clears matches.
                                            if (punchNonDownload.NonDownloadPunch.PunchStationMode.HasValue != punch.PunchStationMode.HasValue ||
                                                punchNonDownload.NonDownloadPunch.PunchStationMode.HasValue && punch.PunchStationMode.HasValue &&
                                                punchNonDownload.NonDownloadPunch.PunchStationMode.Value != punch.PunchStationMode.Value ||
                                                punchNonDownload.NonDownloadPunch.ControlCode.HasValue != punch.ControlCode.HasValue ||
                                                punchNonDownload.NonDownloadPunch.ControlCode.HasValue && punch.ControlCode.HasValue &&
                                                punchNonDownload.NonDownloadPunch.ControlCode.Value != punch.ControlCode.Value ||
                                                CommonFunctions.CompareTimes(PunchDataHelper.ResolvedPunchTimeSpan(punchNonDownload.NonDownloadPunch, eventMaster), PunchDataHelper.ResolvedPunchTimeSpan(punch, eventMaster), false) != 0)
                                                matches = false;
                                            if (matches)
                                            {
                                                existsAlready = true;
                                                break;
                                            }
                                        }
                                        if (existsAlready)
                                        {
                                            punches.Remove(punch);
                                            punchesRemovedCount++;
                                        }
                                    }
                                // If every punch already exists, nothing is saved and the result
                                // is counted as up to date.
                                if (punches.Count == 0)
                                    showHasBeenImported++;
                                else
                                {
                                    // RemoveFromCache is called on this setter after
                                    // RunTransaction returns, whatever the outcome of the save.
                                    DataTableCacheSetSiCard dataTableCacheGetSiCardSet = new DataTableCacheSetSiCard(this, siCard);
                                    DataTableCacheGetSiCard dataTableCacheGetSiCard = new DataTableCacheGetSiCard(this);
                                    // Each card is saved in its own transaction. The success
                                    // callback logs how many punches were imported and skipped;
                                    // the failure callback logs the error for this competitor and
                                    // records the exception.
                                    RunTransaction(transaction => SavePunches(transaction, punches, dataTableCacheGetSiCard), delegate()
                                    {
                                        var msg = string.Format("{0} imported {1} punches", nameForError, punches.Count);
                                        if (punchesRemovedCount > 0)
                                            msg += string.Format(" ({0} skipped as already exist)", punchesRemovedCount);
                                        logWindow.LogMessage(msg);
                                    }, delegate(Exception e)
                                    {
                                        logWindow.LogMessage(string.Format("{0} FAILED: {1}", nameForError, Application.ExceptionMessage(e)));
                                        Application.LogExceptionNonVocal(e);
                                    });
                                    dataTableCacheGetSiCardSet.RemoveFromCache();
                                }
                            }
                        }
                    }
                    // Up-to-date results are reported as one count instead of one line per
                    // competitor.
                    if (showHasBeenImported > 0)
                        logWindow.LogMessage(string.Format("{0} skipped as up to date.", showHasBeenImported));
                }
            }
        }

        /// <summary>
        /// Logs the exception and still calls EndAsyncronousRefresh, so a failed run closes the
        /// refresh cycle just as a successful one does.
        /// </summary>
        private void RefreshFailed(Exception e)
        {
            logWindow.LogMessage(Application.ExceptionMessage(e));
            Application.LogExceptionNonVocal(e);
            refreshController.EndAsyncronousRefresh();
        }

        /// <summary>
        /// Each punch is saved as a NonDownloadPunch of the event and then linked to the card by a
        /// SiCardNonDownloadPunch record, both in the caller's transaction.
        /// </summary>
        private void SavePunches(DataTransaction transaction, IEnumerable<PunchData> punches, DataTableCacheGetSiCard dataTableCacheGetSiCard)
        {
            foreach (var punch in punches)
            {
                var punchSi = new NonDownloadPunch(DataTableCacheGet.Event, punch);
                punchSi.Save(transaction, false, false);
                new SiCardNonDownloadPunch(dataTableCacheGetSiCard.SiCard, punchSi).Save(transaction, false, false);
            }
        }

        /// <summary>
        /// The URL is always written to the ini file. The event name is saved to the event config
        /// only when it differs from the stored value, so an unchanged name causes no database
        /// write.
        /// </summary>
        private void SaveValues()
        {
            serviceUrl.WriteToIni();
            if (mapRunEventName.Value != DataTableCacheGet.Event.Config.MapRunEventName)
                RunTransactionShowError(transaction =>
                    {
                        var m = DataTableCacheGet.Event;
                        m.Config.MapRunEventName = mapRunEventName.Value;
                        m.Save(transaction, false, false);
                    }, null);
        }
    }
}
