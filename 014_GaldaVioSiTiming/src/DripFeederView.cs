/*
 * Replays the downloads or punches from an XML file into the current event, one at a time, either
 * as fast as polling allows (flood) or waiting until each item's own time of day has passed
 * (drip). ReadFile deserialises the file and reports any errors. After the user confirms, it fills
 * one of two queues and disables the inputs. A non-null queue marks a run as started, and an empty
 * one marks it finished. Each PollForData call takes at most one item from the front of the queue.
 * A download goes to DownloadControl, and a punch is saved in a transaction. The time taken is
 * logged, and once the queue is empty the controls are re-enabled and a performance summary is
 * shown.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using SiData = GaldaVio.Base.SiData;
using System;
using System.Collections.Generic;
using System.IO;

namespace GaldaVio.SiTiming
{
    public class DripFeederView : ViewPollForData<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView, ILicenceRestrictedView
    {
        /// <summary>
        /// Fixed for the life of the view; it decides which queue, which file section and which
        /// controls are used.
        /// </summary>
        private bool isDownload;                                // true if download file, false if punch file
        private bool dripFeed;                                  // true if drip, false if flood
        private DownloadControl downloadControl;
        private SerialPortConnectionControl[] downloadConnectionControls;
        /// <summary>
        /// Null means no run has started; only the queue matching isDownload is ever set, and it is
        /// cleared again whenever the view opens.
        /// </summary>
        private Queue<IDownloadData> pendingDownloads = null;
        private Queue<IPunchData> pendingPunches = null;
        /// <summary>
        /// Replaced with a new logger each time a run is confirmed, so the summary shown at the end
        /// covers that run only.
        /// </summary>
        private PerformanceLogger logger = null;

        // Controls
        private TextBoxBrowseFile filename;
        private Button read;
        private DataLabel elapsedTime;
        private LogWindow logWindow;

        /// <summary>
        /// downloadControl is only created for downloads and stays null for punches, which is why
        /// later members test it for null.
        /// </summary>
        public DripFeederView(SiTiming application, View parentView, bool isDownload, bool dripFeed)
            : base(application, parentView, false)
        {
            this.isDownload = isDownload;
            this.dripFeed = dripFeed;

            if (isDownload)
                downloadControl = new DownloadControl(this, ParticipantInteraction.DripFeeder);
        }

        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "File";
            filename.SetFileExtension(".xml");
            read = new Button(this);
            read.SetAction(WinAction.ReadFile);

            // downloadConnectionControls is only assigned here, so it stays null in punch mode;
            // EnableControls only reads it when isDownload is true.
            if (downloadControl != null)
            {
                downloadConnectionControls = downloadControl.CreateControlsConnect();
                downloadControl.CreateOtherControls(null);
            }

            elapsedTime = new DataLabel(this);
            // The log window exists only in punch mode; PollForData writes to it only in the punch
            // branch.
            if (!isDownload)
            {
                logWindow = new LogWindow(this, false);
                logWindow.MaxMessagesToDisplay = 50;
            }
        }

        /// <summary>
        /// Passing false locks the file box and read button while a run is in progress. Connection
        /// controls of the AlwaysEnabled type follow that value, EnabledOnConnect ones get the
        /// opposite, and any other type is left alone.
        /// </summary>
        private void EnableControls(bool enable)
        {
            filename.Enabled = enable;
            read.Enabled = enable;
            if (isDownload)
            {
                foreach (SerialPortConnectionControl connControl in downloadConnectionControls)
                {
                    switch (connControl.EnabledType)
                    {
                        case SerialPortConnectionControlEnabledType.AlwaysEnabled:
                            connControl.Control.Enabled = enable;
                            break;

                        case SerialPortConnectionControlEnabledType.EnabledOnConnect:
                            connControl.Control.Enabled = !enable;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The three parts are joined with spaces, for example isDownload true and dripFeed false
        /// give "Download Flood Feeder".
        /// </summary>
        public override string GetName()
        {
            List<string> name = new List<string>();
            if (isDownload)
                name.Add("Download");
            else
                name.Add("Punch");

            if (dripFeed)
                name.Add("Drip");
            else
                name.Add("Flood");

            name.Add("Feeder");

            return string.Join(" ", name.ToArray());
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.SiProcessing;
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            Event eventNow = DataTableCacheGet.Event;

            // if this is a download there MUST be control masters
            if (isDownload)
            {
                if (eventNow.NumberDownloads == NumberDownloads.Zero ||
                    eventNow.GetControlMasterRdoStatus() == ControlMasterRdoStatus.None)
                {
                    canShow = false;
                }
            }

            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            EnableControls(true);
            // Dropping both queues means reopening the view forgets any earlier run, so Started
            // reads false again.
            pendingDownloads = null;
            pendingPunches = null;

            if (downloadControl != null)
                downloadControl.OpenViewShowData();
        }

        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();

            if (downloadControl != null)
                downloadControl.OpenViewFromChildShowData();
        }

        /// <summary>
        /// A close only asks for confirmation while a queue exists and still holds items; otherwise
        /// the base question applies.
        /// </summary>
        protected override string CloseViewQuestion
        {
            get
            {
                if (Started && !Finished)
                    return GetName() + " is still running. Stop it?";
                else
                    return base.CloseViewQuestion;
            }
        }

        /// <summary>
        /// The queue is only built inside the confirmation callback, so the view stays idle
        /// (Started false) until the user agrees.
        /// </summary>
        public void ReadFile()
        {
            if (ValidateView())
            {
                XmlSerialisationHelper.DeserialisedWithErrors<SiData.XSiData> data = null;

                // get the data
                try
                {
                    using (TextReader reader = new StreamReader(filename.Value))
                    {
                        data = XmlSerialisationHelper.DeserialiseWithErrors<SiData.XSiData>(reader);
                    }
                }
                catch (Exception e)
                {
                    Application.LogException(e);
                }

                // Data is null only when opening or deserialising the file threw, and that has
                // already been logged.
                if (data == null)
                    return;

                // errors?
                if (data.Errors.Length > 0)
                {
                    // Every deserialisation error is listed on its own line and nothing is queued,
                    // even if part of the file read correctly.
                    Application.ShowError(string.Join("\r\n", data.Errors));
                    return;
                }

                // pending punches to drip feed/flood
                if (data.Config != null)
                {
                    int numberPendingDownloadPunches = 0;
                    string dlPunch;
                    if (isDownload)
                    {
                        dlPunch = "downloads";
                        if (data.Config.XDownloadData != null)
                            numberPendingDownloadPunches = data.Config.XDownloadData.Length;
                    }
                    else
                    {
                        dlPunch = "punches";
                        if (data.Config.XPunchData != null)
                            numberPendingDownloadPunches = data.Config.XPunchData.Length;
                    }

                    if (numberPendingDownloadPunches == 0)
                    {
                        Application.ShowError("No " + dlPunch + " in this file.");
                        return;
                    }

                    // The count comes from the section that matches the mode, so a punch file
                    // opened in download mode reports "No downloads in this file."
                    Application.ShowQuestion("Queued " + numberPendingDownloadPunches.ToString() + " " + dlPunch + ". Continue?",
                        () =>
                        {
                            if (isDownload)
                                pendingDownloads = new Queue<IDownloadData>(data.Config.XDownloadData);
                            else
                                pendingPunches = new Queue<IPunchData>(data.Config.XPunchData);

                            EnableControls(false);
                            logger = new PerformanceLogger();
                        }
                    );
                }
            }
        }

        /// <summary>
        /// True once a confirmed run has created the queue for the current mode.
        /// </summary>
        private bool Started
        {
            get
            {
                if (isDownload)
                    return pendingDownloads != null;
                else
                    return pendingPunches != null;
            }
        }

        /// <summary>
        /// Never true before a run starts, so the close question and PollForData treat "not
        /// started" and "finished" as different states.
        /// </summary>
        private bool Finished
        {
            get
            {
                if (!Started)
                    return false;
                else if (isDownload)
                    return pendingDownloads.Count == 0;
                else
                    return pendingPunches.Count == 0;
            }
        }

        /// <summary>
        /// Each call handles at most one item. In drip mode an item whose time hasn't come yet
        /// stays at the front, so later items wait behind it.
        /// </summary>
        protected override void PollForData()
        {
            // nothing to do?
            if (!Started || Finished)
                return;

            // this depends on the punch data
            TimeSpan? time;
            if (!isDownload)
            {
                time = PunchDataHelper.ResolvedPunchTimeSpan(pendingPunches.Peek(), DataTableCacheGet.Event);
            }
            else
            {
                // A download is timed by its first RDO punch that isn't cancelled; with none, time
                // stays null and the download is handled at once.
                time = null;
                // download is RDO punch
                foreach (IPunchData punch in pendingDownloads.Peek().AllPunches)
                    if (punch.PunchStatus != PunchDataStatus.Cancelled && PunchDataHelper.IsRDOPunch(punch))
                    {
                        time = PunchDataHelper.ResolvedPunchTimeSpan(punch, DataTableCacheGet.Event);
                        break;
                    }
            }

            // Drip example: a punch resolving to 10:15:00 polled at 10:14:30 is left queued, and
            // the first poll after 10:15:00 processes it. Flood (dripFeed false) or a null time
            // processes straight away. Only time of day is compared, not the date.
            if (time == null || time <= DateTime.Now.TimeOfDay || !dripFeed)
            {
                // get current time
                DateTime processStart = DateTime.Now;

                // refresh the db tables
                DataTableCacheRefresh();

                // do the punch
                if (isDownload)
                {
                    // The download is dequeued before processing, so it isn't retried even if
                    // processing fails.
                    downloadControl.ProcessDownload(pendingDownloads.Dequeue(), null);
                }
                else
                {
                    IPunchData punchData = pendingPunches.Dequeue();

                    // The punch and, when SiCardShouldBe finds a card, its card link are saved in
                    // one transaction. A failure goes to the log window and is logged without a
                    // prompt, so the run carries on with the next punch.
                    RunTransaction(
                        transaction =>
                        {
                            NonDownloadPunch punch = new NonDownloadPunch(DataTableCacheGet.Event, punchData);
                            punch.Save(transaction, false, false);

                            SiCard card = SiCardNonDownloadPunch.SiCardShouldBe(punch);
                            if (card != null)
                                new SiCardNonDownloadPunch(card, punch).Save(transaction, false, false);
                        },
                        null,
                        e =>
                        {
                            logWindow.LogMessage(Application.ExceptionMessage(e));
                            Application.LogExceptionNonVocal(e);
                        }
                    );

                    // log on screen
                    logWindow.LogMessage(PunchDataHelper.ToString(punchData));
                }

                // log time
                TimeSpan timeTaken = DateTime.Now - processStart;
                // The time covers the refresh and the processing of this one item.
                elapsedTime.Text = "Time Taken: " + TimeFunctions.TimeSpanToTime(timeTaken, "SSS.F", false) + "s";
                logger.LogPerformance(timeTaken);

                // show if finished
                if (Finished)
                {
                    EnableControls(true);
                    Application.ShowMessage(logger.ShowPerformance());
                }
            }
        }
    }
}
