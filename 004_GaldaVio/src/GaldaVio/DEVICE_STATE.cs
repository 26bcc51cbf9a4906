namespace GaldaVio
{
	/// <summary>
	/// Contains the possible states of a device
	/// </summary>
	public enum DEVICE_STATE
	{
		/// <summary>
		/// Numbering starts at 0 in declaration order.
		/// </summary>
		D0_ONLINE,

		D1_SUSPENDED,

		D2_SLEEPING,
		
		D3_PWRED_DWN,

		D4_DISCONNECTED,

		D5_BUSY,
	}
}
