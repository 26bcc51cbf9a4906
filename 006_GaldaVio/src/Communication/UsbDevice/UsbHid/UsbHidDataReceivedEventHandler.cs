namespace GaldaVio.Communication.UsbDevice.UsbHid {
	/// <summary>
    ///		Represents the method that will handle
    ///		the <see cref="UsbHidSerialDevice.DataReceived"/> event
    /// </summary>
    public delegate void UsbHidDataReceivedEventHandler(object sender,
		UsbHidData e);
}
