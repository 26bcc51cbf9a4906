/*
 * Base for a view that streams interim and finish split times to a TV graphics feed over TCP, or
 * in test mode writes each message to a file in a folder. Start validates the view, which opens
 * the TcpClient, then sets the running flag. The polling callback scans entries every few polls
 * and sends a six-field ASCII line per new split. Subclasses supply entries, entry events,
 * controls, positions and legends through the abstract methods. A dictionary of what was last sent
 * per bib, leg and control stops unchanged lines from being sent again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// View for TV feed.
	/// </summary>
	public abstract class TvFeedViewBase<T> :
		ViewPollForData<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> where T: DataTable
    {
        /// <summary>
        /// Creates the view.
		/// </summary>
		public TvFeedViewBase(SiTiming application, View parentView, bool testing) :
            base(application, parentView, false)
        {
            // Test mode shows a folder picker instead of server and port, changes the view name,
            // and needs a MainEvent licence.
            this.testing = testing;
        }

        /// <summary>
        /// Creates the view for run time.
        /// </summary>
        protected override void DelayedBuild()
        {
			// Both caches are created here and emptied by ResetCaches on open, start, stop and
			// close.
			this.storedResultCache = new Dictionary<Guid, StoredResultCacheItem>();
			this.sent = new Dictionary<SendKey, string[]>();

			// testing only
			if (this.testing)
			{
				this.folder = new TextBoxBrowseDirectory(this) { Label = "Folder" };
			}
			else
			{
				this.server = new TextBoxText(this) { Label = "Server" };
				this.port = new TextBoxInteger(this) { Label = "Port Number" };
			}

            var horizontal = new LayoutPanel(this, true);
            this.updateSpeed = new SpinBox(horizontal) { Text = "Update Speed" };
            // The spin box value is the number of polls between scans, compared with countCycles
            // in PollForData.
            this.updateSpeed.SetRange(4, 1, 10, 1);

            this.timeFormat = new TimeFormatControl(this);

            this.sendFinishPosition = new CheckBox(this) { Text = "Send Finish Position?" };

			// The button starts and stops the feed; its text and image are set by ResetCaches and
			// StartStop.
			this.startStop = new Button(horizontal) { ClickDelegate = this.StartStop };

			this.lastRun = new DataLabel(this);
            this.log = new LogWindow(this, true);
        }

        public override string GetName()
        {
            var name = "TV Feed";

			// testing only
			if (this.testing)
				name += " (Test)";

            return name;
        }

        /// <summary>
        /// Shown only when the event uses bib numbers and has at least one control master for
        /// interim results.
        /// </summary>
        protected override bool CanShowView()
        {
            var ok = base.CanShowView();
            var evt = this.DataTableCacheGet.Event;

            if (!evt.BibNumberApplies(true)) ok = false;

            var cms = evt.GetControlMastersInterimResults();
            if (cms.Length == 0) ok = false;

			// testing only
            if (this.testing && (!this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.MainEvent))) 
				ok = false;

            return ok;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Opening the view always starts with the feed stopped, the caches empty and the
            // inputs enabled.
            this.running = false;
            this.countCycles = 0;
            ResetCaches();
            EnableControls(true);
            this.timeFormat.Configure(true);
            var evt = this.DataTableCacheGet.Event;
            this.timeFormat.Value = evt.CombinedEvent.TimeFormat(TimeFormatType.Display);
            // Finish positions are sent by default each time the view opens.
            this.sendFinishPosition.Value = true;
        }

        protected override void CloseView()
        {
            base.CloseView();
            ResetCaches();
        }

        /// <summary>
        /// While the feed is running, closing the view first asks whether to stop it.
        /// </summary>
        protected override string CloseViewQuestion => this.running ? "Stop TV feed?" : base.CloseViewQuestion;

        protected override bool ExtraValidation()
        {
            var ok = base.ExtraValidation();
			
            // Validation also connects: when a server and port are given, it opens the TcpClient
            // that SendToTv writes to.
            if (!this.testing && !string.IsNullOrEmpty(this.server.Value) && (this.port.Value != null))
                try
                {
                    this.client = new TcpClient(this.server.Value, this.port.Value.Value);
                }
                catch (Exception ex)
                {
                    // A failed connection shows the exception message on the port field and fails
                    // validation.
                    this.port.ValidationError = this.Application.ExceptionMessage(ex);
                    ok = false;
                }

            // The chosen time format is checked against the combined event's display format.
            if (
                !this.timeFormat.Validate(null,
                                          this.DataTableCacheGet.Event.CombinedEvent.TimeFormat(TimeFormatType.Display))
            )
                ok = false;

            return ok;
        }

        private void StartStop()
        {
            // Any open connection is closed first, so a restart builds a new one through
            // ValidateView.
            if (this.client != null)
            {
                try
                {
                    this.client.Close();
                }
                catch (Exception)
                {
                    // ignore errors closing, likely already closed
                }

                this.client = null;
            }

            // Stopping needs no validation; starting needs ValidateView to pass, which also
            // connects.
            if (this.running || ValidateView())
            {
                this.running = !this.running;

                // ResetCaches sets the button back to Start, so the running branch below must come
                // after it to show Stop.
                ResetCaches();
                EnableControls(!this.running);

                if (this.running)
                {
                    this.countCycles = 0;
                    this.startStop.Text = "Stop";
                    this.startStop.SetImage("Stop.gif");
                    this.log.Clear();

                    // The cache is refreshed before the subclass starts caching, so the first scan
                    // works on current data.
                    DataTableCacheRefresh();
                    StartCaching();
                }
            }
        }

        protected override void PollForData()
        {
            if (this.running)
            {
                // A scan runs only when countCycles reaches the update speed; for example with a
                // value of 4 it runs on every fourth poll.
                this.countCycles++;

                if (this.countCycles >= this.updateSpeed.Value)
                {
                    this.countCycles = 0;

                    // gather up results already sent so can avoid lots of processing
                    var ignoreResults = new List<Guid>();
                    // Results already in the stored result cache are skipped entirely.
                    foreach (var i in this.storedResultCache.Values)
                        ignoreResults.Add(i.ResultId);

                    var needToSendResults = false;

                    var entries = GetEntries(this.storedResultCache);

                    foreach (var entry in entries)
                        foreach (var ee in GetEntryEvents(entry))
                            if (ee.ResultId != null)
                                if (!ignoreResults.Contains(ee.ResultId.Value))
                                {
                                    // Each valid split at an identifier control is sent with zero
                                    // time and OK status.
                                    foreach (var icm in GetIdentifierControlsForEntryEvent(ee))
                                    {
                                        if (ee.GotResultData)
                                            foreach (var split in ee.Result.Splits)
                                                if ((split.PublishedCode == icm.PublishedCode) && !split.Invalid)
                                                    SendToTv(entry, ee, icm.PublishedCode, TimeSpan.Zero,
                                                             DisqStatus.OK, false);
                                    }

                                    foreach (var irs in GetInterimResultSettingsForEntryEvent(ee))
                                    {
                                        // Only interim points where the entry has a valid split
                                        // with a time of day are sent.
                                        var split =
                                            CommentaryData.GetValidSplitAt(ee, irs.ControlMasterInterimResultVisit);
                                        if (split != null && split.Value.TimeOfDay != null)
                                        {
                                            // When finish positions are on, a finish split only
                                            // sets the flag, and everyone's finish results are
                                            // sent after the scan with positions.
                                            if (NeedSendAllResultsAtFinish(ee, irs))
                                                needToSendResults = true;
                                            else
                                                SendToTv(entry, ee, irs, false);
                                        }
                                    }
                                }

                    // send results for everyone at finish
                    if (needToSendResults)
                    {
                        var resultsAtFinish = GetResultsAtFinish(entries);
                        foreach (var result in resultsAtFinish)
                        {
                            // For each result, only its first finish interim setting is sent.
                            var entryEvent = GetEntryEventForResultAtFinish(result);
                            foreach (var irs in GetInterimResultSettingsForEntryEvent(entryEvent))
                                if (irs.ControlMasterInterimResultVisit.IsFinish)
                                {
                                    SendToTv(result, entryEvent, irs, true);
                                    break;
                                }
                        }
                    }

                    // The label shows the wall-clock time of the last completed scan.
                    this.lastRun.Text = "Last run: " + DateTime.Now.TimeOfDay;
                }
            }
        }

        /// <summary>
        /// The abstract members below are supplied by each subclass.
        /// </summary>
        protected abstract void StartCaching();
        protected abstract T[] GetEntries(Dictionary<Guid, StoredResultCacheItem> storedResultCache);
        protected abstract EntryEvent[] GetEntryEvents(T entry);
        protected abstract ControlMaster[] GetIdentifierControlsForEntryEvent(EntryEvent entryEvent);
        protected abstract InterimResultSettings[] GetInterimResultSettingsForEntryEvent(EntryEvent entryEvent);
        protected abstract T[] GetResultsAtFinish(T[] entries);
        protected abstract EntryEvent GetEntryEventForResultAtFinish(T result);
        protected abstract string BibNumberForDisplay(T entry);
        protected abstract string RelayLegNumber(EntryEvent entryEvent);
        protected abstract Position Position(T result);
        protected abstract string EntryLegend(EntryEvent entryEvent);

		private void SendToTv(T entry, EntryEvent entryEvent, InterimResultSettings irs, bool isResultAtFinish)
        {
            var split = CommentaryData.GetValidSplitAt(entryEvent, irs.ControlMasterInterimResultVisit);
            // Nothing is sent when the entry has no valid split at this point or no total time can
            // be worked out.
            if (split == null) return;

            var total = TotalTime(entryEvent, split.Value);
            if (total == null) return;

            SendToTv(entry, entryEvent, split.Value.PublishedCode, total.Value, Disq(entryEvent, irs), isResultAtFinish);
        }

		private void SendToTv(T entry, EntryEvent entryEvent, string publishedCode, TimeSpan total, DisqStatus disq,
                              bool isResultAtFinish)
        {
            // The key holds bib, leg and control, so each pair of competitor and control keeps
            // only its latest line.
            var sendKey = new SendKey(this, entry, entryEvent, publishedCode);

            var row = new string[RowLength];

			sendKey.StartRow(row);
            // The total is floored to the precision of the chosen time format before it is written
            // as HH:MM:SS.FFF.
            var roundedTotal = TimeFunctions.FloorToLevelRequired(total, this.timeFormat.Value);
            row[3] =
                TimeFunctions.TimeSpanToTime(roundedTotal, "HH:MM:SS.FFF", false);
            // The position field is 0 unless this is a finish result and the subclass returns a
            // position with a result.
            row[4] = "0";

            if (isResultAtFinish)
            {
                var position = Position(entry);
                if (position != null && position.GotResult) row[4] = position.PositionOrdinal.ToString();
            }

            row[5] = disq.ToString();

            // compare
            var changed = true;
            // A line is sent again only if any of its six fields differs from the line last sent
            // for the same key, for example when a finish position changes.
            if (this.sent.ContainsKey(sendKey))
            {
                changed = false;

                var prev = this.sent[sendKey];
                for (var i = 0; i < RowLength; i++)
                    if (prev[i] != row[i])
                    {
                        changed = true;
                        break;
                    }
            }

            if (changed)
                try
                {
                    // Each message is the six fields joined by commas and ending with CRLF, in
                    // ASCII.
                    var data = Encoding.ASCII.GetBytes(string.Join(",", row) + "\r\n");

					// testing only
					if (testing)
					{
						// In test mode each message is written to its own file, named from ticks,
						// bib and published code.
						File.WriteAllBytes(this.folder.Value + Path.DirectorySeparatorChar + DateTime.Now.Ticks + "-" +
										   entryEvent.BibNumberForDisplay(true).Number + "-" + publishedCode +
										   ".csv", data);
					}
					else
					{
						this.client.GetStream().Write(data, 0, data.Length);
					}

					this.log.LogMessage(EntryLegend(entryEvent) + " - " + publishedCode);

                    // update cache with what we sent
                    if (this.sent.ContainsKey(sendKey)) this.sent.Remove(sendKey);
                    // The cache is updated only after a successful write, so a failed send is
                    // tried again on the next scan.
                    this.sent.Add(sendKey, row);
                }
                catch (Exception ex)
                {
                    // Send errors are only logged, and polling goes on.
                    this.log.LogMessage(this.Application.ExceptionMessage(ex));
                }
        }

        /// <summary>
        /// Also resets the button, so starting shows Stop only because StartStop sets it after this
        /// call.
        /// </summary>
        protected virtual void ResetCaches()
        {
			this.startStop.Text = "Start";
			this.startStop.SetImage("Start.gif");
			this.storedResultCache.Clear();
            this.sent.Clear();
		}

        protected virtual void EnableControls(bool enabled)
        {
			// testing only
            if (this.testing)
				this.folder.Enabled = enabled;
			else
			{
				this.server.Enabled = enabled;
				this.port.Enabled = enabled;
			}
			
			this.timeFormat.Enabled = enabled;
			this.sendFinishPosition.Enabled = enabled;
		}

        /// <summary>
        /// Subclasses can change when a split causes all finish results to be sent.
        /// </summary>
        protected virtual bool NeedSendAllResultsAtFinish(EntryEvent entryEvent, InterimResultSettings irs)
        {
			return this.sendFinishPosition.Value && irs.ControlMasterInterimResultVisit.IsFinish;
		}

        /// <summary>
        /// Disqualification is read from the result at this interim setting.
        /// </summary>
        protected virtual DisqStatus Disq(EntryEvent entryEvent, InterimResultSettings irs)
        {
			return entryEvent.GetResultAt(irs).Disq ? DisqStatus.DSQ : DisqStatus.OK;
        }

        /// <summary>
        /// Default total is the split's total calculation time; subclasses can override it.
        /// </summary>
        protected virtual TimeSpan? TotalTime(EntryEvent entryEvent, StoredSplit split)
        {
			return split.TotalCalculationFormat;
        }

        /// <summary>
        /// A key for the sent cache, built from the subclass's bib and relay leg strings and the
        /// published code.
        /// </summary>
        private class SendKey
        {
            public static bool operator ==(SendKey x, SendKey y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
                return x.Equals(y);
            }

            public static bool operator !=(SendKey x, SendKey y)
            {
                return !(x == y);
            }

            public SendKey(TvFeedViewBase<T> view, T entry, EntryEvent entryEvent, string publishedCode)
            {
                this.bibNumber = view.BibNumberForDisplay(entry);
                this.legNumber = view.RelayLegNumber(entryEvent);
                this.publishedCode = publishedCode;
            }

            public override bool Equals(object obj)
            {
                return obj is SendKey ? Equals((SendKey)obj) : base.Equals(obj);
            }

            public bool Equals(SendKey other)
            {
                return this.bibNumber == other.bibNumber && this.legNumber == other.legNumber &&
                       this.publishedCode == other.publishedCode;
            }

            public override int GetHashCode()
            {
                // The hash XORs the three string hashes, so equal keys always give equal hashes.
                return this.bibNumber.GetHashCode() ^ this.legNumber.GetHashCode() ^ this.publishedCode.GetHashCode();
            }

            /// <summary>
            /// Fills the first three fields of a line, in the same order the comparison in SendToTv
            /// checks them.
            /// </summary>
            public void StartRow(string[] row)
            {
                row[0] = this.bibNumber;
                row[1] = this.legNumber;
                row[2] = this.publishedCode;
            }

            private string bibNumber;
            private string legNumber;
            private string publishedCode;
        }

        protected enum DisqStatus
        {
            OK,
            DSQ
        }

        /// <summary>
        /// Six fields: bib, leg, published code, time, position and disqualification status.
        /// </summary>
        private const int RowLength = 6;

        private readonly bool testing;
        /// <summary>
        /// Marked volatile, so reads in PollForData see the latest value set by StartStop or
        /// OpenViewShowData.
        /// </summary>
        private volatile bool running;
        private int countCycles;
        /// <summary>
        /// Passed to GetEntries, and its ResultIds are the results a scan skips.
        /// </summary>
        private Dictionary<Guid, StoredResultCacheItem> storedResultCache;
        /// <summary>
        /// Last line sent for each key, used to skip lines that have not changed.
        /// </summary>
        private Dictionary<SendKey, string[]> sent;
        /// <summary>
        /// Opened in ExtraValidation and closed in StartStop; in test mode it stays null.
        /// </summary>
        private TcpClient client;
        private TextBoxBrowseDirectory folder;
        private TextBoxText server;
        private TextBoxInteger port;
        private SpinBox updateSpeed;
        private TimeFormatControl timeFormat;
        private CheckBox sendFinishPosition;
		private Button startStop;
        private DataLabel lastRun;
        private LogWindow log;
    }
}
