/*
 * Drives a HID-to-UART bridge through the SLAB_HID_TO_UART native calls and offers it through a
 * serial-port-like API. Devices are found by enumerating a fixed set of vendor/product pairs.
 * Setting DeviceName to "HID#" plus a serial resolves which pair and index Open will use. Open
 * gets a handle, sends the UART settings and checks them by reading them back, sets timeouts, then
 * starts a BackgroundWorker. Every 50 ms that worker polls status and reads up to 512 bytes into a
 * list guarded by _receiveLock, which Read, ReadExisting and DiscardInBuffer consume from the
 * caller's side. Close sets a flag the worker checks, waits, and then closes the handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using SLAB_HID_TO_UART;


namespace GaldaVio.Communication.UsbDevice.UsbHid
{
	public sealed class UsbHidDevice
	{
		internal const ushort VENDOR_ID = 0x10C4;
		internal const ushort PRODUCT_ID_SI_USB = 0x800A;
		internal const ushort PRODUCT_ID_AES = 0x800B;
		// CP2110 based products by Silicon Labs
		internal const ushort PRODUCT_ID_SI_HID = 0x89C6;
		internal const ushort PRODUCT_ID_AES_HID = 0x88C9;
		internal const ushort PRODUCT_ID_SILABS = 0xEA80;

		// MSP430 based version (since 2.53)
		internal const ushort VENDOR_GALNERA2 = 0x2047;		// Texas Instruments
		internal const ushort PRODUCT_GALNERA2 = 0x03ee;

		public const uint INFINITE_TIMEOUT = UInt32.MaxValue;
		public const uint DEFAULT_READ_TIMEOUT = 0;
		public const uint DEFAULT_WRITE_TIMEOUT = 1000;

		/// <summary>
		/// Milliseconds the receive loop sleeps before each status poll, so one pass takes at least
		/// this long.
		/// </summary>
		private const int SLEEP_TIME = 50;
		/// <summary>
		/// Size of the array given to each HidUart_Read call, which is the most one pass can
		/// append.
		/// </summary>
		private const int READ_SIZE = 512;
		
		/// <summary>
		/// Index of the device within the enumeration of its own vendor/product pair. The serial
		/// lookup sets it and HidUart_Open receives it.
		/// </summary>
		private uint _deviceNumber;
		private string _deviceSerial;

		/// <summary>
		/// Zero means no handle: IsOpen returns false for it without calling the library, and Close
		/// resets the handle to this value.
		/// </summary>
		private IntPtr _deviceHandle = (IntPtr)0;
		/// <summary>
		/// A successful serial lookup replaces this and the product id together with _deviceNumber.
		/// These defaults apply only until such a lookup succeeds.
		/// </summary>
		private ushort _deviceVendorId = VENDOR_ID;
		private ushort _deviceProductId = PRODUCT_ID_SI_USB;

		/// <summary>
		/// Close sets this and the receive loop tests it at the end of each pass.
		/// </summary>
		private bool _cancellationPending;
		private BackgroundWorker _receiveWorker;

		private Encoding _encoding = Encoding.Default;

		private uint _baudRate;
		private byte _dataBits = 8;
		/// <summary>
		/// Holds the break status last recorded by the receive loop. The BreakState setter writes
		/// to the device without changing this field.
		/// </summary>
		private bool _breakState;
		private uint _bytesToWrite;

		/// <summary>
		/// Bytes received but not yet consumed. The worker appends to the end, Read and
		/// ReadExisting remove from the front, and every access goes through _receiveLock.
		/// </summary>
		private List<byte> _receiveBuffer;
		private readonly object _receiveLock = new object();
		/// <summary>
		/// Limit for _receiveBuffer: appending the byte that brings its count to this value throws
		/// OverflowException inside the worker.
		/// </summary>
		private uint _readBufferSize = 4096;
		private uint _writeBufferSize = 2048;
		/// <summary>
		/// After each nonempty read, DataReceived fires if the buffered count is at least this
		/// value.
		/// </summary>
		private uint _receivedBytesThreshold = 1;

		public UsbHidStopBits StopBits { get; set; } = UsbHidStopBits.One;
		public uint WriteTimeout { get; set; } = DEFAULT_WRITE_TIMEOUT;

		public UsbHidDevice()
		{
		}

		public UsbHidDevice(string deviceName)
		{
			DeviceName = deviceName;
		}

		public UsbHidDevice(string deviceName, UInt32 baudRate) : this(deviceName)
		{
			BaudRate = baudRate;
		}

		public UsbHidDevice(string deviceName, UInt32 baudRate, UsbHidParity parity) : this(deviceName, baudRate)
		{
			Parity = parity;
		}

		public UsbHidDevice(string deviceName, UInt32 baudRate, UsbHidParity parity, Byte dataBits) : this(deviceName, baudRate, parity)
		{
			DataBits = dataBits;
		}

		public UsbHidDevice(string deviceName, UInt32 baudRate, UsbHidParity parity, Byte dataBits, UsbHidStopBits stopBits) : this(deviceName, baudRate, parity, dataBits)
		{
			StopBits = stopBits;
		}

		public UInt32 BaudRate
		{
			get
			{
				// Zero means no rate has been set, because the setter stores only the listed
				// nonzero rates. Reading the property before setting it therefore throws.
				if (_baudRate == 0)
					throw new System.ArgumentOutOfRangeException("The baud rate specified is less than or equal to zero, or is greater than the maximum allowable baud rate for the device.");

				return _baudRate;
			}
			set
			{
				// Only these 17 rates are accepted. Any other value, including 0, throws and
				// leaves the current rate unchanged.
				switch (value)
				{
					case 300:
					case 600:
					case 1200:
					case 2400:
					case 4800:
					case 9600:
					case 14400:
					case 19200:
					case 38400:
					case 56000:
					case 57600:
					case 115200:
					case 128000:
					case 230400:
					case 256000:
					case 460800:
					case 921600:
						_baudRate = value;
						break;
					default:
						throw new ArgumentOutOfRangeException("The baud rate specified is less than or equal to zero, or is greater than the maximum allowable baud rate for the device.");
				}
			}
		}

		public bool BreakState
		{
			get
			{
				if (!this.IsOpen)
					throw new InvalidOperationException("The specified device is not open.");

				return _breakState;
			}
			set
			{
				this._setBreakState(value);
			}
		}

		public uint BytesToRead
		{
			get
			{
				if (_receiveBuffer == null)
					throw new IOException("The device is in an invalid state.");
				if (!this.IsOpen)
					throw new InvalidOperationException("The specified device is not open.");

				lock (_receiveLock)
					return (UInt32)_receiveBuffer.Count;
			}
		}

		public uint BytesToWrite
		{
			get
			{
				if (!this.IsOpen)
					throw new InvalidOperationException("The specified device is not open.");

				return _bytesToWrite;
			}
		}

		public byte DataBits
		{
			get
			{
				return _dataBits;
			}
			set
			{
				// Only 5 to 8 are stored; _setUartConfig later turns them into the codes 0 to 3.
				switch (value)
				{
					case 5:
						this._dataBits = value;
						break;
					case 6:
						this._dataBits = value;
						break;
					case 7:
						this._dataBits = value;
						break;
					case 8:
						this._dataBits = value;
						break;
					default:
						throw new ArgumentOutOfRangeException("The data bits value is less than 5 or more than 8.");
				}
			}
		}

		public Encoding Encoding
		{
			get
			{
				return this._encoding;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("The UsbHidDevice.Encoding property was set to null.");
				// The value must equal one of the listed standard encodings. Anything else throws,
				// and the previous encoding stays in effect.
				if (value == Encoding.ASCII
				   | value == Encoding.UTF8
				   | value == Encoding.UTF32
				   | value == Encoding.Unicode
				   | value == Encoding.Default
				   | value == Encoding.Default)
				{
					this._encoding = value;
				}
				else
				{
					throw new ArgumentException("The UsbHidDevice.Encoding property was set to an encoding that is not System.Text.ASCIIEncoding, System.Text.UTF8Encoding, System.Text.UTF32Encoding, System.Text.UnicodeEncoding, one of the Windows single byte encodings, or one of the Windows double byte encodings.");
				}
			}
		}

		/// <summary>
		/// Only RequestToSend turns on flow control in _setUartConfig; every other value sends 0.
		/// </summary>
		public UsbHidHandshake Handshake { get; set; }

		public bool IsOpen
		{
			get
			{
				if (_deviceHandle == (IntPtr)0)
					return false;

				// A failed library query counts as closed rather than throwing, so every guard
				// that calls IsOpen reports "not open" in that case.
				int bOpened = 0;
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_IsOpened(_deviceHandle, ref bOpened) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
					return false;

				if (bOpened == 0)
					return false;

				return true;
			}
		}
                
		/// <summary>
		/// Cast straight to a byte for HidUart_SetUartConfig, so the enum's numeric value is what
		/// the device receives and what the readback is compared against.
		/// </summary>
		public UsbHidParity Parity { get; set; }

		public string DeviceName
		{
			get
			{
				// Returns "HID#" followed by the stored serial, or just "HID#" before any name has
				// been set.
				return "HID#" + _deviceSerial;
			}
			set
			{
				if (IsOpen)
					throw new System.InvalidOperationException("The specified device is open.");

				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException("The UsbHidDevice.DeviceName property was set to null. -or- The UsbHidDevice.DeviceName property was set to a value with a length of zero.");

				// The prefix is checked on the uppercased value. For example, "hid#ab12" passes
				// and yields serial "ab12", while "HID#" alone fails the length test.
				if (string.IsNullOrEmpty(value) || !value.ToUpper().StartsWith("HID#") || value.Length <= 4)
					throw new ArgumentException("The device name was not valid.");

				string deviceSerial = value.Substring(4);
				// Searches every vendor/product pair for the serial and, on a match, records its
				// index and pair for Open. The return value is ignored here, so an unmatched
				// serial is still stored and Open's own lookup throws later.
				_isValidDeviceBySerial(deviceSerial.ToUpper(), true);
				_deviceSerial = deviceSerial;
			}
		}

		public UInt32 ReadBufferSize
		{
			get
			{
				return _readBufferSize;
			}

			set
			{
				// Since the value is unsigned, this rejects only 0. The size must also be even and
				// set while closed: 4096 is stored, but 4095 throws IOException.
				if (value <= 0)
					throw new ArgumentOutOfRangeException("The ReadBufferSize value set is less than or equal to zero.");
				if (this.IsOpen)
					throw new InvalidOperationException("The ReadBufferSize property was set while the stream was open.");
				if ((value % 2) != 0)
					throw new IOException("The ReadBufferSize property was set to an odd integer value.");

				_readBufferSize = value;
			}
		}

		public uint ReadTimeout { get; set; }

		public uint ReceivedBytesThreshold
		{
			get
			{
				return _receivedBytesThreshold;
			}

			set
			{
				// Only 0 is rejected; a threshold of 1 makes every nonempty read raise
				// DataReceived.
				if (value <= 0)
					throw new ArgumentOutOfRangeException("The UsbHidDevice.ReceivedBytesThreshold value is less than or equal to zero.");

				_receivedBytesThreshold = value;
			}
		}

		public string SerialNumber
		{
			get
			{
				// Throws until DeviceName has been set.
				if(string.IsNullOrEmpty(_deviceSerial))
					throw new ArgumentNullException("The UsbHidDevice.PortName property was set to null.");

				return _deviceSerial;
			}
		}

		public string UsbHidPartNumber
		{
			get
			{
				if (!this.IsOpen)
                    throw new System.InvalidOperationException("The specified device is not open.");

				byte partNumber = 0;
				byte version = 0;
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetPartNumber(_deviceHandle, ref partNumber, ref version) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
                    throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HidUart_Open()).");

				// Part number 0x0B becomes digit 1 and any other value becomes 0. So 0x0B with
				// version 2 formats as "CP2111 v2", and anything else as "CP2110 v" plus the
				// version.
				partNumber = partNumber == 0x0B ? (byte)1 : (byte)0;

				return string.Format("CP211{0} v{1}", partNumber, version);
			}
		}

		public string Version
		{
			get
			{
				// Reports the version of the assembly containing this class, not of the device.
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		public UInt32 WriteBufferSize
		{
			get
			{
				return _writeBufferSize;
			}

			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("The WriteBufferSize value is less than or equal to zero.");

				if (this.IsOpen)
					throw new InvalidOperationException("The WriteBufferSize property was set while the device was open.");

				if ((value % 2) != 0)
					throw new IOException("The WriteBufferSize property was set to an odd integer value.");

				this._writeBufferSize = value;
			}
		}

		public event UsbHidDataReceivedEventHandler DataReceived;
		public event UsbHidErrorReceivedEventHandler ErrorReceived;
		public event UsbHidDisconnectedEventHandler Disconnected;

		private void OnDataReceived()
		{
			// Always reports UsbHidData.Chars, whatever was received.
			DataReceived?.Invoke(this, UsbHidData.Chars);
		}

		private void OnErrorReceived(UsbHidError error)
		{
			ErrorReceived?.Invoke(this, error);
		}

		private void OnDisconnected()
		{
			Disconnected?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Adds one DeviceInfo per device found for a single vendor/product pair, named HID0, HID1
		/// and so on by its index within that pair. Serial and path are filled only when their
		/// string queries succeed.
		/// </summary>
		private static void _enumDevices(ushort vendorId, ushort productId, DeviceSubType subType, ref List<DeviceInfo> devices)
		{
			uint numDevices = 0;
			// Only an invalid-parameter result stops here. Other failures fall through with
			// numDevices as the call left it.
			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetNumDevices(ref numDevices, vendorId, productId) == (int)e_Result.HID_UART_INVALID_PARAMETER)
				return;

			// Needed before the loop: numDevices is unsigned, so numDevices - 1 would wrap to
			// 4294967295 when it is 0.
			if (numDevices == 0)
				return;

			uint deviceNumber;
			DeviceInfo deviceInfo;
			StringBuilder stringBuilder;
			for (deviceNumber = 0; deviceNumber <= numDevices - 1; deviceNumber++)
			{
				deviceInfo = new DeviceInfo(DeviceType.UsbHid, subType, string.Format("HID{0}", deviceNumber));
				deviceInfo.DeviceInterface = "USB HID";
				deviceInfo.DeviceInstancePath = new DeviceInstancePath(vendorId, productId);

				stringBuilder = new StringBuilder(256);
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetString(deviceNumber, vendorId, productId, stringBuilder, (uint)HID_UART_GET_STRING_OPTIONS.HID_UART_GET_SERIAL_STR) == (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				{
					// Serials are stored uppercased, and lookups compare them case-insensitively.
					deviceInfo.DeviceSerial = stringBuilder.ToString().ToUpper();
				}

				stringBuilder = new StringBuilder(260);
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetString(deviceNumber, vendorId, productId, stringBuilder, (uint)HID_UART_GET_STRING_OPTIONS.HID_UART_GET_PATH_STR) == (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				{
					deviceInfo.DeviceInstancePath.InstancePath = stringBuilder.ToString();
				}

				devices.Add(deviceInfo);
			}
		}

		/// <summary>
		/// Needs an open handle; returns true on success or throws.
		/// </summary>
		private bool _setTimeouts(uint readTimeout, uint writeTimeout)
		{
			if (!this.IsOpen)
				throw new System.InvalidOperationException("The specified device is not open.");

			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_SetTimeouts(_deviceHandle, readTimeout, writeTimeout) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

			return true;
		}

		private void _setBreakState(bool value)
		{
			if (!this.IsOpen)
				throw new System.InvalidOperationException("The specified device is not open.");

			// Stops or starts the break on the device and returns on success. Any library failure
			// falls through to the IOException below.
			if (value == false)
			{
				if (CP2110_DLL.HidUart_StopBreak(_deviceHandle) == (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
					return;
			}
			else
			{
				if (CP2110_DLL.HidUart_StartBreak(_deviceHandle, 0) == (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
					return;            
			}

			throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");
		}

		private bool _setUartConfig()
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");
			
			// Setting the configuration of the CP2110 comprises setting the baud rate, parity, flow control, data bits, and stop bits.
			byte dataBits;
			// Data bits 5, 6 and 7 become codes 0, 1 and 2; 8, and any other value, becomes 3.
			switch (_dataBits)
			{
				case 5:
					dataBits = 0;
					break;
				case 6:
					dataBits = 1;
					break;
				case 7:
					dataBits = 2;
					break;
				default:
					dataBits = 3;
					break;
			}

			// Two and OnePointFive are both sent as code 1; One and every other value as 0.
			byte stopBits = (StopBits == UsbHidStopBits.Two || StopBits == UsbHidStopBits.OnePointFive) ? (byte)1 : (byte)0;
			byte flowControl = Handshake == UsbHidHandshake.RequestToSend ? (byte)1 : (byte)0;

			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_SetUartConfig(_deviceHandle, _baudRate, dataBits, (byte)Parity, stopBits, flowControl) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HidUart_SetUartConfig()).");

			// Retrieving the configuration of the CP 2110 comprises retrieving the baud rate, parity, flow control, data bits, and stop bits.
			uint readBaudRate = 0;
			byte readParity = 0, readDataBits = 0, readStopBits = 0, readFlowControl = 0;
			// Reading the settings back turns any value the device stored differently into an
			// ArgumentException, which Open lets propagate.
			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetUartConfig(_deviceHandle, ref readBaudRate, ref readDataBits, ref readParity, ref readStopBits, ref readFlowControl) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new IOException("An attempt to set the state of the underlying device failed (HidUart_GetUartConfig()).");

			if (_baudRate != readBaudRate || dataBits != readDataBits || (byte)Parity != readParity || stopBits != readStopBits || flowControl != readFlowControl)
				throw new ArgumentException("One or more parameter could not be set to the device, probably invalid values (HidUart_GetUartConfig()).");

			return true;
		}

		///<summary>Closes the port connection.
		///</summary>
		public void Close()
		{
			if (!this.IsOpen)
				throw new System.InvalidOperationException("The specified device is not open.");

			// The receive loop tests this flag only at the end of a pass (sleep, status poll,
			// read), so the 200 ms wait gives it time to leave before the handle closes. Clearing
			// the flag afterwards lets a later Open start a fresh loop.
			_cancellationPending = true;
			System.Threading.Thread.Sleep(200);
			_cancellationPending = false;

			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_Close(_deviceHandle) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

			// Zeroing the handle makes IsOpen false without a library call. If HidUart_Close
			// fails, the handle is kept and IOException is thrown.
			_deviceHandle = (IntPtr)0;
		}

		public void DiscardInBuffer()
		{
            if (!this.IsOpen)
                throw new InvalidOperationException("The device is closed. This can occur because the UsbHidDevice.Open method has not been called or the UsbHidDevice.Close method has been called.");

			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_FlushBuffers(_deviceHandle, 0, 1) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new System.IO.IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

			// Replaces the local list under the lock, so the worker's next append goes into the
			// new, empty list.
			lock (_receiveLock)
				_receiveBuffer = new List<byte>();
		}

		public void DiscardOutBuffer()
		{
            if (!this.IsOpen)
                throw new InvalidOperationException("The device is closed. This can occur because the UsbHidDevice.Open method has not been called or the UsbHidDevice.Close method has been called.");

			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_FlushBuffers(_deviceHandle, 1, 0) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new System.IO.IOException("The device is in an invalid state. - or - An attempt to set the state of the underlying device failed.");

			// Resets the BytesToWrite counter after the device flush succeeds.
			_bytesToWrite = 0;
		}

		///<summary>Opens the port connection for an instance of the UsbHidDevice class.
		///</summary>
		public void Open()
		{
			// Repeats the serial lookup so _deviceNumber, vendor and product match what is
			// connected now. Throws if the device is no longer present.
			if (!_isValidDeviceBySerial(this._deviceSerial, true))
				throw new System.InvalidOperationException("The device is not valid. - or - The specified device has been disconnected.");

			if (this.IsOpen)
				throw new System.InvalidOperationException("The specified device is open.");

			// _baudRate is unsigned, so this rejects only 0, meaning BaudRate was never set.
			if (this._baudRate <= 0u)
				throw new System.ArgumentOutOfRangeException("One or more of the properties for this instance are invalid. For example, the Parity, DataBits, or Handshake properties are not valid values; the BaudRate is less than or equal to zero; the ReadTimeout or WriteTimeout property is less than zero and is not InfiniteTimeout.");

			this._deviceHandle = (IntPtr)0;
			// On success _deviceHandle is filled in. Each known error code becomes an IOException
			// naming that code.
			switch (SLAB_HID_TO_UART.CP2110_DLL.HidUart_Open(ref _deviceHandle, _deviceNumber, _deviceVendorId, _deviceProductId))
			{
				case (int)e_Result.HID_UART_SUCCESS:
					break;
				case (int)e_Result.HID_UART_INVALID_DEVICE_OBJECT:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_INVALID_DEVICE_OBJECT).");
				case (int)e_Result.HID_UART_DEVICE_NOT_FOUND:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_DEVICE_NOT_FOUND).");
				case (int)e_Result.HID_UART_INVALID_PARAMETER:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_INVALID_PARAMETER).");
				case (int)e_Result.HID_UART_DEVICE_IO_FAILED:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_DEVICE_IO_FAILED).");
				case (int)e_Result.HID_UART_DEVICE_ACCESS_ERROR:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_DEVICE_ACCESS_ERROR).");
				case (int)e_Result.HID_UART_DEVICE_NOT_SUPPORTED:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HID_UART_DEVICE_NOT_SUPPORTED).");
				default:
					throw new System.IO.IOException("An attempt to set the state of the underlying device failed (HidUart_Open()).");
			}

			// Configuration and timeouts both require IsOpen to be true, so they must come after
			// HidUart_Open.
			if (!this._setUartConfig())
				return;
			if (!this._setTimeouts(ReadTimeout, WriteTimeout))
				return;

			// A fresh list is created before the worker starts, so BytesToRead and Read find it
			// and no bytes from an earlier session remain.
			this._receiveBuffer = new System.Collections.Generic.List<byte>();
			this._receiveWorker = new BackgroundWorker();
			this._receiveWorker.WorkerReportsProgress = true;
			this._receiveWorker.WorkerSupportsCancellation = true;
			this._receiveWorker.DoWork += new DoWorkEventHandler(this._receiveWorker_DoWork);
			this._receiveWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._receiveWorker_RunWorkerCompleted);
			this._receiveWorker.RunWorkerAsync();
		}

		public UInt32 Write(byte[] buffer, uint offset, uint count)
		{
			if (buffer == null || buffer.Length == 0)
				throw new ArgumentNullException("The buffer passed is null.");
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");
			// Example with a 10-element buffer: offset 4 and count 6 pass and copy elements 4 to
			// 9, while offset 4 and count 7 fail the next check because 11 > 10. An empty array is
			// rejected as if it were null.
			if (buffer.Length < offset | buffer.Length < count)
				throw new ArgumentOutOfRangeException("The offset or count parameters are outside a valid region of the buffer being passed. Either offset or count is less than zero.");
			if (buffer.Length < (offset + count))
				throw new ArgumentException("offset plus count is greater than the length of the buffer.");

			byte[] writeBuffer = new byte[count];
			// Only the selected range is copied into a new array, which _write sends whole.
			Array.ConstrainedCopy(buffer, (int)offset, writeBuffer, 0, (int)count);

			return this._write(writeBuffer);

		}

		public UInt32 Write(char[] buffer, uint offset, uint count)
		{
			if (buffer == null || buffer.Length == 0)
				throw new ArgumentNullException("The buffer passed is null.");
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");
			if (buffer.Length < offset | buffer.Length < count)
				throw new ArgumentOutOfRangeException("The offset or count parameters are outside a valid region of the buffer being passed. Either offset or count is less than zero.");
			if (buffer.Length < (offset + count))
				throw new ArgumentException("offset plus count is greater than the length of the buffer.");

			char[] writeChar = new char[count];
			Array.ConstrainedCopy(buffer, (int)offset, writeChar, 0, (int)count);
			byte[] writeBuffer;

			// The range is encoded with the current Encoding, so the bytes sent can differ from
			// count; UTF32, for example, gives 4 bytes per char.
			writeBuffer = _encoding.GetBytes(writeChar);

			return this._write(writeBuffer);
		}

		public UInt32 Write(string text)
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");

			// Empty text is rejected the same way as null.
			if (String.IsNullOrEmpty(text))
				throw new ArgumentNullException("Text is null or empty.");

			byte[] writeBuffer;
			writeBuffer = _encoding.GetBytes(text);

			return this._write(writeBuffer);
		}

		private UInt32 _write(byte[] buffer)
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");

			uint bytesWritten = 0;
			// Returns the count the library reports through bytesWritten; any non-success result
			// throws instead.
			if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_Write(_deviceHandle, buffer, (uint)buffer.Length, ref bytesWritten) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
				throw new IOException("An I/O error occured while writing to the device.");

			return bytesWritten;
		}

		/// <summary>
		/// Runs on a worker thread, so events raised here are raised on that thread, not the
		/// caller's.
		/// </summary>
		private void _receiveWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			UInt16 rxBytes = 0;
			UInt16 txBytes = 0;
			byte errorStatus = 0;
			byte breakStatus = 0;
			uint bytesRead = 0;

			do
			{
				System.Threading.Thread.Sleep(SLEEP_TIME);
				// Each pass polls status first. On success it records a break and raises
				// ErrorReceived for the overrun and parity bits, both in the same pass if both are
				// set.
				int status = SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetUartStatus(_deviceHandle, ref rxBytes, ref txBytes, ref errorStatus, ref breakStatus);
				switch (status)
				{
					case (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR:
						if (breakStatus != 0x00)
							_breakState = breakStatus != 0x00;
						if (errorStatus != 0)
						{
							if ((errorStatus & CP2110_DLL.HID_UART_READ_OVERRUN_ERROR) == CP2110_DLL.HID_UART_READ_OVERRUN_ERROR)
								OnErrorReceived(UsbHidError.RxOver);
							if ((errorStatus & CP2110_DLL.HID_UART_READ_PARITY_ERROR) == CP2110_DLL.HID_UART_READ_PARITY_ERROR)
								OnErrorReceived(UsbHidError.RxParity);
						}
						break;
					// An I/O failure is treated as the device going away: Disconnected is raised
					// and the worker returns at once, skipping HidUart_CancelIo.
					case (int)e_Result.HID_UART_DEVICE_IO_FAILED:
						e.Cancel = true;
						OnDisconnected();
						return;
					default:
						// Any other status ends the worker with this exception, which
						// _receiveWorker_RunWorkerCompleted reports as Disconnected.
						throw new IOException(string.Format("An attempt to set the state of the underlying device failed (HidUart_GetUartStatus() == {0}).", status));
				}

				// Process received bytes
				var readBuffer = new byte[READ_SIZE];

				switch(SLAB_HID_TO_UART.CP2110_DLL.HidUart_Read(_deviceHandle, readBuffer, (uint)readBuffer.Length, ref bytesRead))
				{
					case (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR:
					// A read timeout counts as success, so bytes delivered before it are kept.
					case (int)e_Result.HID_UART_READ_TIMED_OUT:
						if (bytesRead != 0)
						{
							_addBufferToReceiveBuffer(readBuffer, bytesRead);

							// The check uses the whole buffered count, unread bytes included. For
							// example, with threshold 10, 4 unread bytes plus 7 new gives 11 and
							// fires, and each later nonempty read fires again while the count
							// stays at 10 or more.
							if (this.BytesToRead >= this._receivedBytesThreshold)
							{
								OnDataReceived();
							}
						}
						break;
					default:
						throw new IOException("An I/O error occured while reading from the device (_receiveWorker_DoWork()).");

				}
			} while (!_cancellationPending && this.IsOpen);

			// Reached when Close has set the flag or IsOpen has turned false.
			SLAB_HID_TO_UART.CP2110_DLL.HidUart_CancelIo(_deviceHandle);
			e.Cancel = true;
		}

		private void _receiveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// An OverflowException from _addBufferToReceiveBuffer arrives here as e.Error and is
			// reported as RxOver; any other worker exception is reported as Disconnected. In both
			// cases the receive loop has already stopped.
			if (e.Error is OverflowException)
				OnErrorReceived(UsbHidError.RxOver);
			else if (e.Error != null)
				OnDisconnected();
		}

		/// <summary>
		/// Appends the first bytesRead bytes of buffer under the lock, creating the list if it is
		/// missing.
		/// </summary>
		private void _addBufferToReceiveBuffer(IList<byte> buffer, uint bytesRead)
		{
			if (bytesRead == 0)
				return;

			if (buffer == null || buffer.Count == 0)
				return;

			lock (_receiveLock)
			{
				if (_receiveBuffer == null)
					_receiveBuffer = new List<byte>();

				for (int i = 0; i < (int)bytesRead; i++)
				{
					_receiveBuffer.Add(buffer[i]);
					// Example with ReadBufferSize 4096: 4090 buffered plus a 10-byte read adds 6
					// more, throws when the count reaches 4096, and drops the remaining 4.
					if (_receiveBuffer.Count >= _readBufferSize)
					{
						throw new OverflowException("The read buffer is full.");
					}
				}
			}
		}

		/// <summary>
		/// Moves up to count bytes from the front of the received data into buffer, starting at
		/// index 0, removes them, and returns how many were moved.
		/// </summary>
		public uint Read(ref byte[] buffer, uint count)
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");
			if (buffer == null || buffer.Length == 0)
				throw new ArgumentNullException("The buffer passed is null.");
			if (count > buffer.Length)
				throw new ArgumentOutOfRangeException("Count is larger than the length of the buffer.");

			uint bytesRead = 0;
			// The lock covers the whole try, so the worker cannot append between the copy and
			// RemoveRange. Any failure inside is rethrown as IOException.
			lock (_receiveLock)
			try
			{
				for (var i = (uint)0; i < count; i++)
				{
					// Copying stops when buffered data runs out. For example, 5 buffered with
					// count 8 fills buffer[0..4], returns 5 and leaves the rest of buffer
					// untouched.
					if (i >= _receiveBuffer.Count)
						break;

					buffer[i] = _receiveBuffer[(int)i];
					bytesRead++;
				}

				_receiveBuffer.RemoveRange(0, (int)bytesRead);
			}
			catch (Exception ex)
			{
				throw new IOException("An I/O error occured while reading from the device.", ex);
			}

			return bytesRead;
		}

		public uint Read(ref char[] buffer, uint count)
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");
			if (buffer == null || buffer.Length == 0)
				throw new ArgumentNullException("The buffer passed is null.");
			if (count > buffer.Length)
				throw new ArgumentOutOfRangeException("Count is larger than the length of the buffer.");

			byte[] readBuffer = new byte[count];
			uint bytesRead = 0;
			lock (_receiveLock)
			try
			{
				for (var i = (uint)0; i < count; i++)
				{
					if (i >= _receiveBuffer.Count)
						break;

					readBuffer[i] = _receiveBuffer[(int)i];
					bytesRead++;
				}

				_receiveBuffer.RemoveRange(0, (int)bytesRead);
			}
			catch (Exception ex)
			{
				throw new IOException("An I/O error occured while reading from the device.", ex);
			}

			// buffer is replaced by decoding all count bytes of readBuffer, including the zero
			// bytes past bytesRead, and the return value counts bytes, not chars. Example with
			// UTF8, count 4 and "AB" buffered: buffer becomes 'A','B','\0','\0' and 2 is returned.
			buffer = _encoding.GetChars(readBuffer);

			return bytesRead;
		}

		public string ReadExisting()
		{
			if (!this.IsOpen)
				throw new InvalidOperationException("The specified device is not open.");

			string text = string.Empty;
			try
			{
				// Decodes all buffered bytes and removes them, so each call returns only new
				// text.
				lock (_receiveLock)
				{
					text = _encoding.GetString(_receiveBuffer.ToArray());
					_receiveBuffer.Clear();
				}
			}
			catch (Exception ex)
			{
				// Decoding or list failures surface as IOException, with the original exception as
				// the inner one.
				throw new IOException("An I/O error occured while reading from the device.", ex);
			}

			return text;
		}

		public static Version ManagedLibraryVersion
		{
			get
			{
				// Same assembly version as Version, returned as a Version object rather than a
				// string.
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		public static Version LibraryVersion
		{
			get
			{
				byte major = 0;
				byte minor = 0;
				int nrOfDevices = 0;
				Version version = new Version();

				// Returns null when the library call fails; otherwise only major and minor are
				// filled in.
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetLibraryVersion(ref major, ref minor, ref nrOfDevices) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
					return null;

				return new Version(major, minor, 0, 0);
			}
		}

		public static Version HidLibraryVersion
		{
			get
			{
				byte major = 0;
				byte minor = 0;
				int nrOfDevices = 0;
				Version v = new Version();

				// Same pattern as LibraryVersion, but queries the HID library's version.
				if (SLAB_HID_TO_UART.CP2110_DLL.HidUart_GetHidLibraryVersion(ref major, ref minor, ref nrOfDevices) != (int)HID_UART_DEVICE_CONFIG_STATUS.HID_UART_NO_ERROR)
					return null;

				return new Version(major, minor, 0, 0);
			}
		}

		/// <summary>Gets the USB HID devices connected to the current computer.
		/// </summary>
		public static IEnumerable<DeviceInfo> GetDevices()
		{
			List<DeviceInfo> devices = new List<DeviceInfo>();

			// Pairs are enumerated in this fixed order, which decides the final HID numbering.
			_enumDevices(VENDOR_ID, PRODUCT_ID_SI_USB, DeviceSubType.Cp2110, ref devices);
			_enumDevices(VENDOR_ID, PRODUCT_ID_SI_HID, DeviceSubType.Cp2110, ref devices);
			_enumDevices(VENDOR_ID, PRODUCT_ID_AES, DeviceSubType.Cp2110, ref devices);
			_enumDevices(VENDOR_ID, PRODUCT_ID_AES_HID, DeviceSubType.Cp2110, ref devices);
			_enumDevices(VENDOR_ID, PRODUCT_ID_SILABS, DeviceSubType.Cp2110, ref devices);

			// Since SDK 2.53
			_enumDevices(VENDOR_GALNERA2, PRODUCT_GALNERA2, DeviceSubType.Msp430, ref devices);


			// _enumDevices numbers devices within each pair, so names repeat across pairs, and
			// this loop renumbers the combined list. For example, two devices of the first pair
			// and one of the second arrive as HID0, HID1, HID0 and leave as HID0, HID1, HID2.
			// These names differ from the "HID#" plus serial form that DeviceName expects.
			for (int i = 0; i < devices.Count; i++)
			{
				devices[i].DeviceName = string.Format("HID{0}", i);
			}

			return devices;
		}

		/// <summary>
		/// Enumerates one vendor/product pair into devices, replacing the list, and matches the
		/// serial case-insensitively. With setDeviceNumber, a match records its index within that
		/// pair and the pair itself for Open.
		/// </summary>
		private bool _isValidDeviceBySerial(string deviceSerial, ushort vendorId, ushort productId, bool setDeviceNumber, ref List<DeviceInfo> devices)
		{
			devices = new List<DeviceInfo>();
			_enumDevices(vendorId, productId, DeviceSubType.None, ref devices);
			for (int i = 0; i < devices.Count; i++)
			{
				if (string.Compare(devices[i].DeviceSerial, deviceSerial, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					if (!setDeviceNumber)
						return true;
					this._deviceNumber = (ushort)i;
					this._deviceVendorId = vendorId;
					this._deviceProductId = productId;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tries the six vendor/product pairs in turn and stops at the first match. Its order
		/// differs from GetDevices, which decides which pair is used if one serial appears under
		/// two of them.
		/// </summary>
		private bool _isValidDeviceBySerial(string deviceSerial, bool setDeviceNumber)
		{
			List<DeviceInfo> devices = new List<DeviceInfo>();

			if (_isValidDeviceBySerial(deviceSerial, VENDOR_ID, PRODUCT_ID_SI_USB, setDeviceNumber, ref devices))
				return true;

			if (_isValidDeviceBySerial(deviceSerial, VENDOR_ID, PRODUCT_ID_AES_HID, setDeviceNumber, ref devices))
				return true;
			
			if (_isValidDeviceBySerial(deviceSerial, VENDOR_ID, PRODUCT_ID_SI_HID, setDeviceNumber, ref devices))
				return true;
			
			if (_isValidDeviceBySerial(deviceSerial, VENDOR_ID, PRODUCT_ID_AES, setDeviceNumber, ref devices))
				return true;
			
			if (_isValidDeviceBySerial(deviceSerial, VENDOR_GALNERA2, PRODUCT_GALNERA2, setDeviceNumber, ref devices))
				return true;
			
			if (_isValidDeviceBySerial(deviceSerial, VENDOR_ID, PRODUCT_ID_SILABS, setDeviceNumber, ref devices))
				return true;

			return false;
		}
	}
}
