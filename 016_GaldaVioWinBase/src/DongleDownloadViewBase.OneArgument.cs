/*
 * Collects radio punches from an SRR dongle and rebuilds each card's full download from them.
 * Punches arrive one at a time through CheckForData and are buffered per card until the count
 * given by TotalPunches is reached. At that point the status punches are dropped, an extra punch
 * is added with the dongle's serial number and the config chosen in PortOpened, and the result
 * goes to SaveDownload. A short per-card cooldown keeps late copies of the same punches from
 * starting a new buffer, and a red label lists the cards still incomplete.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.WinBase
{
    public abstract class DongleDownloadViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        /// <summary>
        /// After a card's download is written, punches for that card that arrive within this window
        /// are dropped without being buffered.
        /// </summary>
        private static readonly TimeSpan RecentDongleDownloadWithin = TimeSpan.FromSeconds(10);

        private int dongleSerialNumber;
        /// <summary>
        /// Buffers pending punches by card number, then by VisitedOrder. A card's entry is removed
        /// once all of its TotalPunches orders have arrived.
        /// </summary>
        private Dictionary<int, Dictionary<int, PunchData>> pendingPunches = new Dictionary<int, Dictionary<int, PunchData>>();
        /// <summary>
        /// Maps a card number to the time its download was written. Entries older than
        /// RecentDongleDownloadWithin are pruned whenever a new punch arrives.
        /// </summary>
        private Dictionary<int, DateTime> recentDongleDownloads = new Dictionary<int, DateTime>();
        /// <summary>
        /// Supplies the control code and station mode stamped on the extra punch added to each
        /// assembled download. It is chosen in PortOpened, and CheckForData relies on it being
        /// non-null.
        /// </summary>
        private StationConfigCourse sccForDongleDownloadPunch;
        private DataLabel pendingMonitor;

        public DongleDownloadViewBase(T application, View parentView)
            : base(application, parentView, false, false, false, null, "Stop downloading SI-Cards?")
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            pendingMonitor = new DataLabel(this);
            pendingMonitor.SetFont(Label.FontType.Big, Color.Red);
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Both maps are cleared on each opening, so cards left partly collected in an earlier
            // session are never completed later.
            pendingPunches.Clear();
            recentDongleDownloads.Clear();
            RefreshPendingMonitor();
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            // Only a DongleConfig passes to the autosend check; any other hardware is rejected
            // with a fixed message.
            DongleConfig dongleConfig = masterConfig as DongleConfig;
            if (dongleConfig != null)
            {
                return HardwareIncorrect.AutoSendCheck(masterConfig);
            }
            return new HardwareIncorrect("Only SRR Dongle allowed here.", null);
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            // The direct cast matches CheckMasterCorrect, which rejects anything but a
            // DongleConfig.
            DongleConfig dongleConfig = (DongleConfig)masterConfig;
            dongleSerialNumber = dongleConfig.SerialNumber;

            sccForDongleDownloadPunch = PickBestAllowedConfig(GetAllowedStationConfig());
            // With no usable config the ports are closed before WaitForAutosend is called, so no
            // punches are collected that could not be completed.
            if (sccForDongleDownloadPunch == null)
            {
                Application.ShowError("Not enough information to write a download punch.");
                ClosePorts();
                return;
            }

            // All status punches are requested because they count toward TotalPunches even though
            // they are left out of the saved download.
            Reader.WaitForAutosend(SiacStatusPunches.All);
        }

        protected override void CheckForData()
        {
            // Each call handles at most one punch.
            PunchData punch = Reader.GetNextPunch();
            if (punch != null)
            {
                // Both values are needed to tell when a card is complete. A punch missing either
                // one is reported and discarded without touching the buffers.
                if (!punch.TotalPunches.HasValue || !punch.VisitedOrder.HasValue)
                {
                    Application.ShowError("Punch is not from SRR Dongle, or Beacon is not in all records mode.");
                    return;
                }

                // Expired keys are gathered first and removed afterwards, because removing from a
                // Dictionary while enumerating its Keys throws.
                List<int> cleanupDongleDownloads = new List<int>();
                foreach (int cardNumberDongleDownloaded in recentDongleDownloads.Keys)
                {
                    DateTime dt = recentDongleDownloads[cardNumberDongleDownloaded];
                    if (dt + RecentDongleDownloadWithin < DateTime.Now)
                    {
                        cleanupDongleDownloads.Add(cardNumberDongleDownloaded);
                    }
                }
                foreach (int cardNumberDongleDownloaded in cleanupDongleDownloads)
                {
                    recentDongleDownloads.Remove(cardNumberDongleDownloaded);
                }

                // A card downloaded within the window is ignored here, so its punches are not
                // buffered either.
                if (!recentDongleDownloads.ContainsKey(punch.CardNumber))
                {
                    if (!pendingPunches.ContainsKey(punch.CardNumber))
                    {
                        pendingPunches.Add(punch.CardNumber, new Dictionary<int, PunchData>());
                    }
                    // A repeated VisitedOrder is ignored, so duplicate transmissions do not raise
                    // the count.
                    if (!pendingPunches[punch.CardNumber].ContainsKey(punch.VisitedOrder.Value))
                    {
                        pendingPunches[punch.CardNumber].Add(punch.VisitedOrder.Value, punch);

                        // With TotalPunches 3, punches with orders 1, 2 and 3 bring the count to 3
                        // and the download is assembled. Orders 1, 2, 2 leave the count at 2 and
                        // the card still waits.
                        if (pendingPunches[punch.CardNumber].Count == punch.TotalPunches.GetValueOrDefault() && punch.TotalPunches.HasValue)
                        {
                            DateTime downloadDateTime = DateTime.Now;
                            DownloadData downloadData = new DownloadData(punch.CardNumber,
                                default(PunchDataStatus), false);
                            foreach (PunchData p in pendingPunches[punch.CardNumber].Values)
                            {
                                // Status punches count toward the total but only punches with
                                // SiacStatusPunch None are copied into the download.
                                if (p.SiacStatusPunch == SiacStatusPunches.None)
                                {
                                    downloadData.AddPunch(p);
                                }
                            }

                            // The extra punch takes the current time and the control code and mode
                            // of the chosen config.
                            PunchData extraPunch = new PunchData(downloadData.CardNumber,
                                new PunchDateTime(downloadDateTime.TimeOfDay,
                                             new Constants.Date(downloadDateTime)),
                                sccForDongleDownloadPunch.ControlCode,
                                sccForDongleDownloadPunch.StationMode);
                            extraPunch.SerialNumber = dongleSerialNumber;
                            downloadData.AddPunch(extraPunch);

                            // The card is removed from the buffer and entered in
                            // recentDongleDownloads, so a later punch starts a new buffer only
                            // after the window has passed.
                            pendingPunches.Remove(punch.CardNumber);
                            RefreshPendingMonitor();

                            recentDongleDownloads.Add(punch.CardNumber, DateTime.Now);

                            Application.ClearMessages();
                            Application.LogDownload(downloadData);
                            SaveDownload(downloadData);
                            return;
                        }

                        RefreshPendingMonitor();
                    }
                }
            }
        }

        /// <summary>
        /// Shows one entry per pending card as card number, received count and total, joined by ";
        /// ". For example, card 12345 holding 2 of 3 punches shows "12345 2/3". Exceptions are
        /// passed to LogExceptionNonVocal instead of propagating.
        /// </summary>
        private void RefreshPendingMonitor()
        {
            try
            {
                List<string> msgs = new List<string>();
                foreach (int cardNumber in pendingPunches.Keys)
                {
                    int totalPunches = -1;
                    foreach (PunchData p in pendingPunches[cardNumber].Values)
                    {
                        // Every stored punch passed the HasValue check in CheckForData, so reading
                        // Value from the first one does not throw.
                        totalPunches = p.TotalPunches.Value;
                        break;
                    }
                    msgs.Add(cardNumber + " " + pendingPunches[cardNumber].Count + "/" + totalPunches);
                }
                pendingMonitor.Text = string.Join("; ", msgs.ToArray());
            }
            catch (Exception e)
            {
                Application.LogExceptionNonVocal(e);
            }
        }
        protected abstract StationConfigCourse[] GetAllowedStationConfig();
        protected abstract void SaveDownload(DownloadData downloadData);
    }
}
