namespace GaldaVio.SiReader
{
	/// <summary>
	/// Electronic is 0, so an unset status reads as Electronic.
	/// </summary>
	public enum PunchDataStatus
	{
		Electronic,
		Deleted,
		/// <summary>
		/// Punch was not detected electronically, eg. Siac coming out of memory saver doesn't have an electronic punch, but punches for time keeping
		/// </summary>
		Manual
	}
}
