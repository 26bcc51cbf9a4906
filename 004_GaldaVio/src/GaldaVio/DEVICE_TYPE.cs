using System;

namespace GaldaVio
{
	public enum DEVICE_TYPE
	{
		NONE,

		SERIAL,

		/// <summary>
		/// USB Communication is not supported anymore, use VCOM
		/// </summary>
		[Obsolete]
		USB,

		/// <summary>
		/// Explicit 2 equals USB's implicit value, so both compare equal and USB_HID becomes 3.
		/// </summary>
		USB_X = 2,

		USB_HID,

		ETHERNET,

		ANT,

		TEXTFILE,

		DATABASE,
	}
}
