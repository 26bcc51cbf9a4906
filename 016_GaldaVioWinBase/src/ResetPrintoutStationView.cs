/*
 * Reprograms a printout station with a fixed configuration through the base programming flow,
 * never in slave mode. A BS789 master must have station type BS7P, and a master that is not a
 * BS789Config passes once the master station check succeeds. ConfigurationToProgram ignores the
 * existing config and builds a new one each time.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public class ResetPrintoutStationView<T> : ProgramStationViewBase<T>, INoDatabaseConnectionRequiredView
        where T : WinApplication
    {
        public ResetPrintoutStationView(T application, View parentView)
            : base(application, parentView, false)
        {
        }

        public override string GetName()
        {
            return "Reset Printout Station";
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            HardwareIncorrect hardwareIncorrect = HardwareIncorrect.MasterStationCheck(masterConfig, false);
            if (hardwareIncorrect == null)
            {
                BS789Config bsConfig = masterConfig as BS789Config;
                if (bsConfig != null)
                {
                    if (bsConfig.StationType != StationType.BS7P)
                    {
                        hardwareIncorrect = new HardwareIncorrect("Station is not a printout station.", null);
                    }
                }
            }
            return hardwareIncorrect;
        }

        protected override bool SpeedChangeForce
        {
            get { return true; }
        }

        protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig)
        {
            // A new config is built on every call, so nothing from the existing station settings
            // is carried over.
            BS789Config config = new BS789Config();
            config.StationMode = new StationModeAndBeacon(StationMode.PRINT, false, false, BackChannelRadio.Normal);
            config.AutoSend = true;
            // After programming, the station is set to a working time of 10 minutes.
            config.WorkingTime = TimeSpan.FromMinutes(10);
            config.ControlCode = 1;

            return config;
        }
    }
}
