using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    /// <summary>Download cards through a radio dongle</summary>
    public class DongleDownloadCardView : DongleDownloadViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
        private ControlMasterHardwareSelector downloadControlMaster;
        private DownloadControl downloadControl;

        /// <summary>Download cards through a radio dongle</summary>
        public DongleDownloadCardView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            // Created in the constructor because CreateExtraConnectControls and DelayedBuild both
            // use it.
            downloadControl = new DownloadControl(this, ParticipantInteraction.Present);
        }

        /// <summary>Called to build the view, but after the constructor.</summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            // need controls created here, after the database select
            // so we don't have a database connection going twice
            downloadControl.CreateOtherControls(null);
        }

        /// <summary>Create the extra connect controls</summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>();
            // This is the only place downloadControlMaster is assigned, and OpenViewShowData,
            // SaveDownload and GetAllowedStationConfig dereference it, so this must run before any
            // of them.
            downloadControlMaster = new ControlMasterHardwareSelector(this);
            downloadControlMaster.Label = "Download Control Master";
            // Connect controls are listed in this order: the control master selector, then the
            // download controls, then the base controls.
            controls.Add(downloadControlMaster.ToConnectionControl());
            controls.AddRange(downloadControl.CreateControlsConnect());
            controls.AddRange(base.CreateExtraConnectControls());
            return controls.ToArray();
        }

        /// <summary>Check we can show the view, set TerminationMessage if not.</summary>
        /// <returns>True = we can show view</returns>
        protected override bool CanShowView()
        {
            bool able = base.CanShowView();
            Event eventDetails = DataTableCacheGet.Event;

            // The view is refused when the event takes no downloads or has no control master
            // read-out status.
            if (eventDetails.NumberDownloads == NumberDownloads.Zero || eventDetails.GetControlMasterRdoStatus() == ControlMasterRdoStatus.None)
            {
                able = false;
            }

            // Unlike DownloadCardViewBase, this view also requires the event to allow SIAC cards.
            if (!eventDetails.CardTypesAllowed.HasFlag(CardType.SiAC))
            {
                able = false;
            }
            return able;
        }

        /// <summary>Open the view, showing data</summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            downloadControl.OpenViewShowData();
            downloadControlMaster.Configure(this, new StationMode[] { StationMode.Readout }, null, false, false);
        }

        /// <summary>Open the view from a child, showing the data</summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            downloadControl.OpenViewFromChildShowData();
        }

        /// <summary>Save the download data</summary>
        protected override void SaveDownload(DownloadData downloadData)
        {
            // Refresh the cache first so the download is processed against current event data.
            this.DataTableCacheRefresh();
            downloadControl.ProcessDownload(downloadData, downloadControlMaster.Value);
        }

        /// <summary>Get the view's name</summary>
        public override string GetName()
        {
            return "Download with SRR Dongle";
        }

        /// <summary>Get the allowed station config.</summary>
        /// <remarks>Inputs: none</remarks>
        protected override StationConfigCourse[] GetAllowedStationConfig()
        {
            // Requires a control master to have been selected, since Value is used without a null
            // check.
            return downloadControlMaster.Value.StationsFilterAllowed(new StationMode[] { StationMode.Readout });
        }
    }
}
