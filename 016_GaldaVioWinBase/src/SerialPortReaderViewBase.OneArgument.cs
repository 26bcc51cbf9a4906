using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO.Ports;
using GaldaVio.Base;

namespace GaldaVio.WinBase {
	/// <summary>
	/// Base view for tasks that talk to station hardware. Derived classes supply the per-connection
	/// titles and the config check, and may add connect controls, slave controls and hooks that run
	/// before a connect, after all ports open, or on each poll.
	/// </summary>
	public abstract class SerialPortReaderViewBase<T> : ViewPollForData<T> where T : WinApplication {
		/// <summary>
		/// Number of PollForData calls a pending hardware task may go without completing before it
		/// fails. It is also the progress bar maximum, so a PercentageComplete value of 0 to 100
		/// maps directly onto the bar.
		/// </summary>
		private const int WaitForHardwareCount = 100;
		/// <summary>
		/// A time set counts as accurate only when the station's remaining difference, after
		/// removing the requested offset, is at most 0.1 seconds.
		/// </summary>
		private static readonly TimeSpan MaxTimeDiffSetTime = TimeSpan.FromSeconds(0.1);
		/// <summary>
		/// SetTimeAttempt gives up on the sixth call, so at most five set-time commands are sent.
		/// </summary>
		private const int MaxTimeSetAttempts = 5;
		/// <summary>
		/// Chunk size for port reads. PortReaderHID.Read passes this size to the driver, so each
		/// buffer handed to Read must hold at least this many bytes.
		/// </summary>
		private const uint BufferSize = 64;
		/// <summary>
		/// Number of failed command responses tolerated before the error is shown: ten during a
		/// slave function and two otherwise. The failure count resets on the next good response.
		/// </summary>
		private static int MaxCommandRetryAttempts(bool slave) {
			return slave ? 10 : 2;
		}
		/// <summary>
		/// Number of polls to wait before resending a failed command. Outside a slave function this
		/// is always 20; in a slave function it grows with each failure, for example 20 × 3 = 60
		/// polls after the third consecutive failure.
		/// </summary>
		private static int CommandRetryWaitCount(bool slave, int failureCount) {
			int retryWaitCount = 20;
			if (slave) {
				retryWaitCount = retryWaitCount * failureCount;
			}
			return retryWaitCount;
		}
		/// <summary>
		/// Tolerance for the station clock on connect: 1 second when TimeCheckAccurate is set,
		/// otherwise 5 seconds. Inside the tolerance the connect goes ahead without asking.
		/// </summary>
		private static TimeSpan MaxTimeDiffPlugAndPlay(bool accurate) {
			return accurate ? TimeSpan.FromSeconds(1) : TimeSpan.FromSeconds(5);
		}

