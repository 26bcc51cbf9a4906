/*
 * Self-service card download view built on DownloadCardViewBase. A participant message control is
 * appended to the connect controls and collects the instruction labels and each result label. It
 * is started when the port opens and shown after each saved download. When it reports its message
 * removed, the last download message is cleared on the next data check.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    /// <summary>Download Card View</summary>
    public class DownloadCardViewSelfService : DownloadCardViewBase
    {
        private ParticipantMessageControl participantMessageControl;

        /// <summary>Download Card View</summary>
        public DownloadCardViewSelfService(SiTiming application, View parentView)
            : base(application, parentView, true, ParticipantInteraction.SelfService)
        {}

        /// <summary>Create any other control connect controls</summary>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            // Base controls come first, so the participant message control sits last.
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

            participantMessageControl = new ParticipantMessageControl(this);
            // Added with AlwaysDisabled, so it sits among the connect controls without ever being
            // enabled.
            controls.Add(new SerialPortConnectionControl(participantMessageControl, SerialPortConnectionControlEnabledType.AlwaysDisabled, null));
            return controls.ToArray();
        }

        /// <summary>Create any other control</summary>
        protected override void CreateOtherDownloadCardControls()
        {
            // This dereferences participantMessageControl, so CreateExtraConnectControls must have
            // run before this; the instruction is split across two labels, and each is handed to
            // the message control.
            Label label = new Label(this);
            label.SetFont(Label.FontType.Default, System.Drawing.Color.Black);
            label.Text = "Insert your SI-Card into the Download";
            participantMessageControl.AddFontControl(label);

            label = new Label(this);
            label.SetFont(Label.FontType.Default, System.Drawing.Color.Black);
            label.Text = "station and leave in until it beeps...";
            participantMessageControl.AddFontControl(label);
        }

        /// <summary>Create a result label, if doesn't exist from user interaction</summary>
        protected override void CreateResultLabel(Label label)
        {
            // Hook called while the base builds the download control; the result label is also
            // handed to the message control so it joins the participant display.
            base.CreateResultLabel(label);
            participantMessageControl.AddFontControl(label);
        }

        /// <summary>Get the view's name</summary>
        public override string GetName()
        {
            return "Download SI-Cards (Self-Service)";
        }

        /// <summary>Open the view, showing data</summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            participantMessageControl.OpenViewShowData();
        }

        /// <summary>Called when the port is opened.</summary>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            // The message control is started before the base port-open work runs.
            participantMessageControl.Start();
            base.PortOpened(masterConfig);
        }

        /// <summary>Save the download.</summary>
        protected override void SaveDownload(DownloadData downloadData)
        {
            base.SaveDownload(downloadData);
            participantMessageControl.MessageDisplay();
        }

        /// <summary>Called to check for data</summary>
        protected override void CheckForData()
        {
            // When the message control reports its message removed, the last download message is
            // cleared before the base looks for a new card.
            if (participantMessageControl.RemoveMessage())
            {
                ClearLastDownloadMessage();
            }

            base.CheckForData();
        }

        /// <summary>Is the battery message for the participant, rather than marshall/system?</summary>
        protected override bool BatteryMessageForParticipant
        {
            get
            {
                return true;
            }
        }
    }
}
