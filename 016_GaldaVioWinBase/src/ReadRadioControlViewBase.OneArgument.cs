/*
 * Collects single punches sent on their own by a station, or received by radio, and passes each
 * one to SavePunch. Each punch is also written to a log window that keeps up to 50 messages. The
 * view name and a base constructor flag depend on isRadio, while the hardware check and reading do
 * not. Status punches are not requested.
 */
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public abstract class ReadRadioControlViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        private bool isRadio;
        private LogWindow logWindow;

        public ReadRadioControlViewBase(T application, View parentView, bool isRadio)
            : base(application, parentView, false, isRadio, false, null, "Stop collecting data?")
        {
            this.isRadio = isRadio;
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            logWindow = new LogWindow(this, false);
            logWindow.MaxMessagesToDisplay = 50;
        }

        public override string GetName()
        {
            // Only the displayed name depends on isRadio here.
            return isRadio ? "Read Radio Control" : "Read AutoSend/SRR Dongle";
        }

        protected override void CheckForData()
        {
            PunchData punch = Reader.GetNextPunch();
            if (punch != null)
            {
                // The punch is saved before it is logged, so the log shows only punches that were
                // saved.
                SavePunch(punch);
                LogMessage(punch);
            }
        }

        private void LogMessage(PunchData punch)
        {
            logWindow.LogMessage(PunchDataHelper.ToString(punch));
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            // Station configs are checked against the allowed course configurations. Other
            // hardware gets the general autosend check.
            StationConfigBase bsc = masterConfig as StationConfigBase;
            if (bsc != null)
            {
                return HardwareIncorrect.AutoSendCheck(bsc, GetAllowedStationConfig());
            }
            else
            {
                return HardwareIncorrect.AutoSendCheck(masterConfig);
            }
        }

        protected override bool TimeCheckAccurate
        {
            get { return true; }
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            Reader.WaitForAutosend(SiacStatusPunches.None);
        }

        protected abstract void SavePunch(PunchData punchData);
        protected abstract StationConfigCourse[] GetAllowedStationConfig();
    }
}
