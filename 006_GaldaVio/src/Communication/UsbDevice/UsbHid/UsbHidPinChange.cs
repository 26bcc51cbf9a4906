namespace GaldaVio.Communication.UsbDevice.UsbHid {
	/// <summary>
	///		Enumerates the possible events associated with changed pins of the
	///		RS-232 serial port
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.PinChanged"/>
	public enum UsbHidPinChange {
		/// <summary>
		///		A break signal has been detected
		/// </summary>
		Break = 0x0040,
		/// <summary>
		///		The Carrier Detect (<c>CD</c>) signal has changed state.
		/// </summary>
		CdChanged = 0x0020,
		/// <summary>
		///		The Clear To Send (<c>CTS</c>) signal has changed state.
		/// </summary>
		CtsChanged = 0x0008,
		/// <summary>
		///		The Data Set Ready (<c>DSR</c>) signal has changed state.
		/// </summary>
		DsrChanged = 0x0010,
		/// <summary>
		///		A ring signal has been detected.
		/// </summary>
		Ring = 0x0100,
	}
}
