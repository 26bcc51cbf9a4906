/*
 * Carries a UsbHidPinChange value that only the internal constructor sets; the parameterless one
 * leaves the default.
 */
using System;

namespace GaldaVio.Communication.UsbDevice.UsbHid
{
	public sealed class UsbPinChangedEventArgs : System.EventArgs
	{
		public UsbHidPinChange EventType { get; private set; }

		public UsbPinChangedEventArgs()
		{
		}

		internal UsbPinChangedEventArgs(UsbHidPinChange eventType)
		{
			EventType = eventType;
		}
	}
}
