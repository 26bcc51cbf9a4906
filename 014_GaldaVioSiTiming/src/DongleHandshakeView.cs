using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>Check a dongle in handshake mode, logging its punches</summary>
    public class DongleHandshakeView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView, INoViewHelpView
    {
        private LogWindow log;

        /// <summary>Check a dongle in handshake mode</summary>
        public DongleHandshakeView(SiTiming application, View parentView)
            : base(application, parentView, false, false, false, null, null)
        {}

        /// <summary>Called to build the view, but after the constructor.</summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            log = new LogWindow(this, false);
            // Only the latest 50 messages stay on display.
            log.MaxMessagesToDisplay = 50;
        }

        /// <summary>Get the view's name</summary>
        public override string GetName()
        {
            return "Dongle Handshake";
        }

        /// <summary>Check that the master is correct.</summary>
        /// <returns>Null = ok, message = not correct</returns>
        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            // Any non-dongle master is rejected, with no replacement config offered.
            if (!(masterConfig is DongleConfig))
            {
                return new HardwareIncorrect("Not a dongle.", null);
            }
            // A dongle with AutoSend off is already in handshake mode, so it is accepted.
            if (!(masterConfig as DongleConfig).AutoSend)
            {
                return null;
            }
            // The proposed replacement keeps the current channel and only switches to handshake
            // mode with enhanced mode on.
            DongleConfig newConfig = new DongleConfig();
            newConfig.AutoSend = false;
            newConfig.EnhancedMode = true;
            newConfig.Channel = (masterConfig as DongleConfig).Channel;
            return new HardwareIncorrect("Dongle is not handshake", newConfig);
        }

        /// <summary>Called when the port is opened.</summary>
        protected override void PortOpened(ConfigBase masterConfig)
        {
            base.PortOpened(masterConfig);
            // Polling starts only after the base has handled the opened port. Each punch is logged
            // to the window created in DelayedBuild.
            Reader.PollDongleStart(delegate(PunchData punch)
            {
                log.LogMessage("Punch: " + punch.ToString());
            });
        }
    }
}
