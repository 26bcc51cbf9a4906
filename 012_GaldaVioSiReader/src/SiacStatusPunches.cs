using System;

namespace GaldaVio.SiReader
{
	/// <summary>
	/// Members are powers of two so both can be set at once; None is 0.
	/// </summary>
	[Flags]
	public enum SiacStatusPunches
	{
		None = 0,
		ModeSiac = 1,
		BeaconCheck = 2,
	}
}
