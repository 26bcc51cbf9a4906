namespace GaldaVio.Communication.UsbDevice.UsbHid {

	/// <summary>
	///		Enumerates the parity bit technique for data exchanged via
	///		the <see cref="UsbHidSerialDevice"/> class
	/// </summary>
	/// <seealso cref="UsbHidSerialDevice.Parity"/>
	public enum UsbHidParity {
		/// <summary>
		///		No parity bit is used
		/// </summary>
		None = 0,
		/// <summary>
		///		The parity bit is to match an odd number of ones in the data
		/// </summary>
		Odd = 1,
		/// <summary>
		///		The parity bit is to match an even number of ones in the data
		/// </summary>
		Even = 2,
		/// <summary>
		///		The parity bit is always one (1)
		/// </summary>
		Mark = 3,
		/// <summary>
		///		The parity bit is always zero (0)
		/// </summary>
		Space = 4,
	}
}
