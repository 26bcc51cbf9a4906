namespace GaldaVio.Communication.UsbDevice.UsbHid {
	/// <summary>
	///		Enumerates the different kinds of errors relevant to data
	///		transmitted via the <see cref="UsbHidSerialDevice"/> class
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.ErrorReceived"/>
	public enum UsbHidError {
		/// <summary>
		///		Character-buffer overrun has occured.
		/// </summary>
		RxOver = 0x0001,
		/// <summary>
		///		A hardware buffer overrun has occured.
		/// </summary>
		Overrun = 0x0002,
		/// <summary>
		///		A parity error has occured.
		/// </summary>
		RxParity = 0x0004,
		/// <summary>
		///		A framing error has occured.
		/// </summary>
		Frame = 0x0008,
		/// <summary>
		///		Transmit buffer is full
		/// </summary>
		TxFull = 0x0100,
		/// <summary>
		///		The USB device has been disconnected.
		/// </summary>
		Disconnected = 0x00FF
	}
}
