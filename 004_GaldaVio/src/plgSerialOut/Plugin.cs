using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GaldaVio;
using GaldaVio.Common;

namespace plgSerialOut
{
	/// <summary>
	/// Forwards every punch from a card readout or an online punch as one 211 instruction on the
	/// configured serial port. Settings live in a three-line file beside the plug-in assembly.
	/// </summary>
	public class Plugin : ReaderUI.Plugin.IPlugin_v20
	{
		private const string NAME = "GaldaVio Serial port output plug-in";
		private const string DESCRIPTION = "Outputs standard GaldaVio trigger punch records to be processed by third party evaluation software";
		private const string AUTHOR = "GaldaVio GmbH";

		private readonly string _configFilePath;

		private const string COMPATIBLE_VERSION = "2.*";

		private SerialPort _serialPort;

		/// <summary>
		/// Bit values of the mode byte. Only SUPPRESS_FINISH (16) is used here: it carries the SIAC
		/// 'card full' flag.
		/// </summary>
		public const int WINLAUFEN_SUPPRESS_CLEAR = 1;
		public const int WINLAUFEN_SUPPRESS_CHECK = 2; 
		public const int WINLAUFEN_SUPPRESS_START = 4;
		public const int WINLAUFEN_SUPPRESS_CONTROL = 8;
		public const int WINLAUFEN_SUPPRESS_FINISH = 16;

		//
		// I/O
		//
		/// <summary>
		/// Set default values if a parameter was not set yet 
		/// </summary>
		private void _defaultSettings()
		{
			if (string.IsNullOrEmpty(DeviceName))
			{
				DeviceName = "COM1";
			}
			// Only 4800 and 38400 are accepted; any other value, including 0 from an unset
			// property, falls back to 38400.
			if (Baudrate != 4800 && Baudrate != 38400)
			{
				Baudrate = 38400;
			}
			if (ProtocolFormat == ProtocolFormat.Unknown)
			{
				ProtocolFormat = ProtocolFormat.CompatibleProtocol;
			}
		}

		/// <summary>
		/// Loads configuration settings from file
		/// </summary>
		private void _loadConfiguration()
		{
			string[] content = null;
			try
			{
				// Encoding.Default is the ANSI code page, which must match the one used when
				// saving.
				content = File.ReadAllLines(_configFilePath, Encoding.Default);
			}
			catch (Exception ex)
			{
				OnExceptionOccured("Could not load settings from file " + _configFilePath, ex);
			}

			// set default settings if not set or loaded
			_defaultSettings();

			// unable to load config file
			if (content == null)
			{
				return;
			}

			// Line position defines meaning: 0 = device name, 1 = baud rate, 2 = protocol format.
			// Extra lines are ignored.
			for (int lineIdx = 0; lineIdx < content.Length; lineIdx++)
			{
				switch (lineIdx)
				{
					case 0:
						DeviceName = content[lineIdx];
						break;
					case 1:
						int tmpBaudrate = 38400;
						if (int.TryParse(content[lineIdx], out tmpBaudrate))
						{
							// A parsed baud rate is not range-checked here; _prepareDeviceSettings
							// corrects it later.
							Baudrate = tmpBaudrate;
						}
						break;
					case 2:
						int tmpProtocolFormat = 1;
						// An unparsable value leaves 0 from TryParse, so it maps to
						// AirPlusProtocol, as does every value except 1.
						int.TryParse(content[lineIdx], out tmpProtocolFormat);
						ProtocolFormat = tmpProtocolFormat == 1 ? ProtocolFormat.CompatibleProtocol : ProtocolFormat.AirPlusProtocol;
						break;
				}
			}
		}