		private int numberConnections;
		private bool progressBar;
		private bool isRadio;
		private bool autoHide;
		/// <summary>
		/// A non-null value puts the view in slave mode. The public reader wrappers then send their
		/// commands with the slave flag set, and a slave button is built.
		/// </summary>
		private SlaveFunctionDetails slaveFunctionDetails;
		private string closeViewPortOpenQuestion;
		protected delegate void TaskFinished(bool success);
		protected delegate void PollDongleReceivedPunch(PunchData punch);
		/// <summary>
		/// A null difference reports failure. Otherwise it is the station's offset from PC time.
		/// </summary>
		protected delegate void TimeTaskFinished(TimeSpan? difference);
		/// <summary>
		/// Progress bars and slave functions are allowed only with exactly one connection, and a
		/// view cannot be both radio and slave. Breaking any of these rules throws
		/// ArgumentException before any field is set.
		/// </summary>
		public SerialPortReaderViewBase(T application, View parentView, int numberConnections, bool progressBar = false, bool isRadio = false, bool autoHide = false, SlaveFunctionDetails slaveFunctionDetails = null, string closeViewPortOpenQuestion = null)
			: base(application, parentView, false) {
			if (numberConnections != 1 && progressBar) {
				throw new ArgumentException("Cannot have progress bar when there is more than one connection!");
			}
			if (numberConnections != 1 && slaveFunctionDetails != null) {
				throw new ArgumentException("Cannot have slave functions when there is more than one connection!");
			}
			if (isRadio && slaveFunctionDetails != null) {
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
		/// Caption and image for the slave function button. The label is also used to restore the
		/// button text after "Retrying..." counts.
		/// </summary>
		public class SlaveFunctionDetails {
			private string label;
			private string image;

			public SlaveFunctionDetails(string label, string image) {
				this.label = label;
				this.image = image;
			}

			public string Label { get { return label; } }
			public string Image { get { return image; } }
		}

		/// <summary>
		/// Builds the radio warning first, then one SerialPortReaderControl per connection index,
		/// each with its own layout. After those come the connect row, the optional progress bar
		/// and the slave row. The connect row has a hide button and legend unless autoHide is set.
		/// </summary>
		protected override void DelayedBuild() {
			if (isRadio) {
				Label readerAtLink = new Label(this);
				readerAtLink.SetFont(Label.FontType.Title, Color.Red);
				readerAtLink.Text = "While reading a radio control the connected master station's time cannot be verified. You should do this manually.";
			}
			// Both arrays are indexed by connection number. masterConfigs is filled one slot at a
			// time as each port finishes opening.
			serialPortReaderControls = new SerialPortReaderControl[numberConnections];
			masterConfigs = new ConfigBase[numberConnections];
			for (int x = 0; x != numberConnections; x++) {
				serialPortReaderControls[x] = new SerialPortReaderControl(this, x);
			}
			extraConnectControls = CreateExtraConnectControls();
			LayoutPanel layoutPanel = new LayoutPanel(this, true);
			connect = new Button(layoutPanel);
			connect.Text = "Connect";
			connect.SetImage("Start.gif");
			connect.ClickDelegate = Connect;
			if (!autoHide) {
				hide = new Button(layoutPanel);
				hide.ClickDelegate = ToggleHide;
				connectionLegend = new DataLabel(layoutPanel);
				connectionLegend.SetFont(Label.FontType.Title);
			}
			if (progressBar) {
				progress = new ProgressBar(this);
				progress.Maximum = WaitForHardwareCount;
			}
			if (slaveFunctionDetails != null) {
				slaveButtonRow = new LayoutPanel(this, true);
				slaveButton = new Button(slaveButtonRow);
				slaveButton.Text = slaveFunctionDetails.Label;
				slaveButton.SetImage(slaveFunctionDetails.Image);
				slaveButton.ClickDelegate = SlaveFunctionStart;
			}
			// Called even without slave details, so slaveControls is never null. The default
			// returns an empty array.
			slaveControls = CreateSlaveControls();
		}

		/// <summary>
		/// Each control restores its title and port list before the whole view is reset to
		/// not-connected with all configs cleared.
		/// </summary>
		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			foreach (SerialPortReaderControl control in serialPortReaderControls) {
				control.OpenControl();
			}
			InitaliseReadyForConnect();
		}

		/// <summary>
		/// Asks the extra close question only when one was supplied and at least one port is still
		/// open. Otherwise it defers to the base question.
		/// </summary>
		protected internal override string CloseViewQuestion {
			get {
				if (!string.IsNullOrEmpty(closeViewPortOpenQuestion)) {
					foreach (SerialPortReaderControl control in serialPortReaderControls) {
						if (control.PortIsOpen()) {
							return closeViewPortOpenQuestion;
						}
					}
				}
				return base.CloseViewQuestion;
			}
		}

		/// <summary>
		/// PreConnect runs before validation so that a derived class can adjust state first.
		/// Nothing happens until every connect question is answered; after that only connection 0
		/// is opened, and PortOpenSuccess continues the chain.
		/// </summary>
		private void Connect() {
			PreConnect();
			if (ValidateView()) {
				Application.MultipleQuestions(ConnectQuestions, () => {
					EnableConnectControls(EnableControlsStatus.Connecting);
					serialPortReaderControls[0].OpenPort();
				});
			}
		}

		/// <summary>
		/// Stores the config, then either opens the next connection or, after the last index, marks
		/// the view connected and passes every collected config to PortOpened. With two
		/// connections, index 0 triggers OpenPort on index 1, and index 1 triggers PortOpened.
		/// </summary>
		private void PortOpenSuccess(int portReaderControlPtr, ConfigBase masterConfig) {
			masterConfigs[portReaderControlPtr] = masterConfig;
			if (portReaderControlPtr < serialPortReaderControls.Length - 1) {
				serialPortReaderControls[portReaderControlPtr + 1].OpenPort();
			} else {
				EnableConnectControls(EnableControlsStatus.Connected);
				if (autoHide) {
					HideControls(true);
				}
				PortOpened(masterConfigs);
			}
		}

		/// <summary>
		/// Shared reset used after any port closes. It shows all controls, clears the slave flag,
		/// per-control wait state and stored configs, and leaves only the Connect button enabled.
		/// </summary>
		private void InitaliseReadyForConnect() {
			EnableConnectControls(EnableControlsStatus.NotConnected);
			HideControls(false);
			this.onSlaveFunction = false;
			for (int x = 0; x != numberConnections; x++) {
				serialPortReaderControls[x].InitaliseReadyForConnect();
				masterConfigs[x] = null;
			}
		}

		/// <summary>
		/// The Connect button is visible exactly when the controls are shown, so passing its
		/// visibility hides shown controls and shows hidden ones.
		/// </summary>
		private void ToggleHide() {
			HideControls(connect.Visible);
		}

		/// <summary>
		/// Any exception while closing ports is swallowed so the view still closes.
		/// </summary>
		protected override void CloseView() {
			base.CloseView();
			try {
				foreach (SerialPortReaderControl control in serialPortReaderControls) {
					control.ClosePort();
				}
			} catch (Exception) {
				//ignore this
			}
		}

		/// <summary>
		/// Every connection is polled before the derived CheckForData runs, so data received in
		/// this poll is already in the readers.
		/// </summary>
		protected override void PollForData() {
			foreach (SerialPortReaderControl control in serialPortReaderControls) {
				control.PollForData();
			}
			CheckForData();
		}

		/// <summary>
		/// The changes run inside RedrawSmoothly. When hiding, the legend lists the open ports;
		/// when showing, extra controls return only if their visibility delegate allows it.
		/// </summary>
		private void HideControls(bool hide) {
			RedrawSmoothly(() => {
				if (connectionLegend != null) {
					if (!hide) {
						connectionLegend.Clear();
					} else {
						List<string> ports = new List<string>();
						foreach (SerialPortReaderControl control in serialPortReaderControls) {
							string port = control.ConnectedPort;
							if (!string.IsNullOrEmpty(port)) {
								ports.Add(port);
							}
						}
						// For example, two open connections give "CONNECTED: COM3, COM4".
						// Connections without an open port are left out.
						connectionLegend.Text = "CONNECTED: " + string.Join(", ", ports.ToArray());
					}
					connectionLegend.Visible = hide;
				}
				if (this.hide != null) {
					this.hide.Text = hide ? "Show" : "Hide";
					this.hide.SetImage(hide ? "ToggleDown.gif" : "ToggleUp.gif");
				}
				foreach (SerialPortReaderControl control in serialPortReaderControls) {
					control.Visible = !hide;
				}
				foreach (ConnectionControl control in extraConnectControls) {
					if (hide) {
						control.Control.Visible = false;
					} else {
						control.Control.Visible = control.ShouldBeVisible;
					}
				}
				connect.Visible = !hide;
			});
		}

		/// <summary>
		/// Hide is enabled only when connected, Connect only when not connected, and slave controls
		/// only when connected. The port and extra controls follow the per-type rules in
		/// ConnectionControlEnable.
		/// </summary>
		private void EnableConnectControls(EnableControlsStatus status) {
			if (this.hide != null) {
				this.hide.Enabled = status == EnableControlsStatus.Connected;
			}
			foreach (SerialPortReaderControl control in serialPortReaderControls) {
				control.EnableConnectControls(status);
			}
			foreach (ConnectionControl control in extraConnectControls) {
				ConnectionControlEnable(control, status);
			}
			this.connect.Enabled = status == EnableControlsStatus.NotConnected;
			if (this.slaveButton != null) {
				EnableSlaveControls(status == EnableControlsStatus.Connected);
			}
		}

		/// <summary>
		/// Maps the reader's speed setting to a baud rate: HighSpeed is 38400 and LowSpeed is 4800.
		/// Any other value gives 0.
		/// </summary>
		private static int CalcBaudRate(HardwareReader.BaudRate rate) {
			switch (rate) {
				case HardwareReader.BaudRate.HighSpeed: return 38400;
				case HardwareReader.BaudRate.LowSpeed: return 4800;
				default: return 0;
			}
		}

		/// <summary>
		/// AlwaysEnabled is disabled only while connecting, DisableOnConnect is enabled only when
		/// not connected, and EnabledOnConnect is enabled only when connected. AlwaysDisabled and
		/// unknown types are disabled.
		/// </summary>
		private static void ConnectionControlEnable(ConnectionControl control, EnableControlsStatus status) {
			bool enable;
			switch (control.EnabledType) {
				case ConnectionControlEnabledType.AlwaysEnabled:
					enable = (status != EnableControlsStatus.Connecting);
					break;
				case ConnectionControlEnabledType.DisableOnConnect:
					enable = (status == EnableControlsStatus.NotConnected);
					break;
				case ConnectionControlEnabledType.EnabledOnConnect:
					enable = (status == EnableControlsStatus.Connected);
					break;
				case ConnectionControlEnabledType.AlwaysDisabled:
					enable = false;
					break;
				default:
					enable = false;
					break;
			}
			control.Control.Enabled = enable;
		}

		private void EnableSlaveControls(bool enabled) {
			this.slaveButton.Enabled = enabled;
			foreach (IControl control in slaveControls) {
				control.Enabled = enabled;
			}
		}

		/// <summary>
		/// The flag is cleared before PreSlave and validation so that a failed validation leaves no
		/// slave function marked as running. It is set only after the controls are disabled and
		/// just before the first command goes out.
		/// </summary>
		private void SlaveFunctionStart() {
			onSlaveFunction = false;
			PreSlave();
			if (ValidateView()) {
				EnableSlaveControls(false);
				onSlaveFunction = true;
				serialPortReaderControls[0].SlaveFunctionStart();
			}
		}

		protected LayoutPanel SlaveButtonRow { get { return slaveButtonRow; } }

		/// <summary>
		/// Clearing the flag first makes later command failures use the non-slave retry limits. The
		/// button caption is reset because retries may have replaced it.
		/// </summary>
		protected void SlaveFunctionFinish() {
			onSlaveFunction = false;
			serialPortReaderControls[0].SlaveFunctionFinish();
			EnableSlaveControls(true);
			slaveButton.Text = slaveFunctionDetails.Label;
		}

		/// <summary>
		/// Each ClosePort also resets the whole view unless the application is exiting.
		/// </summary>
		protected void ClosePorts() {
			foreach (SerialPortReaderControl control in serialPortReaderControls) {
				control.ClosePort();
			}
		}

		/// <summary>
		/// Only connection 0 is checked.
		/// </summary>
		protected bool PortsOpen() {
			return serialPortReaderControls[0].PortIsOpen();
		}

		protected ISerialPortReaderControl GetReader(int portReaderControlPtr) {
			return serialPortReaderControls[portReaderControlPtr];
		}

		protected abstract string PortReaderTitle(int portReaderControlPtr);
		/// <summary>
		/// Return null to accept the config. A result with PlugAndPlayToCorrect lets the user
		/// reprogram the station; a result without one shows the message and closes all ports.
		/// </summary>
		protected abstract HardwareIncorrect CheckMasterCorrect(int portReaderControlPtr, ConfigBase masterConfig);
		protected virtual ConnectionControl[] CreateExtraConnectControls(LayoutBase layoutBase, int portReaderControlPtr) { return new ConnectionControl[0]; }
		protected virtual ConnectionControl[] CreateExtraConnectControls() { return new ConnectionControl[0]; }
		protected virtual IControl[] CreateSlaveControls() { return new IControl[0]; }
		protected virtual void PreConnect() { }
		protected virtual void PreSlave() { }
		protected virtual MultipleQuestion[] ConnectQuestions { get { return new MultipleQuestion[0]; } }
		/// <summary>
		/// Time checks apply only to station configs. Other config types skip them regardless of
		/// this setting.
		/// </summary>
		protected virtual bool CheckTimeOnConnect { get { return true; } }
		protected virtual bool TimeCheckAccurate { get { return false; } }
		/// <summary>
		/// When true, a station at the wrong speed is changed without asking.
		/// </summary>
		protected virtual bool SpeedChangeForce { get { return false; } }
		/// <summary>
		/// Receives the slave station's config. Returning false ends the slave function at once;
		/// returning true leaves it running until SlaveFunctionFinish is called.
		/// </summary>
		protected virtual bool SlaveFunction(BS789Config slaveConfig) { return false; }
		/// <summary>
		/// Called once, after the last connection opens, with one config per connection index.
		/// </summary>
		protected virtual void PortOpened(ConfigBase[] masterConfigs) { }
		protected virtual void CheckForData() { }

		/// <summary>
		/// Pairs an extra control with its enable rule and an optional visibility test. Without a
		/// delegate the control is visible whenever the connect controls are shown.
		/// </summary>
		public class ConnectionControl {
			private IControl control;
			private ConnectionControlEnabledType enabledType;
			public delegate bool ConnectionControlVisibleDelegate();
			private ConnectionControlVisibleDelegate visibleDelegate;

			public ConnectionControl(IControl control, ConnectionControlEnabledType enabledType = ConnectionControlEnabledType.DisableOnConnect, ConnectionControlVisibleDelegate visibleDelegate = null) {
				this.control = control;
				this.enabledType = enabledType;
				this.visibleDelegate = visibleDelegate;
			}

			public IControl Control { get { return control; } }
			public ConnectionControlEnabledType EnabledType { get { return enabledType; } }
			public bool ShouldBeVisible { get { return this.visibleDelegate == null ? true : visibleDelegate(); } }
		}

		private enum EnableControlsStatus {
			NotConnected,
			Connecting,
			Connected
		}

		public enum ConnectionControlEnabledType {
			AlwaysEnabled,
			DisableOnConnect,
			EnabledOnConnect,
			AlwaysDisabled
		}

		/// <summary>
		/// Gives derived views access to one connection. Methods taking a TaskFinished or
		/// TimeTaskFinished callback report through it from a later PollForData call.
		/// </summary>
		protected interface ISerialPortReaderControl {
			string ConnectedPort { get; }
			void ProgramStation(ConfigBase newConfig, TaskFinished finished);
			void ClearBackup(TaskFinished finished);
			void GetTime(TimeTaskFinished finished);
			void SetTime(TimeSpan offset, TimeTaskFinished finished);
			void TurnOffStation(TaskFinished finished);
			void PollDongleStart(PollDongleReceivedPunch received);
			void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.None);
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
		/// One connection: its port, its HardwareReader and its UI controls. It also holds the
		/// single pending-task slot that PollForData completes, fails or times out.
		/// </summary>
		private class SerialPortReaderControl : ISerialPortReaderControl {
			private SerialPortReaderViewBase<T> view;
			private int portReaderControlPtr;
			private PortReader port;
			private HardwareReader reader;
			/// <summary>
			/// Bytes read but not yet recognised as a complete message. A partial message stays
			/// here until later polls complete it.
			/// </summary>
			List<Byte> input = new List<Byte>();
			/// <summary>
			/// Polls since the current wait began; it is reset while a command retry is pending.
			/// </summary>
			int waitForHardwareCount;
			TaskFinished waitForHardwareFinished;
			string waitForHardwareErrorFail;
			int setTimeAttemptCount;
			int commandFailureCount;
			/// <summary>
			/// Polls left before the last command is resent; 0 means no retry is scheduled.
			/// </summary>
			int commandRetryWaitCount;
			private LayoutPanel layoutPanel;
			private Label title;
			private ComPortDropDownList comPort;
			private DropDownList<HardwareReader.BaudRate> baudRate;
			private ConnectionControl[] extraConnectControls;
			private Label blankLine;

			/// <summary>
			/// Outside radio mode the reader gets SendOutputToHardware to send commands. In radio
			/// mode it is built only to parse incoming data.
			/// </summary>
			public SerialPortReaderControl(SerialPortReaderViewBase<T> view, int portReaderControlPtr) {
				this.view = view;
				this.portReaderControlPtr = portReaderControlPtr;
				if (!view.isRadio) {
					reader = new HardwareReader(SendOutputToHardware);
				} else {
					reader = new HardwareReader(SiacStatusPunches.None);
				}
				layoutPanel = new LayoutPanel(view, false);
				title = new Label(layoutPanel);
				title.SetFont(Label.FontType.Title);
				comPort = new ComPortDropDownList(layoutPanel, true);
				if (view.isRadio) {
					baudRate = new DropDownList<HardwareReader.BaudRate>(layoutPanel);
					baudRate.Label = "Baud Rate";
					baudRate.BlankMode = DropDownListBlankMode.ClearButNoBlankOption;
					List<DropDownList<HardwareReader.BaudRate>.DropDownListData> baudRates = new List<DropDownList<HardwareReader.BaudRate>.DropDownListData>();
					// Distinct drops enum names that share a value, so each speed appears once in
					// the list, labelled with its baud number.
					foreach (HardwareReader.BaudRate rate in ((HardwareReader.BaudRate[])Enum.GetValues(typeof(HardwareReader.BaudRate))).Distinct()) {
						baudRates.Add(new DropDownList<HardwareReader.BaudRate>.DropDownListData(CalcBaudRate(rate).ToString(), rate));
					}
					baudRate.Data = baudRates.ToArray();
				}
				extraConnectControls = view.CreateExtraConnectControls(layoutPanel, portReaderControlPtr);
				blankLine = new Label(view);
			}

			public bool Visible {
				set {
					// The title, border and blank line appear only when there is title text. The
					// port list and baud list follow the requested visibility directly.
					title.Visible = value && !string.IsNullOrEmpty(title.Text);
					layoutPanel.Border = title.Visible;
					blankLine.Visible = title.Visible;
					comPort.Visible = value;
					if (baudRate != null) {
						baudRate.Visible = value;
					}
					foreach (ConnectionControl control in extraConnectControls) {
						if (!value) {
							control.Control.Visible = false;
						} else {
							control.Control.Visible = control.ShouldBeVisible;
						}
					}
				}
			}

			public void EnableConnectControls(EnableControlsStatus status) {
				comPort.Enabled = (status == EnableControlsStatus.NotConnected);
				if (baudRate != null) {
					baudRate.Enabled = (status == EnableControlsStatus.NotConnected);
				}
				foreach (ConnectionControl control in extraConnectControls) {
					ConnectionControlEnable(control, status);
				}
			}

			/// <summary>
			/// The title comes from the derived view, and the port list is rescanned on every open.
			/// Only connection 0 restores the saved port and baud rate; a port name no longer
			/// present leaves the selection unchanged.
			/// </summary>
			public void OpenControl() {
				title.Text = view.PortReaderTitle(portReaderControlPtr);
				comPort.RefreshComPorts();
				if (portReaderControlPtr == 0) {
					if (!string.IsNullOrEmpty(view.Application.GetIniSetting("COMPort"))) {
						try {
							foreach (DropDownList<COMPort>.DropDownListData data in comPort.Data) {
								if (data.Data.PortName == view.Application.GetIniSetting("COMPort")) {
									comPort.Value = data.Data;
									break;
								}
							}
						} catch (Exception ex) {
							view.Application.LogException(ex);
						}
					}
					if (baudRate != null && !string.IsNullOrEmpty(view.Application.GetIniSetting("BaudRate"))) {
						baudRate.Value = (HardwareReader.BaudRate)Enum.Parse(typeof(HardwareReader.BaudRate), view.Application.GetIniSetting("BaudRate"));
					}
				}
			}

			/// <summary>
			/// Arms the single pending-task slot. It is not a blocking wait: PollForData later
			/// calls the callback with true when the reader reports the task completed, or with
			/// false on timeout or a fatal command error. Passing nulls disarms the slot.
			/// </summary>
			private void WaitForHardware(string errorFail, TaskFinished finished) {
				waitForHardwareCount = 0;
				waitForHardwareErrorFail = errorFail;
				waitForHardwareFinished = finished;
			}

			/// <summary>
			/// Only connection 0 saves its choices, which matches OpenControl restoring them only
			/// for connection 0.
			/// </summary>
			public void OpenPort() {
				if (portReaderControlPtr == 0) {
					view.Application.WriteIniSetting("COMPort", comPort.Value.PortName);
					if (baudRate != null && baudRate.ValueSelected) {
						view.Application.WriteIniSetting("BaudRate", baudRate.Value.ToString());
					}
				}
				TryOpenPort();
			}

			public bool PortIsOpen() {
				return port != null;
			}

			public string ConnectedPort { get { return port == null ? null : port.PortName; } }

			/// <summary>
			/// In radio mode the selected baud rate is used. Otherwise HighSpeed is tried first and
			/// LowSpeed on the forced retry. For serial hardware the flow is: open port, detect
			/// hardware, read config, check config, check speed, check time, report success.
			/// </summary>
			private void TryOpenPort(bool forceSerialSpeed = false) {
				HardwareReader.BaudRate baudRateToUse;
				if (this.baudRate != null) {
					baudRateToUse = this.baudRate.Value;
				} else if (!forceSerialSpeed) {
					baudRateToUse = HardwareReader.BaudRate.HighSpeed;
				} else {
					baudRateToUse = HardwareReader.BaudRate.LowSpeed;
				}
				try {
					if (comPort.Value is COMPortSerial) {
						port = new PortReaderSerial(comPort.Value as COMPortSerial, baudRateToUse);
					} else if (comPort.Value is COMPortHID) {
						port = new PortReaderHID(comPort.Value as COMPortHID, baudRateToUse);
					} else {
						throw new NotSupportedException("Unknown device type: " + comPort.Value.GetType().ToString());
					}
					// If creating or opening the port throws, the error is logged and ClosePorts
					// clears port, so none of the steps below run.
					port.Open(view.isRadio);
				} catch (Exception ex) {
					view.Application.LogException(new ApplicationException("An unexpected error has occurred trying to open communications. Is the port already in use by another program?", ex));
					view.ClosePorts();
				}
				// Radio mode never talks to the station, so the port counts as open at once, without
				// detection, a config check or PortOpened (whose autosend wait would send commands).
				if (port != null && view.isRadio) {
					view.EnableConnectControls(EnableControlsStatus.Connected);
					if (view.autoHide) {
						view.HideControls(true);
					}
				}
				if (port != null && !view.isRadio) {
					// Only the first non-radio attempt gets a LowSpeed fallback. Its error text
					// stays null so no message appears before the retry; the second attempt sets
					// the "cannot be detected" message.
					bool tryForceSerial = this.baudRate == null && !forceSerialSpeed;
					string errorFail = null;
					if (!tryForceSerial) {
						errorFail = "Hardware cannot be detected on " + comPort.Value.PortName;
						if (this.baudRate != null) {
							errorFail += " at " + CalcBaudRate(this.baudRate.Value).ToString() + " Baud.";
						} else {
							errorFail += " at any speed.";
						}
					}
					reader.CheckHardwarePresent();
					WaitForHardware(errorFail, (bool success) => {
						if (success) {
							GetStationConfig(baudRateToUse);
						} else {
							// The port is closed before reopening so the retry starts with a fresh
							// port object at the lower speed.
							if (tryForceSerial) {
								ClosePort();
								TryOpenPort(true);
							} else {
								view.ClosePorts();
							}
						}
					});
				}
			}

			/// <summary>
			/// Reads the master (non-slave) configuration. The baud rate is carried along so the
			/// speed check can compare it with the station's setting.
			/// </summary>
			private void GetStationConfig(HardwareReader.BaudRate baudRate) {
				reader.GetStationConfiguration(false);
				WaitForHardware("Cannot read master station configuration!", (bool success) => {
					if (success) {
						CheckStationConfig(reader.StationConfiguration, baudRate);
					} else {
						view.ClosePorts();
					}
				});
			}

			/// <summary>
			/// The derived check decides the outcome: accept and move on to the speed check, reject
			/// and close, or offer a replacement config. If the user accepts the replacement, the
			/// station is reprogrammed and its config is read again, so the new config passes
			/// through this check once more.
			/// </summary>
			private void CheckStationConfig(ConfigBase masterConfig, HardwareReader.BaudRate baudRate) {
				HardwareIncorrect hardwareIncorrect = view.CheckMasterCorrect(portReaderControlPtr, masterConfig);
				if (hardwareIncorrect == null) {
					CheckSpeed(masterConfig, baudRate);
				} else if (hardwareIncorrect.PlugAndPlayToCorrect == null) {
					view.Application.ShowError(hardwareIncorrect.ErrorMessage);
					view.ClosePorts();
				} else {
					// The four words fill {0} to {3} of the question: current config, required
					// config, device noun and an optional backup warning. Station configs add the
					// warning because reprogramming clears their backup first.
					List<string> substitutionwords = new List<string>();
					substitutionwords.Add(masterConfig.Legend(true));
					substitutionwords.Add(hardwareIncorrect.PlugAndPlayToCorrect.Legend(true));
					if (masterConfig is StationConfigBase) {
						substitutionwords.Add("master station");
						substitutionwords.Add("\r\n\r\nNB This will erase any backup data.");
					} else if (masterConfig is DongleConfig) {
						substitutionwords.Add("dongle");
						substitutionwords.Add(String.Empty);
					} else {
						view.Application.LogException(new InvalidOperationException("Unknown config class."));
					}
					// An unknown config type adds only two words, so the question is skipped and
					// the ports close.
					if (substitutionwords.Count != 4) {
						view.ClosePorts();
					} else {
						view.Application.ShowQuestion(String.Format("Your {2} is {0}, but it needs to be {1}. Would you like to reprogram it correctly now?{3}", substitutionwords.ToArray()), delegate() {
							this.ProgramStation(false, hardwareIncorrect.PlugAndPlayToCorrect, delegate(bool success) {
								if (success) {
									GetStationConfig(baudRate);
								} else {
									view.ClosePorts();
								}
							});
						}, view.ClosePorts);
					}
				}
			}

			/// <summary>
			/// Station configs have their backup cleared before the new config is written, and the
			/// write is skipped if the clear fails. Other configs, such as dongles, are written
			/// directly.
			/// </summary>
			private void ProgramStation(bool slave, ConfigBase newConfig, TaskFinished finished) {
				if (newConfig is StationConfigBase) {
					ClearBackup(slave, (bool success) => {
						if (success) {
							SetStationConfig(slave, newConfig, finished);
						} else {
							finished(false);
						}
					});
				} else {
					SetStationConfig(slave, newConfig, finished);
				}
			}

			/// <summary>
			/// Slave mode is inferred from the view having slave details. The other public wrappers
			/// below pick the flag the same way.
			/// </summary>
			public void ProgramStation(ConfigBase newConfig, TaskFinished finished) {
				ProgramStation(view.slaveFunctionDetails != null, newConfig, finished);
			}

			private void ClearBackup(bool slave, TaskFinished finished) {
				reader.ClearBackup(slave);
				WaitForHardware("Failed to clear backup!", finished);
			}
			public void ClearBackup(TaskFinished finished) {
				ClearBackup(view.slaveFunctionDetails != null, finished);
			}

			private void SetStationConfig(bool slave, ConfigBase configToSet, TaskFinished finished) {
				reader.SetStationConfiguration(slave, configToSet);
				WaitForHardware("Failed to reprogram!", finished);
			}

			/// <summary>
			/// A match goes straight to the time check. A mismatch either changes the speed, forced
			/// or after asking, or carries on at the current speed if the user declines.
			/// </summary>
			private void CheckSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate) {
				if (masterConfig.ConnectionType == baudRate) {
					CheckTime(masterConfig);
				} else if (view.SpeedChangeForce) {
					ChangeSpeed(masterConfig, baudRate);
				} else {
					view.Application.ShowQuestion("Your master station is at the incorrect speed for this task. Would you like to change it now?", () => {
						ChangeSpeed(masterConfig, baudRate);
					}, () => {
						CheckTime(masterConfig);
					});
				}
			}

			private void ChangeSpeed(ConfigBase masterConfig, HardwareReader.BaudRate baudRate) {
				reader.SetStationSpeed(baudRate);
				WaitForHardware("Failed to change speed.", (bool success) => {
					if (success) {
						// After the speed change the port is reopened from scratch, which repeats
						// detection and every check that follows it.
						ClosePort();
						TryOpenPort();
					} else {
						view.ClosePorts();
					}
				});
			}

			/// <summary>
			/// Non-station configs, and views that turn the time check off, succeed at once.
			/// Otherwise a failed read closes the ports, a difference within tolerance succeeds,
			/// and stations marked as having no battery are set to PC time without asking. Any
			/// other station gets a question describing the difference.
			/// </summary>
			private void CheckTime(ConfigBase masterConfig) {
				if (!(masterConfig is StationConfigBase) ||
					!view.CheckTimeOnConnect) {
					PortOpenSuccess(masterConfig);
				} else {
					GetTime(false, delegate(TimeSpan? timeDiff) {
						if (timeDiff == null) {
							view.ClosePorts();
						} else if (TimeFunctions.Abs(timeDiff.Value) <= MaxTimeDiffPlugAndPlay(view.TimeCheckAccurate)) {
							PortOpenSuccess(masterConfig);
						} else if (StationTypeHelper.StationGotNoBattery(masterConfig.StationType)) {
							SetTimeConnect(masterConfig);
						} else {
							StringBuilder message = new StringBuilder();
							message.Append("Your master station's time is ");
							if (timeDiff < TimeSpan.Zero) {
								message.Append("behind");
							} else {
								message.Append("ahead");
							}
							message.Append(" by ");
							TimeSpan timediff = TimeFunctions.Abs(timeDiff.Value);
							// Days above 7 collapse to "more than a week". For 7 days 5 hours,
							// Days is 7, so the text is "7 days and " followed by the 5-hour
							// remainder after the whole days are subtracted.
							if (timediff.Days > 7) {
								message.Append("more than a week!");
							} else {
								if (timediff.Days > 0) {
									message.Append(timediff.Days.ToString());
									message.Append(" days and ");
									timediff = timediff.Subtract(TimeSpan.FromDays(timediff.Days));
								}
								message.Append(TimeFunctions.TimeSpanToTime(timediff, "HH:MM:SS.FFF", false));
								message.Append(".");
							}
							message.Append(" Would you like to set the master station time to PC time now?");
							view.Application.ShowQuestion(message.ToString(), () => {
								SetTimeConnect(masterConfig);
							}, () => {
								PortOpenSuccess(masterConfig);
							});
						}
					});
				}
			}

			/// <summary>
			/// On success the callback receives the station's difference to PC time; on failure it
			/// receives null.
			/// </summary>
			private void GetTime(bool slave, TimeTaskFinished finished) {
				reader.GetTime(slave);
				WaitForHardware("Failed to get time.", (bool success) => {
					if (success) {
						finished(reader.TimeInStation.Difference);
					} else {
						finished(null);
					}
				});
			}
			public void GetTime(TimeTaskFinished finished) {
				GetTime(view.slaveFunctionDetails != null, finished);
			}

			/// <summary>
			/// A zero offset sets the station to PC time. A null result means every attempt failed,
			/// and the ports are closed.
			/// </summary>
			private void SetTimeConnect(ConfigBase masterConfig) {
				SetTime(false, TimeSpan.Zero, delegate(TimeSpan? difference) {
					if (difference != null) {
						PortOpenSuccess(masterConfig);
					} else {
						view.ClosePorts();
					}
				});
			}

			/// <summary>
			/// Resets the attempt counter so each set-time request gets its own five attempts.
			/// </summary>
			private void SetTime(bool slave, TimeSpan offset, TimeTaskFinished finished) {
				this.setTimeAttemptCount = 0;
				SetTimeAttempt(slave, offset, finished);
			}

			public void SetTime(TimeSpan offset, TimeTaskFinished finished) {
				SetTime(view.slaveFunctionDetails != null, offset, finished);
			}

			/// <summary>
			/// Each attempt sends the set command and checks the resulting difference. It retries
			/// on failure or inaccuracy until MaxTimeSetAttempts is exceeded, then shows an error
			/// and returns null.
			/// </summary>
			private void SetTimeAttempt(bool slave, TimeSpan offset, TimeTaskFinished finished) {
				setTimeAttemptCount++;
				if (setTimeAttemptCount > MaxTimeSetAttempts) {
					view.Application.ShowError("Failed to set time accurately.");
					finished(null);
				} else {
					reader.SetTime(slave, offset);
					WaitForHardware(null, (bool success) => {
						// The offset is the difference the caller asked for. With offset 2s and a
						// measured difference of 2.05s, diff is 0.05s, which is within 0.1s, so it
						// is accepted and reported.
						TimeSpan diff = reader.TimeInStation.Difference - offset;
						if (success && TimeFunctions.Abs(diff) <= MaxTimeDiffSetTime) {
							finished(diff);
						} else {
							SetTimeAttempt(slave, offset, finished);
						}
					});
				}
			}

			private void PortOpenSuccess(ConfigBase masterConfig) {
				view.PortOpenSuccess(portReaderControlPtr, masterConfig);
			}

			public void TurnOffStation(TaskFinished finished) {
				reader.TurnOff(view.slaveFunctionDetails != null);
				WaitForHardware("Failed to turn off station.", finished);
			}

			/// <summary>
			/// Re-issues itself after each successful handshake, passing on any punch received.
			/// Polling therefore continues until a wait fails, and that failure ends the loop
			/// without calling received.
			/// </summary>
			public void PollDongleStart(PollDongleReceivedPunch received) {
				reader.PollDongleHandshakeMode();
				WaitForHardware("Failed to poll dongle.", (bool success) => {
					if (success) {
						PunchData punch = reader.GetNextPunch();
						if (punch != null) {
							received(punch);
						}
						PollDongleStart(received);
					}
				});
			}

			/// <summary>
			/// These pass-throughs send no wait through WaitForHardware, so no completion callback
			/// fires. Callers read results with the matching Get methods.
			/// </summary>
			public void WaitForAutosend(SiacStatusPunches includeSiacStatusPunches = SiacStatusPunches.None) {
				reader.WaitForAutosend(includeSiacStatusPunches);
			}

			public PunchData GetNextPunch() {
				return reader.GetNextPunch();
			}

			public void ReadPunchDataBackup() {
				reader.ReadPunchDataBackup(view.slaveFunctionDetails != null);
			}

			public PunchData[] GetBackupPunchData() {
				return reader.GetBackupPunchData();
			}

			public void WaitForDownload(bool acknowledgeImmediate, bool switchOffSiac, HardwareReader.ShouldReadSiacVoltageDelegate shouldReadSiacVoltage) {
				reader.WaitForDownload(acknowledgeImmediate, switchOffSiac, shouldReadSiacVoltage);
			}

			public void WaitForCardNumber(bool acknowledgeImmediate = true, CardBatteryLevel.BatteryStatus? minBatteryStatus = null, bool clearCard = false, bool switchOnSiac = false, bool checkClear = false) {
				reader.WaitForCardNumber(acknowledgeImmediate, minBatteryStatus, clearCard, switchOnSiac, checkClear);
			}

			public DownloadData GetNextDownload() {
				return reader.GetNextDownload();
			}

			public void ReadDownloadDataBackup() {
				reader.ReadDownloadDataBackup(view.slaveFunctionDetails != null);
			}

			public PunchDateTime GetMassStartTime() {
				return reader.MassStartTime;
			}

			public DownloadData[] GetBackupDownloadData() {
				return reader.GetBackupDownloadData();
			}

			public StationTime GetLastTime() {
				return reader.GetLastTime();
			}

			public void RequestAcknowledge() {
				reader.RequestAcknowledge();
			}

			/// <summary>
			/// Clears the pending task, counters and buffered input so that stale bytes or retries
			/// from an earlier connection cannot affect the next one.
			/// </summary>
			public void InitaliseReadyForConnect() {
				WaitForHardware(null, null);
				setTimeAttemptCount = 0;
				input.Clear();
				commandFailureCount = 0;
				commandRetryWaitCount = 0;
			}

			public void ClosePort() {
				PortReader myport = port;
				// The field is cleared before Close so that PortIsOpen, ConnectedPort and
				// SendOutputToHardware see the port as gone even if Close throws.
				port = null;
				if (myport != null) {
					myport.Close();
				}
				// While the application is exiting the view is not reset.
				if (!view.Application.IsExiting()) {
					view.InitaliseReadyForConnect();
				}
			}

			/// <summary>
			/// Sink for reader commands. Output is dropped when no port is open.
			/// </summary>
			private void SendOutputToHardware(byte[] data) {
				if (port != null) {
					port.Write(data);
				}
			}

			/// <summary>
			/// Runs once per poll for an open port. It detects a lost device, drains the port,
			/// extracts complete messages, handles command failures and retries, then settles the
			/// pending task. Afterwards it updates progress and shows any reader errors.
			/// </summary>
			public void PollForData() {
				if (port != null) {
					if (!port.IsOpen()) {
						view.Application.ShowError("Master Station not responding. Has it been unplugged?");
						view.ClosePorts();
					} else {
						bool request = false;
						try {
							bool eob = false;
							// Keeps reading while each read fills the whole 64-byte buffer. A
							// short read, including zero bytes, means the port is drained for this
							// poll.
							while (!eob) {
								Byte[] buffer = new Byte[BufferSize];
								uint numBytesRead = port.Read(buffer);
								for (int x = 0; x != numBytesRead; x++) {
									input.Add(buffer[x]);
								}
								eob = numBytesRead != buffer.Length;
							}

							eob = false;
							// Grows a prefix of input one byte at a time until the reader says it
							// forms a complete message. That prefix is then removed and processed,
							// and scanning restarts from the front. If no prefix completes, the
							// loop ends and the partial bytes wait for the next poll.
							while (!eob && input.Count > 0) {
								eob = true;
								List<Byte> singleInput = new List<Byte>();
								for (int x = 0; x != input.Count; x++) {
									singleInput.Add(input[x]);
									if (reader.InputFinished(singleInput.ToArray())) {
										eob = false;
										input.RemoveRange(0, singleInput.Count);
										string error = reader.ProcessInput(singleInput.ToArray());
										if (String.IsNullOrEmpty(error)) {
											commandFailureCount = 0;
											if (view.slaveButton != null) {
												view.slaveButton.Text = view.slaveFunctionDetails.Label;
											}
										} else {
											// After a bad response all buffered bytes are dropped,
											// since the stream position is no longer reliable. A
											// resend is scheduled while the failure count is
											// within the limit.
											input.Clear();
											commandFailureCount++;
											if (commandFailureCount <= MaxCommandRetryAttempts(view.onSlaveFunction)) {
												commandRetryWaitCount = CommandRetryWaitCount(view.onSlaveFunction, commandFailureCount);
												if (view.onSlaveFunction) {
													view.slaveButton.Text = "Retrying..." + commandFailureCount.ToString();
												}
											} else {
												view.Application.ShowError(error);
												commandFailureCount = 0;
												// Once retries run out, the error is shown and
												// request is set so that any pending task fails in
												// this same poll instead of waiting for the timeout.
												request = true;
												if (view.onSlaveFunction) {
													view.SlaveFunctionFinish();
												}
											}
										}
										// Processes one message per pass, then rescans the
										// remaining input from the start.
										break;
									}
								}
							}
							// Counts down the scheduled retry. Exactly one resend happens when the
							// count reaches zero.
							if (commandRetryWaitCount > 0) {
								commandRetryWaitCount--;
								if (commandRetryWaitCount == 0) {
									reader.RetryLastCommand();
								}
							}
							if (waitForHardwareFinished != null) {
								if (reader.TaskCompleted) {
									TaskFinished finished = waitForHardwareFinished;
									// The slot is cleared before the callback runs because most
									// callbacks arm a new wait straight away, and clearing it
									// afterwards would remove that new wait.
									WaitForHardware(null, null);
									finished(true);
								} else {
									waitForHardwareCount++;
									// A retry in progress keeps the timeout from running out; the
									// 100-poll window starts over once the retry countdown ends.
									if (commandRetryWaitCount > 0) {
										waitForHardwareCount = 0;
									}
									if (request || waitForHardwareCount >= WaitForHardwareCount) {
										TaskFinished finished = waitForHardwareFinished;
										string errFailure = waitForHardwareErrorFail;
										WaitForHardware(null, null);
										if (!string.IsNullOrEmpty(errFailure)) {
											view.Application.ShowError(errFailure);
										}
										finished(false);
									}
								}
							}
						} catch (Exception ex) {
							// Exceptions from reading or processing are logged so that one bad
							// poll does not stop later polls. The error display below still runs.
							view.Application.LogException(ex);
						}
						if (view.progress != null) {
							view.progress.Value = reader.PercentageComplete;
						}
						HardwareReader.HardwareError error2;
						// Drains every queued reader error, showing each one. An error that ended
						// the task also ends a running slave function.
						while ((error2 = reader.GetNextError()) != null) {
							if (error2.Exception != null) {
								view.Application.LogExceptionNonVocal(error2.Exception);
							}
							view.Application.ShowError(error2.MessageToShow(view.Application));
							if (error2.EndedTask && view.onSlaveFunction) {
								view.SlaveFunctionFinish();
							}
						}
					}
				}
			}

			/// <summary>
			/// Reads the slave station's config and requires a BS789Config. A wrong type, a failed
			/// read or a SlaveFunction result of false each end the slave function.
			/// </summary>
			public void SlaveFunctionStart() {
				reader.GetStationConfiguration(true);
				WaitForHardware("Failed to read slave station configuration.", (bool success) => {
					if (success) {
						BS789Config slaveStation = reader.StationConfiguration as BS789Config;
						if (slaveStation == null) {
							view.Application.ShowError("Unknown/unexpected station class: " + reader.StationConfiguration.GetType().ToString());
							view.SlaveFunctionFinish();
						} else if (!view.SlaveFunction(slaveStation)) {
							view.SlaveFunctionFinish();
						}
					} else {
						view.SlaveFunctionFinish();
					}
				});
			}

			/// <summary>
			/// Sends a hardware presence check to the reader when the slave function ends.
			/// </summary>
			public void SlaveFunctionFinish() {
				reader.CheckHardwarePresent();
			}
		}

