using System;
using System.Linq;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
	/// <summary>
	/// Information needed to interpret punch time data as read from a card.
	/// </summary>
	public interface IPunchDataConfig
	{
		/// <summary>
		/// The member comments in MaxDuration state how far back from the present a punch may lie
		/// and still count as valid.
		/// </summary>
		MaxDuration MaxDuration { get; }

		Date Date { get; }

		TimeSpan EarliestPunch { get; }
		string TimeFormatPunchData { get; }

		/// <param name="input">To be normalised</param>
		TimeSpan AdjustPunchTime(TimeSpan input, IPunchData punchData);
	}
}
