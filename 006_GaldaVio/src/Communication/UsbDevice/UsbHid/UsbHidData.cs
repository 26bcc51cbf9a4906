namespace GaldaVio.Communication.UsbDevice.UsbHid {

	/// <summary>
	///		Enumerates the different kinds of events relevant to data
	///		transmitted via the <see cref="UsbHidSerialDevice"/> class
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.DataReceived"/>
	public enum UsbHidData {
		/// <summary>
		///		A character is available in the serial device's read buffer.
		/// </summary>
		Chars = 0x0001,
		/// <summary>
		///		The end of the file character has been received on the serial device.
		/// </summary>
		Eof = 0x0002,
	}
}
