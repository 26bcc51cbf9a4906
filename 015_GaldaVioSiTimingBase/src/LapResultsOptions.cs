/*
 * Results options that hold only the eligibility setting given at construction.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
	public class LapResultsOptions : IResultsOptions
	{
		private EligibilityFieldResult eligibility;

		public LapResultsOptions(EligibilityFieldResult eligibility)
		{
			this.eligibility = eligibility;
		}

		public EligibilityFieldResult Eligibility
		{
			get
			{
				return this.eligibility;
			}
		}
	}
}
