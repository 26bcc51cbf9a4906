namespace GaldaVio.Communication.UsbDevice.UsbHid {

	/// <summary>
    ///		Represents the method that will handle the event raised,
    ///		when a pin of the serial port has changed its state.  Pins of the
    ///		serial port include the Carrier Detect (<c>CD</c>), Clear To Send
    ///		(<c>CTS</c>), Data Set Ready (<c>DSR</c>), and Ring Indicator
    ///		(<c>Ring</c>) signals.
    /// </summary>
    public delegate void UsbHidPinChangedEventHandler(object sender, 
		UsbHidPinChange e);
}
