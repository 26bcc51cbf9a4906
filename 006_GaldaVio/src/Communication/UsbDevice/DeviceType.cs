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
		///		RS-232 serial port
		/// </summary>
		Serial,
		/// <summary>
		///		USB Human Interface Device
		/// </summary>
		UsbHid = 4
	}
}
