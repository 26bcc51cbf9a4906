using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A ranked result with a time, which is given its time behind the leader.
    /// </summary>
    public interface IResultWithTimeBehind<TOptions> : IResultWithTopN<TOptions> where TOptions : IResultsOptions
    {
        TimeSpan? GetResultTime(TOptions resultsOptions);
        void SetTimeBehind(TimeBehind timeBehind, TOptions resultsOptions);
    }
}
