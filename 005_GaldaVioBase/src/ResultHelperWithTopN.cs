using System.Collections.Generic;

namespace GaldaVio.Base
{
    /// <summary>
    /// A ResultHelper that can cut a ranked list to its top N places.
    /// </summary>
    public class ResultHelperWithTopN<T, TOptions> : ResultHelper<T, TOptions>
        where T : IResultWithTopN<TOptions>
        where TOptions : IResultsOptions
    {
        public ResultHelperWithTopN(ResultComparisonDelegate comparison, TOptions resultsOptions)
            : base(comparison, resultsOptions)
        {
        }

        /// <summary>
        /// The start of the ranked list up to the last result placed within topN, so every result
        /// tied on place N stays in, as do non-competitive results listed among them. Null topN
        /// gives the whole list.
        /// </summary>
        public T[] ReturnTopN(T[] sortedResults, int? topN)
        {
            if (topN == null)
            {
                return sortedResults;
            }
            int count = 0;
            for (int i = 0; i < sortedResults.Length; i++)
            {
                Position position = sortedResults[i].GetPosition(this.resultsOptions);
                if (position != null && position.GotResult && position.PositionOrdinal <= topN.Value)
                {
                    count = i + 1;
                }
            }
            List<T> result = new List<T>();
            for (int i = 0; i < count; i++)
            {
                result.Add(sortedResults[i]);
            }
            return result.ToArray();
        }
    }
}
