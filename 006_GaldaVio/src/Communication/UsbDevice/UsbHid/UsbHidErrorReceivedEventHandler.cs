namespace GaldaVio.Communication.UsbDevice.UsbHid {
	/// <summary>
    ///		Represents the method that will handle the
    ///		<see cref="UsbHidSerialDevice.ErrorReceived"/> event.
    /// </summary>
    public delegate void UsbHidErrorReceivedEventHandler(object sender,
		UsbHidError e);
}
