/*
 * Walks a connected master station through the event's list of controls in order, programming each
 * station it reads with that control's code and mode. Before programming, it checks the battery
 * voltage and battery date, and it appends one line per programmed station to a CSV log.
 * OpenViewShowData loads the station list and the default limits. PortOpened starts a fresh log
 * and selects the first station. ConfigurationToProgram and ProgramSuccess both use
 * currentStationPtr and newConfig, so the configuration checked for a station is the one written
 * to the log for it. Skip and ProgramSuccess advance to the next station, and the view closes
 * after the last one.
 */
namespace GaldaVio.SiTiming {

  using Base;
  using SiTimingBase;
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Text;
  using WinBase;

  public class ControlProgrammingView : ProgramStationViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView {

    /// <summary>
    /// Log column definitions, each registered with the base collection; a column's Number indexes
    /// the line arrays filled in ProgramSuccess, while NumberColumns and Titles shape the CSV made
    /// in PortOpened.
    /// </summary>
    class Columns : ColumnsBase {

      public Column PublishedCode { get; private set; }
      public Column SerialNo { get; private set; }
      public Column Voltage { get; private set; }
      public Column BatteryDate { get; private set; }
      public Column Firmware { get; private set; }
      public Column Configuration { get; private set; }
      public Column WorkingTime { get; private set; }

      public Columns()
        : base(false) {
        PublishedCode = new Column(columns);
        SerialNo = new Column(columns);
        Voltage = new Column(columns);
        BatteryDate = new Column(columns);
        Firmware = new Column(columns);
        Configuration = new Column(columns);
        WorkingTime = new Column(columns);
      }

    }

    /// <summary>
    /// Created in DelayedBuild and read by PortOpened and ProgramSuccess, so it must exist before a
    /// port opens.
    /// </summary>
    private Columns columns;

    private ControlMasterStationsForProgramming controlMasterStationsForProgramming;
    private CSV csv;
    /// <summary>
    /// Index into the station list; OpenViewShowData sets it to -1 so the first NextStation call
    /// lands on station 0.
    /// </summary>
    private int currentStationPtr;
    /// <summary>
    /// Configuration chosen for the current station, or null when its checks failed; ProgramSuccess
    /// reads its serial, voltage, date, firmware and working time for the log line.
    /// </summary>
    private BS789Config newConfig;

    private CsvControl logFile;
    private TextBoxDecimal batteryVoltageMin;
    private CheckBox batteryDateRules;
    private SpinBox workingTimeHours;
    private Button skip;
    private DataLabel currentStationLabel;

    public ControlProgrammingView(SiTiming application, View parentView) : base(application, parentView, true) {

    }

    protected override void DelayedBuild() {
      columns = new Columns();
      Label warning = new Label(this);
      warning.SetFont(Label.FontType.Title, Color.Red);
      warning.Text = "This only programs as conventional controls not beacons!";
      base.DelayedBuild();
    }

    /// <summary>
    /// Adds four always-enabled settings to the base connection controls: the log file, the minimum
    /// voltage, the battery date rule toggle and the working time.
    /// </summary>
    protected override SerialPortConnectionControl[] CreateExtraConnectControls() {
      List<SerialPortConnectionControl> spccs = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());
      logFile = new CsvControl(this, false, null);
      logFile.Label = "Log File";
      spccs.Add(new SerialPortConnectionControl(logFile, SerialPortConnectionControlEnabledType.AlwaysEnabled, null));
      batteryVoltageMin = new TextBoxDecimal(this);
      batteryVoltageMin.Label = "Battery Voltage Min";
      spccs.Add(new SerialPortConnectionControl(batteryVoltageMin, SerialPortConnectionControlEnabledType.AlwaysEnabled, null));
      batteryDateRules = new CheckBox(this);
      batteryDateRules.Text = "Battery Date enforce rules?";
      spccs.Add(new SerialPortConnectionControl(batteryDateRules, SerialPortConnectionControlEnabledType.AlwaysEnabled, null));
      workingTimeHours = new SpinBox(this);
      workingTimeHours.Text = "Working Time (hours)";
      workingTimeHours.SetRange(1, 1, 24, 1);
      spccs.Add(new SerialPortConnectionControl(workingTimeHours, SerialPortConnectionControlEnabledType.AlwaysEnabled, null));
      return spccs.ToArray();
    }

    /// <summary>
    /// Adds the Skip button to the slave button row, plus a title label showing which station is
    /// current.
    /// </summary>
    protected override IControl[] CreateSlaveControls() {
      List<IControl> controls = new List<IControl>(base.CreateSlaveControls());
      skip = new Button(this.SlaveButtonRow);
      skip.Text = "Skip";
      skip.ClickDelegate = Skip;
      controls.Add(skip);
      currentStationLabel = new DataLabel(this);
      currentStationLabel.SetFont(Label.FontType.Title);
      controls.Add(currentStationLabel);
      return controls.ToArray();
    }

    public override string GetName() {
      return "Control Programming";
    }

    public Base.LicenceDetails.Products LicenceProductRequired() {
      //don't know control programming so step up to hire
      return Base.LicenceDetails.Products.Hire;
    }