		/// <summary>
		/// Common surface over serial and HID devices so the control can open, probe, read, write
		/// and close either one the same way.
		/// </summary>
		abstract private class PortReader {
			public abstract void Open(bool isRadio);
			public abstract bool IsOpen();
			public abstract uint Read(byte[] buffer);
			public abstract void Write(byte[] data);
			public abstract void Close();
			private string portName;
			public PortReader(string portName) {
				this.portName = portName;
			}
			public string PortName { get { return portName; } }
		}

		private class PortReaderSerial : PortReader {
			private SerialPort port;
			public PortReaderSerial(COMPortSerial comPort, HardwareReader.BaudRate baudRate)
				: base(comPort.PortName) {
				port = new SerialPort(comPort.PortName, CalcBaudRate(baudRate));
			}
			/// <summary>
			/// DTR is enabled only in radio mode, after the port is open.
			/// </summary>
			public override void Open(bool isRadio) {
				port.Open();
				if (isRadio) {
					port.DtrEnable = true;
				}
			}
			public override bool IsOpen() {
				if (port == null) {
					return false;
				} else if (!port.IsOpen) {
					return false;
				} else {
					try {
						// Reading BytesToRead is used as a liveness probe: if it throws, the
						// device counts as gone and PollForData closes every port.
						int temp = port.BytesToRead;
						return true;
					} catch (Exception) {
						return false;
					}
				}
			}
			public override uint Read(byte[] buffer) {
				int numBytesRead = 0;
				// Read is called only when bytes are already waiting, so a poll never blocks on an
				// idle port.
				if (port.BytesToRead > 0) {
					numBytesRead = port.Read(buffer, 0, buffer.Length);
				}
				return (uint)numBytesRead;
			}
			public override void Write(byte[] data) {
				port.Write(data, 0, data.Length);
			}
			/// <summary>
			/// Close is skipped for a port that is not open, and errors while closing are ignored.
			/// </summary>
			public override void Close() {
				if (port.IsOpen) {
					try {
						port.Close();
					} catch (Exception) {
						//ignore this
					}
				}
			}
		}

