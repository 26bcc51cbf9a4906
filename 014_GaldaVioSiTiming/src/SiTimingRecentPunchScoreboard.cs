/*
 * Base for scoreboards that list recent punches at one control. GetResults asks the subclass for
 * the control master, walks the punches PunchBase.GetTimeBandRecent returns for recentIsAfter, and
 * turns each into a row through GetResult. No control master yields an empty result.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public abstract class SiTimingRecentPunchScoreboard : SiTimingRecentScoreboard
	{
		public SiTimingRecentPunchScoreboard(SiTiming application, View parentView, int numberColumns, bool testing)
			: base(application, parentView, numberColumns, testing)
		{
		}

		protected abstract ControlMaster GetControlMasterForRecent();
		protected abstract ScoreboardResult[] GetResult(PunchBaseToSiCard punch);

		protected override RecentScoreboardResultsTransfer GetResults(TimeSpan refreshTime, TimeSpan recentIsAfter)
		{
			List<ScoreboardResult[]> results = new List<ScoreboardResult[]>();

			ControlMaster controlMaster = this.GetControlMasterForRecent();
			if (controlMaster != null)
			{
				foreach (PunchBaseToSiCard punch in PunchBase.GetTimeBandRecent(controlMaster, recentIsAfter, true))
				{
					ScoreboardResult[] result = this.GetResult(punch);
					// A null row is skipped, letting subclasses filter punches out.
					if (result != null)
					{
						results.Add(result);
					}
				}
			}

			return new RecentScoreboardResultsTransfer(results.ToArray(), null);
		}
	}
}
