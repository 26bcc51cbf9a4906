/*
 * Serial-port view that writes a configuration to a station: the station on the port in master
 * mode, or, in slave mode, a station reached through the master. Once the port opens or the slave
 * function fires, the subclass supplies the configuration. The reader then programs it, sets the
 * time and turns the station off, each step started from the previous step's callback. A null
 * configuration or a failed step ends the run early through ProgramFinished, which ends the slave
 * function or closes the ports. ProgramSuccess runs only after the turn-off step has called back.
 */
using System;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase
{
  public abstract class ProgramStationViewBase<T1, T2, T3> : SerialPortReaderView<T1, T2, T3> where T1 : WinDataApplication<T2> where T2 : Database where T3 : View.DataTableCacheGetBase
  {
    /// <summary>
    /// Passed to the base only in slave mode.
    /// </summary>
    private static readonly SerialPortReaderViewBase<T1, T2, T3>.SlaveFunctionDetails SlaveDetails = new SerialPortReaderViewBase<T1, T2, T3>.SlaveFunctionDetails("Program (Slave)", "Write.gif");
    private bool slave;

    public ProgramStationViewBase(T1 application, View parentView, bool slave)
      : base(application, parentView, false, false, false, slave ? SlaveDetails : null, "Stop programming?")
    {
      this.slave = slave;
    }

    protected override void DelayedBuild()
    {
      Label rowDetails = new Label(this);
      rowDetails.SetFont(Label.FontType.Title, Color.Red);
      rowDetails.Text = "Please check your PC has the correct time before proceeding!";
      base.DelayedBuild();
    }

    protected bool Slave
    {
      get
      {
        return slave;
      }
    }

    protected override SerialPortReaderViewBase<T1, T2, T3>.HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      // The second argument is true only in master mode, where the station on the port is the one
      // being programmed.
      return SerialPortReaderViewBase<T1, T2, T3>.HardwareIncorrect.MasterStationCheck(masterConfig, !this.slave);
    }

    protected override bool CheckTimeOnConnect
    {
      get
      {
        // Time is checked on connect only in slave mode, and then only if the base also asks for
        // it.
        return (this.slave && base.CheckTimeOnConnect);
      }
    }

    /// <summary>
    /// Returns the configuration to write, given the station's current one; returning null ends the
    /// run without writing.
    /// </summary>
    protected abstract StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig);

    protected override void PortOpened(ConfigBase masterConfig)
    {
      // In slave mode opening the port does nothing; programming waits for SlaveFunction.
      if (!this.slave)
        this.StartReprogram(masterConfig as StationConfigBase);
    }

    protected override bool SlaveFunction(BS789Config slaveConfig)
    {
      // The base result is ignored and true returned, so the slave request counts as handled.
      base.SlaveFunction(slaveConfig);
      this.StartReprogram(slaveConfig);
      return true;
    }

    private void StartReprogram(StationConfigBase existingConfig)
    {
      StationConfigBase stationConfig = this.ConfigurationToProgram(existingConfig);
      if (stationConfig == null)
      {
        this.ProgramFinished();
      }
      else
      {
        this.Reader.ProgramStation(stationConfig, delegate (bool successProgram)
        {
          if (!successProgram)
          {
            this.ProgramFinished();
          }
          else
          {
            // A null difference means setting the time failed, which ends the run before turn-off.
            this.Reader.SetTime(TimeSpan.Zero, delegate (TimeSpan? difference)
            {
              if (!difference.HasValue)
              {
                this.ProgramFinished();
              }
              else
              {
                this.Reader.TurnOffStation(delegate (bool successTurnOff)
                {
                  // ProgramFinished releases the ports or slave function before the subclass hook
                  // runs.
                  this.Application.ShowMessage("Station programmed.");
                  this.ProgramFinished();
                  this.ProgramSuccess();
                });
              }
            });
          }
        });
      }
    }

    private void ProgramFinished()
    {
      if (this.slave)
        this.SlaveFunctionFinish();
      else
        this.ClosePorts();
    }

    /// <summary>
    /// Hook for subclasses; empty by default.
    /// </summary>
    protected virtual void ProgramSuccess() { }
  }
}
