using System.Collections.Generic;
using System.Text;

namespace GaldaVio.Base
{
    /// <summary>
    /// A ProcessingResult that also counts the items by what happened to them. The report lists
    /// the count types given at the start, in that order and even when zero, then any other type
    /// that was counted.
    /// </summary>
    public class ProcessingResultWithCount : ProcessingResult
    {
        public enum CountType
        {
            Added,
            Amended,
            ChangedCount,
            ComplexScoringTests,
            Deleted,
            DuplicatePunches,
            Error,
            Errors,
            Fail,
            Failed,
            FailedCount,
            Imported,
            Insert,
            Inserted,
            New,
            NotDeleted,
            Other,
            Others,
            Overwritten,
            PacketsProcessed,
            Processed,
            Recalculated,
            Removed,
            Skipped,
            Success,
            Successful,
            Unchanged,
            Update,
            Updated,
        }

        private readonly List<CountType> countTypes = new List<CountType>();
        private readonly Dictionary<CountType, int> counts = new Dictionary<CountType, int>();

        public ProcessingResultWithCount()
            : this(null, null)
        {
        }

        public ProcessingResultWithCount(Application application, string name, params CountType[] countTypes)
            : base(application, name)
        {
            foreach (CountType countType in countTypes)
            {
                AddCountType(countType);
            }
        }

        private void AddCountType(CountType countType)
        {
            if (!this.counts.ContainsKey(countType))
            {
                this.countTypes.Add(countType);
                this.counts.Add(countType, 0);
            }
        }

        /// <summary>
        /// Counts one item under the type.
        /// </summary>
        public void AddProcessed(CountType countType)
        {
            AddCountType(countType);
            this.counts[countType]++;
        }

        protected override void ReportCounts(StringBuilder report)
        {
            foreach (CountType countType in this.countTypes)
            {
                report.AppendLine(countType.ToString().FormatEnumName() + ": " + this.counts[countType]);
            }
        }
    }
}