		private class PortReaderHID : PortReader {
			private COMPortHID comPort;
			private HardwareReader.BaudRate baudRate;
			/// <summary>
			/// Null until Open succeeds and again after Close, which is what IsOpen relies on.
			/// </summary>
			private IntPtr? devicePtr;
			public PortReaderHID(COMPortHID comPort, HardwareReader.BaudRate baudRate)
				: base(comPort.PortName) {
				this.comPort = comPort;
				this.baudRate = baudRate;
			}

			public override void Open(bool isRadio) {
				IntPtr temp = new IntPtr();
				// Every driver call goes through CheckReturnCode, so a failure at any step of Open
				// stops the remaining setup.
				SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Open(ref temp, comPort.DeviceNum, comPort.VID, comPort.PID), "Failed to open port");
				devicePtr = temp;
				// Configures 8 data bits, no parity, the short stop bit setting and no flow
				// control, at the baud rate derived from the chosen speed.
				SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_SetUartConfig(devicePtr.Value, (uint)CalcBaudRate(baudRate), (byte)SLABHIDTOUART_DLL.SLABHIDTOUART.UART_Data.DATA_BITS_8, (byte)SLABHIDTOUART_DLL.SLABHIDTOUART.UART_Parity.NO_PARITY, (byte)SLABHIDTOUART_DLL.SLABHIDTOUART.UART_StopBits.SHORT_STOP_BIT, (byte)SLABHIDTOUART_DLL.SLABHIDTOUART.UART_FlowControl.NO_FLOW_CONTROL), "Failed to set Baud rate");
				SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_SetTimeouts(devicePtr.Value, 1, 1000), "Failed to set timeouts");
				// Both buffers are flushed so that bytes left from before the open are not parsed
				// as replies.
				SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_FlushBuffers(devicePtr.Value, true, true), "Failed to flush buffers");
			}

			public override bool IsOpen() {
				if (!devicePtr.HasValue) {
					return false;
				} else {
					try {
						Byte temp = 0;
						Byte temp2 = 0;
						// Querying the part number is used as a liveness probe. Any non-success
						// code, or any exception, counts as closed.
						var rtn = (SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode)SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_GetPartNumber(devicePtr.Value, ref temp, ref temp2);
						return rtn == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS;
					} catch (Exception) {
						return false;
					}
				}
			}

			public override uint Read(byte[] buffer) {
				uint numBytesRead = 0;
				var rtn = (SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode)SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Read(devicePtr.Value, buffer, BufferSize, ref numBytesRead);
				// A read timeout is normal when no data is waiting. It returns the count actually
				// read, possibly 0, which ends the drain loop in PollForData.
				if (rtn == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_SUCCESS
					|| rtn == SLABHIDTOUART_DLL.SLABHIDTOUART.ReturnCode.HID_UART_READ_TIMED_OUT) {
					//ignore
				} else {
					throw new InvalidOperationException("Failed to read data: " + rtn.ToString());
				}
				return numBytesRead;
			}

			public override void Write(byte[] data) {
				uint numBytesWritten = 0;
				SLABHIDTOUART_DLL.SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Write(devicePtr.Value, data, (uint)data.Length, ref numBytesWritten), "Failed to write data");
				// A partial write counts as an error, and the exception that follows is logged by
				// the polling code.
				if (numBytesWritten != data.Length) {
					throw new InvalidOperationException("Unexpected error - not all data written to HID device.");
				}
			}

			public override void Close() {
				try {
					SLABHIDTOUART_DLL.SLABHIDTOUART.HidUart_Close(devicePtr.Value);
					//ignore the return code
				} catch (Exception) {
					//ignore any exceptions
				} finally {
					// The handle is cleared even if closing throws, so the device is then reported
					// as not open.
					devicePtr = null;
				}
			}
		}

		/// <summary>
		/// Result of a config check. A null HardwareIncorrect means the config is acceptable. A
		/// non-null one carries the message and, when set, a replacement config the user may
		/// accept.
		/// </summary>
		protected class HardwareIncorrect {
			private string errorMessage;
			private ConfigBase plugAndPlayToCorrect;

			/// <summary>
			/// A BS789Config always passes, and a BS11Config passes only when allowBS11 is set. Any
			/// other config is rejected with no replacement offered.
			/// </summary>
			public static HardwareIncorrect MasterStationCheck(ConfigBase masterConfig, bool allowBS11 = false) {
				if (masterConfig is BS789Config) {
					return null;
				} else if (masterConfig is BS11Config) {
					if (allowBS11) {
						return null;
					}
					return new HardwareIncorrect("You cannot use a BS11 for this task.");
				} else {
					return new HardwareIncorrect("Not a station - maybe an SRR dongle?");
				}
			}

			/// <summary>
			/// A BS789Config must already have AutoSend on, and no replacement is offered. A
			/// BS11Config passes only for one specific station type value with software version
			/// below 700. A dongle without AutoSend is offered a config on the same channel with
			/// AutoSend and EnhancedMode on.
			/// </summary>
			public static HardwareIncorrect AutoSendCheck(ConfigBase masterConfig) {
				if (masterConfig is BS789Config) {
					//Always want AutoSend on
					if ((masterConfig as BS789Config).AutoSend) {
						return null;
					} else {
						return new HardwareIncorrect("Not in Auto send!");
					}
				} else if (masterConfig is BS11Config) {
					//BS11's (older than V.7.00) have autosend function
					if ((int)masterConfig.StationType != 52635 || masterConfig.SoftwareVersion >= 700) {
						return new HardwareIncorrect("This station is not capable of Auto send.");
					} else {
						return null;
					}
				} else if (masterConfig is DongleConfig) {
					//Always want to check AutoSend
					if ((masterConfig as DongleConfig).AutoSend) {
						return null;
					} else {
						DongleConfig plugandPlay = null;
						plugandPlay = new DongleConfig();
						plugandPlay.AutoSend = true;
						plugandPlay.EnhancedMode = true;
						plugandPlay.Channel = (masterConfig as DongleConfig).Channel;
						return new HardwareIncorrect("Not in Auto send!", plugandPlay);
					}
				} else {
					return new HardwareIncorrect("Unknown/unexpected station class: " + masterConfig.GetType().ToString());
				}
			}

			/// <summary>
			/// A BS11Config that fails the type and version test is rejected at once with no
			/// replacement. Otherwise course mismatches and a missing AutoSend on a BS789Config are
			/// collected, and any errors lead to a replacement with AutoSend on.
			/// </summary>
			public static HardwareIncorrect AutoSendCheck(StationConfigBase masterConfig, StationConfigCourse[] allowedStationConfig) {
				if (masterConfig is BS11Config) {
					//BS11's (older than V.7.00) have autosend function
					if ((int)masterConfig.StationType != 52635 || masterConfig.SoftwareVersion >= 700) {
						return new HardwareIncorrect("This station is not capable of Auto send.");
					}
				}
				List<string> errors = new List<string>();
				string err = CheckStationConfigCourse(masterConfig, allowedStationConfig);
				if (!string.IsNullOrEmpty(err)) {
					errors.Add(err);
				}

				//Always want to check AutoSend
				if (masterConfig is BS789Config) {
					if (!(masterConfig as BS789Config).AutoSend) {
						errors.Add("Not in Auto send!");
					}
				}
				if (errors.Count == 0) {
					return null;
				} else {
					return CreatePlugAndPlay(masterConfig, errors.ToArray(), allowedStationConfig, true);
				}
			}

			public static HardwareIncorrect DownloadCheck(BS789Config stationConfig, StationConfigCourse[] allowedStationConfig = null, bool clearCard = false) {
				// With clearCard set this check always returns a non-null result: a firmware
				// message for versions below 700, a control code message if any allowed entry has
				// a code other than 1, and otherwise the disabled message.
				if (clearCard) {
					if (stationConfig.SoftwareVersion < 700) {
						return new HardwareIncorrect("Your master station needs a firmware upgrade in order to clear SI-Cards.");
					}
					if (allowedStationConfig != null) {
						foreach (StationConfigCourse scc in allowedStationConfig) {
							if (scc.ControlCode != null) {
								if (scc.ControlCode != 1) {
									return new HardwareIncorrect("Control Code must be 1 in order to clear SI-Cards.");
								}
							}
						}
					}
					return new HardwareIncorrect("Clear SI-Cards currently disabled!");
				}
				List<string> errors = new List<string>();
				//Check Station Mode
				if (allowedStationConfig == null) {
					// Without an allowed list the station must be in Download mode. With a list,
					// the station must match one of its entries instead.
					if (stationConfig.StationMode.StationMode != StationMode.Download) {
						errors.Add("Mode must be " + CommonFunctions.FormatEnumName(StationMode.Download.ToString()));
					} else if (clearCard && stationConfig.ControlCode != 1) {
						errors.Add("Code must be 1 for Clear");
					}
				} else {
					string err = CheckStationConfigCourse(stationConfig, allowedStationConfig);
					if (!string.IsNullOrEmpty(err)) {
						errors.Add(err);
					}
				}

				//Always want auto send off
				if (stationConfig.AutoSend) {
					// AutoSend and legacy protocol must both be off whatever the mode. Each
					// problem adds its own text, and the texts are joined into one message.
					errors.Add("Shouldn't be in Auto send");
				}
				//Always want legacy protocol off
				if (stationConfig.LegacyProtocol) {
					errors.Add("Shouldn't be in Legacy Protocol");
				}

				if (errors.Count == 0) {
					return null;
				} else {
					// With no allowed list the replacement is built from the default Download
					// list. The replacement always has AutoSend off.
					return CreatePlugAndPlay(stationConfig, errors.ToArray(), allowedStationConfig ?? GetAllowedDownloadConfig(), false, clearCard);
				}
			}

			/// <summary>
			/// Builds the error result and, when it can, a replacement config based on the best
			/// allowed entry. If no entry has a mode, no code can be derived, or the existing
			/// config is neither BS11 nor BS789, the result carries the message only, so the
			/// connect shows the error and closes.
			/// </summary>
			private static HardwareIncorrect CreatePlugAndPlay(StationConfigBase existingConfig, string[] errors, StationConfigCourse[] allowedStationConfig, bool autoSend, bool rdoClearCard = false) {
				StationConfigBase plugAndPlayStationConfig = null;
				StationConfigCourse bestScc = PickBestAllowedConfig(allowedStationConfig);
				if (bestScc != null) {
					if (bestScc.StationMode != null) {
						int? controlCode = bestScc.ControlCode;
						// Entries without a control code get a default only for three modes:
						// ControlForPunchReading gives 1, the portrait variant gives 5, and
						// Download gives 1 when clearing cards and 2 otherwise. Any other mode
						// leaves the code null, so no replacement is built.
						if (controlCode == null) {
							switch (bestScc.StationMode.Value) {
								case StationMode.ControlForPunchReading:
									controlCode = 1;
									break;
								case StationMode.ControlForPunchReadingPortraitControl:
									controlCode = 5;
									break;
								case StationMode.Download:
									if (rdoClearCard) {
										controlCode = 1;
									} else {
										controlCode = 2;
									}
									break;
							}
						}
						if (controlCode != null) {
							if (existingConfig is BS11Config) {
								plugAndPlayStationConfig = new BS11Config();
							} else if (existingConfig is BS789Config) {
								plugAndPlayStationConfig = new BS789Config();
								(plugAndPlayStationConfig as BS789Config).AutoSend = autoSend;
							}
							if (plugAndPlayStationConfig != null) {
								plugAndPlayStationConfig.StationMode = new StationModeAndBeacon(bestScc.StationMode.Value);
								plugAndPlayStationConfig.ControlCode = controlCode.Value;
								// A new config object is created rather than changing the
								// station's current one, so only mode, code, working time (always
								// 10 minutes) and, for BS789, AutoSend are set explicitly.
								plugAndPlayStationConfig.WorkingTime = TimeSpan.FromMinutes(10);
							}
						}
					}
				}

				// Errors are joined with "; ", for example "Shouldn't be in Auto send; Shouldn't
				// be in Legacy Protocol".
				return new HardwareIncorrect(string.Join("; ", errors), plugAndPlayStationConfig);
			}

			public HardwareIncorrect(string errorMessage, ConfigBase plugAndPlayToCorrect = null) {
				this.errorMessage = errorMessage;
				this.plugAndPlayToCorrect = plugAndPlayToCorrect;
			}
			public string ErrorMessage { get { return errorMessage; } }
			public ConfigBase PlugAndPlayToCorrect { get { return plugAndPlayToCorrect; } }
		}

		/// <summary>
		/// Entry order matters because PickBestAllowedConfig keeps the earliest entry with a mode
		/// unless a later one adds a control code. SIAC modes are added only on request, sprinter
		/// modes and the other punch modes can each be left out, and disabling both with no SIAC
		/// gives an empty list.
		/// </summary>
		protected static StationConfigCourse[] GetAllowedPunchDataConfig(bool includeSiacFunctions = false, bool includeSprinter = true, bool includeOthers = true) {
			List<StationConfigCourse> allowedStationConfig = new List<StationConfigCourse>();
			if (includeSiacFunctions) {
				allowedStationConfig.Add(new StationConfigCourse(StationMode.OperationSiac));
			}
			if (includeOthers) {
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReading));
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReadingPortraitControl));
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlBsfIof));
			}
			if (includeSprinter) {
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReadingSprinter));
			}
			if (includeOthers) {
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReadingAdvanced));
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReadingLiveSplit));
			}
			if (includeSprinter) {
				allowedStationConfig.Add(new StationConfigCourse(StationMode.ControlForPunchReadingSprinterLiveSplit));
			}
			return allowedStationConfig.ToArray();
		}

		/// <summary>
		/// Download is always allowed; printout stations are added only when requested.
		/// </summary>
		protected static StationConfigCourse[] GetAllowedDownloadConfig(bool includePrintout = false) {
			List<StationConfigCourse> allowedDownloadConfig = new List<StationConfigCourse>();
			allowedDownloadConfig.Add(new StationConfigCourse(StationMode.Download));
			if (includePrintout) {
				allowedDownloadConfig.Add(new StationConfigCourse(StationMode.PrintoutStation));
			}
			return allowedDownloadConfig.ToArray();
		}

		/// <summary>
		/// Keeps the input order and drops entries without a mode. Each entry is added at most once
		/// even if allowedModes lists its mode twice. An empty mode list throws rather than
		/// returning nothing.
		/// </summary>
		public static StationConfigCourse[] FilterAllowedConfig(StationConfigCourse[] input, params StationMode[] allowedModes) {
			if (allowedModes.Length == 0) {
				throw new ArgumentException("Allowed modes cannot be zero length.");
			}
			List<StationConfigCourse> allowed = new List<StationConfigCourse>();
			foreach (StationConfigCourse scc in input) {
				if (scc.StationMode != null) {
					foreach (StationMode mode in allowedModes) {
						if (scc.StationMode == mode) {
							allowed.Add(scc);
							break;
						}
					}
				}
			}
			return allowed.ToArray();
		}

		/// <summary>
		/// Returns null when the station's course form matches any allowed entry. Otherwise it
		/// returns one message naming the actual config and every allowed one joined by " or "; an
		/// empty allowed list always yields the message.
		/// </summary>
		protected static string CheckStationConfigCourse(StationConfigBase stationConfig, StationConfigCourse[] allowedStationConfig) {
			StationConfigCourse scc = stationConfig.ToStationConfigCourse();
			foreach (StationConfigCourse allowed in allowedStationConfig) {
				if (scc.EqualsCourseMatch(allowed, false)) {
					return null;
				}
			}
			return "Station is " + scc.ToString(true, true) + " but expected " + CommonFunctions.GenericJoin(" or ", allowedStationConfig, scc2 => scc2.ToString(true, true));
		}

		/// <summary>
		/// Only entries with a mode count. The first such entry is kept, and it is replaced only by
		/// a later entry that has a control code when the current one has none. For [A without
		/// code, B code 3, C code 4] the result is B; with no entries that have a mode the result
		/// is null.
		/// </summary>
		protected static StationConfigCourse PickBestAllowedConfig(StationConfigCourse[] allowedConfig) {
			StationConfigCourse bestScc = null;
			foreach (StationConfigCourse scc in allowedConfig) {
				if (scc.StationMode != null) {
					if (bestScc == null || (scc.ControlCode != null && bestScc.ControlCode == null)) {
						bestScc = scc;
					}
				}
			}
			return bestScc;
		}

		//Controls
		private SerialPortReaderControl[] serialPortReaderControls;
		/// <summary>
		/// View-level extra controls from the parameterless factory. They follow the same enable
		/// and visibility rules as the per-connection ones.
		/// </summary>
		private ConnectionControl[] extraConnectControls;
		private Button connect;
		private Button hide;
		private DataLabel connectionLegend;
		/// <summary>
		/// Null unless the view was built with a progress bar, which the constructor allows only
		/// for a single connection.
		/// </summary>
		private ProgressBar progress;
		private LayoutPanel slaveButtonRow;
		private Button slaveButton;
		private IControl[] slaveControls;
		/// <summary>
		/// True while a slave function runs. It selects the slave retry limits and "Retrying..."
		/// captions in PollForData.
		/// </summary>
		private volatile bool onSlaveFunction = false;
		/// <summary>
		/// Filled by index as each connection opens and cleared on every reset. PortOpened receives
		/// it once every slot is set.
		/// </summary>
		private ConfigBase[] masterConfigs;
	}
}
