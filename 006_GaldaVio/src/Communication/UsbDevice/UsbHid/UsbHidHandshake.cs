namespace GaldaVio.Communication.UsbDevice.UsbHid {

	/// <summary>
	///		Enumerates the event handshaking protocol of HID devices
	///		used with the <see cref="UsbHidSerialDevice"/> class
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.Handshake"/>
	public enum UsbHidHandshake {
		/// <summary>
		///		The port will transmit data regardless of the state
		///		of the Clear To Send (<c>CTS</c>) or Data Set Ready
		///		(<c>DSR</c>) signals.
		/// </summary>
		None = 0x0000,
		/// <summary>
		///		The <c>RTS</c> signal will be set to high if there are
		///		bytes available in the serial device's read buffer.
		/// </summary>
		RequestToSend = 0x0001,
	}
}
