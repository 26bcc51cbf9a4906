namespace GaldaVio.WinBase
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using GaldaVio.Base;
    using GaldaVio.Constants;
    using GaldaVio.Data;

    /// <summary>
    /// The view used to read punches from the SRR dongle in SIAC compatible mode and to store a download in the database.
    /// </summary>
    /// <typeparam name="T1">A type derived from <see cref="WinApplication"/>.</typeparam>
    /// <typeparam name="T2">A type derived from <see cref="View.DataTableCacheGetBase"/> for use with the <see cref="WinApplication"/>.</typeparam>
    public abstract class DongleDownloadViewBase<T1, T2> : SerialPortReaderView<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        /// <summary>
        /// After a card's download completes, further punches from that card are ignored for 10
        /// seconds so repeated transmissions are not saved as a second download.
        /// </summary>
        private static readonly TimeSpan RecentDongleDownloadWithin = TimeSpan.FromSeconds(10);

        private int dongleSerialNumber;
        private StationConfigCourse sccForDongleDownloadPunch;
        private Dictionary<int, Dictionary<int, PunchData>> pendingPunches = new Dictionary<int, Dictionary<int, PunchData>>();
        private Dictionary<int, DateTime> recentDongleDownloads = new Dictionary<int, DateTime>();
        private DataLabel pendingMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DongleDownloadViewBase{T1, T2}" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="parentView">The parent view.</param>
        public DongleDownloadViewBase(T1 application, View parentView)
            : base(application, parentView, false, false, false, null, "Stop downloading SI-Cards?")
        {
        }

        /// <summary>
        /// Does part of the building of this view which should be delayed until after the view is displayed.
        /// If just using primitive controls then don't need to override this.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.pendingMonitor = new DataLabel(this);
            this.pendingMonitor.SetFont(Label.FontType.Big, Color.Red);
        }

        /// <summary>
        /// Actually opens the view after singlechecking, checking exclusivity and opening its parent view, and putting it in the view list now it has been opened.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // State is reset on each open so leftovers from an earlier session are not merged in.
            this.pendingPunches.Clear();
            this.recentDongleDownloads.Clear();
            this.RefreshPendingMonitor();
        }

        /// <summary>
        /// Checks whether the configuration connected to the computer on the master port is correct.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        /// <returns>An error if the master configuration is incorrect, can be unpicked in <see cref="SerialPortReaderViewBase{T1, T2}.HardwareIncorrect.UnpickRepair"/>, or null if it is correct.</returns>
        protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            if (masterConfig is DongleConfig)
            {
                return SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.AutoSendCheck(masterConfig);
            }
            else
            {
                return new SerialPortReaderViewBase<T1, T2>.HardwareIncorrect("Only SRR Dongle allowed here.");
            }
        }

        /// <summary>
        /// Called after the reader has opened the port. This method should start communicating through it if there is
        /// something it needs to say.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            // The cast holds because the master check accepts only a DongleConfig.
            this.dongleSerialNumber = ((DongleConfig)masterConfig).SerialNumber;
            this.sccForDongleDownloadPunch = SerialPortReaderViewBase<T1, T2>.PickBestAllowedConfig(this.GetAllowedStationConfig());
            // Without a usable station config no finish punch can be built, so the ports are
            // closed.
            if (this.sccForDongleDownloadPunch == null)
            {
                this.Application.ShowError("Not enough information to write a download punch.");
                this.ClosePorts();
                return;
            }

            this.Reader.WaitForAutosend(SiacStatusPunches.FinishPunch);
        }

        /// <summary>
        /// Checks the reader for some kind of data and then processes it.
        /// </summary>
        protected override void CheckForData()
        {
            PunchData aPunch = this.Reader.GetNextPunch();
            if (aPunch != null)
            {
                // Both counts are needed to reassemble a card: VisitedOrder is the key and
                // TotalPunches tells when all punches have arrived.
                if (!aPunch.TotalPunches.HasValue || !aPunch.VisitedOrder.HasValue)
                {
                    this.Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all records mode.");
                    return;
                }

                // Expired entries are collected first and removed after the loop, because a
                // dictionary cannot be changed while it is being enumerated.
                List<int> recentToRemove = new List<int>();
                foreach (int c in this.recentDongleDownloads.Keys)
                {
                    if (this.recentDongleDownloads[c] + DongleDownloadViewBase<T1, T2>.RecentDongleDownloadWithin < DateTime.Now)
                    {
                        recentToRemove.Add(c);
                    }
                }

                foreach (int c in recentToRemove)
                {
                    this.recentDongleDownloads.Remove(c);
                }

                if (this.recentDongleDownloads.ContainsKey(aPunch.CardNumber))
                {
                    // Ignore this punch
                    return;
                }

                if (!this.pendingPunches.ContainsKey(aPunch.CardNumber))
                {
                    this.pendingPunches.Add(aPunch.CardNumber, new Dictionary<int, PunchData>());
                }

                // A repeated punch with the same visited order is dropped, so resent punches are
                // not counted twice.
                if (!this.pendingPunches[aPunch.CardNumber].ContainsKey(aPunch.VisitedOrder.Value))
                {
                    this.pendingPunches[aPunch.CardNumber].Add(aPunch.VisitedOrder.Value, aPunch);
                    // The download is built once the count of distinct orders reaches the card's
                    // total, for example 5 of 5.
                    if (this.pendingPunches[aPunch.CardNumber].Count == aPunch.TotalPunches.Value)
                    {
                        DateTime now = DateTime.Now;
                        DownloadData thisDownload = new DownloadData(aPunch.CardNumber, PunchDataStatus.LoggedOk, false);

                        foreach (PunchData pd in this.pendingPunches[aPunch.CardNumber].Values)
                        {
                            // Status punches such as the finish punch sent by the dongle are left
                            // out; only plain punches are copied.
                            if (pd.SiacStatusPunch == SiacStatusPunches.None)
                            {
                                thisDownload.AddPunch(pd);
                            }
                        }

                        // A finish punch is made from the local clock and the chosen station
                        // config, tagged with the dongle's serial number.
                        PunchData finishPunch = new PunchData(thisDownload.CardNumber, new PunchDateTime(now.TimeOfDay, new Date(now)), this.sccForDongleDownloadPunch.ControlCode, this.sccForDongleDownloadPunch.StationMode);
                        finishPunch.SerialNumber = this.dongleSerialNumber;
                        thisDownload.AddPunch(finishPunch);

                        // Pending state is cleared before saving so the monitor no longer lists
                        // the card.
                        this.pendingPunches.Remove(aPunch.CardNumber);
                        this.RefreshPendingMonitor();
                        this.recentDongleDownloads.Add(aPunch.CardNumber, DateTime.Now);

                        this.Application.ClearMessages();
                        this.Application.LogDownload(thisDownload);
                        this.SaveDownload(thisDownload);
                    }
                    else
                    {
                        this.RefreshPendingMonitor();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the pending monitor.
        /// </summary>
        private void RefreshPendingMonitor()
        {
            try
            {
                List<string> messageBits = new List<string>();
                foreach (int cn in this.pendingPunches.Keys)
                {
                    // Shows -1 if a card has no stored punches; the total comes from any one
                    // punch, since all carry the same count.
                    int total = -1;
                    foreach (PunchData p in this.pendingPunches[cn].Values)
                    {
                        total = p.TotalPunches.Value;
                        break;
                    }

                    messageBits.Add(cn.ToString() + " " + this.pendingPunches[cn].Count.ToString() + "/" + total.ToString());
                }

                this.pendingMonitor.Text = string.Join("; ", messageBits.ToArray());
            }
            catch (Exception ex)
            {
                this.Application.LogExceptionNonVocal(ex);
            }
        }

        /// <summary>
        /// Saves the downloaded data.
        /// </summary>
        /// <param name="downloadData">The downloaded data.</param>
        protected abstract void SaveDownload(DownloadData downloadData);

        /// <summary>
        /// Gets the station configurations allowed for the download dongle punch.
        /// </summary>
        /// <returns>The configurations.</returns>
        protected abstract StationConfigCourse[] GetAllowedStationConfig();
    }
}
