/*
 * Checks that the connected master station is a printout station and programs it with a fixed
 * printout configuration. CheckMasterCorrect runs the shared master station check first and tests
 * the station type only after that passes. ConfigurationToProgram then supplies the settings to
 * write, and SpeedChangeForce is set to true.
 */
using System;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Data;


namespace GaldaVio.SiTiming
{
    public class ResetPrintoutStationView : ProgramStationViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>, INoDatabaseConnectionRequiredView
    {
        /// <summary>
        /// Compared in CheckMasterCorrect against the station's StationType cast to int.
        /// </summary>
        private const int PrintoutStationTypeId = 45463;

        public ResetPrintoutStationView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {

        }

        public override string GetName()
        {
            return "Reset Printout Station";
        }
        
        /// <summary>
        /// Returns null when the master is acceptable. A failed base check is returned unchanged. A
        /// BS789Config whose type differs from PrintoutStationTypeId gets the "not a printout
        /// station" result, and a config of any other type passes with no type check.
        /// </summary>
        protected override SerialPortReaderViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            SerialPortReaderViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>.HardwareIncorrect hardwareIncorrect = SerialPortReaderViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>.HardwareIncorrect.MasterStationCheck(masterConfig, false);

            if (hardwareIncorrect == null)
            {
                BS789Config bs789 = masterConfig as BS789Config;
                if (bs789 != null)
                {
                    if ((int)bs789.StationType != PrintoutStationTypeId)
                    {
                        hardwareIncorrect = new SerialPortReaderViewBase<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetNoDatabase>.HardwareIncorrect("Station is not a printout station.");
                    }
                }
            }

            return hardwareIncorrect;
        }

        
        protected override bool SpeedChangeForce
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Ignores existingConfig and builds a new config each time, with printout mode, auto send
        /// on, a 10-minute working time and control code 1.
        /// </summary>
        protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig)
        {
            BS789Config mnem = new BS789Config();
            mnem.StationMode = new StationModeAndBeacon(StationMode.PrintoutStation);
            mnem.AutoSend = true;
            mnem.WorkingTime = TimeSpan.FromMinutes(10.0);
            mnem.ControlCode = 1;

            return mnem;
        }
    }
}
