/*
 * Station view that receives batches of downloads from a master or slave connection. For each
 * batch it finds the event's control master for the station configuration and hands the batch to a
 * shared DownloadControl. That control is created in the constructor and then joined into each
 * base step: building, connection controls, opening and connecting. Non-interactive reading starts
 * before the base connect in master mode and before the base slave setup in slave mode.
 */
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using static GaldaVio.Data.Database;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// </summary>
    public class DownloadStationView : DownloadStationViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
        /// <summary>
        /// Created with ParticipantInteraction.NotPresent in the constructor and kept for the life
        /// of the view.
        /// </summary>
        private DownloadControl downloadControl;

        /// <summary>
        /// </summary>
        public DownloadStationView(SiTiming application, View parentView, bool slave) : base(application, parentView, slave)
        {
            downloadControl = new DownloadControl(this, ParticipantInteraction.NotPresent);
        }

        /// <summary>
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            downloadControl.CreateOtherControls(null);
        }

        /// <summary>
        /// </summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            // Base connection controls come first, then the download control's, in that order.
            var serialPortConnectionControls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());
            serialPortConnectionControls.AddRange(downloadControl.CreateControlsConnect());
            return serialPortConnectionControls.ToArray();
        }

        /// <summary>
        /// </summary>
        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            Event on = DataTableCacheGet.Event;
            // Hidden when the event has zero downloads or a control master status of None; either
            // one is enough.
            if (on.NumberDownloads == NumberDownloads.Zero || on.GetControlMasterRdoStatus() == ControlMasterRdoStatus.None)
            {
                canShow = false;
            }
            return canShow;
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            downloadControl.OpenViewShowData();
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            downloadControl.OpenViewFromChildShowData();
        }

        /// <summary>
        /// </summary>
        public override string GetName()
        {
            // For example, "Download Master/Print (Slave)" when Slave is true.
            return "Download Master/Print (" + (Slave ? "Slave" : "Master") + ")";
        }

        /// <summary>
        /// </summary>
        protected override void PreConnect()
        {
            // A master starts reading before the base connect; a slave starts in PreSlave instead.
            if (!Slave)
            {
                downloadControl.StartNonInteractiveRead();
            }
            base.PreConnect();
        }

        /// <summary>
        /// </summary>
        protected override void PreSlave()
        {
            downloadControl.StartNonInteractiveRead();
            base.PreSlave();
        }

        /// <summary>
        /// </summary>
        protected override void SaveDownloads(BS789Config stationConfig, PunchDateTime massStartTime, DownloadData[] downloads)
        {
            // Find the ControlMaster
            StationConfigCourse stationConfigCourse = stationConfig.ToStationConfigCourse();
            // The station configuration is turned into its course form to look up the matching
            // control master.
            ControlMaster controlMaster = DataTableCacheGet.Event.GetControlMasterForStation(stationConfigCourse);
            if (controlMaster == null)
            {
                // With no match, an error naming the station is shown and the whole batch is left
                // unprocessed.
                Application.ShowError("Cannot find Control Master for " + stationConfigCourse.ToString(true, false));
                return;
            }

            downloadControl.ProcessDownloads(massStartTime, downloads, controlMaster);
        }

    }

}
