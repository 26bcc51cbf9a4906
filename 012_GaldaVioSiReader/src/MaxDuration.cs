namespace GaldaVio.Base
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
		// Other names the callers give these durations.
		_12Hour = Hour12, TwelveHour = Hour12, _12h = Hour12, Day = Hour12,
		_24Hour = Hour24, _24h = Hour24, Stopwatch = Hour24, TwentyFourCards = Hour24,
		_6Day = Week,
		Infinity = Infinite, NoSiNoDownload = Infinite,
		_12HourRolling = Rolling12, CardMemory = Rolling12, Card5NonBytesOnly = Rolling12, _9h = Rolling12,
		_3Day = Hour72,
	}
}
