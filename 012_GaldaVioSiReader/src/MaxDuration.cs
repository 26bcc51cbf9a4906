namespace GaldaVio.SiReader
{
	public enum MaxDuration
	{
		/// <summary>
		/// Punches from the last 12 hours are valid
		/// </summary>
		Hour12 = 1,
		/// <summary>
		/// Punches from today and yesterday are valid
		/// </summary>
		Hour24 = 2,
		/// <summary>
		/// Punches from the last week are valid
		/// </summary>
		Week = 3,
		/// <summary>
		/// All punches are valid
		/// </summary>
		Infinite = 4,
		/// <summary>
		/// Unknown, guessing like Hour12
		/// </summary>
		Rolling12 = 5,
		/// <summary>
		/// Unknown, guessing like week
		/// </summary>
		RollingWeek = 6,
		/// <summary>
		/// Hour72 has no note. Values start at 1, so default(MaxDuration), which is 0, is not a
		/// named member.
		/// </summary>
		Hour72 = 7,
	}
}
