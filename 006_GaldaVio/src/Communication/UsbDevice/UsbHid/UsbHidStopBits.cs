namespace GaldaVio.Communication.UsbDevice.UsbHid {

	/// <summary>
	///		Enumerates the number of stop bits used for serial data exchange
	///		via the <see cref="UsbHidSerialDevice"/> class
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.StopBits"/>
	public enum UsbHidStopBits {
		/// <summary>
		///		No stop bit is used.  This value is not supported by the
		///		Serial Device API.
		/// </summary>
		None = 0,
		/// <summary>
		///		One (1) stop bit is used.
		/// </summary>
		One = 1,
		/// <summary>
		///		Two (2) stop bits are used.
		/// </summary>
		Two = 2,
		/// <summary>
		///		One point five (1.5) stop bits are used.
		///		This feature is unsupported.
		/// </summary>
		OnePointFive = 3,
	}
}
