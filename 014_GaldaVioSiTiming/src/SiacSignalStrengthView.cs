/*
 * Reads punches from a serial-port dongle and logs the signal strength of punches from one card
 * number. The base reader calls CheckMasterCorrect, then PortOpened, then CheckForData repeatedly.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class SiacSignalStrengthView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView
    {
        private LogWindow log;

        public SiacSignalStrengthView(SiTiming application, View parentView)
            : base(application, parentView, false, false, false, null, null)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.log = new LogWindow(this, true);
            this.log.MaxMessagesToDisplay = 50;
        }

        public override string GetName()
        {
            return "SIAC Signal Indicator";
        }

        /// <summary>
        /// A non-dongle is rejected with no suggested config. A dongle already in autosend is
        /// accepted. Any other dongle is rejected with a suggested config that has autosend and
        /// enhanced mode on, on the same channel.
        /// </summary>
        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            if (!(masterConfig is DongleConfig))
                return new HardwareIncorrect("Not a dongle.", null);

            if ((masterConfig as DongleConfig).AutoSend) return null;

            DongleConfig config = new DongleConfig();
            config.AutoSend = true;
            config.EnhancedMode = true;
            config.Channel = (masterConfig as DongleConfig).Channel;

            return new HardwareIncorrect("Dongle is not autosend", config);
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            base.PortOpened(masterConfig);

            // Puts the reader into waiting for signal-strength status punches sent automatically.
            this.Reader.WaitForAutosend(SiacStatusPunches.SignalStrength);
        }

        protected override void CheckForData()
        {
            base.CheckForData();

            // Takes at most one punch per call; a null result means no punch is waiting.
            PunchData punch = this.Reader.GetNextPunch();
            // Only punches with card number 8000000 are logged; any other punch is read and
            // dropped.
            if (punch != null && punch.CardNumber == 8000000)
			{
				log.LogMessage(punch.SignalStrength);
			}
        }
    }
}
