/*
 * Holds the UsbHidData kind for a data-received notification; only the internal constructor sets
 * it.
 */
namespace GaldaVio.Communication.UsbDevice.UsbHid
{
	public sealed class UsbHidDataReceivedEventArgs
	{
		public UsbHidData EventType { get; private set; }

		public UsbHidDataReceivedEventArgs()
		{
		}

		internal UsbHidDataReceivedEventArgs(UsbHidData eventType)
		{
			EventType = eventType;
		}
	}
}
