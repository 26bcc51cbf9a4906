/*
 * Reprograms a station through a master station, either directly or through a slave. The target
 * configuration comes from ConfigurationToProgram. The new config is written, the station clock is
 * set and the station is turned off, each step running inside the callback of the step before.
 * Every exit path calls ProgramFinished, which closes the ports or finishes the slave step.
 * ProgramSuccess is called only after the whole chain has completed.
 */
using System;
using System.Drawing;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
    public abstract class ProgramStationViewBase<T> : SerialPortReaderView<T>
        where T : WinApplication
    {
        private bool slave;

        public ProgramStationViewBase(T application, View parentView, bool slave)
            : base(application, parentView, false, false, false, slave ? SlaveDetails : null, "Stop programming?")
        {
            this.slave = slave;
        }

        protected override void DelayedBuild()
        {
            // The clock warning is created before the base controls, because the clock is later
            // set from the PC's time.
            Label warning = new Label(this);
            warning.SetFont(Label.FontType.Title, Color.Red);
            warning.Text = "Please check your PC has the correct time before proceeding!";

            base.DelayedBuild();
        }

        protected bool Slave
        {
            get { return slave; }
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            // Passes true only when not in slave mode.
            return HardwareIncorrect.MasterStationCheck(masterConfig, !slave);
        }

        protected override bool CheckTimeOnConnect
        {
            // The connect-time clock check applies only in slave mode, and only when the base view
            // also asks for it.
            get { return slave && base.CheckTimeOnConnect; }
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            if (!slave)
            {
                StartReprogram(masterConfig as StationConfigBase);
            }
        }

        protected override bool SlaveFunction(BS789Config slaveConfig)
        {
            // The base result is not used, and true is always returned.
            base.SlaveFunction(slaveConfig);

            StartReprogram(slaveConfig);

            return true;
        }

        private void StartReprogram(StationConfigBase existingConfig)
        {
            StationConfigBase newConfig = ConfigurationToProgram(existingConfig);

            // A null configuration ends the session without writing anything.
            if (newConfig == null)
            {
                ProgramFinished();
                return;
            }

            Reader.ProgramStation(newConfig, delegate(bool successProgram)
            {
                if (!successProgram)
                {
                    ProgramFinished();
                    return;
                }
                Reader.SetTime(TimeSpan.Zero, delegate(TimeSpan? difference)
                {
                    // A null difference is treated as a failure of the time-setting step, and no
                    // turn-off is attempted.
                    if (!difference.HasValue)
                    {
                        ProgramFinished();
                        return;
                    }
                    Reader.TurnOffStation(delegate(bool successTurnOff)
                    {
                        // The result of the turn-off is not checked, so the success message and
                        // ProgramSuccess follow either way.
                        Application.ShowMessage("Station programmed.");
                        ProgramFinished();
                        ProgramSuccess();
                    });
                });
            });

        }

        private void ProgramFinished()
        {
            if (!slave)
            {
                ClosePorts();
            }
            else
            {
                SlaveFunctionFinish();
            }
        }

        /// <summary>
        /// Subclasses can override this hook, which runs only after a full successful programming.
        /// </summary>
        virtual protected void ProgramSuccess()
        {
        }

        protected abstract StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig);

        private static readonly SlaveFunctionDetails SlaveDetails =
            new SlaveFunctionDetails("Program (Slave)", "Write.gif");
    }
}
