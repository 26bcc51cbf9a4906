/*
 * Carries one competitive flag, fixed at construction, as the IResultsOptions passed to the export
 * columns' NoResult checks; none of the columns shown here read it.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnResultsOptions : IResultsOptions
    {
        private CompetitiveFlags competitiveFlag;

        public ExportColumnResultsOptions(CompetitiveFlags competitiveFlag)
        {
            this.competitiveFlag = competitiveFlag;
        }

        #region IResultsOptions Members

        public CompetitiveFlags CompetitiveFlag
        {
            get { return competitiveFlag; }
        }
        #endregion
    }
}