    /// <summary>
    /// Builds the station list from the cached event; an error from that build is shown, but the
    /// view still opens.
    /// </summary>
    protected override void OpenViewShowData() {
      base.OpenViewShowData();
      Event evt = DataTableCacheGet.Event;
      controlMasterStationsForProgramming = new ControlMasterStationsForProgramming(evt);
      if (!string.IsNullOrEmpty(controlMasterStationsForProgramming.Error)) {
        Application.ShowError(controlMasterStationsForProgramming.Error);
      }
      currentStationPtr = -1;
      // The default minimum is the change threshold the helper gives for a freshly built default
      // configuration.
      batteryVoltageMin.ValueAsDouble = Base.StationTypeHelper.ChangeBatteryVoltage(new Base.BS789Config());
      batteryDateRules.Value = true;
    }

    /// <summary>
    /// A new CSV is made each time a port opens, so the log file holds only this connection's
    /// lines; each call also moves currentStationPtr forward by one.
    /// </summary>
    protected override void PortOpened(ConfigBase masterConfig) {
      base.PortOpened(masterConfig);
      csv = new CSV(columns.NumberColumns);
      csv.Titles = columns.Titles;
      NextStation();
    }

    /// <summary>
    /// Moves to the next station and shows its title, e.g. pointer 1 of 3 stations gives "2/3 -
    /// label - mode label", coloured by the station's mode; going past the last station closes the
    /// ports and the view.
    /// </summary>
    private void NextStation() {
      currentStationPtr++;
      if (controlMasterStationsForProgramming.Stations.Length <= currentStationPtr) {
        ClosePorts();
        Application.CloseView();
        return;
      }
      StringBuilder title = new StringBuilder();
      title.Append(currentStationPtr + 1);
      title.Append("/");
      title.Append(controlMasterStationsForProgramming.Stations.Length);
      title.Append(" - ");
      title.Append(controlMasterStationsForProgramming.Stations[currentStationPtr].Label);
      title.Append(" - ");
      title.Append(controlMasterStationsForProgramming.Stations[currentStationPtr].ModeCodeLabel);
      currentStationLabel.SetText(title.ToString(), Base.StationModeConstants.GetStationModeColour(controlMasterStationsForProgramming.Stations[currentStationPtr].Mode));
    }

    /// <summary>
    /// Moves on without programming or logging the current station.
    /// </summary>
    private void Skip() {
      NextStation();
    }

    /// <summary>
    /// Both checks always run, so a station failing both shows both errors, e.g. 2.95 V against a
    /// 3.00 minimum shows "Voltage only 2.95v"; returning null means the station is not programmed.
    /// </summary>
    protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig) {
      bool success = true;
      if (existingConfig.BatteryVoltage < batteryVoltageMin.ValueAsDouble) {
        Application.ShowError("Voltage only " + existingConfig.BatteryVoltage.ToString("0.00") + "v");
        success = false;
      }
      if (batteryDateRules.Value) {
        // No value from the helper means there is no age rule for this station, so the date check
        // is skipped.
        int? years = Base.StationTypeHelper.ChangeBatteryYears(existingConfig);
        if (years.HasValue) {
          Constants.Date changeDate = existingConfig.BatteryDate;
          // Fails when the battery date plus the allowed years falls before the event date, e.g. a
          // battery six years old at the event with a four-year limit.
          if (changeDate.AddYears(years.Value) < DataTableCacheGet.Event.Date) {
            Application.ShowError("Battery date " + existingConfig.BatteryDate.ToShortString());
            success = false;
          }
        }
      }
      if (!success) {
        newConfig = null;
      } else {
        //program to the same otherwise the SI5 lib complains
        newConfig = existingConfig as BS789Config;
        newConfig.StationMode = new StationModeAndBeacon(controlMasterStationsForProgramming.Stations[currentStationPtr].Mode, false, false, BackChannelRadio.None);
        newConfig.ControlCode = controlMasterStationsForProgramming.Stations[currentStationPtr].Code;
        newConfig.AutoSend = false;
        newConfig.Is192Punches = false;
        // The spin box's whole hours become the station's working time.
        newConfig.WorkingTime = TimeSpan.FromHours(workingTimeHours.Value);
      }
      return newConfig;
    }

    /// <summary>
    /// Appends the station's line to the CSV built since the port opened and then saves the whole
    /// CSV to the log file.
    /// </summary>
    protected override void ProgramSuccess() {
      base.ProgramSuccess();
      string[] line = csv.CreateLineTemplate();
      line[columns.PublishedCode.Number] = controlMasterStationsForProgramming.Stations[currentStationPtr].PublishedCode;
      line[columns.SerialNo.Number] = newConfig.SerialNumber.ToString();
      line[columns.Voltage.Number] = newConfig.BatteryVoltage.ToString();
      line[columns.BatteryDate.Number] = newConfig.BatteryDate.ToShortString();
      line[columns.Firmware.Number] = newConfig.SoftwareVersion.ToString();
      line[columns.Configuration.Number] = newConfig.Legend(true);
      line[columns.WorkingTime.Number] = Base.TimeFunctions.TimeSpanToTime(newConfig.WorkingTime, "HH:MM:SS", false);
      csv.AddLine(line);
      // A failed save is only logged, so programming still moves on to the next station.
      try {
        logFile.Save(csv);
      } catch (Exception e) {
        Application.LogException(e);
      }
      NextStation();
    }

  }

}
