using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A ResultHelper that also gives each result its time behind the leader: the first placed
    /// result in the ranked list. Results with no result or no time get no time behind (null).
    /// </summary>
    public class ResultHelperWithTimeBehind<T, TOptions> : ResultHelperWithTopN<T, TOptions>
        where T : IResultWithTimeBehind<TOptions>
        where TOptions : IResultsOptions
    {
        public ResultHelperWithTimeBehind(ResultComparisonDelegate comparison, TOptions resultsOptions)
            : base(comparison, resultsOptions)
        {
        }

        public void SortAndSetPositionsAndTimeBehind(T[] results)
        {
            Position[] positions = SortAndRank(results);
            int leader = Array.FindIndex(positions, position => position.GotResult);
            TimeSpan? leaderTime = leader < 0 ? null : results[leader].GetResultTime(this.resultsOptions);
            for (int i = 0; i < results.Length; i++)
            {
                TimeSpan? time = results[i].NoResult(this.resultsOptions) ? null : results[i].GetResultTime(this.resultsOptions);
                TimeBehind timeBehind = null;
                if (leaderTime != null && time != null)
                {
                    // Placed behind the leader on a tie-break though the times are the same.
                    bool applyPlusOne = i != leader && this.comparison(results[leader], results[i], this.resultsOptions, true) != 0;
                    timeBehind = new TimeBehind(time.Value - leaderTime.Value, applyPlusOne, positions[i]);
                }
                results[i].SetTimeBehind(timeBehind, this.resultsOptions);
            }
        }
    }
}