		/// <summary>
		/// Saves configuration settings to file
		/// </summary>
		private void _saveConfiguration()
		{
			if (string.IsNullOrEmpty(_configFilePath))
			{
				return;
			}

			string configFileDir = Path.GetDirectoryName(_configFilePath);

			// create settings directory first if required
			if (!Directory.Exists(configFileDir))
			{
				try
				{
					Directory.CreateDirectory(configFileDir);
				}
				catch (Exception ex)
				{
					OnExceptionOccured("Failed to create settings directory: " + configFileDir, ex);
					return;
				}
			}

			// set default settings if not set yet
			_defaultSettings();
			var sbConfigString = new StringBuilder();
			sbConfigString.AppendLine(DeviceName);
			sbConfigString.AppendLine(Baudrate.ToString());
			// Written as the enum's integer, so AIR+ is 0 and compatible is 1, matching the
			// loader's test for 1.
			sbConfigString.AppendLine(string.Format("{0}", (int)ProtocolFormat));

			// save settings to file
			try
			{
				File.WriteAllText(_configFilePath, sbConfigString.ToString(), Encoding.Default);
			}
			catch (Exception ex)
			{
				OnExceptionOccured("Failed to write settings file: " + _configFilePath, ex);
			}
		}

		//
		// SERIAL
		//
		/// <summary>
		/// Prepare serial port settings
		/// </summary>
		/// <returns></returns>
		private bool _prepareDeviceSettings()
		{
			if (string.IsNullOrEmpty(DeviceName))
			{
				return false;
			}

			// "user-friendly" backup solution in case baudrate value is corrupt
			int hchk = Baudrate;
			if (hchk != 4800 && hchk != 38400)
			{
				Baudrate = 38400;
			}

			// parameter initialization
			try
			{
				// 8N1 with no handshake. Creating the object does not open the port;
				// _openSerialPort does that.
				_serialPort = new SerialPort(DeviceName)
				{
					Encoding = Encoding.Default,
					// DiscardNull, ParityReplace and ReceivedBytesThreshold keep their defaults: Mono's
					// SerialPort does not implement setting them, and with no parity on a port that is
					// only written to, the defaults work the same.
					BaudRate = Baudrate,
					Parity = System.IO.Ports.Parity.None,
					DataBits = 8,
					StopBits = StopBits.One,
					Handshake = Handshake.None
				};
			}
			catch (Exception ex)
			{
				OnExceptionOccured("Failed to prepare device " + DeviceName, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Close serial port
		/// </summary>
		private void _closeSerialPort()
		{
			if (string.IsNullOrEmpty(DeviceName))
			{
				return;
			}

			try
			{
				if (_serialPort.IsOpen)
				{
					_serialPort.Close();
				}
			}
			catch (Exception ex)
			{
				OnExceptionOccured("Failed to close device " + DeviceName, ex);
			}
		}

		/// <summary>
		/// Open serial port
		/// </summary>
		private void _openSerialPort()
		{
			if (string.IsNullOrEmpty(DeviceName))
			{
				return;
			}

			try
			{
				if (!_serialPort.IsOpen)
				{
					_serialPort.Open();
				}
			}
			catch (Exception ex)
			{
				OnExceptionOccured("Failed to open device " + DeviceName, ex);
			}
		}

		/// <summary>
		/// Sends single punch record through serial port
		/// </summary>
		/// <param name="punchData"></param>
		private void _sendRecordToSerialPort(CardPunchData punchData)
		{
			// return immediately if punchData is invalid
			if (punchData == null || punchData.IsMissingOrEmpty)
			{
				return;
			}

				// Byte 0 of the record: bit 7 (128) marks the AIR+ format. Bit 0 is set below for
				// code numbers above 255.
				var punchBuffer = new List<byte>()
					{
						(byte) (ProtocolFormat == ProtocolFormat.AirPlusProtocol ? 128 : 0)
					};

				// add CN (Code Number)
				punchBuffer[0] += (byte) (punchData.CodeNumber > 255 ? 1 : 0); // High CN bit
				// Example: code number 300 sets bit 0 of byte 0 and writes 300 & 0xFF = 44 here.
				punchBuffer.Add((byte) (punchData.CodeNumber & 0xff)); // Low 8 bit of CN

				// add SI-Id
				var siIdBuffer = Helper.GetSiidBytesFromNumber(punchData.SiidValue, true);
				// Any SI-Id that does not yield exactly 4 bytes is sent as four zeros, so the
				// record length stays fixed.
				if (siIdBuffer == null || siIdBuffer.Length != 4)
				{
					siIdBuffer = new byte[4];
				}
				punchBuffer.AddRange(siIdBuffer);

				// add mode
				byte modeByte = 0; // typically the operating mode and punch time mode are both 0 in backup readout mode
				modeByte += (byte) (punchData.CodeNumber > 255 ? 64 : 0); // Second highest bit of CN after 7
				modeByte += (byte) (ProtocolFormat == ProtocolFormat.AirPlusProtocol && punchData.SiacIsCardFull ? WINLAUFEN_SUPPRESS_FINISH : 0); // 'Full' SIAC flag is equal to this bit in 'Memory Full' mode
				modeByte += (byte) (ProtocolFormat == ProtocolFormat.AirPlusProtocol && punchData.SiacIsLowBattery ? 32 : 0); // 'Low battery' SIAC flag is equal to this bit
				// Day of week occupies bits 1..3. Bit 0 is the PM flag added below.
				modeByte += (byte) (((byte)punchData.DayOfWeek) << 1); // Day of week
				// AM/PM
				var punchSecsOfDay = (uint) punchData.PunchDateTime.TimeOfDay.TotalSeconds;
				if (punchSecsOfDay >= 24*3600)
					punchSecsOfDay -= punchSecsOfDay % (24*3600);
				// Time is sent as 12-hour seconds plus the PM bit. Example: 13:00:05 = 46805 s
				// becomes PM and 3605, which fits the ushort.
				if (punchSecsOfDay >= 12*3600)
				{
					modeByte++;
					punchSecsOfDay -= 12*3600;
				}
				punchBuffer.Add(modeByte);

				// add punching time
				// time of day in s
				var praw = BitConverter.GetBytes((ushort) punchSecsOfDay);
				// BitConverter is little-endian on Windows; reversing makes the time big-endian on
				// the wire.
				Array.Reverse(praw);
				punchBuffer.AddRange(praw);

				// add subsecs in 1/256ths
				byte punchSubsecs = 0;
				if (punchData.PunchDateTimeValidMs)
				{
					// Milliseconds scaled to 1/256 s. Example: 500 ms gives 128. Values from 998
					// ms up round to 256, which the byte cast turns into 0.
					punchSubsecs = (byte) Math.Round(punchData.PunchDateTime.TimeOfDay.Milliseconds*256.0/1000);
				}
				punchBuffer.Add(punchSubsecs);

				if (ProtocolFormat == ProtocolFormat.AirPlusProtocol)
				{
					// Master modes are reported as Slave; other modes pass through as their
					// numeric value.
					byte operationModeByte = ((punchData.OperatingMode == OperatingMode.Master || punchData.OperatingMode == OperatingMode.ExtendedMaster) ? (byte) OperatingMode.Slave : (byte) punchData.OperatingMode);
					operationModeByte += (byte) ((punchData.BeaconTimingMode == BeaconTimingMode.Enlarged) ? 32 : 0);

					// Radio mode uses bits 6..7. Any mode not listed leaves them 0.
					switch (punchData.SrRadioFlags)
					{
						case AirPlusRadioMode.NormalMode:
							operationModeByte += 64;
							break;
						case AirPlusRadioMode.FastMode:
							operationModeByte += 128;
							break;
						case AirPlusRadioMode.SuperSlowMode:
							operationModeByte += 192;
							break;
					}
					punchBuffer.Add(operationModeByte);

					// Only the low 8 bits of record number and count are sent.
					punchBuffer.Add((byte) punchData.SiacRecordNo); // key number				
					punchBuffer.Add((byte) punchData.SiacRecordCount); // sum of punches
				}
				else
					punchBuffer.AddRange(new byte[] {0, 0, 0});

				// calculate checksum, wrap data
				var msg = new Instruction(211, punchBuffer.ToArray());

				// instruction is transmitted to PC only, no CRC needed
				var msgData = msg.GetCompleteInstruction(false);

				// A write failure is reported but not rethrown, so the remaining punches of a card
				// are still attempted.
				try
				{
					_serialPort.Write(msgData, 0, msgData.Length);
				}
				catch (Exception ex)
				{
					OnExceptionOccured("Failed to send data to device " + DeviceName, ex);
				}
		}

		//
		// PLUGIN LOG EVENT
		//
		/// <summary>
		/// If an exception occured the event is fired that is picked up by the ReaderUI Gui
		/// </summary>
		public event FileLoggerEventHandler PluginWriteLogEntry;
		public event FileLoggerEventHandler PluginExceptionOccured;

		/// <summary>
		/// Raises the exception occured event
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		private void OnExceptionOccured(string message, Exception ex)
		{
			if (PluginExceptionOccured != null)
			{
				PluginExceptionOccured(this, new FileLoggerEventArgs(message, ex));
			}
		}

		/// <summary>
		/// Raises the on write log entry event
		/// </summary>
		/// <param name="e"></param>
		private void OnWriteLogEntry(FileLoggerEventArgs e)
		{
			if (PluginWriteLogEntry != null)
			{
				PluginWriteLogEntry(this, e);
			}
		}

		//
		// INITIALIZE/DIPOSE PLUGIN 
		//
		public void Initialize()
		{
		}

		public void Dispose()
		{
		}

		#region Main Plugin

		/// <summary>
		/// Constructor 
		/// </summary>
		public Plugin()
		{
			// set configuration file path in current programm folder
			var pluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			_configFilePath = Path.Combine(pluginPath, "plgSerialOut.config");

			// load configuration from file
			_loadConfiguration();
		}

		/// <summary>
		/// After card has been readout, all records are saved
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void CardRead(object sender, GaldavioDataEventArgs e)
		{
			// return immediately if serial port is closed
			if (_serialPort == null || !_serialPort.IsOpen)
			{
				return;
			}

			// return immediately if no card data received
			if (!e.HasCards)
			{
				return;
			}

			// save 'Clear' punch
			if (!e.Cards[0].ClearPunch.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].ClearPunch);
			}

			// save reserve 'Clear' punch
			if (!e.Cards[0].ClearPunchReserve.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].ClearPunchReserve);
			}

