/*
 * Serial-port view that reads a station's backup punch memory, either from the station on the port
 * or, in slave mode, from one reached through the master. It lets the user save the punches from a
 * chosen start onward. After the config checks pass, the reader is told to read the backup.
 * CheckForData does nothing until the reader has data; it then stores the punches, guesses where
 * the last day starts and closes the ports or ends the slave function. stationConfig, punches and
 * punchFrom drive RedrawPunches. While punches is not null, the user must save or discard before
 * reading again, and closing prompts first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;

namespace GaldaVio.WinBase
{
  public abstract class ReadBackupDataViewBase<T1, T2, T3> : SerialPortReaderView<T1, T2, T3> where T1 : WinDataApplication<T2> where T2 : Database where T3 : View.DataTableCacheGetBase
  {
    private static readonly SlaveFunctionDetails SlaveDetails = new SlaveFunctionDetails("Read Station Memory", "Read.gif");
    private bool slave;
    private ConfigBase stationConfig;
    /// <summary>
    /// Not null while punches are read but neither saved nor discarded; ExtraValidation and
    /// CloseViewQuestion depend on this.
    /// </summary>
    private PunchData[] punches;
    /// <summary>
    /// Punch from which saving starts; null means all punches are saved.
    /// </summary>
    private PunchData punchFrom;
    private Button save;
    private Button discard;
    private TextBoxText station;
    private Grid<PunchData> grid;

    public ReadBackupDataViewBase(T1 application, View parentView, bool slave) :
      base(application, parentView, true, false, false, slave ? SlaveDetails : null)
    {
      this.slave = slave;
    }

    protected override void DelayedBuild()
    {
      base.DelayedBuild();
      LayoutPanel options = new LayoutPanel(this);
      save = new Button(options);
      save.Text = "Save Punches";
      save.SetImage("Save.gif");
      save.ClickDelegate = Save;
      discard = new Button(options);
      discard.Text = "Discard Punches";
      discard.ClickDelegate = DiscardPunches;
      station = new TextBoxText(this);
      station.Label = "Station";
      station.Enabled = false;
      station.Required = false;
      grid = new Grid<PunchData>(this, 3);
      grid.DrillDownDelegate = SelectPunchFrom;
      grid.setColumnWidths(new int[] { 60, 150, 70 });
      grid.SetTitles(new string[] { "No.", "Date/Day/Time", "SI-Card" });
    }

    protected bool Slave
    {
      get
      {
        return slave;
      }
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      // Each opening of the view starts with no unsaved punches.
      DiscardPunches();
    }

    protected internal override string CloseViewQuestion
    {
      get
      {
        return punches == null
                  ? base.CloseViewQuestion
                  : "There are punches that have been read but not saved. Discard?";
      }
    }

    protected abstract void SavePunches(ConfigBase stationConfig, PunchData[] punchData);

    protected abstract StationConfigCourse[] GetAllowedStationConfig();

    private void SelectPunchFrom(PunchData punch)
    {
      this.punchFrom = punch;
      RedrawPunches();
    }

    protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
    {
      if (masterConfig is StationConfigBase)
      {
        // In slave mode only the master's type is checked here; the slave station's config is
        // checked in SlaveFunction.
        if (slave)
        {
          if (masterConfig is BS11Config)
            return new HardwareIncorrect("Cannot read slave with BS11.");
          return null;
        }
        string error = CheckStationConfigCourse(masterConfig as StationConfigBase, this.GetAllowedStationConfig());
        return string.IsNullOrEmpty(error)
          ? null
          : new HardwareIncorrect(error);
      }
      if (masterConfig is DongleConfig)
        return new HardwareIncorrect("Cannot read backup of SRR Dongle.");
      return new HardwareIncorrect("Unknown config class: " + masterConfig.GetType().ToString());
    }

    protected override bool ExtraValidation()
    {
      bool extra = base.ExtraValidation();
      if (punches != null)
      {
        // Blocks a new read while unsaved punches exist, showing the reason on the grid.
        grid.ValidationError = "You must save or discard these unsaved punches before reading again.";
        extra = false;
      }
      return extra;
    }

    private void DiscardPunches()
    {
      stationConfig = null;
      punches = null;
      RedrawPunches();
    }

    protected override void PortOpened(ConfigBase masterConfig)
    {
      if (!this.slave)
      {
        this.stationConfig = masterConfig;
        RedrawPunches();
        // Only starts the read; the results arrive through CheckForData.
        this.Reader.ReadPunchDataBackup();
      }
    }

    protected override void CheckForData()
    {
      PunchData[] data = this.Reader.GetBackupPunchData();
      if (data != null)
      {
        // An empty memory leaves punches null, so there is nothing to save or discard.
        if (data.Length == 0)
          Application.ShowMessage("Station memory empty.");
        else
        {
          punches = data;
          punchFrom = null;
          PunchDateTime previous = null;
          // A punch starts a new day when its full date differs from the previous timed punch's
          // date, or, without a full date, when its day differs or its time of day goes back; e.g.
          // 23:50 then 00:05 with the same day marks the 00:05 punch. The last such punch is kept,
          // and punches without a time are skipped.
          foreach (PunchData p in data)
          {
            if (p.PunchDateTime != null)
            {
              if (previous != null)
              {
                if (p.PunchDateTime.Date.HasValue)
                {
                  if (p.PunchDateTime.Date != previous.Date)
                    punchFrom = p;
                }
                else
                {
                  if (p.PunchDateTime.Day != previous.Day)
                    punchFrom = p;
                  else if (p.PunchDateTime.TimeOfDay < previous.TimeOfDay)
                    punchFrom = p;
                }
              }
              previous = p.PunchDateTime;
            }
          }
          RedrawPunches();
          if (punchFrom != null)
            Application.ShowMessage(
              "There appears to be data from more than one day in this station." +
              " The punch at the start of what appears to be the last day has been suggested" +
              " for you.");
        }
        // Ports or the slave function are released whether or not punches were found.
        if (this.slave)
          this.SlaveFunctionFinish();
        else
          this.ClosePorts();
      }
    }

    private void RedrawPunches()
    {
      station.Visible = stationConfig != null;
      grid.Visible = punches != null;
      save.Visible = punches != null;
      discard.Visible = punches != null;
      // The station text is set only for StationConfigBase configs.
      if (stationConfig != null && stationConfig is StationConfigBase)
        station.Value = (stationConfig as StationConfigBase).ToStationConfigCourse().ToString(true, true);
      List<Grid<PunchData>.GridRow> rows = new List<Grid<PunchData>.GridRow>();
      if (punches != null)
      {
        // found turns true at punchFrom, or at the first punch if punchFrom is null, and then
        // stays true, so rows before the suggested start are grey.
        bool found = false;
        foreach (PunchData p in punches)
        {
          if (IsFirst(p))
            found = true;
          // Cells left null show as blank, e.g. the time column for a punch with neither a time
          // nor an error code.
          string[] cells = new string[grid.getColumnCount()];
          if (p.MemorySlot.HasValue)
            cells[0] = p.MemorySlot.Value.ToString();
          if (p.PunchDateTime != null)
            cells[1] = p.PunchDateTime.ToString();
          else if (!string.IsNullOrEmpty(p.ErrorCode))
            cells[1] = "Err" + p.ErrorCode;
          cells[2] = p.CardNumber.ToString();
          rows.Add(ReadBackupDataHelper.CreateBackupDataRow(cells, found, p));
        }
        grid.SetData(rows.ToArray());
      }
    }

    private void Save()
    {
      List<PunchData> punchesToSave = new List<PunchData>();
      // Keeps punches from punchFrom onward, the same rule RedrawPunches colours by; e.g. with
      // five punches and punchFrom the third, the last three are saved.
      bool first = false;
      foreach (PunchData p in punches)
      {
        if (IsFirst(p))
          first = true;
        if (first)
          punchesToSave.Add(p);
      }
      SavePunches(stationConfig, punchesToSave.ToArray());
      // Clearing afterwards allows a new read and drops the close prompt.
      DiscardPunches();
    }

    private bool IsFirst(PunchData punch)
    {
      // Compares references, so only the exact PunchData instance chosen or suggested matches.
      return punchFrom == null || punchFrom == punch;
    }

    protected override bool SlaveFunction(BS789Config slaveConfig)
    {
      // On a config error the message is shown and the base result returned; otherwise reading
      // starts and the request counts as handled.
      bool slaveHandled = base.SlaveFunction(slaveConfig);
      string error = CheckStationConfigCourse(slaveConfig, this.GetAllowedStationConfig());
      if (!string.IsNullOrEmpty(error))
        this.Application.ShowError(error);
      else
      {
        this.stationConfig = slaveConfig;
        RedrawPunches();
        this.Reader.ReadPunchDataBackup();
        slaveHandled = true;
      }
      return slaveHandled;
    }
  }
}
