#region Using Directives


#endregion

namespace GaldaVio.Communication.UsbDevice {
	/// <summary>
	///		Enumerates the valid USB device types
	/// </summary>
	public enum DeviceType {
		/// <summary>
		///		No device
		/// </summary>
		None,
		/// <summary>
		///		No type given (a device list query then takes serial and HID devices)
		/// </summary>
		Unknown = -1,
		/// <summary>
		///		RS-232 serial port
		/// </summary>
		Serial = 1,
		/// <summary>
		///		USB Human Interface Device
		/// </summary>
		UsbHid = 4,
		/// <summary>
		///		USB serial port reached through an Android host
		/// </summary>
		AndroidUSBSerial = 5,
		Galdavio = 8,
		SerialPortRs232 = 16,
		SiBsMobile = 32
	}
}
