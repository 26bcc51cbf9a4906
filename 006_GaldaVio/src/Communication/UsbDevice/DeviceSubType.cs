#region Using Directives


#endregion

namespace GaldaVio.Communication.UsbDevice {
	/// <summary>
	///		Enumerates the composite types of generic USB devices
	/// </summary>
	public enum DeviceSubType {
		/// <summary>
		///		There is no subtype specified
		/// </summary>
		None,
		/// <summary>
		///		Device is a USB-to-Serial Port HID of the Silicon Labs CP-2110/2114
		/// </summary>
		Cp2110,
		/// <summary>
		///		Device is a USB-to-Serial port HID of the Texas Instruments MSP430
		/// </summary>
		Msp430,
		/// <summary>
		///		Device is a virtual RS-232 serial port
		/// </summary>
		ComPort
	}
}
