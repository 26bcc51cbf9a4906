/*
 * Carries a UsbHidError value. The public constructor leaves EventType at its default, and the
 * internal one sets it.
 */
using System;

namespace GaldaVio.Communication.UsbDevice.UsbHid
{
	public sealed class UsbHidErrorReceivedEventArgs : System.EventArgs
	{
		public UsbHidError EventType { get; private set; }

		public UsbHidErrorReceivedEventArgs()
		{
		}

		internal UsbHidErrorReceivedEventArgs(UsbHidError eventType)
		{
			EventType = eventType;
		}
	}
}
