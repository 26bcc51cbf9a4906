using System;

namespace GaldaVio.Communication.UsbDevice.UsbHid {
    /// <summary>
    ///     Represents the method that will handle the event raised, when disconnecting 
	///		the HID device manuallay
    /// </summary>
    public delegate void UsbHidDisconnectedEventHandler(object sender,
		EventArgs e);
}
