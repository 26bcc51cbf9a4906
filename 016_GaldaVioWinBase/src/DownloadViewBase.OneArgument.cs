/*
 * Reads SI-Card downloads one after another from a master station and hands each one to
 * SaveDownload. On connection, PortOpened starts the reader using the acknowledgement flag, the
 * switch-off checkbox and a callback that says whether to read SIAC voltage. CheckForData then
 * takes each finished download, shows the card's battery status and saves the download. Two
 * checkboxes change what happens: one switches off SIACs and asks for confirmation on connect, and
 * one skips the voltage read for the next download only.
 */
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public abstract class DownloadViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        /// <summary>
        /// Created only in CreateExtraConnectControls, so it is null until the base view has asked
        /// for the extra connect controls.
        /// </summary>
        private CheckBox switchOffSiac;
        /// <summary>
        /// Null when dontOfferDontReadVoltage is set, so every use checks for null first.
        /// </summary>
        private CheckBox dontReadSiacVoltage;
        private DataLabel batteryLevel;
        private bool acknowledgeImmediate;
        private bool dontOfferDontReadVoltage;

        public DownloadViewBase(T application, View parentView, bool acknowledgeImmediate, bool autoHide = false, bool dontOfferDontReadVoltage = false)
            : base(application, parentView, true, false, autoHide, null, "Stop downloading SI-Cards?")
        {
            this.acknowledgeImmediate = acknowledgeImmediate;
            this.dontOfferDontReadVoltage = dontOfferDontReadVoltage;
        }

        protected override ConnectionControl[] CreateExtraConnectControls()
        {
            List<ConnectionControl> extras = new List<ConnectionControl>(base.CreateExtraConnectControls());
            switchOffSiac = new CheckBox(this);
            switchOffSiac.Text = "Ensure SIAC Switch Off?";
            // The control is disabled once a connection is made, and the delegate ties its
            // availability to CardTypeSiacAllowed.
            extras.Add(new ConnectionControl(switchOffSiac, ConnectionControlEnabledType.DisableOnConnect, delegate { return CardTypeSiacAllowed; }));
            return extras.ToArray();
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            if (!dontOfferDontReadVoltage)
            {
                dontReadSiacVoltage = new CheckBox(this);
                dontReadSiacVoltage.ChangeDelegate = ChangeDontReadSiacVoltage;
                dontReadSiacVoltage.Text = "Don't read voltage on next SIAC download? (If you have a SIAC which repeatedly fails to download, then it might be the battery is in a state where reading the voltage causes the communication to be broken, this can be accompanied with 3 beeps.)";
            }

            batteryLevel = new DataLabel(this);
            batteryLevel.SetFont(Label.FontType.Big);
        }

        private void ChangeDontReadSiacVoltage()
        {
            // While the box is ticked, the battery label shows a red warning in place of a battery
            // reading.
            if (!dontReadSiacVoltage.Value)
            {
                batteryLevel.Clear();
            }
            else
            {
                batteryLevel.SetText("DO NOT read voltage on next download", Color.Red);
            }
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            if (dontReadSiacVoltage != null)
            {
                dontReadSiacVoltage.Visible = CardTypeSiacAllowed;
            }
            // The voltage checkbox and the battery label are only relevant when SIAC cards are
            // allowed.
            batteryLevel.Visible = CardTypeSiacAllowed;
        }

        protected override MultipleQuestion[] ConnectQuestions
        {
            get
            {
                List<MultipleQuestion> baseQuestions = new List<MultipleQuestion>(base.ConnectQuestions);
                // Ticking the switch-off box adds a confirmation question to the base connect
                // questions, but only when SIAC cards are allowed.
                if (CardTypeSiacAllowed && switchOffSiac.Value)
                {
                    baseQuestions.Add(new MultipleQuestion("Are you sure you want to switch off all SIACs?", true, null, null));
                }
                return baseQuestions.ToArray();
            }
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            HardwareIncorrect hardwareException = HardwareIncorrect.MasterStationCheck(masterConfig, false);

            if (hardwareException == null)
            {
                // The download-config check runs only when the master station check has passed, so
                // at most one problem is reported.
                hardwareException = HardwareIncorrect.DownloadCheck(
                    masterConfig as BS789Config,
                    GetAllowedStationConfig(),
                    false);
            }

            return hardwareException;
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            // ShouldReadSiacVoltage is passed as a method, not a value, so the checkbox is read
            // whenever the reader calls it.
            Reader.WaitForDownload(acknowledgeImmediate, switchOffSiac.Value, ShouldReadSiacVoltage);
        }

        private bool ShouldReadSiacVoltage()
        {
            // Voltage is read unless the checkbox exists and is ticked.
            return dontReadSiacVoltage == null || !dontReadSiacVoltage.Value;
        }

        protected override void CheckForData()
        {
            DownloadData data = Reader.GetNextDownload();

            if (data != null)
            {
                Application.ClearMessages();

                if (dontReadSiacVoltage != null)
                {
                    // Clearing the box after each download makes the skip apply to one download
                    // only.
                    dontReadSiacVoltage.Value = false;
                }

                // A null status clears the label. This also replaces the red skip warning left
                // from before the download.
                CardBatteryLevel.BatteryStatus? cbl = CardBatteryLevel.GetBatteryStatus(data, null);
                if (cbl == null)
                {
                    batteryLevel.Clear();
                }
                else
                {
                    batteryLevel.SetText(
                        CardBatteryLevel.BatteryMessage(
                            data.CardNumber.ToString(),
                            cbl,
                            BatteryMessageForParticipant),
                        CardBatteryLevel.BatteryStatusColour(cbl));
                }
                Application.LogDownload(data);
                SaveDownload(data);
            }
        }

        /// <summary>
        /// Must not be called before CreateExtraConnectControls has created the checkbox.
        /// </summary>
        protected void SetSwitchOffSiac(bool value)
        {
            switchOffSiac.Value = value;
        }

        virtual protected StationConfigCourse[] GetAllowedStationConfig()
        {
            return GetAllowedDownloadConfig(false);
        }

        protected abstract bool CardTypeSiacAllowed { get; }
        protected abstract void SaveDownload(DownloadData downloadData);
        protected virtual bool BatteryMessageForParticipant { get { return false; } }
    }
}
