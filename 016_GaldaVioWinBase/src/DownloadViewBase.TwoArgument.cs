namespace GaldaVio.WinBase
{
    using System.Collections.Generic;
    using System.Drawing;
    using GaldaVio.Base;
    using GaldaVio.Constants;
    using GaldaVio.Data;

    /// <summary>
    /// The view used to read punches from a card and to store it in the database.
    /// </summary>
    /// <typeparam name="T1">A type derived from <see cref="WinApplication"/>.</typeparam>
    /// <typeparam name="T2">A type derived from <see cref="View.DataTableCacheGetBase"/> for use with the <see cref="WinApplication"/>.</typeparam>
    public abstract class DownloadViewBase<T1, T2> : SerialPortReaderView<T1, T2>
        where T1 : WinApplication
        where T2 : View.DataTableCacheGetBase
    {
        private bool acknowledgeImmediate;
        private bool dontOfferDontReadVoltage;
        private CheckBox switchOffSiac;
        private CheckBox dontReadSiacVoltage;
        private DataLabel batteryLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadViewBase{T1, T2}" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="parentView">The parent view.</param>
        /// <param name="acknowledgeImmediate">True to immediately acknowledge card.</param>
        /// <param name="autoHide">True to automatically hide the window.</param>
        /// <param name="dontOfferDontReadVoltage">True to not offer a dont read voltage option.</param>
        public DownloadViewBase(T1 application, View parentView, bool acknowledgeImmediate, bool autoHide = false, bool dontOfferDontReadVoltage = false)
            : base(application, parentView, true, false, autoHide, null, "Stop downloading SI-Cards?")
        {
            this.acknowledgeImmediate = acknowledgeImmediate;
            this.dontOfferDontReadVoltage = dontOfferDontReadVoltage;
        }

        /// <summary>
        /// Gets a value indicating whether SIAC cards are allowed.
        /// </summary>
        protected abstract bool CardTypeSiacAllowed { get; }

        /// <summary>
        /// Creates any controls required to connect the reader which should be displayed before the connect sections.
        /// </summary>
        /// <returns>The controls needed for connection.</returns>
        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            List<SerialPortConnectionControl> v = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());

            this.switchOffSiac = new CheckBox(this);
            this.switchOffSiac.Text = "Ensure SIAC Switch Off?";
            // The checkbox is enabled only while SIAC cards are allowed and is locked on connect.
            v.Add(new SerialPortConnectionControl(this.switchOffSiac, SerialPortConnectionControlEnabledType.DisableOnConnect, () => this.CardTypeSiacAllowed));

            return v.ToArray();
        }

        /// <summary>
        /// Does part of the building of this view which should be delayed until after the view is displayed.
        /// If just using primitive controls then don't need to override this.
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            // The checkbox may not exist, so later uses check it for null.
            if (!this.dontOfferDontReadVoltage)
            {
                this.dontReadSiacVoltage = new CheckBox(this);
                this.dontReadSiacVoltage.ChangeDelegate = this.ChangeDontReadSiacVoltage;
                this.dontReadSiacVoltage.Text = "Don't read voltage on next SIAC download? (If you have a SIAC which repeatedly fails to download, then it might be the battery is in a state where reading the voltage causes the communication to be broken, this can be accompanied with 3 beeps.)";
            }

            this.batteryLevel = new DataLabel(this);
            this.batteryLevel.SetFont(Label.FontType.Big);
        }

        /// <summary>
        /// Changes the dont read siac voltage setting.
        /// </summary>
        private void ChangeDontReadSiacVoltage()
        {
            if (!this.dontReadSiacVoltage.Value)
            {
                this.batteryLevel.Clear();
            }
            else
            {
                this.batteryLevel.SetText("DO NOT read voltage on next download", Color.Red);
            }
        }

        /// <summary>
        /// Actually opens the view after singlechecking, checking exclusivity and opening its parent view, and putting it in the view list now it has been opened.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            if (this.dontReadSiacVoltage != null)
            {
                this.dontReadSiacVoltage.Visible = this.CardTypeSiacAllowed;
            }

            // The battery label is only shown for SIAC-capable setups.
            this.batteryLevel.Visible = this.CardTypeSiacAllowed;
        }

        /// <summary>
        /// Gets questions to ask whenever attempting to connect.
        /// </summary>
        protected override MultipleQuestion[] ConnectQuestions
        {
            get
            {
                List<MultipleQuestion> answer = new List<MultipleQuestion>(base.ConnectQuestions);

                // Switching off every SIAC is asked for confirmation before connecting.
                if (this.CardTypeSiacAllowed && this.switchOffSiac.Value)
                {
                    answer.Add(new MultipleQuestion("Are you sure you want to switch off all SIACs?", true));
                }

                return answer.ToArray();
            }
        }

        /// <summary>
        /// Checks whether the configuration connected to the computer on the master port is correct.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        /// <returns>An error if the master configuration is incorrect, can be unpicked in <see cref="SerialPortReaderViewBase{T1, T2}.HardwareIncorrect.UnpickRepair"/>, or null if it is correct.</returns>
        protected override SerialPortReaderViewBase<T1, T2>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            SerialPortReaderViewBase<T1, T2>.HardwareIncorrect answer = SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.MasterStationCheck(masterConfig, false);
            // The download check runs only after the master station check passes.
            if (answer == null)
            {
                answer = SerialPortReaderViewBase<T1, T2>.HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, this.GetAllowedStationConfig(), false);
            }

            return answer;
        }

        /// <summary>
        /// Called after the reader has opened the port. This method should start communicating through it if there is
        /// something it needs to say.
        /// </summary>
        /// <param name="masterConfig">The configuration on the master port, or null if there is none.</param>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            // The switch-off setting is read once here; the checkbox is disabled once connected,
            // so it cannot change mid-session.
            this.Reader.WaitForDownload(this.acknowledgeImmediate, this.switchOffSiac.Value, this.ShouldReadSiacVoltage);
        }

        /// <summary>
        /// Gets a value indicating whether siac voltage should be read.
        /// </summary>
        /// <returns>True if read.</returns>
        private bool ShouldReadSiacVoltage()
        {
            // The delegate is evaluated by the reader at download time; with no checkbox offered,
            // voltage is always read.
            return this.dontReadSiacVoltage == null || !this.dontReadSiacVoltage.Value;
        }

        /// <summary>
        /// Checks the reader for some kind of data and then processes it.
        /// </summary>
        protected override void CheckForData()
        {
            DownloadData downloadData = this.Reader.GetNextDownload();
            if (downloadData != null)
            {
                this.Application.ClearMessages();

                if (this.dontReadSiacVoltage != null)
                {
                    // The skip-voltage choice applies to one download only, so it is cleared once
                    // a card has been read.
                    this.dontReadSiacVoltage.Value = false;
                }

                // A null status means no battery information, so any earlier message is cleared
                // rather than left on the wrong card.
                CardBatteryLevel.BatteryStatus? batteryStatus = CardBatteryLevel.GetBatteryStatus(downloadData);
                if (batteryStatus == null)
                {
                    this.batteryLevel.Clear();
                }
                else
                {
                    this.batteryLevel.SetText(CardBatteryLevel.BatteryMessage(downloadData.CardNumber.ToString(), batteryStatus, this.BatteryMessageForParticipant), CardBatteryLevel.BatteryStatusColour(batteryStatus));
                }

                // The download is logged before the subclass saves it.
                this.Application.LogDownload(downloadData);
                this.SaveDownload(downloadData);
            }
        }

        /// <summary>
        /// Sets the value of the switch off siac checkbox.
        /// </summary>
        /// <param name="value">The value of the checkbox.</param>
        protected void SetSwitchOffSiac(bool value)
        {
            this.switchOffSiac.Value = value;
        }

        /// <summary>
        /// Saves the downloaded data.
        /// </summary>
        /// <param name="downloadData">The downloaded data.</param>
        protected abstract void SaveDownload(DownloadData downloadData);

        /// <summary>
        /// Gets the station configurations allowed for the download.
        /// </summary>
        protected virtual StationConfigCourse[] GetAllowedStationConfig()
        {
            return SerialPortReaderViewBase<T1, T2>.GetAllowedDownloadConfig(false);
        }

        /// <summary>
        /// Gets a value indicating whether to calculate a battery message for a particpant.
        /// </summary>
        protected virtual bool BatteryMessageForParticipant
        {
            get
            {
                return false;
            }
        }
    }
}
