/*
 * Maps each GaldaVio.EvaluationStatus value to a display back color and to a three-letter code.
 * Both use switch statements with a fallback for any value not listed.
 */
using System.Drawing;

namespace GaldaVio.Common
{
	/// <summary>
	/// Shares its name with the GaldaVio.EvaluationStatus enum, which is why every reference to the
	/// enum is fully qualified.
	/// </summary>
	public static class EvaluationStatus
	{
		/// <summary>
		/// Returns the backcolor for the current status
		/// </summary>
		public static System.Drawing.Color GetStatusBackColor(GaldaVio.EvaluationStatus statusCode)
		{
			// Lapped and NotSet have text codes below but no case here, so they fall to the
			// default and get the window color, the same as Pending.
			switch(statusCode)
			{
				case GaldaVio.EvaluationStatus.Pending:
					return SystemColors.Window;

				case GaldaVio.EvaluationStatus.Finished:
					return Color.LightGreen;

				case GaldaVio.EvaluationStatus.DidNotStart:
					return Color.LightBlue;

				case GaldaVio.EvaluationStatus.DidNotFinish:
					return Color.FromArgb(255, 192, 128);

				case GaldaVio.EvaluationStatus.Disqualified:
					return Color.Salmon;

				// NotCompetitive and NotPlaced share silver, so the color alone doesn't tell them
				// apart; the short text does.
				case GaldaVio.EvaluationStatus.NotCompetitive:
				case GaldaVio.EvaluationStatus.NotPlaced:
					return Color.Silver;

				default:
					return SystemColors.Window;
			}
		}

		public static string GetStatusShortText(GaldaVio.EvaluationStatus statusCode)
		{
			switch (statusCode)
			{
				case GaldaVio.EvaluationStatus.Pending:
					return "PEN";

				case GaldaVio.EvaluationStatus.Finished:
					return "FIN";
					
				case GaldaVio.EvaluationStatus.Lapped:
					return "LAP";

				case GaldaVio.EvaluationStatus.DidNotStart:
					return "DNS";

				case GaldaVio.EvaluationStatus.DidNotFinish:
					return "DNF";

				case GaldaVio.EvaluationStatus.Disqualified:
					return "DSQ";

				case GaldaVio.EvaluationStatus.NotPlaced:
					return "NPL";

				case GaldaVio.EvaluationStatus.NotCompetitive:
					return "NCP";

				case GaldaVio.EvaluationStatus.NotSet:
					return "NST";

				// Any value not listed yields an empty string rather than an exception.
				default:
					return string.Empty;
			}
		}

	}
}
