/*
 * Builds the station-programming controls (mode, code, beacon, timing mode, radio, protocol flags,
 * working time) and turns their values into a station configuration. The two builders test
 * opposite values of Slave. In master mode the controls are registered as connection controls with
 * DisableOnConnect. In slave mode they are returned as slave controls. PreConnect and PreSlave
 * decide whether mode and code are required, and ConfigurationToProgram chooses the config class
 * from the type of the existing config.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.WinBase;
using CheckBox = GaldaVio.WinBase.CheckBox;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
  public class ProgramView : ProgramStationViewBase<SiTiming>, INoDatabaseConnectionRequiredView, INoViewHelpView
  {
    private DropDownList<StationMode> stationMode;
    private TextBoxInteger code;
    private CheckBox beacon;
    private CheckBox timingMode;
    private DropDownList<BackChannelRadio> radio;
    private CheckBox legacyProtocol;
    private CheckBox autoSend;
    private CheckBox mode192;
    private SpinBox workingTimeHours;

    public ProgramView(SiTiming application, View parentView, bool slave)
      : base(application, parentView, slave)
    {
    }

    protected override ConnectionControl[] CreateExtraConnectControls()
    {
      List<ConnectionControl> ret = new List<ConnectionControl>(base.CreateExtraConnectControls());

      // CreateSlaveControls makes the same controls only when Slave is true, so these fields are
      // created by one builder or the other.
      if (!Slave)
      {
        CreateControls();

        ret.Add(new ConnectionControl(stationMode, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(code, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(beacon, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(timingMode, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(radio, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(legacyProtocol, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(autoSend, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(mode192, ConnectionControlEnabledType.DisableOnConnect));
        ret.Add(new ConnectionControl(workingTimeHours, ConnectionControlEnabledType.DisableOnConnect));
      }
      return ret.ToArray();
    }

    protected override IControl[] CreateSlaveControls()
    {
      List<IControl> ret = new List<IControl>(base.CreateSlaveControls());

      if (Slave)
      {
        CreateControls();

        ret.Add(stationMode);
        ret.Add(code);
        ret.Add(beacon);
        ret.Add(timingMode);
        ret.Add(radio);
        ret.Add(legacyProtocol);
        ret.Add(autoSend);
        ret.Add(mode192);
        ret.Add(workingTimeHours);
      }
      return ret.ToArray();
    }

    private void CreateControls()
    {
      stationMode = new DropDownList<StationMode>(this);
      stationMode.Label = "Mode";
      stationMode.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      stationMode.SetDataDirect(StationModeConstants.StandardOrder);

      code = new TextBoxInteger(this);
      code.Label = "Code";

      beacon = new CheckBox(this);
      beacon.Text = "Beacon";

      timingMode = new CheckBox(this);
      timingMode.Text = "Timing Mode";

      radio = new DropDownList<BackChannelRadio>(this);
      radio.BlankMode = DropDownListBlankMode.PickFirstOnClear;
      radio.Label = "Radio";
      // Enum.GetValues returns one entry per named member, so members that share a value would
      // appear twice; Distinct keeps each value once in the list.
      radio.SetDataDirect(((BackChannelRadio[])Enum.GetValues(typeof(BackChannelRadio))).Distinct().ToArray());

      legacyProtocol = new CheckBox(this);
      legacyProtocol.Text = "Legacy Protocol";

      autoSend = new CheckBox(this);
      autoSend.Text = "Auto-send";

      mode192 = new CheckBox(this);
      mode192.Text = "192 Mode";

      workingTimeHours = new SpinBox(this);
      workingTimeHours.Text = "Working Time (hours)";
      workingTimeHours.SetRange(4, 1, 24, 1);
    }

    public override string GetName()
    {
      return "Program Station " + (Slave ? "(Slave)" : "(Master)");
    }

    protected override void PreConnect()
    {
      base.PreConnect();
      // A master makes mode and code required only when it is not a slave; PreSlave below always
      // passes true.
      ConfigureControls(!Slave);
    }

    protected override void PreSlave()
    {
      base.PreSlave();
      ConfigureControls(true);
    }

    /// <summary>
    /// Only mode and code are made required; the other controls keep their default state.
    /// </summary>
    private void ConfigureControls(bool required)
    {
      stationMode.Required = required;
      code.Required = required;
    }

    /// <summary>
    /// A BS11Config gets only the shared fields, while a BS789Config also gets three flags, with
    /// the Legacy Protocol box inverted into ExtendedProtocol. Any other config type throws
    /// InvalidOperationException.
    /// </summary>
    protected override StationConfigBase ConfigurationToProgram(StationConfigBase existingConfig)
    {
      StationConfigBase config;

      // Create the new base class depending on type of station
      if (existingConfig is BS11Config)
        config = new BS11Config();
      else if (existingConfig is BS789Config)
      {
        BS789Config bs789Config = new BS789Config();
        bs789Config.ExtendedProtocol = !legacyProtocol.Value;
        bs789Config.AutoSend = autoSend.Value;
        bs789Config.Is192Punches = mode192.Value;

        config = bs789Config;
      }
      else
        throw new InvalidOperationException("Cannot program " + existingConfig.GetType().ToString());

      // Now add controls values
      config.StationMode = new StationModeAndBeacon(stationMode.Value, beacon.Value, timingMode.Value, radio.Value);
      // code.Value is a nullable int, and reading .Value when the box is empty throws
      // InvalidOperationException.
      config.ControlCode = code.Value.Value;
      // Converts the spin box's whole hours into a TimeSpan; for example, 4 becomes 04:00:00.
      config.WorkingTime = TimeSpan.FromHours(workingTimeHours.Value);

      return config;
    }
  }
}
