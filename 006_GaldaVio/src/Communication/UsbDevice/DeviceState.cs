#region Using Directives


#endregion

namespace GaldaVio.Communication.UsbDevice {
	// Summary:
	//     Enumerates the USB device states
	public enum DeviceState {
		// Summary:
		//     Device is on-line
		D0Online,
		//
		// Summary:
		//     Device is suspended
		D1Suspended,
		//
		// Summary:
		//     Device is sleeping
		D2Sleeping,
		//
		// Summary:
		//     Device is powered down
		D3PwredDwn,
		//
		// Summary:
		//     Device is disconnected
		D4Disconnected,
		//
		// Summary:
		//     Device is busy
		D5Busy,
		//
		// Summary:
		//     Names of the configuration program for the same states
		Connected = D0Online,
		Disconnected = D4Disconnected,
		Busy = D5Busy
	}
}