			// save 'Check' punch
			if (!e.Cards[0].CheckPunch.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].CheckPunch);
			}

			// save 'Start' punch
			if (!e.Cards[0].StartPunch.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].StartPunch);
			}

			// save reserve 'Start' punch
			if (!e.Cards[0].StartPunchReserve.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].StartPunchReserve);
			}

			// save punches at controls
			foreach (CardPunchData punchData in e.Cards[0].ControlPunchList)
			{
				_sendRecordToSerialPort(punchData);
			}

			// save 'Finish' punch
			if (!e.Cards[0].FinishPunch.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].FinishPunch);
			}

			// save reserve 'Finish'
			if (!e.Cards[0].FinishPunchReserve.IsMissingOrEmpty)
			{
				_sendRecordToSerialPort(e.Cards[0].FinishPunchReserve);
			}
		}

		/// <summary>
		/// When in online control mode each punch is saved separately after receiving from a device
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnlineStampRead(object sender, GaldavioDataEventArgs e)
		{
			// return immediately if serial port is closed
			if (_serialPort == null || !_serialPort.IsOpen)
			{
				// do not raise exception to avoid log getting flooded if device is 
				// still in online control mode
				return;
			}

			// return immediately if no punch records are present
			if (!e.HasPunchData)
			{
				return;
			}

			// save one or more punch records as received
			foreach (var tmpPunchData in e.PunchData)
			{
				_sendRecordToSerialPort(tmpPunchData);
			}
		}

		#endregion

		#region IPluginInterface Members

		#region ConfigUI etc

		/// <summary>
		/// Main user interface of the plugin
		/// </summary>
		private readonly UserControl _myMainInterface = new ctlMain();

		/// <summary>
		/// Shows the configuration dialog unless the plugin is in use
		/// </summary>
		public void ShowConfigDialog(IWin32Window owner)
		{
			// Settings must not change while the port is open, because the open SerialPort keeps
			// the old name and rate.
			if (_serialPort != null && _serialPort.IsOpen)
			{
				MessageBox.Show("Cannot configure this plug-in when it is in use.", string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Changed values are only saved on the next Start or Stop.
			var frm = new FormConfig(DeviceName, Baudrate, ProtocolFormat);
			if (owner != null)
			{
				if (frm.ShowDialog(owner) == DialogResult.OK)
				{
					DeviceName = frm.DeviceName;
					Baudrate = frm.Baudrate;
					ProtocolFormat = frm.ProtocolFormat;
				}
			}
			else
			{
				if (frm.ShowDialog() == DialogResult.OK)
				{
					DeviceName = frm.DeviceName;
					Baudrate = frm.Baudrate;
					ProtocolFormat = frm.ProtocolFormat;
				}
			}
		}

		#endregion

		#region Processing

		/// <summary>
		/// Called when the plugin is started
		/// </summary>
		public void Start()
		{
			if (!_prepareDeviceSettings())
			{
				return;
			}

			// Saving after preparing stores the corrected baud rate even when opening then fails.
			_saveConfiguration();
			_openSerialPort();
		}

		/// <summary>
		/// Called when the plugin is stopped
		/// </summary>
		public void Stop()
		{
			// Settings are saved before closing, so a close failure does not lose them.
			_saveConfiguration();
			_closeSerialPort();
		}

		#endregion

		#region Plugin Config info

		/// <summary>
		/// Plugin description
		/// </summary>
		public string Description
		{
			get { return DESCRIPTION; }
		}

		/// <summary>
		/// Plugin author
		/// </summary>
		public string Author
		{
			get { return AUTHOR; }
		}

		/// <summary>
		/// Plugin host connection
		/// </summary>
		public ReaderUI.Plugin.IPluginHost_v20 Host { get; set; }

		/// <summary>
		/// Plugin Name, this appears on the GUI in the plugin tab
		/// </summary>
		public string Name
		{
			get { return NAME; }
		}

		/// <summary>
		/// Main user interface of the plugin
		/// </summary>
		public UserControl MainInterface
		{
			get { return _myMainInterface; }
		}

		/// <summary>
		/// Determine version of plugin
		/// </summary>
		public string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		/// <summary>
		/// Compatible version of ReaderUI
		/// </summary>
		public string CompatibleVersion
		{
			get { return COMPATIBLE_VERSION; }
		}

		/// <summary>
		/// Returns the configuration string of the plugin which appears on the GUI
		/// </summary>
		public string ConfigurationString
		{
			get
			{
				var sbConfStr = new StringBuilder();
				sbConfStr.AppendFormat("Device name: {0}{1}Baudrate: {2}{1}Protocol format: {3}", DeviceName, Environment.NewLine, Baudrate, ProtocolFormat == ProtocolFormat.AirPlusProtocol ? "AIR+ protocol" : "Compatible protocol");
				return sbConfStr.ToString();
			}
		}

		#endregion

		#endregion

		#region Plugin properties

		public string DeviceName { get; set; }

		public int Baudrate { get; set; }

		public ProtocolFormat ProtocolFormat { get; set; }

		#endregion
	}
}
