using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    /// <summary>Base for views downloading cards</summary>
    public abstract class DownloadCardViewBase : DownloadViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IEventInProgressView
    {
        private ControlMasterHardwareSelector downloadControlMaster;
        private DownloadControl downloadControl;

        /// <summary>Create any other controls</summary>
        protected abstract void CreateOtherDownloadCardControls();

        /// <summary>Base for views downloading cards</summary>
        public DownloadCardViewBase(SiTiming application, View parentView, bool autoHide, ParticipantInteraction participantInteraction)
            : base(application, parentView, true, autoHide, participantInteraction == ParticipantInteraction.SelfService)
        {
            // Created in the constructor so it exists before DelayedBuild and
            // CreateExtraConnectControls use it.
            downloadControl = new DownloadControl(this, participantInteraction);
        }

        /// <summary>Called to build the view, but after the constructor.</summary>
        protected override sealed void DelayedBuild()
        {
            base.DelayedBuild();
            // Subclass controls are created before the download controls. The self-service
            // subclass uses participantMessageControl here, which is created in
            // CreateExtraConnectControls.
            CreateOtherDownloadCardControls();
            // need controls created here, after the database select
            // so we don't have a database connection going twice
            downloadControl.CreateOtherControls(CreateResultLabel);
        }

        /// <summary>Create the extra connect controls</summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>();
            downloadControlMaster = new ControlMasterHardwareSelector(this);
            downloadControlMaster.Label = "Download Control Master";
            // Picking a different master resets the SIAC switch-off default to match it.
            downloadControlMaster.ChangeControlMaster = ChangeDownloadControlMaster;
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
            return able;
        }

        /// <summary>Open the view, showing data</summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            downloadControl.OpenViewShowData();
            downloadControlMaster.Configure(this, new StationMode[] { StationMode.Readout }, null, false, false);
            // Runs after Configure so that the default reflects the configured master.
            SetDefaultSwitchOffSiac();
        }

        /// <summary>Open the view from a child, showing the data</summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            downloadControl.OpenViewFromChildShowData();
        }

        /// <summary>Show the SIAC switch off button?</summary>
        /// <returns>True = show, false = hide</returns>
        protected override bool CardTypeSiacAllowed
        {
            get
            {
                return DataTableCacheGet.Event.CardTypesAllowed.HasFlag(CardType.SiAC);
            }
        }

        private void ChangeDownloadControlMaster()
        {
            SetDefaultSwitchOffSiac();
        }

        private void SetDefaultSwitchOffSiac()
        {
            // With no master selected, SIAC switch-off defaults to off. Otherwise it follows the
            // master's StopControl.
            SetSwitchOffSiac(downloadControlMaster.Value != null ? downloadControlMaster.Value.StopControl : false);
        }

        /// <summary>Questions to ask, before connecting to the hardware.</summary>
        protected override MultipleQuestion[] ConnectQuestions
        {
            get
            {
                List<MultipleQuestion> connectQuestions = new List<MultipleQuestion>(base.ConnectQuestions);
                // A master with published code "REG" only triggers a confirmation question and
                // does not block the connection.
                if (downloadControlMaster.Value != null && downloadControlMaster.Value.PublishedCode == "REG")
                {
                    connectQuestions.Add(new MultipleQuestion("Control Master looks like a Registration rather than Download one. Continue anyway?", true, null, null));
                }
                return connectQuestions.ToArray();
            }
        }

        /// <summary>Save the download.</summary>
        protected override void SaveDownload(DownloadData downloadData)
        {
            // Refresh the cache first so the download is processed against current event data.
            this.DataTableCacheRefresh();
            downloadControl.ProcessDownload(downloadData, downloadControlMaster.Value);
        }

        /// <summary>Clear the last printed message.</summary>
        protected void ClearLastDownloadMessage()
        {
            downloadControl.ClearLastDownloadMessage();
        }

        /// <summary>Get the allowed station config.</summary>
        /// <remarks>Inputs: none</remarks>
        protected override StationConfigCourse[] GetAllowedStationConfig()
        {
            // Requires a control master to have been selected, since Value is used without a null
            // check.
            return downloadControlMaster.Value.StationsFilterAllowed(new StationMode[] { StationMode.Readout });
        }

        /// <summary>Create a result label, if doesn't exist from user interaction</summary>
        protected virtual void CreateResultLabel(Label label)
        {}
    }
}
