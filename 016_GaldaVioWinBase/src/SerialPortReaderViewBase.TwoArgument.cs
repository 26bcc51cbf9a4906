/*
 * Connects a Windows Forms view to one or more station devices over serial or HID ports and drives
 * every hardware exchange from the periodic PollForData loop. Connect opens port 0 first, and each
 * port that succeeds opens the next one; once the last port succeeds, PortOpened receives all the
 * configurations. Each SerialPortReaderControl sends a command through its HardwareReader and then
 * arms a single callback with WaitForHardware. PollForData reads the incoming bytes, hands each
 * complete message to the reader, schedules retries, and fires that callback when the reader
 * reports its task completed or when the poll budget runs out. Opening a port runs these steps in
 * order: detect the hardware, read its configuration, check it with the subclass and offer to
 * reprogram it, check the speed, then check the clock. HardwareIncorrect carries a check's error
 * message and an optional corrected configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IO = System.IO.Ports;
using Base = GaldaVio.Base;
using SLABHIDTOUART_DLL;
using System.IO;
using System.Diagnostics;
using GaldaVio.Base;

namespace GaldaVio.WinBase
{
  /// <summary>
  /// Subclasses must supply PortReaderTitle and CheckMasterCorrect, may override the virtual hooks
  /// near the end of the class, and reach the hardware of each port through GetReader once
  /// PortOpened has been called.
  /// </summary>
  public abstract class SerialPortReaderViewBase<T1, T2> : ViewPollForData<T1, T2> where T1 : WinApplication where T2 : View.DataTableCacheGetBase
  {
    /// <summary>
    /// Number of consecutive polls a pending WaitForHardware may go without the reader reporting
    /// completion before it fails. The same value is the progress bar maximum.
    /// </summary>
    private const int WaitForHardwareCount = 100;
    /// <summary>
    /// SetTimeAttempt sends the time at most this many times; the next call reports failure instead
    /// of sending.
    /// </summary>
    private const int MaxTimeSetAttempts = 5;

    /// <summary>
    /// Size of each chunk read in PollForData. A read that returns fewer bytes than this ends the
    /// drain loop, and the HID reader passes it as the requested length.
    /// </summary>
    private const uint BufferSize = 64;

    /// <summary>
    /// After a time set, the station's difference minus the requested offset must be within this
    /// tolerance or SetTimeAttempt sends the time again. For example, 0.08 s is accepted and 0.15 s
    /// triggers another attempt.
    /// </summary>
    private static readonly TimeSpan MaxTimeDiffSetTime = TimeSpan.FromSeconds(0.1);

    /// <summary>
    /// One SerialPortReaderControl is built per connection, and ports are opened strictly in index
    /// order.
    /// </summary>
    private int numberConnections;
    private bool progressBar;
    private bool isRadio;
    private bool autoHide;
    private SlaveFunctionDetails slaveFunctionDetails;
    /// <summary>
    /// When non-empty, it replaces the base close question while any port is still open.
    /// </summary>
    private string closeViewPortOpenQuestion;

    /// <summary>
    /// A red warning label in radio mode and a sync button otherwise. It is hidden and disabled
    /// together with the other connect controls.
    /// </summary>
    private Control timeSyncControl;

    private SerialPortReaderControl[] serialPortReaderControls;
    private SerialPortConnectionControl[] extraConnectControls;
    private Button connect;

    protected LayoutPanel SlaveButtonRow { get { return slaveButtonRow; } }

    private Button hide;
    private DataLabel connectionLegend;

    private ProgressBar progress;

    private LayoutPanel slaveButtonRow;
    private Button slaveButton;
    private IControl[] slaveControls;

    /// <summary>
    /// True while a slave function is in progress. PollForData reads it to choose the slave retry
    /// limit and back-off, and to decide whether a failure must end the slave function.
    /// </summary>
    private volatile bool onSlaveFunction = false;

    /// <summary>
    /// Configuration read from each port, stored by port index in PortOpenSuccess. All entries are
    /// cleared by InitaliseReadyForConnect.
    /// </summary>
    private ConfigBase[] masterConfigs;

    /// <summary>
    /// Progress bar and slave functions are rejected unless there is exactly one connection, so 0
    /// or 2 connections with progressBar true both throw. Radio mode and slave functions cannot be
    /// combined.
    /// </summary>
    public SerialPortReaderViewBase(T1 application, View parentView, int numberConnections, bool progressBar = false, bool isRadio = false, bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null) : base(application, parentView, false)
    {
      if (numberConnections != 1 && progressBar) throw new ArgumentException("Cannot have progress bar when there is more than one connection!");
      if (numberConnections != 1 && slaveFunctionDetails != null) throw new ArgumentException("Cannot have slave functions when there is more than one connection!");
      if (isRadio && slaveFunctionDetails != null) throw new ArgumentException("Cannot be both radio and slave.");

      this.numberConnections = numberConnections;
      this.progressBar = progressBar;
      this.isRadio = isRadio;
      this.autoHide = autoHide;
      this.slaveFunctionDetails = slaveFunctionDetails;
      this.closeViewPortOpenQuestion = closeViewPortOpenQuestion;
    }

    /// <summary>
    /// Builds every control. It must run before OpenViewShowData, which iterates
    /// serialPortReaderControls and calls InitaliseReadyForConnect.
    /// </summary>
    protected override void DelayedBuild()
    {
      if (isRadio)
      {
        Label label = new Label(this);
        label.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
        label.Text = "While reading a radio control the connected master station's time cannot be verified. You should do this manually.";
        timeSyncControl = label;
      }
      else
      {
        Button timeSyncButton = new Button(this);
        timeSyncButton.Text = "Sync Computer Time";
        timeSyncButton.ExtraLabel = "Requires internet connection";
        timeSyncControl = timeSyncButton;

        timeSyncButton.ClickDelegate = delegate ()
        {
          // The work runs as a background process. It writes a temporary batch file that starts
          // the Windows time service and forces a resync, runs it through the shell with the
          // "runas" verb so Windows asks for elevation, and waits for it to exit. Exceptions are
          // passed to LogException.
          Application.BackgroundProcess("Waiting for synchronisation to complete (see other window)", delegate ()
          {
            // The batch path comes from a fresh temporary file name with its extension changed to
            // .bat, so the shell executes it as a script.
            string batPath = Path.ChangeExtension(Path.GetTempFileName(), "bat");
            using (StreamWriter sw = new StreamWriter(batPath))
            {
              sw.WriteLine("net start w32time");
              sw.WriteLine("w32tm /resync /force");
              // The pause keeps the console open for the user to read the result, and WaitForExit
              // blocks until that window is closed.
              sw.WriteLine("pause");
            }

            Process process = new Process();
            process.StartInfo.FileName = batPath;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.Verb = "runas";
            process.Start();
            process.WaitForExit();

          }, null, Application.LogException);
        };
      }

      // Each reader control receives its own index, which it uses for its title, its ini settings
      // and the chained call to PortOpenSuccess.
      serialPortReaderControls = new SerialPortReaderControl[numberConnections];
      masterConfigs = new ConfigBase[numberConnections];
      for (int i = 0; i < numberConnections; i++) serialPortReaderControls[i] = new SerialPortReaderControl(this, i);
      // These are the view-level extra controls. Per-port extras are created inside each
      // SerialPortReaderControl.
      extraConnectControls = CreateExtraConnectControls();

      LayoutPanel bottomRow = new LayoutPanel(this, true);
      connect = new Button(bottomRow);
      connect.Text = "Connect";
      connect.SetImage("Start.gif");
      connect.ClickDelegate = Connect;

      // With autoHide there is no Hide button and no legend. Controls hide automatically in
      // ConfigureForAllPortsOpened and reappear when InitaliseReadyForConnect runs.
      if (!autoHide)
      {
        hide = new Button(bottomRow);
        hide.ClickDelegate = ToggleHide;
        connectionLegend = new DataLabel(bottomRow);
        connectionLegend.SetFont(Label.FontType.Title);
      }

      if (progressBar)
      {
        progress = new ProgressBar(this);
        // The progress value is copied from reader.PercentageComplete on every poll.
        progress.Maximum = WaitForHardwareCount;
      }

      if (slaveFunctionDetails != null)
      {
        slaveButtonRow = new LayoutPanel(this, true);
        slaveButton = new Button(slaveButtonRow);
        slaveButton.Text = slaveFunctionDetails.Label;
        slaveButton.SetImage(slaveFunctionDetails.Image);
        slaveButton.ClickDelegate = SlaveFunctionStart;
      }

      // Slave controls are created in every case, but they are only enabled or disabled when a
      // slave button exists.
      slaveControls = CreateSlaveControls();
    }

    /// <summary>
    /// Fills each port's title and COM port list, then puts every control in the not-connected
    /// state.
    /// </summary>
    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();
      foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.OpenControl();
      InitaliseReadyForConnect();
    }

    /// <summary>
    /// Returns the port-open question when it is set and at least one reader control still holds a
    /// port. Otherwise it falls back to the base question.
    /// </summary>
    protected internal override string CloseViewQuestion
    {
      get
      {
        if (!string.IsNullOrEmpty(closeViewPortOpenQuestion))
        {
          foreach (var serialPortReaderControl in serialPortReaderControls)
          {
            if (serialPortReaderControl.PortIsOpen()) return closeViewPortOpenQuestion;
          }
        }
        return base.CloseViewQuestion;
      }
    }

    /// <summary>
    /// PreConnect runs before ValidateView so a subclass can prepare values first. After the
    /// connect questions are answered, all connect controls are disabled and only port 0 is opened;
    /// the later ports are opened one by one from PortOpenSuccess.
    /// </summary>
    private void Connect()
    {
      PreConnect();

      if (ValidateView())
      {
        Application.MultipleQuestions(ConnectQuestions, delegate ()
        {
          EnableConnectControls(EnableControlsStatus.Connecting);
          serialPortReaderControls[0].OpenPort();
        });
      }
    }

    /// <summary>
    /// Chains the port openings. With 3 connections, success on port 0 opens port 1, success on
    /// port 1 opens port 2, and success on port 2 switches to the connected state and calls
    /// PortOpened with all three configurations.
    /// </summary>
    private void PortOpenSuccess(int portReaderControlPtr, ConfigBase masterConfig)
    {
      masterConfigs[portReaderControlPtr] = masterConfig;
      if (portReaderControlPtr < serialPortReaderControls.Length - 1)
      {
        serialPortReaderControls[portReaderControlPtr + 1].OpenPort();
        return;
      }

      ConfigureForAllPortsOpened();
      PortOpened(masterConfigs);
    }

    /// <summary>
    /// Moves to the Connected state, so only the Hide and slave controls stay enabled, and
    /// collapses the connect controls when autoHide is set.
    /// </summary>
    private void ConfigureForAllPortsOpened()
    {
      EnableConnectControls(EnableControlsStatus.Connected);
      if (autoHide) HideControls(true);
    }

    /// <summary>
    /// Runs after every ClosePort unless the application is exiting. Closing any one port therefore
    /// resets all reader controls, clears every stored configuration and clears the slave flag.
    /// </summary>
    private void InitaliseReadyForConnect()
    {
      EnableConnectControls(EnableControlsStatus.NotConnected);
      HideControls(false);
      onSlaveFunction = false;

      for (int i = 0; i < numberConnections; i++)
      {
        serialPortReaderControls[i].InitaliseReadyForConnect();
        masterConfigs[i] = null;
      }
    }

    /// <summary>
    /// connect.Visible stands for the current state: if the connect controls are showing, they are
    /// hidden, and the other way round.
    /// </summary>
    private void ToggleHide()
    {
      HideControls(connect.Visible);
    }

    /// <summary>
    /// Every port is closed after the base close. Exceptions from closing are ignored so the view
    /// still finishes closing.
    /// </summary>
    protected override void CloseView()
    {
      base.CloseView();
      try
      {
        foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.ClosePort();
      }
      catch (Exception) { }
    }

    /// <summary>
    /// The reader controls process their input first, so CheckForData sees whatever data arrived on
    /// this tick.
    /// </summary>
    protected override void PollForData()
    {
      foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.PollForData();
      CheckForData();
    }

    /// <summary>
    /// hide = true collapses the connect controls and shows a legend of the open port names, for
    /// example "CONNECTED: COM3, COM4"; ports with no name are skipped. hide = false clears and
    /// hides the legend. Connect controls are restored to visible.
    /// </summary>
    private void HideControls(bool hide)
    {
      RedrawSmoothly(delegate ()
      {
        if (connectionLegend != null)
        {
          if (!hide)
          {
            connectionLegend.Clear();
          }
          else
          {
            List<string> connectedPorts = new List<string>();
            foreach (var serialPortReaderControl in serialPortReaderControls)
            {
              string connectedPort = serialPortReaderControl.ConnectedPort;
              if (!string.IsNullOrEmpty(connectedPort)) connectedPorts.Add(connectedPort);
            }

            connectionLegend.Text = "CONNECTED: " + string.Join(", ", connectedPorts.ToArray());
          }
          connectionLegend.Visible = hide;
        }

        if (this.hide != null)
        {
          this.hide.Text = hide ? "Show" : "Hide";
          this.hide.SetImage(hide ? "ToggleDown.gif" : "ToggleUp.gif");
        }

        timeSyncControl.Visible = !hide;
        foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.Visible = !hide;
        // Extra controls are shown again only if their own ShouldBeVisible says so, not
        // unconditionally.
        foreach (var control in extraConnectControls)
        {
          if (hide)
          {
            control.Control.Visible = false;
          }
          else
          {
            control.Control.Visible = control.ShouldBeVisible;
          }
        }
        connect.Visible = !hide;
      });
    }

    /// <summary>
    /// Connection phases that decide which controls are enabled: before connecting, while ports are
    /// opening and checking, and after every port has succeeded.
    /// </summary>
    private enum EnableControlsStatus
    {
      NotConnected,
      Connecting,
      Connected
    }

    /// <summary>
    /// NotConnected enables time sync and Connect and disables Hide. Connecting disables
    /// everything. Connected enables only Hide, the extras allowed by their type, and the slave
    /// controls.
    /// </summary>
    private void EnableConnectControls(EnableControlsStatus status)
    {
      timeSyncControl.Enabled = (status == EnableControlsStatus.NotConnected);
      if (hide != null) hide.Enabled = (status == EnableControlsStatus.Connected);
      foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.EnableConnectControls(status);
      foreach (var extra in extraConnectControls) ConnectionControlEnable(extra, status);
      connect.Enabled = (status == EnableControlsStatus.NotConnected);
      if (slaveButton != null) EnableSlaveControls(status == EnableControlsStatus.Connected);
    }

    /// <summary>
    /// AlwaysEnabled controls are still disabled while connecting. DisableOnConnect controls are
    /// enabled only before connecting, and EnabledOnConnect controls only once connected. Any other
    /// type is disabled.
    /// </summary>
    private static void ConnectionControlEnable(SerialPortConnectionControl control, EnableControlsStatus status)
    {
      bool enabled;
      switch (control.EnabledType)
      {
        case SerialPortConnectionControlEnabledType.AlwaysDisabled:
          enabled = false;
          break;
        case SerialPortConnectionControlEnabledType.AlwaysEnabled:
          enabled = (status != EnableControlsStatus.Connecting);
          break;
        case SerialPortConnectionControlEnabledType.DisableOnConnect:
          enabled = (status == EnableControlsStatus.NotConnected);
          break;
        case SerialPortConnectionControlEnabledType.EnabledOnConnect:
          enabled = (status == EnableControlsStatus.Connected);
          break;
        default:
          enabled = false;
          break;
      }
      control.Control.Enabled = enabled;
    }

    private void EnableSlaveControls(bool enabled)
    {
      slaveButton.Enabled = enabled;
      foreach (var control in slaveControls) control.Enabled = enabled;
    }

    /// <summary>
    /// The flag is cleared before PreSlave and validation, so a failed validation leaves it false.
    /// It is set before the configuration read so that PollForData already uses the slave retry
    /// policy for that read.
    /// </summary>
    private void SlaveFunctionStart()
    {
      onSlaveFunction = false;

      PreSlave();

      if (ValidateView())
      {
        EnableSlaveControls(false);
        onSlaveFunction = true;
        serialPortReaderControls[0].SlaveFunctionStart();
      }
    }
    /// <summary>
    /// Called when a slave function ends, whether it succeeded, failed or hit an error. It
    /// re-enables the slave controls and restores the button label that "Retrying..." may have
    /// replaced.
    /// </summary>
    protected void SlaveFunctionFinish()
    {
      onSlaveFunction = false;
      serialPortReaderControls[0].SlaveFunctionFinish();

      EnableSlaveControls(true);
      slaveButton.Text = slaveFunctionDetails.Label;
    }

    /// <summary>
    /// Hardware operations exposed to subclasses through GetReader. Methods that take a callback
    /// complete through WaitForHardware during PollForData. The others only put the reader into a
    /// waiting mode or return data the reader already holds, for the subclass to collect in
    /// CheckForData.
    /// </summary>
    protected interface ISerialPortReaderControl
    {
      string ConnectedPort { get; }
      void ProgramStation(ConfigBase newConfig, TaskFinished finished);
      void ClearBackup(TaskFinished finished);
      void GetTime(TimeTaskFinished finished);
      void SetTime(TimeSpan offset, TimeTaskFinished finished);
      void TurnOffStation(TaskFinished finished);
      void PollDongleStart(PollDongleReceivedPunch received);
      void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.Ignore);
      PunchData GetNextPunch();
      void ReadPunchDataBackup();
      PunchData[] GetBackupPunchData();
      void WaitForDownload(bool acknowledgeImmediate, bool switchOffSiac, HardwareReader.ShouldReadSiacVoltageDelegate shouldReadSiacVoltage);
      void WaitForCardNumber(bool acknowledgeImmediate = true, CardBatteryLevel.BatteryStatus? minBatteryStatus = null, bool clearCard = false, bool switchOnSiac = false, bool checkClear = false);
      DownloadData GetNextDownload();
      void ReadDownloadDataBackup();
      PunchDateTime GetMassStartTime();
      DownloadData[] GetBackupDownloadData();
      StationTime GetLastTime();
      void RequestAcknowledge();
    }

    /// <summary>
    /// Each ClosePort also resets the whole view to not-connected unless the application is
    /// exiting.
    /// </summary>
    protected void ClosePorts()
    {
      foreach (var serialPortReaderControl in serialPortReaderControls) serialPortReaderControl.ClosePort();
    }

    /// <summary>
    /// Only port 0 is checked. Ports open in order and any failure closes them all, so port 0 is
    /// open whenever any port is.
    /// </summary>
    protected bool PortsOpen()
    {
      return serialPortReaderControls[0].PortIsOpen();
    }

    /// <summary>
    /// portReaderControlPtr must be between 0 and numberConnections - 1; the array index throws
    /// otherwise.
    /// </summary>
    protected ISerialPortReaderControl GetReader(int portReaderControlPtr)
    {
      return serialPortReaderControls[portReaderControlPtr];
    }

    protected delegate void PollDongleReceivedPunch(PunchData punch);

    protected delegate void TaskFinished(bool success);
    /// <summary>
    /// Receives null when the time could not be read or set, and otherwise the station's time
    /// difference.
    /// </summary>
    protected delegate void TimeTaskFinished(TimeSpan? difference);

    /// <summary>
    /// A null result from any check means the hardware is acceptable. A non-null result carries the
    /// message to show and, optionally, a configuration that CheckStationConfig offers to program.
    /// </summary>
    protected class HardwareIncorrect
    {
      private string errorMessage;
      private ConfigBase plugAndPlayToCorrect;

      /// <summary>
      /// A BS789 station always passes, and a BS11 passes only when allowBS11 is true. Any other
      /// configuration class is refused.
      /// </summary>
      public static HardwareIncorrect MasterStationCheck(ConfigBase masterConfig, bool allowBS11 = false)
      {
        if (masterConfig is BS789Config)
        {
          return null;
        }
        else if (masterConfig is BS11Config)
        {
          if (allowBS11)
          {
            return null;
          }
          else
          {
            return new HardwareIncorrect("You cannot use a BS11 for this task.");
          }
        }
        else return new HardwareIncorrect("Not a station - maybe an SRR dongle?");
      }

      /// <summary>
      /// BS789 stations must have AutoSend on. A BS11 passes only if its type is BS11 and its
      /// software version is below 700, so version 650 passes and 700 fails. A dongle without
      /// AutoSend gets a replacement configuration with AutoSend and EnhancedMode on and the same
      /// channel, so the user can be offered a reprogram.
      /// </summary>
      public static HardwareIncorrect AutoSendCheck(ConfigBase masterConfig)
      {
        if (masterConfig is BS789Config)
        {
          if ((masterConfig as BS789Config).AutoSend)
          {
            return null;
          }
          else return new HardwareIncorrect("Not in Auto send!");
        }
        else if (masterConfig is BS11Config)
        {
          if (masterConfig.StationType != StationType.BS11 || masterConfig.SoftwareVersion >= 700)
          {
            return new HardwareIncorrect("This station is not capable of Auto send.");
          }
          else return null;
        }
        else if (masterConfig is DongleConfig)
        {
          if ((masterConfig as DongleConfig).AutoSend)
          {
            return null;
          }
          else
          {
            DongleConfig newConfig = null;

            newConfig = new DongleConfig();
            newConfig.AutoSend = true;
            newConfig.EnhancedMode = true;
            newConfig.Channel = (masterConfig as DongleConfig).Channel;
            return new HardwareIncorrect("Not in Auto send!", newConfig);
          }
        }
        else return new HardwareIncorrect("Unknown/unexpected station class: " + masterConfig.GetType().ToString());
      }

      /// <summary>
      /// A BS11 that cannot auto send is refused at once, with no replacement configuration.
      /// Otherwise every problem found is collected, and all of them are joined into one message
      /// whose replacement configuration, where one can be built, has AutoSend on.
      /// </summary>
      public static HardwareIncorrect AutoSendCheck(StationConfigBase masterConfig, StationConfigCourse[] allowedStationConfig)
      {
        if (masterConfig is BS11Config)
        {
          if (masterConfig.StationType != StationType.BS11 || masterConfig.SoftwareVersion >= 700)
          {
            return new HardwareIncorrect("This station is not capable of Auto send.");
          }
        }

        List<string> errors = new List<string>();

        string check = CheckStationConfigCourse(masterConfig, allowedStationConfig);
        if (!string.IsNullOrEmpty(check)) errors.Add(check);
        if (masterConfig is BS789Config && !(masterConfig as BS789Config).AutoSend) errors.Add("Not in Auto send!");

        if (errors.Count == 0) return null;
        return CreatePlugAndPlay(masterConfig, errors.ToArray(), allowedStationConfig, true);
      }

      /// <summary>
      /// When there is no allowed list, the station must be in Readout mode; otherwise it must
      /// match one of the allowed entries. AutoSend and the legacy protocol must both be off. The
      /// replacement is built with AutoSend off, using the default download list when none was
      /// given.
      /// </summary>
      public static HardwareIncorrect DownloadCheck(BS789Config stationConfig, StationConfigCourse[] allowedStationConfig = null, bool clearCard = false)
      {
        if (clearCard)
        {
          if (stationConfig.SoftwareVersion < 700)
          {
            return new HardwareIncorrect("Your master station needs a firmware upgrade in order to clear SI-Cards.");
          }
          if (allowedStationConfig != null)
          {
            foreach (var stationConfigCourse in allowedStationConfig)
            {
              if (stationConfigCourse.ControlCode != null) if (stationConfigCourse.ControlCode.Value != 1) return new HardwareIncorrect("Control Code must be 1 in order to clear SI-Cards.");
            }
          }
          return new HardwareIncorrect("Clear SI-Cards currently disabled!");
        }
        List<string> errors = new List<string>();
        if (allowedStationConfig == null)
        {
          if (stationConfig.StationMode.StationMode != StationMode.Readout)
          {
            errors.Add("Mode must be " + CommonFunctions.FormatEnumName(StationMode.Readout.ToString()));
          }
          else if (clearCard && stationConfig.ControlCode != 1)
          {
            errors.Add("Code must be 1 for Clear");
          }
        }
        else
        {
          string check = CheckStationConfigCourse(stationConfig, allowedStationConfig);
          if (!string.IsNullOrEmpty(check)) errors.Add(check);
        }

        if (stationConfig.AutoSend) errors.Add("Shouldn't be in Auto send");
        if (stationConfig.LegacyProtocol) errors.Add("Shouldn't be in Legacy Protocol");

        if (errors.Count == 0) return null;
        return CreatePlugAndPlay(stationConfig, errors.ToArray(), allowedStationConfig != null ? allowedStationConfig : GetAllowedDownloadConfig(), false, clearCard);
      }

      /// <summary>
      /// Builds the combined message and, when possible, a replacement configuration from the best
      /// allowed entry. If that entry has no control code, a default is used: Clear 1, Check 5,
      /// Readout 2, or Readout 1 when rdoClearCard is set. Other modes without a code give a
      /// message with no replacement. For example, allowed [Readout] on a BS789 gives Readout mode
      /// with code 2 and a working time of 10 minutes.
      /// </summary>
      private static HardwareIncorrect CreatePlugAndPlay(StationConfigBase existingConfig, string[] errors, StationConfigCourse[] allowedStationConfig, bool autoSend, bool rdoClearCard = false)
      {
        StationConfigBase newConfig = null;

        StationConfigCourse bestConfig = PickBestAllowedConfig(allowedStationConfig);
        if (bestConfig != null && bestConfig.StationMode != null)
        {
          int? controlCode = bestConfig.ControlCode;
          if (controlCode == null) switch (bestConfig.StationMode.Value)
            {
              case StationMode.Clear: controlCode = 1; break;
              case StationMode.Check: controlCode = 5; break;
              case StationMode.Readout: if (rdoClearCard) controlCode = 1; else controlCode = 2; break;
            }
          if (controlCode != null)
          {
            // Only BS11 and BS789 configurations get a replacement; other classes leave newConfig
            // null.
            if (existingConfig is BS11Config) newConfig = new BS11Config();
            else if (existingConfig is BS789Config) newConfig = new BS789Config() { AutoSend = autoSend };
            if (newConfig != null)
            {
              newConfig.StationMode = new StationModeAndBeacon(bestConfig.StationMode.Value, false, false, BackChannelRadio.Forbidden);
              newConfig.ControlCode = controlCode.Value;
              newConfig.WorkingTime = TimeSpan.FromMinutes(10);
            }
          }
        }
        return new HardwareIncorrect(string.Join("; ", errors), newConfig);
      }

      public HardwareIncorrect(string errorMessage, ConfigBase plugAndPlayToCorrect = null)
      {
        this.errorMessage = errorMessage;
        this.plugAndPlayToCorrect = plugAndPlayToCorrect;
      }

      public string ErrorMessage { get { return errorMessage; } }
      public ConfigBase PlugAndPlayToCorrect { get { return plugAndPlayToCorrect; } }
    }
    /// <summary>
    /// Title shown above port N's selectors. An empty title also hides that port's border and its
    /// blank spacer line.
    /// </summary>
    protected abstract string PortReaderTitle(int portReaderControlPtr);
    /// <summary>
    /// Called after each port's configuration has been read. Returning null lets the connection
    /// continue to the speed and time checks.
    /// </summary>
    protected abstract HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig);

    /// <summary>
    /// With the defaults the list is Clear, Check, Start, SprinterStart, Control, Finish,
    /// SprinterFinish. includeSiacFunctions puts SiacSpecialFunction1 in front, and each flag set
    /// to false removes its entries.
    /// </summary>
    protected static StationConfigCourse[] GetAllowedPunchDataConfig(bool includeSiacFunctions = false, bool includeSprinter = true, bool includeOthers = true)
    {
      List<StationConfigCourse> list = new List<StationConfigCourse>();

      if (includeSiacFunctions) list.Add(new StationConfigCourse(StationMode.SiacSpecialFunction1));
      if (includeOthers) list.Add(new StationConfigCourse(StationMode.Clear));
      if (includeOthers) list.Add(new StationConfigCourse(StationMode.Check));
      if (includeOthers) list.Add(new StationConfigCourse(StationMode.Start));
      if (includeSprinter) list.Add(new StationConfigCourse(StationMode.SprinterStart));
      if (includeOthers) list.Add(new StationConfigCourse(StationMode.Control));
      if (includeOthers) list.Add(new StationConfigCourse(StationMode.Finish));
      if (includeSprinter) list.Add(new StationConfigCourse(StationMode.SprinterFinish));

      return list.ToArray();
    }

    /// <summary>
    /// Readout is always first, so PickBestAllowedConfig prefers it over PrintOut unless PrintOut
    /// alone carries a control code.
    /// </summary>
    protected static StationConfigCourse[] GetAllowedDownloadConfig(bool includePrintout = false)
    {
      List<StationConfigCourse> list = new List<StationConfigCourse>();

      list.Add(new StationConfigCourse(StationMode.Readout));

      if (includePrintout) list.Add(new StationConfigCourse(StationMode.PrintOut));

      return list.ToArray();
    }

    /// <summary>
    /// Returns null as soon as the station matches any allowed entry. Otherwise it returns a
    /// message listing every allowed entry joined with " or ". An empty allowed list always
    /// produces the message.
    /// </summary>
    protected static string CheckStationConfigCourse(StationConfigBase stationConfig, StationConfigCourse[] allowedStationConfig)
    {
      StationConfigCourse stationConfigCourse = stationConfig.ToStationConfigCourse();
      foreach (StationConfigCourse allowedConfig in allowedStationConfig)
      {
        if (stationConfigCourse.EqualsCourseMatch(allowedConfig, false)) return null;
      }
      return "Station is " + stationConfigCourse.ToString(true, true) + " but expected " + CommonFunctions.GenericJoin(" or ", allowedStationConfig, delegate (StationConfigCourse scc)
      {
        return scc.ToString(true, true);
      });
    }

    /// <summary>
    /// Entries without a station mode are skipped. The first entry with a mode wins unless a later
    /// one has a control code while the current pick has none. For example, [Readout with no code,
    /// PrintOut with code 3] picks PrintOut. Returns null when no entry has a mode.
    /// </summary>
    protected static StationConfigCourse PickBestAllowedConfig(StationConfigCourse[] allowedConfig)
    {
      StationConfigCourse bestConfig = null;
      foreach (var thisConfig in allowedConfig)
      {
        if (thisConfig.StationMode != null)
        {
          if (bestConfig == null || (thisConfig.ControlCode != null && bestConfig.ControlCode == null))
          {
            bestConfig = thisConfig;
          }
        }
      }
      return bestConfig;
    }

    /// <summary>
    /// A failed message may be retried 10 times during a slave function and twice otherwise, before
    /// the error is shown.
    /// </summary>
    private static int MaxCommandRetryAttempts(bool slave)
    {
      if (slave) return 10;
      return 2;
    }

    /// <summary>
    /// Polls to wait before resending. It is a flat 20 normally; during a slave function it grows
    /// with each failure, so the third failure waits 60 polls.
    /// </summary>
    private static int CommandRetryWaitCount(bool slave, int failureCount)
    {
      int count = 20;
      if (slave) count *= failureCount;
      return count;
    }

    /// <summary>
    /// Maps the baud enum to a numeric rate. Any other value gives 0.
    /// </summary>
    private static int CalcBaudRate(HardwareReader.BaudRate rate)
    {
      switch (rate)
      {
        case HardwareReader.BaudRate.Baud4800:
          return 4800;
        case HardwareReader.BaudRate.Baud38400:
          return 38400;
        default:
          return 0;
      }
    }

    /// <summary>
    /// Clock tolerance used when connecting: 1 second when the subclass asks for an accurate check,
    /// 5 seconds otherwise.
    /// </summary>
    private static TimeSpan MaxTimeDiffPlugAndPlay(bool accurate)
    {
      if (accurate) return TimeSpan.FromSeconds(1);
      return TimeSpan.FromSeconds(5);
    }

    /// <summary>
    /// One connection: it owns the port, the HardwareReader and the per-port selectors. Its steps
    /// form a chain of WaitForHardware callbacks, and only one callback can be pending, because
    /// arming a new wait replaces the previous one.
    /// </summary>
    private class SerialPortReaderControl : ISerialPortReaderControl
    {
      private SerialPortReaderViewBase<T1, T2> view;
      private int portReaderControlPtr;

      private PortReader port;
      private HardwareReader reader;

      /// <summary>
      /// Bytes received but not yet forming a complete message. They are kept across polls until
      /// the reader recognises a complete message.
      /// </summary>
      private List<byte> input = new List<byte>();

      /// <summary>
      /// Polls counted for the current wait. It is reset when a wait is armed and held at zero
      /// while a retry is pending.
      /// </summary>
      private int waitForHardwareCount = 0;
      private TaskFinished waitForHardwareFinished;
      private string waitForHardwareErrorFail;

      /// <summary>
      /// Counts the time-set attempts in the current SetTime sequence and is compared with
      /// MaxTimeSetAttempts.
      /// </summary>
      int setTimeAttemptCount = 0;

      /// <summary>
      /// Consecutive messages that the reader rejected. It is reset by any successful message or
      /// when the retry limit is reached.
      /// </summary>
      int commandFailureCount = 0;
      /// <summary>
      /// Polls left before the last command is resent. Zero means no retry is pending.
      /// </summary>
      int commandRetryWaitCount = 0;

      private LayoutPanel layoutPanel;
      private Label title;
      private ComPortDropDownList comPort;
      private DropDownList<HardwareReader.BaudRate> baudRate;
      private SerialPortConnectionControl[] extraConnectControls;
      private Label blankLine;

      public SerialPortReaderControl(SerialPortReaderViewBase<T1, T2> view, int portReaderControlPtr)
      {
        this.view = view;
        this.portReaderControlPtr = portReaderControlPtr;

        // The normal reader writes its commands through SendOutputToHardware. The radio reader is
        // built without an output, and in radio mode TryOpenPort skips every hardware check.
        if (!this.view.isRadio)
        {
          reader = new HardwareReader(SendOutputToHardware);
        }
        else
        {
          reader = new HardwareReader(SiacStatusPunches.Ignore);
        }

        layoutPanel = new LayoutPanel(view, false);
        title = new Label(layoutPanel);
        title.SetFont(Label.FontType.Title);
        comPort = new ComPortDropDownList(layoutPanel, true);
        // The baud rate choice exists only in radio mode; otherwise TryOpenPort picks the rate
        // itself. Distinct drops enum members that share a value, and each entry is labelled with
        // its numeric rate from CalcBaudRate.
        if (this.view.isRadio)
        {
          baudRate = new DropDownList<HardwareReader.BaudRate>(layoutPanel);
          baudRate.Label = "Baud Rate";
          baudRate.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
          List<DropDownList<HardwareReader.BaudRate>.DropDownListData> list = new List<DropDownList<HardwareReader.BaudRate>.DropDownListData>();
          foreach (HardwareReader.BaudRate rate in ((HardwareReader.BaudRate[])Enum.GetValues(typeof(HardwareReader.BaudRate))).Distinct())
          {
            list.Add(new DropDownList<HardwareReader.BaudRate>.DropDownListData(CalcBaudRate(rate).ToString(), rate));
          }
          baudRate.Data = list.ToArray();
        }
        extraConnectControls = this.view.CreateExtraConnectControls(layoutPanel, portReaderControlPtr);

        blankLine = new Label(view);
      }

      /// <summary>
      /// The title is shown only when visible and non-empty, and the border and blank line follow
      /// it. Per-port extras go back to their own ShouldBeVisible.
      /// </summary>
      public bool Visible
      {
        set
        {
          title.Visible = (value && !string.IsNullOrEmpty(title.Text));
          layoutPanel.Border = title.Visible;
          blankLine.Visible = title.Visible;
          comPort.Visible = value;

          if (baudRate != null) baudRate.Visible = value;
          foreach (var control in extraConnectControls)
          {
            if (!value)
            {
              control.Control.Visible = false;
            }
            else
            {
              control.Control.Visible = control.ShouldBeVisible;
            }
          }
        }
      }

      public void EnableConnectControls(EnableControlsStatus status)
      {
        comPort.Enabled = (status == EnableControlsStatus.NotConnected);
        if (baudRate != null) baudRate.Enabled = (status == EnableControlsStatus.NotConnected);
        foreach (var extra in extraConnectControls) ConnectionControlEnable(extra, status);
      }

      /// <summary>
      /// Only port 0 restores the saved COM port and baud rate from the ini file. Errors while
      /// matching the port are logged and leave the selection unchanged. The saved baud is parsed
      /// by enum name.
      /// </summary>
      public void OpenControl()
      {
        title.Text = view.PortReaderTitle(portReaderControlPtr);

        comPort.RefreshComPorts();
        if (portReaderControlPtr == 0)
        {
          if (!string.IsNullOrEmpty(view.Application.GetIniSetting("COMPort")))
          {
            try
            {
              foreach (var data in comPort.Data)
              {
                if (data.Data.PortName == view.Application.GetIniSetting("COMPort"))
                {
                  comPort.Value = data.Data;
                  break;
                }
              }
            }
            catch (Exception ex)
            {
              view.Application.LogException(ex);
            }
          }

          if (baudRate != null && !string.IsNullOrEmpty(view.Application.GetIniSetting("BaudRate")))
          {
            baudRate.Value = (HardwareReader.BaudRate)Enum.Parse(typeof(HardwareReader.BaudRate), view.Application.GetIniSetting("BaudRate"));
          }
        }
      }

      /// <summary>
      /// Arms or disarms the single pending callback. A null finished disarms it. A null errorFail
      /// means a timeout calls the callback with false without showing any message.
      /// </summary>
      private void WaitForHardware(string errorFail, TaskFinished finished)
      {
        waitForHardwareCount = 0;
        waitForHardwareErrorFail = errorFail;
        waitForHardwareFinished = finished;
      }

      /// <summary>
      /// Port 0 saves its selections before opening, so the next OpenControl selects them again.
      /// </summary>
      public void OpenPort()
      {
        if (portReaderControlPtr == 0)
        {
          view.Application.WriteIniSetting("COMPort", comPort.Value.PortName);
          if (baudRate != null && baudRate.ValueSelected) view.Application.WriteIniSetting("BaudRate", baudRate.Value.ToString());
        }
        TryOpenPort();
      }

      public bool PortIsOpen()
      {
        return (port != null);
      }

      public string ConnectedPort
      {
        get
        {
          if (port == null) return null;
          return port.PortName;
        }
      }

      /// <summary>
      /// In radio mode the selected rate is used. Otherwise the port is tried at 38400 first and,
      /// if no hardware answers, closed and reopened at 4800. Only that second failure shows the
      /// "at any speed." message; the first failure shows nothing.
      /// </summary>
      private void TryOpenPort(bool forceSerialSpeed = false)
      {
        HardwareReader.BaudRate baudRateToUse;
        if (baudRate != null) baudRateToUse = baudRate.Value;
        else if (!forceSerialSpeed) baudRateToUse = HardwareReader.BaudRate.Baud38400;
        else baudRateToUse = HardwareReader.BaudRate.Baud4800;

        try
        {
          if (comPort.Value is COMPortSerial) port = new PortReaderSerial(comPort.Value as COMPortSerial, baudRateToUse);
          else if (comPort.Value is COMPortHID) port = new PortReaderHID(comPort.Value as COMPortHID, baudRateToUse);
          else throw new NotSupportedException("Unknown device type: " + comPort.Value.GetType().ToString());

          port.Open(view.isRadio);
        }
        catch (Exception ex)
        {
          view.Application.LogException(new ApplicationException("An unexpected error has occurred trying to open communications. Is the port already in use by another program?", ex));
          // ClosePorts closes this control too and sets port to null, so the steps below are
          // skipped.
          view.ClosePorts();
        }
        if (port != null)
        {
          if (view.isRadio)
          {
            // Radio mode goes straight to the connected state. PortOpenSuccess is not called, so
            // no configuration is stored, later ports are not opened and PortOpened does not run.
            view.ConfigureForAllPortsOpened();
          }
          else
          {
            bool tryForceSerial = (baudRate == null && !forceSerialSpeed);

            string errorFail = null;
            if (!tryForceSerial)
            {
              errorFail = "Hardware cannot be detected on " + comPort.Value.PortName;
              if (baudRate != null)
              {
                errorFail += " at " + CalcBaudRate(baudRate.Value).ToString() + " Baud.";
              }
              else
              {
                errorFail += " at any speed.";
              }
            }

            // The command is sent first and the wait is armed straight after. Its reply is
            // processed in a later PollForData.
            reader.CheckHardwarePresent();
            WaitForHardware(errorFail, delegate (bool success)
            {
              if (success)
              {
                GetStationConfig(baudRateToUse);
              }
              else
              {
                if (tryForceSerial)
                {
                  ClosePort();
                  TryOpenPort(true);
                }
                else view.ClosePorts();
              }
            });
          }
        }
      }

      /// <summary>
      /// Reads the master configuration, not the slave one. This method is called again after
      /// reprogramming, so the new configuration goes through every check from the start.
      /// </summary>
      private void GetStationConfig(HardwareReader.BaudRate baudRate)
      {
        reader.GetStationConfiguration(false);
        WaitForHardware("Cannot read master station configuration!", delegate (bool success)
        {
          if (!success)
          {
            view.ClosePorts();
            return;
          }

          CheckStationConfig(reader.StationConfiguration, baudRate);
        });
      }

      /// <summary>
      /// Three outcomes: null continues to the speed check; an error without a replacement
      /// configuration is shown and the ports are closed; an error with a replacement configuration
      /// asks whether to reprogram the device. Declining the question closes the ports.
      /// </summary>
      private void CheckStationConfig(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        HardwareIncorrect check = view.CheckMasterCorrect(portReaderControlPtr, masterConfig);
        if (check == null)
        {
          CheckSpeed(masterConfig, baudRate);
        }
        else if (check.PlugAndPlayToCorrect == null)
        {
          view.Application.ShowError(check.ErrorMessage);
          view.ClosePorts();
        }
        else
        {
          List<string> plugAndPlayDetails = new List<string>();
          plugAndPlayDetails.Add(masterConfig.Legend(true));
          plugAndPlayDetails.Add(check.PlugAndPlayToCorrect.Legend(true));
          // The list must hold exactly four entries for the question's placeholders: {0} current
          // legend, {1} required legend, {2} device word, {3} trailing warning. An unknown
          // configuration class leaves only two entries, so the ports are closed below.
          if (masterConfig is StationConfigBase)
          {
            plugAndPlayDetails.Add("master station");
            plugAndPlayDetails.Add("\r\n\r\nNB This will erase any backup data.");
          }
          else if (masterConfig is DongleConfig)
          {
            plugAndPlayDetails.Add("dongle");
            plugAndPlayDetails.Add(string.Empty);
          }
          else
          {
            view.Application.LogException(new InvalidOperationException("Unknown config class."));
          }

          if (plugAndPlayDetails.Count != 4)
          {
            view.ClosePorts();
            return;
          }

          view.Application.ShowQuestion(string.Format("Your {2} is {0}, but it needs to be {1}. Would you like to reprogram it correctly now?{3}", plugAndPlayDetails.ToArray()), delegate ()
          {
            ProgramStation(false, check.PlugAndPlayToCorrect, delegate (bool success)
            {
              if (success)
              {
                GetStationConfig(baudRate);
              }
              else view.ClosePorts();
            });
          }, view.ClosePorts);
        }
      }

      /// <summary>
      /// For station configurations the backup is cleared first and the configuration is set only
      /// after that succeeds. Dongle configurations are set directly. A failure at either step
      /// calls finished(false).
      /// </summary>
      private void ProgramStation(bool slave, ConfigBase newConfig, TaskFinished finished)
      {
        if (newConfig is StationConfigBase)
        {
          ClearBackup(slave, delegate (bool success)
          {
            if (success)
            {
              SetStationConfig(slave, newConfig, finished);
            }
            else
            {
              finished(false);
            }
          });
        }
        else
        {
          SetStationConfig(slave, newConfig, finished);
        }
      }

      /// <summary>
      /// These public overloads use slave mode whenever the view was built with slave function
      /// details.
      /// </summary>
      public void ProgramStation(ConfigBase newConfig, TaskFinished finished)
      {
        ProgramStation(view.slaveFunctionDetails != null, newConfig, finished);
      }

      private void ClearBackup(bool slave, TaskFinished finished)
      {
        reader.ClearBackup(slave);
        WaitForHardware("Failed to clear backup!", finished);
      }

      public void ClearBackup(TaskFinished finished)
      {
        ClearBackup(view.slaveFunctionDetails != null, finished);
      }

      private void SetStationConfig(bool slave, ConfigBase configToSet, TaskFinished finished)
      {
        reader.SetStationConfiguration(slave, configToSet);
        WaitForHardware("Failed to reprogram!", finished);
      }

      /// <summary>
      /// Compares the station's connection type with the rate the port was opened at. On a mismatch
      /// the speed is changed straight away if SpeedChangeForce is set; otherwise the user is
      /// asked, and declining skips to the time check.
      /// </summary>
      private void CheckSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        if (masterConfig.ConnectionType == baudRate)
        {
          CheckTime(masterConfig);
        }
        else if (view.SpeedChangeForce)
        {
          ChangeSpeed(masterConfig, baudRate);
        }
        else
        {
          view.Application.ShowQuestion("Your master station is at the incorrect speed for this task. Would you like to change it now?", delegate ()
          {
            ChangeSpeed(masterConfig, baudRate);
          }, delegate ()
          {
            CheckTime(masterConfig);
          });
        }
      }

      /// <summary>
      /// After a successful speed change the port is closed and reopened from the 38400 attempt, so
      /// detection, the configuration read and every check run again.
      /// </summary>
      private void ChangeSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        reader.SetStationSpeed(baudRate);

        WaitForHardware("Failed to change speed.", delegate (bool success)
        {
          if (success)
          {
            ClosePort();
            TryOpenPort();
          }
          else
          {
            view.ClosePorts();
          }
        });
      }

      /// <summary>
      /// Dongles, and subclasses with CheckTimeOnConnect off, skip the clock check. A difference
      /// within tolerance succeeds; a station without a battery has its time set without asking;
      /// otherwise the user is asked. For example, a difference of 1 day 2 hours reads "ahead by 1
      /// days and " followed by the remaining 2 hours as a time. Differences of 8 days or more read
      /// "more than a week!".
      /// </summary>
      private void CheckTime(ConfigBase masterConfig)
      {
        if (!(masterConfig is StationConfigBase) || !view.CheckTimeOnConnect)
        {
          PortOpenSuccess(masterConfig);
          return;
        }

        GetTime(false, delegate (TimeSpan? timeDiff)
        {
          if (timeDiff == null)
          {
            view.ClosePorts();
            return;
          }

          // Failure to read the time closes the ports before this comparison is reached.
          if (TimeFunctions.Abs(timeDiff.Value) <= MaxTimeDiffPlugAndPlay(view.TimeCheckAccurate))
          {
            PortOpenSuccess(masterConfig);
            return;
          }

          if (StationTypeHelper.StationGotNoBattery(masterConfig.StationType))
          {
            SetTimeConnect(masterConfig);
            return;
          }

          StringBuilder diffLengthText = new StringBuilder();
          diffLengthText.Append("Your master station's time is ");
          // A negative difference is reported as behind and a zero or positive one as ahead.
          if (timeDiff < TimeSpan.Zero) diffLengthText.Append("behind");
          else diffLengthText.Append("ahead");
          diffLengthText.Append(" by ");
          TimeSpan differenceAbs = TimeFunctions.Abs(timeDiff.Value);
          if (differenceAbs.Days > 7)
          {
            diffLengthText.Append("more than a week!");
          }
          else
          {
            if (differenceAbs.Days > 0)
            {
              diffLengthText.Append(differenceAbs.Days);
              diffLengthText.Append(" days and ");
              // The whole days are removed so that only the part under a day is formatted as a
              // time.
              differenceAbs = differenceAbs.Subtract(TimeSpan.FromDays(differenceAbs.Days));
            }
            diffLengthText.Append(TimeFunctions.TimeSpanToTime(differenceAbs, "HH:MM:SS.FFF", false));
            diffLengthText.Append(".");
          }
          diffLengthText.Append(" Would you like to set the master station time to PC time now?");

          view.Application.ShowQuestion(diffLengthText.ToString(), delegate ()
          {
            SetTimeConnect(masterConfig);
          }, delegate ()
          {
            PortOpenSuccess(masterConfig);
          });
        });
      }

      /// <summary>
      /// Reports null when the wait fails, and otherwise the reader's stored time difference.
      /// </summary>
      private void GetTime(bool slave, TimeTaskFinished finished)
      {
        reader.GetTime(slave);
        WaitForHardware("Failed to get time.", delegate (bool success)
        {
          if (!success)
          {
            finished(null);
            return;
          }

          finished(reader.TimeInStation.Difference);
        });
      }

      public void GetTime(TimeTaskFinished finished)
      {
        GetTime(view.slaveFunctionDetails != null, finished);
      }

      /// <summary>
      /// Sets the station to PC time with no offset. A failure after all attempts closes the ports.
      /// </summary>
      private void SetTimeConnect(ConfigBase masterConfig)
      {
        SetTime(false, TimeSpan.Zero, delegate (TimeSpan? difference)
        {
          if (difference != null)
          {
            PortOpenSuccess(masterConfig);
          }
          else
          {
            view.ClosePorts();
          }
        });
      }

      /// <summary>
      /// Resets the attempt counter so that each SetTime sequence gets the full MaxTimeSetAttempts.
      /// </summary>
      private void SetTime(bool slave, TimeSpan offset, TimeTaskFinished finished)
      {
        setTimeAttemptCount = 0;
        SetTimeAttempt(slave, offset, finished);
      }

      public void SetTime(TimeSpan offset, TimeTaskFinished finished)
      {
        SetTime(view.slaveFunctionDetails != null, offset, finished);
      }

      /// <summary>
      /// Each attempt sends the time and waits with no failure message. A failed wait or a residual
      /// difference beyond MaxTimeDiffSetTime starts another attempt. For example, with offset 0 a
      /// residual of 0.05 s finishes with 0.05 s, while 0.3 s retries. After five attempts the
      /// error is shown and finished(null) is called.
      /// </summary>
      private void SetTimeAttempt(bool slave, TimeSpan offset, TimeTaskFinished finished)
      {
        setTimeAttemptCount++;
        if (setTimeAttemptCount > MaxTimeSetAttempts)
        {
          view.Application.ShowError("Failed to set time accurately.");
          finished(null);
          return;
        }

        reader.SetTime(slave, offset);
        WaitForHardware(null, delegate (bool success)
        {
          TimeSpan difference = reader.TimeInStation.Difference - offset;
          if (success && TimeFunctions.Abs(difference) <= MaxTimeDiffSetTime)
          {
            finished(difference);
          }
          else
          {
            SetTimeAttempt(slave, offset, finished);
          }
        });
      }

      private void PortOpenSuccess(ConfigBase masterConfig)
      {
        view.PortOpenSuccess(portReaderControlPtr, masterConfig);
      }

      /// <summary>
      /// Uses slave mode when the view has slave function details, and reports the result through
      /// the usual wait.
      /// </summary>
      public void TurnOffStation(TaskFinished finished)
      {
        reader.TurnOff(view.slaveFunctionDetails != null);
        WaitForHardware("Failed to turn off station.", finished);
      }

      /// <summary>
      /// Each successful poll passes on at most one punch and re-arms by calling itself. This works
      /// because PollForData disarms the wait before invoking the callback. The loop stops on the
      /// first failure, after the failure message is shown.
      /// </summary>
      public void PollDongleStart(PollDongleReceivedPunch received)
      {
        reader.PollDongleHandshakeMode();
        WaitForHardware("Failed to poll dongle.", delegate (bool success)
        {
          if (success)
          {
            PunchData punch = reader.GetNextPunch();
            if (punch != null) received(punch);
            PollDongleStart(received);
          }
        });
      }

      /// <summary>
      /// This and the following pass-through methods arm no wait. The subclass collects the results
      /// from the reader, usually in CheckForData.
      /// </summary>
      public void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.Ignore)
      {
        reader.WaitForAutosend(includeSiacStatusPunches);
      }
      public PunchData GetNextPunch()
      {
        return reader.GetNextPunch();
      }

      /// <summary>
      /// Backup reads use slave mode when the view has slave function details.
      /// </summary>
      public void ReadPunchDataBackup()
      {
        reader.ReadPunchDataBackup(view.slaveFunctionDetails != null);
      }

      public PunchData[] GetBackupPunchData()
      {
        return reader.GetBackupPunchData();
      }

      public void WaitForDownload(bool acknowledgeImmediate, bool switchOffSiac, HardwareReader.ShouldReadSiacVoltageDelegate shouldReadSiacVoltage)
      {
        reader.WaitForDownload(acknowledgeImmediate, switchOffSiac, shouldReadSiacVoltage);
      }

      public void WaitForCardNumber(bool acknowledgeImmediate = true, CardBatteryLevel.BatteryStatus? minBatteryStatus = null, bool clearCard = false, bool switchOnSiac = false, bool checkClear = false)
      {
        reader.WaitForCardNumber(acknowledgeImmediate, minBatteryStatus, clearCard, switchOnSiac, checkClear);
      }

      public DownloadData GetNextDownload()
      {
        return reader.GetNextDownload();
      }

      public void ReadDownloadDataBackup()
      {
        reader.ReadDownloadDataBackup(view.slaveFunctionDetails != null);
      }

      public PunchDateTime GetMassStartTime()
      {
        return reader.MassStartTime;
      }

      public DownloadData[] GetBackupDownloadData()
      {
        return reader.GetBackupDownloadData();
      }

      public StationTime GetLastTime()
      {
        return reader.GetLastTime();
      }

      public void RequestAcknowledge()
      {
        reader.RequestAcknowledge();
      }

      /// <summary>
      /// Disarms any pending wait and discards buffered bytes, retry counters and time-set
      /// attempts, so a new connection starts clean.
      /// </summary>
      public void InitaliseReadyForConnect()
      {
        WaitForHardware(null, null);
        setTimeAttemptCount = 0;
        input.Clear();
        commandFailureCount = 0;
        commandRetryWaitCount = 0;
      }

      /// <summary>
      /// The field is cleared before Close, so PollForData and SendOutputToHardware stop using the
      /// port. Afterwards the view is reset unless the application is exiting.
      /// </summary>
      public void ClosePort()
      {
        PortReader portToClose = port;
        port = null;
        if (portToClose != null) portToClose.Close();
        if (!view.Application.IsExiting()) view.InitaliseReadyForConnect();
      }

      /// <summary>
      /// Commands issued while no port is open are dropped without an error.
      /// </summary>
      private void SendOutputToHardware(byte[] data)
      {
        if (port != null)
        {
          port.Write(data);
        }
      }

      /// <summary>
      /// Each poll: check that the port is still alive, drain the port into input, cut out and
      /// process every complete message, count down any pending retry, resolve the pending wait,
      /// update progress, then show the reader's queued errors.
      /// </summary>
      public void PollForData()
      {
        if (port != null)
        {
          if (!port.IsOpen())
          {
            view.Application.ShowError("Master Station not responding. Has it been unplugged?");
            view.ClosePorts();
          }
          else
          {
            bool abortAll = false;
            try
            {
              bool eof = false;
              // Keeps reading while each chunk comes back full. For example, 150 waiting bytes are
              // read as 64, 64 and 22; exactly 128 bytes needs a third read that returns 0.
              while (!eof)
              {
                byte[] buf = new byte[BufferSize];
                uint bytesRead = port.Read(buf);

                for (int i = 0; i < bytesRead; i++) input.Add(buf[i]);
                if (bytesRead != buf.Length) eof = true;
              }

              eof = false;
              // Grows a prefix one byte at a time until the reader says it forms a complete
              // message. That message is removed and processed, and the scan starts again. If no
              // prefix completes, the bytes stay in input for the next poll.
              while (!eof && input.Count > 0)
              {
                eof = true;

                List<byte> inputBytes = new List<byte>();
                for (int i = 0; i < input.Count; i++)
                {
                  inputBytes.Add(input[i]);
                  if (reader.InputFinished(inputBytes.ToArray()))
                  {
                    eof = false;
                    input.RemoveRange(0, inputBytes.Count);

                    string inputError = reader.ProcessInput(inputBytes.ToArray());

                    // A good message clears the failure streak and restores the slave button
                    // label.
                    if (string.IsNullOrEmpty(inputError))
                    {
                      commandFailureCount = 0;
                      if (view.slaveButton != null) view.slaveButton.Text = view.slaveFunctionDetails.Label;
                    }
                    else
                    {
                      // On an error the whole buffer is dropped. Within the retry limit a resend
                      // is scheduled; beyond it the error is shown, the pending wait is aborted
                      // and any slave function is ended. For example, outside slave mode the third
                      // consecutive failure shows the error.
                      input.Clear();
                      commandFailureCount++;
                      if (commandFailureCount <= MaxCommandRetryAttempts(view.onSlaveFunction))
                      {
                        commandRetryWaitCount = CommandRetryWaitCount(view.onSlaveFunction, commandFailureCount);
                        if (view.onSlaveFunction) view.slaveButton.Text = "Retrying..." + commandFailureCount.ToString();
                      }
                      else
                      {
                        view.Application.ShowError(inputError);
                        commandFailureCount = 0;
                        abortAll = true;
                        if (view.onSlaveFunction) view.SlaveFunctionFinish();
                      }
                    }
                    // Restarts the scan from the new front of input, because earlier indexes no
                    // longer match.
                    break;
                  }
                }
              }

              // The last command is resent on the poll where the countdown reaches zero.
              if (commandRetryWaitCount > 0)
              {
                commandRetryWaitCount--;
                if (commandRetryWaitCount == 0) reader.RetryLastCommand();
              }

              if (waitForHardwareFinished != null)
              {
                if (reader.TaskCompleted)
                {
                  // The fields are cleared before the callback runs, so the callback can arm the
                  // next wait without it being wiped.
                  TaskFinished waitForHardware1 = waitForHardwareFinished;
                  WaitForHardware(null, null);
                  waitForHardware1(true);
                }
                else
                {
                  waitForHardwareCount++;
                  if (commandRetryWaitCount > 0) waitForHardwareCount = 0; // Still retrying!

                  // abortAll fails the wait at once, whatever the count. Otherwise it fails after
                  // 100 polls in a row without completion and without a pending retry.
                  if (abortAll || waitForHardwareCount >= WaitForHardwareCount)
                  {
                    TaskFinished waitForHardware1 = waitForHardwareFinished;
                    string waitForHardwareErrorFail1 = waitForHardwareErrorFail;
                    WaitForHardware(null, null);
                    if (!string.IsNullOrEmpty(waitForHardwareErrorFail1)) view.Application.ShowError(waitForHardwareErrorFail1);
                    waitForHardware1(false);
                  }
                }
              }
            }
            catch (Exception ex)
            {
              // Exceptions from reading or parsing are logged; the progress update and the error
              // queue below still run.
              view.Application.LogException(ex);
            }

            if (view.progress != null) view.progress.Value = reader.PercentageComplete;
            HardwareReader.HardwareError e;
            // Drains the reader's error queue and shows each error. An error that ended the task
            // also ends a running slave function.
            while ((e = reader.GetNextError()) != null)
            {
              if (e.Exception != null) view.Application.LogExceptionNonVocal(e.Exception);
              view.Application.ShowError(e.MessageToShow(view.Application));
              if (e.EndedTask && view.onSlaveFunction) view.SlaveFunctionFinish();
            }
          }
        }
      }

      /// <summary>
      /// Reads the slave station's configuration. A failed read, or a configuration that is not
      /// BS789, ends the slave function. view.SlaveFunction returning false means nothing was
      /// started, so it is ended at once.
      /// </summary>
      public void SlaveFunctionStart()
      {
        reader.GetStationConfiguration(true);
        WaitForHardware("Failed to read slave station configuration.", delegate (bool success)
        {
          if (!success)
          {
            view.SlaveFunctionFinish();
            return;
          }

          BS789Config stationConfig = reader.StationConfiguration as BS789Config;
          if (stationConfig == null)
          {
            view.Application.ShowError("Unknown/unexpected station class: " + reader.StationConfiguration.GetType().ToString());
            view.SlaveFunctionFinish();
            return;
          }

          if (!view.SlaveFunction(stationConfig)) view.SlaveFunctionFinish();
        });
      }

      /// <summary>
      /// Sends a hardware-present check without arming a wait, so its reply is processed by
      /// PollForData but nothing waits for it.
      /// </summary>
      public void SlaveFunctionFinish()
      {
        reader.CheckHardwarePresent();
      }
    }

    /// <summary>
    /// Extras for one port, placed in that port's panel. The default is none.
    /// </summary>
    protected virtual SerialPortConnectionControl[] CreateExtraConnectControls(LayoutBase layoutBase, int portReaderControlPtr)
    {
      return new SerialPortConnectionControl[0];
    }

    /// <summary>
    /// Extras for the whole view. The default is none.
    /// </summary>
    protected virtual SerialPortConnectionControl[] CreateExtraConnectControls()
    {
      return new SerialPortConnectionControl[0];
    }

    protected virtual IControl[] CreateSlaveControls()
    {
      return new IControl[0];
    }

    protected virtual void PreConnect()
    {
    }

    protected virtual void PreSlave()
    {
    }

    /// <summary>
    /// The defaults ask no questions before connecting, check the clock with the 5 second
    /// tolerance, ask before changing speed, and treat the slave function as not started.
    /// </summary>
    protected virtual MultipleQuestion[] ConnectQuestions { get { return new MultipleQuestion[0]; } }
    protected virtual bool CheckTimeOnConnect { get { return true; } }
    protected virtual bool TimeCheckAccurate { get { return false; } }
    protected virtual bool SpeedChangeForce { get { return false; } }
    protected virtual bool SlaveFunction(BS789Config slaveConfig) { return false; }

    /// <summary>
    /// Called once, after the last port succeeds, with the configurations in port order. It is not
    /// called in radio mode.
    /// </summary>
    protected virtual void PortOpened(ConfigBase[] masterConfigs) { }

    /// <summary>
    /// Called on every poll after all reader controls have processed their input.
    /// </summary>
    protected virtual void CheckForData() { }

    /// <summary>
    /// Text and image for the slave button. The label is also restored after "Retrying..."
    /// messages.
    /// </summary>
    public class SlaveFunctionDetails
    {
      private string label;
      private string image;

      public SlaveFunctionDetails(string label, string image)
      {
        this.label = label;
        this.image = image;
      }

      public string Label { get { return label; } }
      public string Image { get { return image; } }
    }

    /// <summary>
    /// Common port operations. Read returns the number of bytes copied into the buffer, and 0 when
    /// nothing is waiting.
    /// </summary>
    private abstract class PortReader
    {
      private string portName;

      public PortReader(string portName)
      {
        this.portName = portName;
      }

      public string PortName { get { return portName; } }

      public abstract void Open(bool isRadio);
      public abstract bool IsOpen();
      public abstract uint Read(byte[] buffer);
      public abstract void Write(byte[] data);
      public abstract void Close();
    }

    private class PortReaderSerial : PortReader
    {
      private IO.SerialPort port;
      public PortReaderSerial(COMPortSerial comPort, HardwareReader.BaudRate baudRate) : base(comPort.PortName)
      {
        port = new IO.SerialPort(comPort.PortName, CalcBaudRate(baudRate));
      }

      public override void Open(bool isRadio)
      {
        port.Open();
        // In radio mode the DTR line is raised once the port is open.
        if (isRadio) port.DtrEnable = true;
      }

      public override bool IsOpen()
      {
        if (port == null || !port.IsOpen) return false;
        try
        {
          int check = port.BytesToRead; // Fails if port no longer available / online?
          return true;
        }
        catch (Exception)
        {
          return false;
        }
      }

      /// <summary>
      /// Returns 0 without blocking when nothing is waiting; otherwise it returns up to
      /// buffer.Length bytes.
      /// </summary>
      public override uint Read(byte[] buffer)
      {
        int bytesReadInt = 0;
        if (port.BytesToRead > 0) bytesReadInt = port.Read(buffer, 0, buffer.Length);
        return (uint)bytesReadInt;
      }

      public override void Write(byte[] data)
      {
        port.Write(data, 0, data.Length);
      }

      /// <summary>
      /// Only an open port is closed, and any exception from Close is ignored.
      /// </summary>
      public override void Close()
      {
        if (port.IsOpen)
        {
          try
          {
            port.Close();
          }
          catch (Exception) { }
        }
      }
    }

    /// <summary>
    /// Talks to the device through the SLABHIDTOUART library, using the device number, VID and PID
    /// from the selected entry.
    /// </summary>
    private class PortReaderHID : PortReader
    {
      private COMPortHID comPort;
      private HardwareReader.BaudRate baudRate;
      private IntPtr? devicePtr;

      public PortReaderHID(COMPortHID comPort, HardwareReader.BaudRate baudRate) : base(comPort.PortName)
      {
        this.comPort = comPort;
        this.baudRate = baudRate;
      }

      public override void Open(bool isRadio)
      {
        IntPtr device = IntPtr.Zero;
        SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_Open(ref device, comPort.DeviceNum, comPort.VID, comPort.PID), "Failed to open port");
        // The handle is stored right after opening, so if a later setup step fails, the ClosePorts
        // called by TryOpenPort can still release it.
        devicePtr = device;

        // Sets the UART rate from CalcBaudRate, then the timeouts, then flushes both buffers. Each
        // call's return code goes through CheckReturnCode with its own message.
        SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_SetUartConfig(devicePtr.Value, (uint)CalcBaudRate(baudRate), 3, 0, 0, 0), "Failed to set Baud rate");
        SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_SetTimeouts(devicePtr.Value, 1, 1000), "Failed to set timeouts");
        SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_FlushBuffers(devicePtr.Value, true, true), "Failed to flush buffers");
      }

      /// <summary>
      /// Probes the device by asking for its part number. Any failing return code or exception
      /// counts as closed, which PollForData reports as the station being unplugged.
      /// </summary>
      public override bool IsOpen()
      {
        if (!devicePtr.HasValue) return false;

        try
        {
          byte partnum = 0;
          byte v = 0;
          SLABHIDTOUART.ReturnCode returnCode = (SLABHIDTOUART.ReturnCode)SLABHIDTOUART.HidUart_GetPartNumber(devicePtr.Value, ref partnum, ref v);
          return (returnCode == SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS);
        }
        catch (Exception)
        {
          return false;
        }
      }

      /// <summary>
      /// A read timeout counts as a normal read that may return 0 bytes. Other return codes throw,
      /// and PollForData logs the exception.
      /// </summary>
      public override uint Read(byte[] buffer)
      {
        uint bytesReadInt = 0;
        SLABHIDTOUART.ReturnCode returnCode = (SLABHIDTOUART.ReturnCode)SLABHIDTOUART.HidUart_Read(devicePtr.Value, buffer, BufferSize, ref bytesReadInt);
        switch (returnCode)
        {
          case SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS:
          case SLABHIDTOUART.ReturnCode.HID_UART_READ_TIMED_OUT:
            return bytesReadInt;
          default:
            throw new InvalidOperationException("Failed to read data: " + returnCode.ToString());
        }
      }

      public override void Write(byte[] data)
      {
        uint bytesWrittenInt = 0;
        SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_Write(devicePtr.Value, data, (uint)data.Length, ref bytesWrittenInt), "Failed to write data");
        // A partial write is treated as an error, so a command is never left half sent without
        // notice.
        if (bytesWrittenInt != data.Length) throw new InvalidOperationException("Unexpected error - not all data written to HID device.");
      }

      /// <summary>
      /// The handle is cleared in finally, so IsOpen returns false afterwards. Any exception from
      /// the close call is ignored.
      /// </summary>
      public override void Close()
      {
        try
        {
          SLABHIDTOUART.HidUart_Close(devicePtr.Value);
        }
        catch (Exception) { }
        finally { devicePtr = null; }
      }
    }
  }
}
