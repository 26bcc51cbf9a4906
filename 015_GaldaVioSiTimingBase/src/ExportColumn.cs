/*
 * Base for one exported result cell, holding the entry, a title, an optional rank legend and the
 * position assigned during ranking. Competitiveness comes from the entry, while the value text,
 * alignment, no-result test and ordering come from subclasses.
 */
using System;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public abstract class ExportColumn : IResult<ExportColumnResultsOptions>
    {
        /// <summary>
        /// Order depends only on x.CompareTo(y); the options and the equality flag do not change
        /// it.
        /// </summary>
        public static int Compare(ExportColumn x, ExportColumn y, ExportColumnResultsOptions resultsOptions, bool compareForEquals)
        {
            return (x.CompareTo(y));
        }

        private EntryEvent entry;
        private string title;
        private string rankLegend;
        private bool areAllBlank;
        private Position position;

        public ExportColumn(EntryEvent entry, string title)
            : this(entry, title, null)
        {
        }

        public ExportColumn(EntryEvent entry, string title, string rankLegend)
        {
            this.entry = entry;
            this.title = title;
            this.rankLegend = rankLegend;
        }

        /// <summary>
        /// For CSV the title gets a space and any suffix, so title Time with suffix s gives "Time
        /// s"; other output uses the bare title.
        /// </summary>
        public string Title(bool forCsv)
        {
            string match = title;
            if (forCsv)
            {
                string suffix = TitleSuffixCsv;
                if (!string.IsNullOrEmpty(suffix))
                {
                    match += " " + suffix;
                }
            }
            return match;
        }

        public bool AreAllBlank
        {
            get { return areAllBlank; }
            set { areAllBlank = value; }
        }

        public string RankLegend
        {
            get { return rankLegend; }
        }

        public void SetPosition(Position position, ExportColumnResultsOptions resultsOptions)
        {
            this.position = position;
        }

        /// <summary>
        /// A column with no entry counts as competitive.
        /// </summary>
        public bool AreNonCompetitive(ExportColumnResultsOptions resultsOptions)
        {
            bool result = false;
            if (entry != null)
            {
                result = !(entry.GetCompetitive(resultsOptions.CompetitiveFlag));
            }
            return result;
        }

        public Position Position
        {
            get { return position; }
        }

        public abstract string Value(TimeFormatType timeFormatType, bool forCsv);
        protected abstract int CompareTo(ExportColumn other);
        public abstract bool NoResult(ExportColumnResultsOptions resultsOptions);
        public abstract Alignment Alignment { get; }


        public virtual string TitleSuffixCsv
        {
            get { return null; }
        }
    }
}
