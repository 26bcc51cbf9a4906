using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Options class for RelayTeam.GetResults() and GetTotalTime().
	/// </summary>
	public class RelayTeamResultsOptions: IResultsOptions
	{
		private int? lapNumber;
		/// <summary>
		/// Null when results are not taken at an interim radio control.
		/// </summary>
		private RelayRadioControl interim;

		public RelayTeamResultsOptions()
		{}

		public RelayTeamResultsOptions(int? lapNumber, RelayRadioControl interim)
		{
			this.lapNumber = lapNumber;
			this.interim = interim;
		}

		public int? LapNumber
		{
			get
			{
				return lapNumber;
			}
		}

		/// <summary>
		/// If LapNumber is not set, returns RelayClass.NumLegs, otherwise returns LapNumber.Value.
		/// </summary>
		public int LapNumberToUse(RelayClass relayClass)
		{
			if (lapNumber.HasValue)
			{
				return lapNumber.Value;
			}
			return relayClass.NumLegs;
		}

		public RelayRadioControl Interim
		{
			get
			{
				return interim;
			}
		}
	}
}
