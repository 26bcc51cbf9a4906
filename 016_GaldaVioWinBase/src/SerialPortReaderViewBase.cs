/*
 * Builds a Windows view that connects one or more serial or HID readers to timing hardware, checks
 * each master unit's configuration, speed and clock, and hands the connected readers to
 * subclasses. Pressing Connect opens the first SerialPortReaderControl, and each successful open
 * starts the next one, so connections are made strictly in order. Each control chains asynchronous
 * hardware commands by sending a command to its HardwareReader, then arming WaitForHardware with a
 * continuation that runs the next step. Any failed step calls ClosePorts, which closes every
 * control and resets the whole view to NotConnected. HardwareIncorrect and the static helpers
 * decide whether a configuration is acceptable and, where possible, build a replacement
 * configuration to offer for reprogramming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using GaldaVio.Base;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
  public abstract partial class SerialPortReaderViewBase<T1,T2,T3> : ViewPollForData<T1,T2,T3> where T1  : WinDataApplication<T2> where T2 : GaldaVio.Data.Database where T3 : View.DataTableCacheGetBase
  {
    /// <summary>
    /// Wait-count value given to commandRetryWaitCount when a command is sent while a SIAC read is
    /// in progress.
    /// </summary>
    private const int SiacReadRepsonseWaitCount = 40;
    /// <summary>
    /// Upper count for a hardware wait; the progress bar uses it as its maximum.
    /// </summary>
    private const int WaitForHardwareCount = 100;
    /// <summary>
    /// SetTimeAttempt gives up once this many attempts have been made in one SetTime call.
    /// </summary>
    private const int MaxTimeSetAttempts = 5;
    /// <summary>
    /// A set-time attempt is accepted only when the station's remaining difference from the
    /// requested offset is within 0.1 seconds.
    /// </summary>
    private readonly static TimeSpan MaxTimeDiffSetTime = TimeSpan.FromSeconds(0.1);
    /// <summary>
    /// Length passed to the HID read call, independent of the size of the buffer the caller
    /// supplies.
    /// </summary>
    private const uint BufferSize = 64;

    /// <summary>
    /// Immutable label and image for the optional slave-function button; passing an instance to the
    /// view constructor enables slave mode.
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

      public string Label
      {
        get
        {
          return this.label;
        }
      }

      public string Image
      {
        get
        {
          return this.image;
        }
      }
    }

    private partial class SerialPortReaderControl : ISerialPortReaderControl
    {
      /// <summary>
      /// Owning view, used for settings, dialogs and the view-wide ClosePorts and PortOpenSuccess
      /// calls.
      /// </summary>
      private SerialPortReaderViewBase<T1,T2,T3> view;
      /// <summary>
      /// Index of this control within the view's array; index 0 alone restores and saves the ini
      /// port settings.
      /// </summary>
      private int portReaderControlPtr;
      /// <summary>
      /// Currently open port, or null when closed; PortIsOpen and ConnectedPort both test this
      /// field.
      /// </summary>
      private PortReader port;
      private HardwareReader reader;
      /// <summary>
      /// Wait state shared by every command in the chain. WaitForHardware resets the count and
      /// replaces the pending message and continuation, so only one command can be awaited at a
      /// time.
      /// </summary>
      private int waitForHardwareCount;
      private TaskFinished waitForHardwareFinished;
      private string waitForHardwareErrorFail;
      /// <summary>
      /// Attempts made so far by the current SetTime call, compared against MaxTimeSetAttempts.
      /// </summary>
      private int setTimeAttemptCount;
      /// <summary>
      /// Retry counters cleared by InitaliseReadyForConnect; commandRetryWaitCount is set on every
      /// send by SendOutputToHardware.
      /// </summary>
      private int commandFailureCount;
      private int commandRetryWaitCount;

      private LayoutPanel layoutPanel;
      private Label title;
      private ComPortDropDownList comPort;
      private DropDownList<HardwareReader.BaudRate> baudRate;
      private SerialPortConnectionControl[] extraConnectControls;
      private Label blankLine;

      /// <summary>
      /// Byte buffer for received data, emptied on every reset for a new connection.
      /// </summary>
      private List<byte> input = new List<byte>();

      /// <summary>
      /// Builds the per-connection UI and a HardwareReader whose construction depends on whether
      /// the view reads a radio.
      /// </summary>
      public SerialPortReaderControl(SerialPortReaderViewBase<T1,T2,T3> view, int portReaderControlPtr)
      {
        this.view = view;
        this.portReaderControlPtr = portReaderControlPtr;

        // Only the non-radio reader receives a delegate for sending bytes, and that delegate
        // always reports that no SIAC read is in progress.
        if (!this.view.isRadio)
        {
          // The station protocol's HardwareReader does not say whether a SIAC read is in progress,
          // so each command waits the normal retry time.
          this.reader = new HardwareReader(new HardwareReader.SendOutputToHardwareDelegate(data => SendOutputToHardware(data, false)));
        }
        else
        {
          this.reader = new HardwareReader(SiacStatusPunches.NoSiacStatusPunches);
        }

        // Each connection gets its own panel; the title, port list, optional baud list and extra
        // controls are all placed inside it.
        this.layoutPanel = new LayoutPanel(view, false);

        this.title = new Label(this.layoutPanel);
        this.title.SetFont(Label.FontType.Title);

        this.comPort = new ComPortDropDownList(this.layoutPanel, true);

        // Only radio views show a baud-rate list; other views pick the speed automatically in
        // TryOpenPort.
        if (this.view.isRadio)
        {
          this.baudRate = new DropDownList<HardwareReader.BaudRate>(this.layoutPanel);
          this.baudRate.Label = "Baud Rate";
          this.baudRate.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;

          List<DropDownList<HardwareReader.BaudRate>.DropDownListData> data = new List<DropDownList<HardwareReader.BaudRate>.DropDownListData>();
          // Distinct removes duplicates that Enum.GetValues returns when two enum names share one
          // value, so each rate appears once.
          foreach(HardwareReader.BaudRate baudRate in ((HardwareReader.BaudRate[])Enum.GetValues(typeof(HardwareReader.BaudRate))).Distinct())
          {
            // The entry text is the numeric rate, for example HighSpeed is shown as "38400".
            data.Add(new DropDownList<HardwareReader.BaudRate>.DropDownListData(CalcBaudRate(baudRate).ToString(), baudRate));
          }
          this.baudRate.Data = data.ToArray();
        }

        this.extraConnectControls = this.view.CreateExtraConnectControls(this.layoutPanel, portReaderControlPtr);

        // The blank line is added to the view itself, not the panel, so it separates this panel
        // from the next.
        this.blankLine = new Label(this.view);
      }

      /// <summary>
      /// Hides the title, border and blank line whenever the title text is empty, even while the
      /// rest of the panel is shown.
      /// </summary>
      public bool Visible
      {
        set
        {
          this.title.Visible = value && !string.IsNullOrEmpty(this.title.Text);
          this.layoutPanel.Border = title.Visible;
          this.blankLine.Visible = title.Visible;

          this.comPort.Visible = value;
          if (this.baudRate != null)
          {
            this.baudRate.Visible = value;
          }

          // When shown, extra controls follow their own ShouldBeVisible flag; when hidden, all of
          // them are hidden.
          foreach(SerialPortConnectionControl control in this.extraConnectControls)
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

      /// <summary>
      /// Port and baud selection can change only while not connected; extra controls follow their
      /// EnabledType rules.
      /// </summary>
      public void EnableConnectControls(EnableControlsStatus status)
      {
        this.comPort.Enabled = (status == EnableControlsStatus.NotConnected);
        if (this.baudRate != null)
        {
          this.baudRate.Enabled = (status == EnableControlsStatus.NotConnected);
        }
        foreach(SerialPortConnectionControl control in this.extraConnectControls)
        {
          SerialPortReaderViewBase<T1,T2,T3>.ConnectionControlEnable(control, status);
        }
      }

      /// <summary>
      /// Called each time the view opens. It refreshes the title and the port list, and the first
      /// control also restores the last used port and speed.
      /// </summary>
      public void OpenControl()
      {
        this.title.Text = this.view.PortReaderTitle(this.portReaderControlPtr);

        // This quite expensive - it checks to see what com devices are connected to the machine.
        // take care that we don't do it too often.
        this.comPort.RefreshComPorts();

        // Only for the first !
        if (this.portReaderControlPtr == 0)
        {
          // The saved port is selected only if a port with exactly that name is still listed; a
          // lookup error is logged and leaves the selection unchanged.
          if (!string.IsNullOrEmpty(this.view.Application.GetIniSetting("COMPort")))
          {
            try
            {
              foreach(DropDownList<COMPort>.DropDownListData commsPort in this.comPort.Data)
              {
                if (commsPort.Data.PortName == this.view.Application.GetIniSetting("COMPort"))
                {
                  this.comPort.Value = commsPort.Data;
                  break;
                }
              }
            }
            catch(Exception onException)
            {
              this.view.Application.LogException(onException);
            }
          }

          if (this.baudRate != null)
          {
            if (!string.IsNullOrEmpty(this.view.Application.GetIniSetting("BaudRate")))
            {
              // Parses the name that OpenPort stored with Value.ToString(); this parse sits
              // outside any try block.
              this.baudRate.Value = (HardwareReader.BaudRate) Enum.Parse(typeof(HardwareReader.BaudRate), this.view.Application.GetIniSetting("BaudRate"));
            }
          }
        }
      }

      /// <summary>
      /// Arms the wait for the command just sent: it resets the count and stores the failure text
      /// and the continuation that receives success or failure. Passing null for both, as the reset
      /// does, leaves nothing pending.
      /// </summary>
      private void WaitForHardware(string errorFail, TaskFinished finished)
      {
        this.waitForHardwareCount = 0;
        this.waitForHardwareErrorFail = errorFail;
        this.waitForHardwareFinished = finished;
      }

      /// <summary>
      /// Entry point for each connection in the chain. The first control saves its port and speed
      /// to the ini file before opening.
      /// </summary>
      public void OpenPort()
      {
        if (this.portReaderControlPtr == 0)
        {
          this.view.Application.WriteIniSetting("COMPort", this.comPort.Value.PortName);
          if ((this.baudRate != null) && (this.baudRate.ValueSelected))
          {
            this.view.Application.WriteIniSetting("BaudRate", this.baudRate.Value.ToString());
          }
        }
        this.TryOpenPort();
      }

      /// <summary>
      /// True while a port object is held, which does not by itself prove that the device still
      /// responds.
      /// </summary>
      public bool PortIsOpen()
      {
        return this.port != null;
      }

      public string ConnectedPort
      {
        get {
          if (this.port == null)
          {
            return null;
          }
          return this.port.PortName;
        }
      }

      /// <summary>
      /// Opens the selected port and starts detection. Without a baud list the first call uses
      /// HighSpeed; if no hardware answers, the port is closed and the method calls itself with
      /// forceSerialSpeed true to retry at StandardSpeed.
      /// </summary>
      private void TryOpenPort(bool forceSerialSpeed = false)
      {
        HardwareReader.BaudRate baudRateToUse;

        if (this.baudRate != null)
        {
          baudRateToUse = this.baudRate.Value;
        }
        else if (!forceSerialSpeed)
        {
          baudRateToUse = HardwareReader.BaudRate.HighSpeed;
        }
        else
        {
          baudRateToUse = HardwareReader.BaudRate.StandardSpeed;
        }

        // Port creation or Open failures are logged and close every port, leaving this.port null
        // so the detection below is skipped.
        try
        {
          if (this.comPort.Value is COMPortSerial)
          {
            this.port = new PortReaderSerial(this.comPort.Value as COMPortSerial, baudRateToUse);
          }
          else if (this.comPort.Value is COMPortHID)
          {
            this.port = new PortReaderHID(this.comPort.Value as COMPortHID, baudRateToUse);
          }
          else
          {
            // Only serial and HID device types are handled; any other type goes to the catch block
            // above.
            throw new NotSupportedException("Unknown device type: " + this.comPort.Value.GetType().ToString());
          }

          this.port.Open(isRadio: this.view.isRadio);
        }
        catch(Exception onException)
        {
          this.view.Application.LogException(new ApplicationException("An unexpected error has occurred trying to open communications. Is the port already in use by another program?", onException));
          this.view.ClosePorts();
        }

        if (this.port != null)
        {
          // A radio isn't there!
          if (this.view.isRadio)
          {
            this.view.ConfigureForAllPortsOpened();
            return;
          }

          // True only on the automatic HighSpeed attempt. The error message is then left null
          // because a StandardSpeed retry still follows; otherwise it names the port and the
          // speed, or says "at any speed".
          bool tryForceSerial = ((this.baudRate == null) && (!forceSerialSpeed));
          string errorMessage = null;
          if (!tryForceSerial)
          {
            errorMessage = "Hardware cannot be detected on " + this.comPort.Value.PortName;
            if (this.baudRate != null)
            {
              errorMessage += " at " + CalcBaudRate(this.baudRate.Value).ToString() + " Baud.";
            }
            else
            {
              errorMessage += " at any speed.";
            }
          }
          // The command is sent before the wait is armed, and its continuation decides between
          // reading the configuration, retrying at the other speed, or giving up.
          this.reader.CheckHardwarePresent();
          this.WaitForHardware(errorMessage, (bool success) => {
            if (success)
            {
              this.GetStationConfig(baudRateToUse);
            }
            else
            {
              // If the speed isn't defined, try the other speed:
              if (!tryForceSerial)
              {
                this.view.ClosePorts();
              }
              else
              {
                // ClosePort also resets the view's connect state, so the retry re-arms
                // WaitForHardware only after that reset.
                this.ClosePort();
                this.TryOpenPort(forceSerialSpeed: true);
              }
            }
          });
        }
      }

      /// <summary>
      /// Reads the master configuration (not the slave) and passes it to CheckStationConfig
      /// together with the speed the port was opened at.
      /// </summary>
      private void GetStationConfig(HardwareReader.BaudRate baudRate)
      {
        this.reader.GetStationConfiguration(false);
        this.WaitForHardware("Cannot read master station configuration!", (bool success) => {
          if (!success)
          {
            this.view.ClosePorts();
            return;
          }
          this.CheckStationConfig(this.reader.StationConfiguration, baudRate);
        });
      }

      /// <summary>
      /// The subclass check decides the outcome. Null continues to the speed check; an error
      /// without a replacement configuration is shown and the ports are closed; an error with a
      /// replacement offers to reprogram.
      /// </summary>
      private void CheckStationConfig(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        HardwareIncorrect hardwareIncorrect = this.view.CheckMasterCorrect(this.portReaderControlPtr, masterConfig);

        if (hardwareIncorrect == null)
        {
          this.CheckSpeed(masterConfig, baudRate);
        }
        else if (hardwareIncorrect.PlugAndPlayToCorrect == null)
        {
          this.view.Application.ShowError(hardwareIncorrect.ErrorMessage);
          this.view.ClosePorts();
        }
        else
        {
          // The list fills format slots {0} to {3}: the current legend, the wanted legend, the
          // device noun and an optional warning.
          List<string> values = new List<string>();
          values.Add(masterConfig.Legend(true));
          values.Add(hardwareIncorrect.PlugAndPlayToCorrect.Legend(true));

          if (masterConfig is StationConfigBase)
          {
            values.Add("master station");
            values.Add("\r\n\r\nNB This will erase any backup data.");
          }
          else if (masterConfig is DongleConfig)
          {
            values.Add("dongle");
            values.Add(string.Empty);
          }
          else
          {
            this.view.Application.LogException(new InvalidOperationException("Unknown config class."));
          }

          // Exactly four entries exist only when the configuration is a station or a dongle; any
          // other class closes the ports.
          if (values.Count != 4)
          {
            this.view.ClosePorts();
            return;
          }

          // Accepting reprograms the device and then reads the configuration again, which passes
          // through this check once more. Declining or a failed reprogram closes all ports.
          this.view.Application.ShowQuestion(
            string.Format("Your {2} is {0}, but it needs to be {1}. Would you like to reprogram it correctly now?{3}", values.ToArray()),
            () => { this.ProgramStation(false, hardwareIncorrect.PlugAndPlayToCorrect, (bool success) => {
              if (!success)
              {
                this.view.ClosePorts();
              }
              else
              {
                this.GetStationConfig(baudRate);
              }
            }); },
            this.view.ClosePorts);
        }
      }

      /// <summary>
      /// Station configurations have their backup cleared before the new configuration is written;
      /// other configurations, such as dongles, are written directly. A failed clear skips the
      /// write and reports false.
      /// </summary>
      private void ProgramStation(bool slave, ConfigBase newConfig, TaskFinished finished)
      {
        if (!(newConfig is StationConfigBase))
        {
          this.SetStationConfig(slave, newConfig, finished);
        }
        else
        {
          this.ClearBackup(slave, (success) => {
            if (success)
            {
              this.SetStationConfig(slave, newConfig, finished);
            }
            else
            {
              finished(false);
            }
          });
        }
      }

      /// <summary>
      /// Public overloads address the slave station whenever the view was built with slave-function
      /// details.
      /// </summary>
      public void ProgramStation(ConfigBase newConfig, TaskFinished finished)
      {
        this.ProgramStation(this.view.slaveFunctionDetails != null, newConfig, finished);
      }

      /// <summary>
      /// Sends the clear-backup command and passes the wait result straight to the caller.
      /// </summary>
      private void ClearBackup(bool slave, TaskFinished finished)
      {
        this.reader.ClearBackup(slave);
        this.WaitForHardware("Failed to clear backup!", finished);
      }

      public void ClearBackup(TaskFinished finished)
      {
        this.ClearBackup(this.view.slaveFunctionDetails != null, finished);
      }

      private void SetStationConfig(bool slave, ConfigBase configToSet, TaskFinished finished)
      {
        this.reader.SetStationConfiguration(slave, configToSet);
        this.WaitForHardware("Failed to reprogram!", finished);
      }

      /// <summary>
      /// Compares the station's connection type with the speed this port was opened at. A forced
      /// change happens without asking; otherwise the user may change the speed or carry on at the
      /// current one.
      /// </summary>
      private void CheckSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        if (masterConfig.ConnectionType == baudRate)
        {
          this.CheckTime(masterConfig);
        }
        else if (this.view.SpeedChangeForce)
        {
          this.ChangeSpeed(masterConfig, baudRate);
        }
        else
        {
          this.view.Application.ShowQuestion("Your master station is at the incorrect speed for this task. Would you like to change it now?",
            () => { this.ChangeSpeed(masterConfig, baudRate); }, () => { this.CheckTime(masterConfig); }
          );
        }
      }

      /// <summary>
      /// On success the port is closed and reopened with automatic speed selection, so the whole
      /// detection and configuration sequence runs again at the new speed.
      /// </summary>
      private void ChangeSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate)
      {
        this.reader.SetStationSpeed(baudRate);
        this.WaitForHardware("Failed to change speed.", (bool success) => {
          if (!success)
          {
            this.view.ClosePorts();
          }
          else
          {
            // Will also implicitly close the port and re-open:
            this.ClosePort();
            this.TryOpenPort(false);
          }
        });
      }

      /// <summary>
      /// Time is checked only for station configurations, and only when the subclass keeps
      /// CheckTimeOnConnect true.
      /// </summary>
      private void CheckTime(ConfigBase masterConfig)
      {
        if (!(masterConfig is StationConfigBase) || !this.view.CheckTimeOnConnect)
        {
          this.PortOpenSuccess(masterConfig);
        }
        else
        {
          this.GetTime(false, (difference) => {
            if (!difference.HasValue)
            {
              this.view.ClosePorts();
            }
            else
            {
              // Tolerance is 1 second when TimeCheckAccurate is set and 5 seconds otherwise;
              // within it the connection succeeds without asking.
              if (TimeFunctions.Abs(difference.Value) <= MaxTimeDiffPlugAndPlay(this.view.TimeCheckAccurate))
              {
                this.PortOpenSuccess(masterConfig);
              }
              else
              {
                // Stations of a type that StationGotNoBattery reports as having no battery are set
                // to PC time without asking.
                if (StationTypeHelper.StationGotNoBattery(masterConfig.StationType))
                {
                  this.SetTimeConnect(masterConfig);
                }
                else
                {
                  StringBuilder question;

                  question = new StringBuilder();
                  question.Append("Your master station's time is ");
                  // A negative difference is described as behind and a positive one as ahead.
                  if (difference < TimeSpan.Zero)
                  {
                    question.Append("behind");
                  }
                  else
                  {
                    question.Append("ahead");
                  }
                  question.Append(" by ");

                  TimeSpan diff = TimeFunctions.Abs(difference.Value);
                  // Eight or more whole days gives "more than a week!". For example, 2 days
                  // 03:04:05.678 appends "2" and " days and ", then formats only the remaining
                  // 03:04:05.678.
                  if (diff.Days > 7)
                  {
                    question.Append("more than a week!");
                  }
                  else
                  {
                    if (diff.Days > 0)
                    {
                      question.Append(diff.Days.ToString());
                      question.Append(" days and ");
                      diff = diff.Subtract(TimeSpan.FromDays(diff.Days));
                    }
                    question.Append(TimeFunctions.TimeSpanToTime(diff, "HH:MM:SS.FFF", false));
                    question.Append(".");
                  }

                  // Declining keeps the station's time and still completes the connection.
                  question.Append(" Would you like to set the master station time to PC time now?");

                  view.Application.ShowQuestion(question.ToString(),
                    () => {
                      this.SetTimeConnect(masterConfig);
                    },
                    () => { this.PortOpenSuccess(masterConfig); }
                  );
                }
              }
            }
          });
        }
      }

      /// <summary>
      /// Reports null when the wait fails, or otherwise the difference that the reader recorded for
      /// the station time.
      /// </summary>
      private void GetTime(bool slave, TimeTaskFinished finished)
      {
        this.reader.GetTime(slave);
        this.WaitForHardware("Failed to get time.", (bool success) => {
          if (!success)
          {
            finished(null);
          }
          else
          {
            finished(reader.TimeInStation.Difference);
          }
        });
      }

      public void GetTime(TimeTaskFinished finished)
      {
        this.GetTime(this.view.slaveFunctionDetails != null, finished);
      }

      /// <summary>
      /// Sets the master to PC time with zero offset; failing after every attempt closes the ports,
      /// and success completes the connection.
      /// </summary>
      private void SetTimeConnect(ConfigBase masterConfig)
      {
        this.SetTime(false, TimeSpan.Zero, (difference) => {
          if (difference == null)
          {
            this.view.ClosePorts();
          }
          else
          {
            this.PortOpenSuccess(masterConfig);
          }
        });
      }

      /// <summary>
      /// Starts a fresh run of attempts, so the limit of MaxTimeSetAttempts applies to each SetTime
      /// call separately.
      /// </summary>
      private void SetTime(bool slave, TimeSpan offset, TimeTaskFinished finished)
      {
        this.setTimeAttemptCount = 0;
        this.SetTimeAttempt(slave, offset, finished);
      }

      public void SetTime(TimeSpan offset, TimeTaskFinished finished)
      {
        this.SetTime(this.view.slaveFunctionDetails != null, offset, finished);
      }

      /// <summary>
      /// Each attempt sends the time, waits, and measures the station's difference minus the
      /// requested offset. For example, with offset 0 a reading of 0.25 s is retried, while 0.05 s
      /// is accepted and reported. A failed wait also counts as a retry. After the fifth attempt an
      /// error is shown and null is reported.
      /// </summary>
      private void SetTimeAttempt(bool slave, TimeSpan offset, TimeTaskFinished finished)
      {
        this.setTimeAttemptCount++;
        if (this.setTimeAttemptCount > MaxTimeSetAttempts)
        {
          this.view.Application.ShowError("Failed to set time accurately.");
          finished(null);
        }
        else
        {
          reader.SetTime(slave, offset);
          // No failure message is passed, so a single failed attempt only leads to the next retry.
          this.WaitForHardware(null, (bool success) => {
            TimeSpan difference = reader.TimeInStation.Difference - offset;
            if (success && TimeFunctions.Abs(difference) <= MaxTimeDiffSetTime)
            {
              finished(difference);
            }
            else
            {
              this.SetTimeAttempt(slave, offset, finished);
            }
          });
        }
      }

      /// <summary>
      /// Passes this control's index so the view can store the configuration and open the next
      /// control.
      /// </summary>
      private void PortOpenSuccess(ConfigBase masterConfig)
      {
        this.view.PortOpenSuccess(this.portReaderControlPtr, masterConfig);
      }

      /// <summary>
      /// Turns off the slave station when in slave mode, and the master otherwise.
      /// </summary>
      public void TurnOffStation(TaskFinished finished)
      {
        this.reader.TurnOff(this.view.slaveFunctionDetails != null);
        this.WaitForHardware("Failed to turn off station.",  finished);
      }

      /// <summary>
      /// Polls the dongle over and over. Each successful wait delivers any punch that is available
      /// and then starts the next poll; the first failed wait ends the loop.
      /// </summary>
      public void PollDongleStart(PollDongleReceivedPunch received)
      {
        this.reader.PollDongleHandshakeMode();
        this.WaitForHardware("Failed to poll dongle.",  (bool success) => {
          if (success)
          {
            PunchData punchDataReceived = this.reader.GetNextPunch();
            if (punchDataReceived != null)
            {
              received(punchDataReceived);
            }
            // Keep going:
            this.PollDongleStart(received);
          }
        });
      }

      /// <summary>
      /// The methods from here on are direct pass-throughs to the HardwareReader; results are
      /// fetched from the reader after the related wait or download completes.
      /// </summary>
      public void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.NoSiacStatusPunches)
      {
        this.reader.WaitForAutosend(includeSiacStatusPunches);
      }

      public PunchData GetNextPunch()
      {
        return this.reader.GetNextPunch();
      }

      /// <summary>
      /// Backup reads target the slave station in slave mode.
      /// </summary>
      public void ReadPunchDataBackup()
      {
        this.reader.ReadPunchDataBackup(this.view.slaveFunctionDetails != null);
      }

      public PunchData[] GetBackupPunchData()
      {
        return this.reader.GetBackupPunchData();
      }

      public void WaitForDownload(bool acknowledgeImmediate, bool switchOffSiac, HardwareReader.ShouldReadSiacVoltageDelegate shouldReadSiacVoltage)
      {
        this.reader.WaitForDownload(acknowledgeImmediate, switchOffSiac, shouldReadSiacVoltage);
      }

      public void WaitForCardNumber(bool acknowledgeImmediate = true, CardBatteryLevel.BatteryStatus? minBatteryStatus = null, bool clearCard = false, bool switchOnSiac = false, bool checkClear = false)
      {
        this.reader.WaitForCardNumber(acknowledgeImmediate, minBatteryStatus, clearCard, switchOnSiac, checkClear);
      }

      public DownloadData GetNextDownload()
      {
        return this.reader.GetNextDownload();
      }

      public void ReadDownloadDataBackup()
      {
        this.reader.ReadDownloadDataBackup(this.view.slaveFunctionDetails != null);
      }

      public PunchDateTime GetMassStartTime()
      {
        return this.reader.MassStartTime;
      }

      public DownloadData[] GetBackupDownloadData()
      {
        return this.reader.GetBackupDownloadData();
      }

      public StationTime GetLastTime()
      {
        return this.reader.GetLastTime();
      }

      public void RequestAcknowledge()
      {
        this.reader.RequestAcknowledge();
      }

      /// <summary>
      /// Clears any pending wait continuation and all retry state and received bytes, so nothing
      /// left from an earlier connection can fire.
      /// </summary>
      public void InitaliseReadyForConnect()
      {
        this.WaitForHardware(null, null);
        this.setTimeAttemptCount = 0;
        input.Clear();
        this.commandFailureCount = 0;
        this.commandRetryWaitCount = 0;
      }

      /// <summary>
      /// The field is cleared before Close so the control reads as closed from then on. Unless the
      /// application is exiting, the whole view, including every other control, is then reset for a
      /// new connection.
      /// </summary>
      public void ClosePort()
      {
        PortReader openPort = this.port;
        this.port = null;
        if (openPort != null)
        {
          openPort.Close();
        }
        if (!this.view.Application.IsExiting())
        {
          this.view.InitaliseReadyForConnect();
        }
      }

      /// <summary>
      /// Sends bytes only while a port is open. Every send also resets commandRetryWaitCount, to
      /// SiacReadRepsonseWaitCount during a SIAC read and to 0 otherwise.
      /// </summary>
      private void SendOutputToHardware(byte[] data, bool siacReadInProgress)
      {
        if (this.port != null)
        {
          this.port.Write(data);
        }

        if (siacReadInProgress)
        {
         this.commandRetryWaitCount = SiacReadRepsonseWaitCount;
        }
        else
        {
         this.commandRetryWaitCount = 0;
        }
      }

      /// <summary>
      /// Reads the slave configuration, which must be a BS789Config, and passes it to the subclass.
      /// A false return from SlaveFunction, which is what the base version returns, ends the slave
      /// function at once.
      /// </summary>
      public void SlaveFunctionStart()
      {
        this.reader.GetStationConfiguration(slave: true);
        this.WaitForHardware("Failed to read slave station configuration.", (bool success) => {
          if (!success)
          {
            this.view.SlaveFunctionFinish();
          }
          else
          {
            ConfigBase stationSetting = this.reader.StationConfiguration;
            BS789Config bs789Setting = stationSetting as BS789Config;
            if (bs789Setting == null)
            {
              this.view.Application.ShowError("Unknown/unexpected station class: " + stationSetting.GetType().ToString());
              this.view.SlaveFunctionFinish();
            }
            else
            {
              if (!view.SlaveFunction(bs789Setting))
              {
                this.view.SlaveFunctionFinish();
              }
            }
          }
        });
      }

      /// <summary>
      /// Issues a presence check as the closing command after a slave function.
      /// </summary>
      public void SlaveFunctionFinish()
      {
        this.reader.CheckHardwarePresent();
      }
    }

    /// <summary>
    /// Result of a configuration check: null means acceptable, otherwise an error message plus an
    /// optional configuration that would correct it.
    /// </summary>
    protected class HardwareIncorrect
    {
      private string errorMessage;
      private ConfigBase plugAndPlayToCorrect;

      /// <summary>
      /// BS789 is accepted, BS11 only when allowBS11 is set, and anything else is rejected without
      /// a replacement configuration.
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
          return new HardwareIncorrect("You cannot use a BS11 for this task.");
        }
        else
        {
          return new HardwareIncorrect("Not a station - maybe an SRR dongle?");
        }
      }

      /// <summary>
      /// A BS789 or dongle must have AutoSend set. A BS11 passes only if it is of type BS7_P with
      /// software version below 700. A dongle not in auto send gets a replacement with AutoSend and
      /// EnhancedMode on and its existing channel kept.
      /// </summary>
      public static HardwareIncorrect AutoSendCheck(ConfigBase masterConfig)
      {
        if (masterConfig is BS789Config)
        {
          if ((masterConfig as BS789Config).AutoSend)
          {
            return null;
          }
          return new HardwareIncorrect("Not in Auto send!");
        }
        else if (masterConfig is BS11Config)
        {
          if ((((BS11Config) masterConfig).StationType != StationType.BS7_P) || (((BS11Config) masterConfig).SoftwareVersion >= 700))
          {
            return new HardwareIncorrect("This station is not capable of Auto send.");
          }
          return null;
        }
        else if (masterConfig is DongleConfig)
        {
          if ((masterConfig as DongleConfig).AutoSend)
          {
            return null;
          }
          else
          {
            DongleConfig plugAndPlay = null;

              plugAndPlay = new DongleConfig();
              plugAndPlay.AutoSend = true;
              plugAndPlay.EnhancedMode = true;
              plugAndPlay.Channel = (masterConfig as DongleConfig).Channel;

            return new HardwareIncorrect("Not in Auto send!", plugAndPlay);
          }
        }
        else
        {
          return new HardwareIncorrect("Unknown/unexpected station class: " + masterConfig.GetType().ToString());
        }
      }

      /// <summary>
      /// BS11 capability is checked first. Course mismatches and missing AutoSend are then
      /// collected, and any errors produce a single result whose message joins them all and which
      /// may include a plug-and-play configuration.
      /// </summary>
      public static HardwareIncorrect AutoSendCheck(StationConfigBase masterConfig, StationConfigCourse[] allowedStationConfig)
      {
        if (masterConfig is BS11Config)
        {
          if ((masterConfig.StationType != StationType.BS7_P) || (masterConfig.SoftwareVersion >= 700))
          {
            return new HardwareIncorrect("This station is not capable of Auto send.");
          }
        }

        List<string> errors = new List<string>();

        string correctStationConfig = CheckStationConfigCourse(masterConfig, allowedStationConfig);
        if (!string.IsNullOrEmpty(correctStationConfig))
        {
          errors.Add(correctStationConfig);
        }

        if (((masterConfig is BS789Config)) && (!((BS789Config) masterConfig).AutoSend))
        {
          errors.Add("Not in Auto send!");
        }

        if (errors.Count == 0)
        {
          return null;
        }

        return CreatePlugAndPlay(masterConfig, errors.ToArray(), allowedStationConfig, true);
      }

      /// <summary>
      /// With clearCard set, every path returns an error without a replacement: firmware below 700,
      /// an explicit control code other than 1, or otherwise the disabled message.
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
            foreach(StationConfigCourse stationConfigCourse in allowedStationConfig)
            {
              if (stationConfigCourse.ControlCode.HasValue)
              {
                if (stationConfigCourse.ControlCode.Value != 1)
                {
                  return new HardwareIncorrect("Control Code must be 1 in order to clear SI-Cards.");
                }
              }
            }
          }
          return new HardwareIncorrect("Clear SI-Cards currently disabled!");
        }

        List<string> errors = new List<string>();

        // Without an allowed list, Readout mode is required; with a list, the station must match
        // one of its entries.
        if (allowedStationConfig == null)
        {
          if (stationConfig.StationMode.StationMode != StationMode.Readout)
          {
            errors.Add("Mode must be " + CommonFunctions.FormatEnumName(StationMode.Readout.ToString()));
          }
          else if ((clearCard) && (stationConfig.ControlCode != 1))
          {
            errors.Add("Code must be 1 for Clear");
          }
        }
        else
        {
          string correctStationConfig = CheckStationConfigCourse(stationConfig, allowedStationConfig);
          if (!string.IsNullOrEmpty(correctStationConfig))
          {
            errors.Add(correctStationConfig);
          }
        }

        if (stationConfig.AutoSend)
        {
          errors.Add("Shouldn't be in Auto send");
        }

        if (stationConfig.LegacyProtocol)
        {
          errors.Add("Shouldn't be in Legacy Protocol");
        }

        if (errors.Count == 0)
        {
          return null;
        }

        // The default list containing only Readout is used to build the replacement configuration
        // when the caller gave none.
        return CreatePlugAndPlay(stationConfig, errors.ToArray(), allowedStationConfig ?? GetAllowedDownloadConfig(), false, clearCard);
      }

      /// <summary>
      /// Builds a replacement configuration from the best allowed entry. A mode with no code gets 2
      /// for Readout, or 1 when clearing; 1 for Control; and 5 for MassStart. Any other mode
      /// without an explicit code, or a configuration class other than BS11 or BS789, gives no
      /// replacement. The message joins the errors with "; ", for example "A; B".
      /// </summary>
      private static HardwareIncorrect CreatePlugAndPlay(StationConfigBase existingConfig, string[] errors, StationConfigCourse[] allowedStationConfig, bool autoSend, bool rdoClearCard = false)
      {
        StationConfigBase plugAndPlay = null;

        StationConfigCourse stationConfigCourse = PickBestAllowedConfig(allowedStationConfig);

        if (stationConfigCourse != null)
        {
          int? controlCode = stationConfigCourse.ControlCode;
          if (stationConfigCourse.StationMode.HasValue && controlCode == null)
          {
            switch(stationConfigCourse.StationMode.Value)
            {
              case StationMode.Readout:
                if (rdoClearCard)
                {
                  controlCode = 1;
                }
                else
                {
                  controlCode = 2;
                }
                break;
              case StationMode.Control:
                controlCode = 1;
                break;
              case StationMode.MassStart:
                controlCode = 5;
                break;
            }
          }

          if ((stationConfigCourse.StationMode != null) && (controlCode != null))
          {
            if (existingConfig is BS11Config)
            {
              plugAndPlay = new BS11Config();
            }
            else if (existingConfig is BS789Config)
            {
              plugAndPlay = new BS789Config();
              ((BS789Config) plugAndPlay).AutoSend = autoSend;
            }

            if (plugAndPlay != null)
            {
              // The replacement always uses the chosen mode and code, a 10-minute working time,
              // and AutoSend set to the autoSend flag for BS789.
              plugAndPlay.StationMode = new StationModeAndBeacon(stationConfigCourse.StationMode.Value, false, false, default(BackChannelRadio));
              plugAndPlay.ControlCode = controlCode.Value;
              plugAndPlay.WorkingTime = TimeSpan.FromMinutes(10);
            }
          }
        }

        return new HardwareIncorrect(string.Join("; ", errors), plugAndPlay);
      }

      public HardwareIncorrect(string errorMessage, ConfigBase plugAndPlayToCorrect = null)
      {
        this.errorMessage = errorMessage;
        this.plugAndPlayToCorrect = plugAndPlayToCorrect;
      }

      public string ErrorMessage
      {
        get
        {
          return this.errorMessage;
        }
      }

      public ConfigBase PlugAndPlayToCorrect
      {
        get
        {
          return this.plugAndPlayToCorrect;
        }
      }
    }

    /// <summary>
    /// Retry limits are 10 for slave commands and 2 for master commands.
    /// </summary>
    private static int MaxCommandRetryAttempts(bool slave)
    {
      if (slave)
      {
        return 10;
      }
      else
      {
        return 2;
      }
    }

    /// <summary>
    /// The master always waits 20. Slave waits grow with the number of failures, for example the
    /// third failure gives 20 × 3 = 60.
    /// </summary>
    private static int CommandFailWaitCount(bool slave, int failureCount)
    {
      int failWaitCount = 20;

      if (slave)
      {
        failWaitCount = failWaitCount * failureCount;
      }

      return failWaitCount;
    }

    private static TimeSpan MaxTimeDiffPlugAndPlay(bool accurate)
    {
      if (accurate)
      {
        return TimeSpan.FromSeconds(1);
      }
      else
      {
        return TimeSpan.FromSeconds(5);
      }
    }

    /// <summary>
    /// The list order matters because PickBestAllowedConfig prefers earlier entries. With default
    /// arguments the list is Control, MassStart, Check, SprintStart, Start, Finish, SprintFinish,
    /// so Control is chosen.
    /// </summary>
    protected static StationConfigCourse[] GetAllowedPunchDataConfig(bool includeSiacFunctions = false, bool includeSprinter = true, bool includeOthers = true)
    {
      List<StationConfigCourse> allowedConfig = new List<StationConfigCourse>();

      if (includeSiacFunctions)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.SiacSpecialFunction));
      }

      if (includeOthers)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.Control));
        allowedConfig.Add(new StationConfigCourse(StationMode.MassStart));
        allowedConfig.Add(new StationConfigCourse(StationMode.Check));
      }
      if (includeSprinter)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.SprintStart));
      }

      if (includeOthers)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.Start));
        allowedConfig.Add(new StationConfigCourse(StationMode.Finish));
      }
      if (includeSprinter)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.SprintFinish));
      }

      return allowedConfig.ToArray();
    }

    /// <summary>
    /// Readout is always allowed, and Printout only on request.
    /// </summary>
    protected static StationConfigCourse[] GetAllowedDownloadConfig(bool includePrintout = false)
    {
      List<StationConfigCourse> allowedConfig = new List<StationConfigCourse>();

      allowedConfig.Add(new StationConfigCourse(StationMode.Readout));
      if (includePrintout)
      {
        allowedConfig.Add(new StationConfigCourse(StationMode.Printout));
      }
      return allowedConfig.ToArray();
    }

    /// <summary>
    /// Returns null when the station matches any allowed entry, and otherwise a message listing the
    /// actual setting and every allowed one joined by " or ".
    /// </summary>
    protected static string CheckStationConfigCourse(StationConfigBase stationConfig, StationConfigCourse[] allowedStationConfig)
    {
      StationConfigCourse stationConfigCourse = stationConfig.ToStationConfigCourse();

      foreach(StationConfigCourse allowed in allowedStationConfig)
      {
        if (stationConfigCourse.EqualsCourseMatch(allowed, false))
        {
          return null;
        }
      }

      return "Station is " + stationConfigCourse.ToString(true, true) + " but expected "
        + CommonFunctions.GenericJoin<StationConfigCourse>(" or ", allowedStationConfig, (scc) => scc.ToString(true, true));
    }

    /// <summary>
    /// Picks the first entry that has a mode, replacing it later only with an entry that also has a
    /// control code when the current pick has none. An empty or mode-less list gives null.
    /// </summary>
    protected static StationConfigCourse PickBestAllowedConfig(StationConfigCourse[] allowedConfig)
    {
      StationConfigCourse stationConfigCourse = null;
      foreach(StationConfigCourse option in allowedConfig)
      {
        if (option.StationMode != null)
        {
          if ((stationConfigCourse == null) || ((option.ControlCode != null) && (stationConfigCourse.ControlCode == null)))
          {
            stationConfigCourse = option;
          }
        }
      }
      return stationConfigCourse;
    }

    /// <summary>
    /// Operations that subclasses can run on a connected reader, obtained through GetReader.
    /// </summary>
    protected interface ISerialPortReaderControl
    {
      string ConnectedPort { get; }

      void ProgramStation(ConfigBase newConfig, SerialPortReaderViewBase<T1,T2,T3>.TaskFinished finished);
      void ClearBackup(SerialPortReaderViewBase<T1,T2,T3>.TaskFinished finished);
      void GetTime(SerialPortReaderViewBase<T1,T2,T3>.TimeTaskFinished finished);
      void SetTime(TimeSpan offset, SerialPortReaderViewBase<T1,T2,T3>.TimeTaskFinished finished);
      void TurnOffStation(SerialPortReaderViewBase<T1,T2,T3>.TaskFinished finished);
      void PollDongleStart(SerialPortReaderViewBase<T1,T2,T3>.PollDongleReceivedPunch received);
      void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.NoSiacStatusPunches);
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

    protected delegate void PollDongleReceivedPunch(PunchData punch);

    /// <summary>
    /// Common wrapper over serial and HID devices, so that the connection code only has to open,
    /// read, write, probe and close.
    /// </summary>
    private abstract class PortReader
    {
      private string portName;

      public abstract void Open(bool isRadio);
      public abstract bool IsOpen();
      public abstract uint Read(byte[] buffer);
      public abstract void Write(byte[] data);
      public abstract void Close();

      public PortReader(string portName)
      {
        this.portName = portName;
      }

      public string PortName
      {
        get
        {
          return this.portName;
        }
      }
    }

    private class PortReaderSerial : PortReader
    {
      private System.IO.Ports.SerialPort port;

      public PortReaderSerial(COMPortSerial comPort, HardwareReader.BaudRate baudRate) : base(comPort.PortName)
      {
        this.port = new System.IO.Ports.SerialPort(comPort.PortName, CalcBaudRate(baudRate));
      }

      /// <summary>
      /// DTR is raised after opening, and only for radio connections.
      /// </summary>
      public override void Open(bool isRadio)
      {
        this.port.Open();

        if (isRadio)
        {
          this.port.DtrEnable = true;
        }
      }

      /// <summary>
      /// Reading BytesToRead serves as a probe: it throws if the device has disappeared, which
      /// reports the port as closed.
      /// </summary>
      public override bool IsOpen()
      {
        if ((this.port == null) || (!this.port.IsOpen))
        {
          return false;
        }
        try
        {
          int bytesAvailable = this.port.BytesToRead;
          return true;
        }
        catch(Exception onException)
        {
          return false;
        }
      }

      /// <summary>
      /// Reads only when bytes are already waiting, so the call does not block; it returns 0 when
      /// nothing is waiting.
      /// </summary>
      public override uint Read(byte[] buffer)
      {
        int bytesRead = 0;

        if (this.port.BytesToRead > 0)
        {
          bytesRead = this.port.Read(buffer, 0, buffer.Length);
        }

        return (uint) bytesRead;
      }

      public override void Write(byte[] data)
      {
        this.port.Write(data, 0, data.Length);
      }

      /// <summary>
      /// Closing is attempted only if the port is open, and exceptions from Close are ignored.
      /// </summary>
      public override void Close()
      {
        if (this.port.IsOpen)
        {
          try
          {
            this.port.Close();
          }
          catch(Exception onException)
          {
            // sometimes throws if the dongle is disconnected before shutting down computer!
          }
        }
      }
    }

    private class PortReaderHID : PortReader
    {
      private COMPortHID comPort;
      private HardwareReader.BaudRate baudRate;
      private nint? devicePtr = null;

      public PortReaderHID(COMPortHID comPort, HardwareReader.BaudRate baudRate) : base(comPort.PortName)
      {
        this.comPort = comPort;
        this.baudRate = baudRate;
      }

      /// <summary>
      /// Opens the device, applies the baud rate and other UART settings, sets timeouts and flushes
      /// both buffers. The handle is stored right after the open, so Close can release it even if a
      /// later step throws.
      /// </summary>
      public override void Open(bool isRadio)
      {
        nint openedPtr = 0;
        SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Open(ref openedPtr, this.comPort.DeviceNum, this.comPort.VID, this.comPort.PID), "Failed to open port");
        this.devicePtr = openedPtr;

        SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_SetUartConfig(this.devicePtr.Value, (uint) CalcBaudRate(this.baudRate), 3, 0, 0, 0), "Failed to set Baud rate");

        SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_SetTimeouts(this.devicePtr.Value, 1, 1000), "Failed to set timeouts");
        SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_FlushBuffers(this.devicePtr.Value, true, true), "Failed to flush buffers");
      }

      /// <summary>
      /// Treats a successful part-number query as proof that the device is still attached.
      /// </summary>
      public override bool IsOpen()
      {
        if (this.devicePtr == null)
        {
          return false;
        }
        try
        {
          byte partNumber = 0;
          byte version = 0;
          SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode getPartNumberResult = (SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode) SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_GetPartNumber(this.devicePtr.Value, ref partNumber, ref version);
          return (getPartNumberResult == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS);
        }
        catch(Exception onException)
        {
          return false;
        }
      }

      /// <summary>
      /// A read timeout counts as success and may return 0 bytes; any other error code throws. The
      /// caller's buffer must hold at least BufferSize bytes.
      /// </summary>
      public override uint Read(byte[] buffer)
      {
        uint bytesRead = 0;

        SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode readResult = (SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode) SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Read(this.devicePtr.Value, buffer, BufferSize, ref bytesRead);

        if ((readResult == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS) || (readResult == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_READ_TIMED_OUT))
        {
          return bytesRead;
        }
        else
        {
          throw new InvalidOperationException("Failed to read data: " + readResult.ToString());
        }
      }

      /// <summary>
      /// A short write is treated as a failure and throws.
      /// </summary>
      public override void Write(byte[] data)
      {
        uint bytesWritten = 0;
        SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Write(this.devicePtr.Value, data, (uint) data.Length, ref bytesWritten), "Failed to write data");

        if (bytesWritten != data.Length)
        {
          throw new InvalidOperationException("Unexpected error - not all data written to HID device.");
        }
      }
      
      /// <summary>
      /// Close errors, including a second close with no handle, are absorbed, and the handle is
      /// always cleared afterwards.
      /// </summary>
      public override void Close()
      {
        try
        {
          SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Close(this.devicePtr.Value);
        }
        catch(Exception onException)
        {
        }
        finally
        {
          this.devicePtr = null;
        }
      }
    }

    /// <summary>
    /// StandardSpeed maps to 4800 and HighSpeed to 38400; any other value gives 0.
    /// </summary>
    private static int CalcBaudRate(HardwareReader.BaudRate rate)
    {
      switch (rate)
      {
        case HardwareReader.BaudRate.StandardSpeed:
          return 4800;
        case HardwareReader.BaudRate.HighSpeed:
          return 38400;
      }
      return 0;
    }

    /// <summary>
    /// Connection phase that drives which controls are enabled; Connecting disables nearly
    /// everything.
    /// </summary>
    private enum EnableControlsStatus
    {
      NotConnected,
      Connecting,
      Connected
    }

    /// <summary>
    /// Continuations for the hardware command chain. TimeTaskFinished receives null when a time
    /// command failed.
    /// </summary>
    protected delegate void TaskFinished(bool success);
    protected delegate void TimeTaskFinished(TimeSpan? difference);

    private int numberConnections;
    private bool progressBar;
    private bool isRadio;
    private bool autoHide;

    private SlaveFunctionDetails slaveFunctionDetails;

    private string closeViewPortOpenQuestion;

    private Control timeSyncControl;
    private SerialPortReaderControl[] serialPortReaderControls;
    private SerialPortConnectionControl[] extraConnectControls;

    private Button connect;
    private Button hide;
    private DataLabel connectionLegend;
    private ProgressBar progress;

    private LayoutPanel slaveButtonRow;
    private Button slaveButton;
    private IControl[] slaveControls;

    /// <summary>
    /// True while a slave function is running; it is cleared on every reset and whenever a slave
    /// function starts or finishes.
    /// </summary>
    private volatile bool onSlaveFunction;

    /// <summary>
    /// Configuration read from each connection, stored by index and passed to PortOpened once the
    /// last control has opened.
    /// </summary>
    private ConfigBase[] masterConfigs;

    /// <summary>
    /// A progress bar and slave functions both require exactly one connection, and a radio view
    /// cannot use slave functions; any other combination throws ArgumentException.
    /// </summary>
    public SerialPortReaderViewBase(T1 application, View parentView, int numberConnections, bool progressBar = false, bool isRadio = false, bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null)
      : base(application, parentView, false)
    {
      if ((numberConnections != 1) && progressBar)
      {
        throw new ArgumentException("Cannot have progress bar when there is more than one connection!");
      }

      if ((numberConnections != 1) && (slaveFunctionDetails != null))
      {
        throw new ArgumentException("Cannot have slave functions when there is more than one connection!");
      }

      if (isRadio && (slaveFunctionDetails != null))
      {
        throw new ArgumentException("Cannot be both radio and slave.");
      }

      this.numberConnections = numberConnections;
      this.progressBar = progressBar;
      this.isRadio = isRadio;
      this.autoHide = autoHide;

      this.slaveFunctionDetails = slaveFunctionDetails;

      this.closeViewPortOpenQuestion = closeViewPortOpenQuestion;
    }

    /// <summary>
    /// Builds the controls when the view is first shown: the time-sync control, one reader control
    /// per connection, the Connect and hide buttons, the optional progress bar and the slave button
    /// row.
    /// </summary>
    protected override void DelayedBuild()
    {
      if (isRadio)
      {
        Label readTimeMessage = new Label(this);
        readTimeMessage.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
        readTimeMessage.Text = "While reading a radio control the connected master station's time cannot be verified. You should do this manually.";
        timeSyncControl = readTimeMessage;
      }
      else
      {
        Button syncTime = new Button(this);
        syncTime.Text = "Sync Computer Time";
        syncTime.ExtraLabel = "Requires internet connection";
        timeSyncControl = syncTime;
        syncTime.ClickDelegate = () => {
          // Writes a temporary batch file that starts the Windows time service and forces a
          // resync, then runs it elevated and waits, which blocks until the window is closed after
          // its pause.
          string batchFile = System.IO.Path.ChangeExtension(System.IO.Path.GetTempFileName(), "bat");
          using(System.IO.StreamWriter writer = new System.IO.StreamWriter(batchFile))
          {
            writer.WriteLine("net start w32time");
            writer.WriteLine("w32tm /resync /force");
            writer.WriteLine("pause");
          }
          Process elevatedProcess = new Process();
          elevatedProcess.StartInfo.FileName = batchFile;
          elevatedProcess.StartInfo.UseShellExecute = true;
          elevatedProcess.StartInfo.Verb = "runas"; // causes UAC elevation prompt.
          elevatedProcess.Start();
          elevatedProcess.WaitForExit();
        };
      }

      this.serialPortReaderControls = new SerialPortReaderControl[this.numberConnections];
      this.masterConfigs = new ConfigBase[numberConnections];

      for(int a = 0; a < this.numberConnections; a++)
      {
        this.serialPortReaderControls[a] = new SerialPortReaderControl(this, a);
      }
      this.extraConnectControls = this.CreateExtraConnectControls();

      LayoutPanel buttonLayoutPanel = new LayoutPanel(this, true);
      this.connect = new Button(buttonLayoutPanel);
      this.connect.Text = "Connect";
      this.connect.SetImage("Start.gif");
      this.connect.ClickDelegate = this.Connect;

      // In autoHide mode there is no hide button or legend; the controls are hidden automatically
      // once everything is connected.
      if (!autoHide)
      {
        this.hide = new Button(buttonLayoutPanel);
        this.hide.ClickDelegate = this.ToggleHide;

        this.connectionLegend = new DataLabel(buttonLayoutPanel);
        this.connectionLegend.SetFont(Label.FontType.Title);
      }

      if (this.progressBar)
      {
        this.progress = new ProgressBar(this);
        this.progress.Maximum = SerialPortReaderViewBase<T1,T2,T3>.WaitForHardwareCount;
      }

      if (this.slaveFunctionDetails != null)
      {
        this.slaveButtonRow = new LayoutPanel(this, true);
        this.slaveButton = new Button(this.slaveButtonRow);
        this.slaveButton.Text = this.slaveFunctionDetails.Label;
        this.slaveButton.SetImage(this.slaveFunctionDetails.Image);
        this.slaveButton.ClickDelegate = this.SlaveFunctionStart;
      }

      this.slaveControls = this.CreateSlaveControls();
    }

    /// <summary>
    /// Each opening refreshes every control's port list and restored settings, then resets the view
    /// to the not-connected state.
    /// </summary>
    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      foreach(SerialPortReaderControl control in this.serialPortReaderControls)
      {
        control.OpenControl();
      }
      this.InitaliseReadyForConnect();
    }

    /// <summary>
    /// The custom close question is shown only if it is set and at least one port is still open.
    /// </summary>
    protected internal override string CloseViewQuestion
    {
      get {
        if (!string.IsNullOrEmpty(this.closeViewPortOpenQuestion))
        {
          foreach(SerialPortReaderControl control in this.serialPortReaderControls)
          {
            if (control.PortIsOpen())
            {
              return this.closeViewPortOpenQuestion;
            }
          }
        }

        return base.CloseViewQuestion;
      }
    }

    /// <summary>
    /// After validation and any subclass questions, controls are disabled and only the first port
    /// is opened; each later port is opened from PortOpenSuccess.
    /// </summary>
    private void Connect()
    {
      this.PreConnect();
      if (this.ValidateView())
      {
        this.Application.MultipleQuestions(this.ConnectQuestions, () => {
          // Launch the fist one off, subsequent ones are launched when then have opened.
          this.EnableConnectControls(EnableControlsStatus.Connecting);
          this.serialPortReaderControls[0].OpenPort();
        });
      }
    }

    /// <summary>
    /// Stores this control's configuration and opens the next one. For example, with three
    /// connections, index 0 opens 1 and index 1 opens 2, while index 2 marks the view connected and
    /// calls PortOpened with all three configurations.
    /// </summary>
    private void PortOpenSuccess(int portReaderControlPtr, ConfigBase masterConfig)
    {
      this.masterConfigs[portReaderControlPtr] = masterConfig;
      if (portReaderControlPtr < this.serialPortReaderControls.Length - 1)
      {
        this.serialPortReaderControls[portReaderControlPtr + 1].OpenPort();
      }
      else
      {
        this.ConfigureForAllPortsOpened();
        this.PortOpened(this.masterConfigs);
      }
    }

    private void ConfigureForAllPortsOpened()
    {
      this.EnableConnectControls(EnableControlsStatus.Connected);
      if (this.autoHide)
      {
        this.HideControls(true);
      }
    }

    /// <summary>
    /// Re-enables the connect controls, shows everything, ends any slave function and clears each
    /// control's wait state and stored configuration.
    /// </summary>
    private void InitaliseReadyForConnect()
    {
      this.EnableConnectControls(EnableControlsStatus.NotConnected);
      this.HideControls(false);

        this.onSlaveFunction = false;

      for(int a = 0; a < this.numberConnections; a++)
      {
        this.serialPortReaderControls[a].InitaliseReadyForConnect();
        this.masterConfigs[a] = null;
      }
    }

    /// <summary>
    /// Connect being visible means the controls are currently shown, so the toggle hides them, and
    /// the other way round.
    /// </summary>
    private void ToggleHide()
    {
      this.HideControls(this.connect.Visible);
    }

    /// <summary>
    /// Closes every port after the base close; any exception during closing is ignored.
    /// </summary>
    protected override void CloseView()
    {
      base.CloseView();
      try
      {
        foreach(SerialPortReaderControl control in this.serialPortReaderControls)
        {
          control.ClosePort();
        }
      }
      catch(Exception onException)
      {
      }
    }

    /// <summary>
    /// Each control's own polling step runs first, then the subclass's CheckForData.
    /// </summary>
    protected override void PollForData()
    {
      foreach(SerialPortReaderControl control in this.serialPortReaderControls)
      {
        control.PollForData();
      }
      this.CheckForData();
    }

    /// <summary>
    /// Hiding shows a legend of the open ports, for example "CONNECTED: COM3, COM5", and hides the
    /// setup controls; showing reverses this. Controls with no open port are left out of the
    /// legend.
    /// </summary>
    private void HideControls(bool hide)
    {
      this.RedrawSmoothly(() => {
        if (this.connectionLegend != null)
        {
          if (!hide)
          {
            connectionLegend.Clear();
          }
          else
          {
            List<string> ports = new List<string>();

            foreach(SerialPortReaderControl control in this.serialPortReaderControls)
            {
              string port = control.ConnectedPort;
              if (!string.IsNullOrEmpty(port))
              {
                ports.Add(port);
              }
            }

            connectionLegend.Text = "CONNECTED: " + string.Join(", ", ports.ToArray());
          }
          this.connectionLegend.Visible = hide;
        }

        if (this.hide != null)
        {
          this.hide.Text = (hide) ? "Show" : "Hide";
          this.hide.SetImage(hide ? "ToggleDown.gif" : "ToggleUp.gif");
        }

        this.timeSyncControl.Visible = !hide;

        foreach(SerialPortReaderControl control in this.serialPortReaderControls)
        {
          control.Visible = !hide;
        }

        foreach(SerialPortConnectionControl control in this.extraConnectControls)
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

        this.connect.Visible = !hide;
      });
    }

    /// <summary>
    /// AlwaysEnabled is disabled only while connecting, DisableOnConnect is enabled only when not
    /// connected, EnabledOnConnect is enabled only when connected, and AlwaysDisabled or any
    /// unknown type is disabled.
    /// </summary>
    private static void ConnectionControlEnable(SerialPortConnectionControl control, EnableControlsStatus status)
    {
      bool enabled;

      switch(control.EnabledType)
      {
        case SerialPortConnectionControlEnabledType.AlwaysEnabled:
          enabled = (status != EnableControlsStatus.Connecting);
          break;
        case SerialPortConnectionControlEnabledType.DisableOnConnect:
          enabled = (status == EnableControlsStatus.NotConnected);
          break;
        case SerialPortConnectionControlEnabledType.EnabledOnConnect:
          enabled = (status == EnableControlsStatus.Connected);
          break;
        case SerialPortConnectionControlEnabledType.AlwaysDisabled:
        default:
          enabled = false;
          break;
      }
      control.Control.Enabled = enabled;
    }

    /// <summary>
    /// Time sync and Connect are usable only when not connected, while the hide button and the
    /// slave controls are usable only when connected.
    /// </summary>
    private void EnableConnectControls(EnableControlsStatus status)
    {
      this.timeSyncControl.Enabled = status == EnableControlsStatus.NotConnected;
      if (this.hide != null)
      {
        this.hide.Enabled = status == EnableControlsStatus.Connected;
      }

      foreach(SerialPortReaderControl control in this.serialPortReaderControls)
      {
        control.EnableConnectControls(status);
      }

      foreach(SerialPortConnectionControl control in this.extraConnectControls)
      {
        SerialPortReaderViewBase<T1,T2,T3>.ConnectionControlEnable(control, status);
      }

      this.connect.Enabled = status == EnableControlsStatus.NotConnected;

      if (this.slaveButton != null)
      {
        this.EnableSlaveControls(status == EnableControlsStatus.Connected);
      }
    }

    private void EnableSlaveControls(bool enabled)
    {
      this.slaveButton.Enabled = enabled;
      foreach(IControl control in this.slaveControls)
      {
        control.Enabled = enabled;
      }
    }

    /// <summary>
    /// The subclass can prepare in PreSlave; if validation passes, the slave controls are locked
    /// and the first control reads the slave configuration.
    /// </summary>
    private void SlaveFunctionStart()
    {
      this.onSlaveFunction = false;
      this.PreSlave();
      if (this.ValidateView())
      {
        this.EnableSlaveControls(false);
        this.onSlaveFunction = true;
        this.serialPortReaderControls[0].SlaveFunctionStart();
      }
    }

    protected LayoutPanel SlaveButtonRow
    {
      get
      {
        return this.slaveButtonRow;
      }
    }

    /// <summary>
    /// Ends the slave function, sends a presence check and restores the slave button and its label.
    /// </summary>
    protected void SlaveFunctionFinish()
    {
      this.onSlaveFunction = false;
      this.serialPortReaderControls[0].SlaveFunctionFinish();
      this.EnableSlaveControls(true);
      this.slaveButton.Text = this.slaveFunctionDetails.Label;
    }

    protected void ClosePorts()
    {
      foreach(SerialPortReaderControl control in this.serialPortReaderControls)
      {
        control.ClosePort();
      }
    }

    /// <summary>
    /// Only the first control is checked, so this reports whether the connection chain has at least
    /// started successfully.
    /// </summary>
    protected bool PortsOpen()
    {
      return this.serialPortReaderControls[0].PortIsOpen();
    }

    protected ISerialPortReaderControl GetReader(int portReaderControlPtr)
    {
      return this.serialPortReaderControls[portReaderControlPtr ];
    }

    /// <summary>
    /// Subclasses supply each panel's title and the rule that accepts or corrects each master's
    /// configuration.
    /// </summary>
    protected abstract string PortReaderTitle(int portReaderControlPtr);
    protected abstract HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig);

    /// <summary>
    /// Optional hooks, all empty by default: extra per-connection and view-wide controls, slave
    /// controls, pre-action steps, connect questions, time and speed policy, slave work and data
    /// handling.
    /// </summary>
    protected virtual SerialPortConnectionControl[] CreateExtraConnectControls(LayoutBase layoutBase, int portReaderControlPtr) { return new SerialPortConnectionControl[0]; }
    protected virtual SerialPortConnectionControl[] CreateExtraConnectControls() { return new SerialPortConnectionControl[0]; }
    protected virtual IControl[] CreateSlaveControls() { return new IControl[0]; }

    protected virtual void PreConnect() { }
    protected virtual void PreSlave() { }

    protected virtual MultipleQuestion[] ConnectQuestions { get { return new MultipleQuestion[0]; } }
    protected virtual bool CheckTimeOnConnect { get { return true; } }
    protected virtual bool TimeCheckAccurate { get { return false; } }
    protected virtual bool SpeedChangeForce { get { return false; } }
    protected virtual bool SlaveFunction(BS789Config slaveConfig) { return false; }

    protected virtual void PortOpened(ConfigBase[] masterConfigs) { }
    protected virtual void CheckForData() { }
  }
}
