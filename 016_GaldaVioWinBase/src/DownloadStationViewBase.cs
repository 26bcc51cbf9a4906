/*
 * Reads the backup memory of a station and passes its downloads to a subclass. The station is
 * either the master station itself or, in slave mode, a station reached through the master. The
 * station's config is checked against the allowed configs before the backup read starts. When the
 * read returns, the view either finishes the slave function or closes the ports.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.WinBase
{
  public abstract class DownloadStationViewBase<T1, T2, T3> :
    SerialPortReaderView<T1, T2, T3>
      where T1 : WinDataApplication<T2>
      where T2 : Database
      where T3 : View.DataTableCacheGetBase
  {
    static SlaveFunctionDetails SlaveDetails =
      new SlaveFunctionDetails("Read Station Memory", "Read.gif");

    bool slave;
    ConfigBase stationConfig;

    public DownloadStationViewBase(T1 application, View parentView, bool slave)
      : base(application, parentView, progressBar: true, slaveFunctionDetails: slave ? SlaveDetails : null)
    {
      this.slave = slave;
    }

    protected bool Slave => slave;

    protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      var hardwareIncorrect = HardwareIncorrect.MasterStationCheck(masterConfig, false);
      // In slave mode the master is not the station being read, so its course config is not
      // checked; SlaveFunction checks the slave's config instead.
      if (hardwareIncorrect == null && !slave)
      {
        string masterMessage = CheckStationConfigCourse(masterConfig as BS789Config, GetAllowedStationConfig());
        if (!String.IsNullOrEmpty(masterMessage))
          hardwareIncorrect = new HardwareIncorrect(masterMessage, null);
      }
      return hardwareIncorrect;
    }

    protected override void PortOpened(ConfigBase masterConfig)
    {
      if (!slave)
      {
        // Kept so that CheckForData can pass the config of the station that was read to
        // SaveDownloads.
        stationConfig = masterConfig;
        Reader.ReadDownloadDataBackup();
      }
    }

    protected override bool SlaveFunction(BS789Config slaveConfig)
    {
      // If the slave's config fails the check, the base result is returned unchanged; on success
      // the result is forced to true.
      var ok = base.SlaveFunction(slaveConfig);
      string slaveMessage = CheckStationConfigCourse(slaveConfig, GetAllowedStationConfig());
      if (!String.IsNullOrEmpty(slaveMessage))
        Application.ShowError(slaveMessage);
      else
      {
        stationConfig = slaveConfig;
        Reader.ReadDownloadDataBackup();
        ok = true;
      }
      return ok;
    }

    protected override void CheckForData()
    {
      // A null result means the backup read has not finished, so nothing happens on this poll.
      var downloads = Reader.GetBackupDownloadData();
      if (downloads != null)
      {
        if (downloads.Length == 0)
          Application.ShowMessage("Station memory empty.");
        else
          SaveDownloads(stationConfig as BS789Config, Reader.GetMassStartTime(), downloads);

        // Whether or not the memory was empty, the session ends here: the slave function finishes
        // or the ports close.
        if (slave)
          SlaveFunctionFinish();
        else
          ClosePorts();
      }
    }

    protected abstract void SaveDownloads(BS789Config stationConfig, PunchDateTime massStartTime, DownloadData[] downloads);
    
    protected virtual StationConfigCourse[] GetAllowedStationConfig()
    {
      return GetAllowedDownloadConfig(true);
    }
  }
}
