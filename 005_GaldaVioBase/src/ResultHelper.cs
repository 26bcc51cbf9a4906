using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.Base
{
    /// <summary>
    /// Ranks results: sorts them with the comparison and gives each its Position. The sort keeps
    /// the given order of results that compare equal. Places count only competitive results with
    /// a result; one that compares equal to the previous placed result (compareForEquals) shares
    /// its ordinal, and the next place skips as many as shared (1, =2, =2, 4).
    /// </summary>
    public class ResultHelper<T, TOptions>
        where T : IResult<TOptions>
        where TOptions : IResultsOptions
    {
        /// <summary>
        /// Negative puts x first. compareForEquals asks only whether the two results tie, leaving
        /// out tie-breaks that only fix the listing order.
        /// </summary>
        public delegate int ResultComparisonDelegate(T x, T y, TOptions resultsOptions, bool compareForEquals);

        protected readonly ResultComparisonDelegate comparison;
        protected readonly TOptions resultsOptions;

        public ResultHelper(ResultComparisonDelegate comparison, TOptions resultsOptions)
        {
            this.comparison = comparison;
            this.resultsOptions = resultsOptions;
        }

        /// <summary>
        /// Sorts the array in place and sets every result's position.
        /// </summary>
        public void SortAndSetPositions(T[] results)
        {
            SortAndRank(results);
        }

        /// <summary>
        /// Sorts in place and returns the positions set, in the sorted order.
        /// </summary>
        protected Position[] SortAndRank(T[] results)
        {
            T[] sorted = results.OrderBy(result => result, Comparer<T>.Create((x, y) => this.comparison(x, y, this.resultsOptions, false))).ToArray();
            sorted.CopyTo(results, 0);

            bool[] placed = new bool[results.Length];
            int classifiedCount = 0;
            for (int i = 0; i < results.Length; i++)
            {
                placed[i] = !results[i].AreNonCompetitive(this.resultsOptions) && !results[i].NoResult(this.resultsOptions);
                if (placed[i])
                {
                    classifiedCount++;
                }
            }

            Position[] positions = new Position[results.Length];
            int[] ordinals = new int[results.Length];
            int placedSoFar = 0;
            int previousPlaced = -1;
            for (int i = 0; i < results.Length; i++)
            {
                if (!placed[i])
                {
                    continue;
                }
                placedSoFar++;
                bool tiedWithPrevious = previousPlaced >= 0 && this.comparison(results[previousPlaced], results[i], this.resultsOptions, true) == 0;
                ordinals[i] = tiedWithPrevious ? ordinals[previousPlaced] : placedSoFar;
                previousPlaced = i;
            }
            Dictionary<int, int> sharing = new Dictionary<int, int>();
            for (int i = 0; i < results.Length; i++)
            {
                if (placed[i])
                {
                    sharing[ordinals[i]] = sharing.ContainsKey(ordinals[i]) ? sharing[ordinals[i]] + 1 : 1;
                }
            }
            for (int i = 0; i < results.Length; i++)
            {
                if (placed[i])
                {
                    bool equal = sharing[ordinals[i]] > 1;
                    positions[i] = Position.ActualPosition(ordinals[i], equal, i + 1, classifiedCount);
                }
                else
                {
                    positions[i] = Position.NoPosition(results[i].AreNonCompetitive(this.resultsOptions), i + 1, classifiedCount);
                }
                results[i].SetPosition(positions[i], this.resultsOptions);
            }
            return positions;
        }
    }
}
