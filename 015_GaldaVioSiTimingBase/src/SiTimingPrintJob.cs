/*
 * Print job base that keeps the timing database to choose header text. When the active licence
 * belongs to one specific club it uses a fixed tag line and drops the licensee text; otherwise it
 * uses the inherited tag lines and the database's licensee text.
 */
using GaldaVio.Base;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{
    public abstract class SiTimingPrintJob : StandardFormatPrintJob
    {
        private SiTimingDatabase database;

        public SiTimingPrintJob(GaldaVio.Base.Application application, PrintJobParameters printJobParameters, SiTimingDatabase database)
            : base(application, printJobParameters)
        {
            this.database = database;
        }

        protected bool GermanBodge
        {
            get
            {
                // False when there is no active licence; the club name must match exactly, case
                // included.
                return (database.ActiveLicence != null && database.ActiveLicence.LicenceDetails.Club == "GaldaVio GmbH");
            }
        }

        protected override string[] TagLines
        {
            get
            {
                if (GermanBodge)
                {
                    return new string[] { "Timing and results by GaldaVio" };
                }
                return base.TagLines;
            }
        }

        protected override string LicenseeText
        {
            get
            {
                if (GermanBodge)
                {
                    return null;
                }
                return database.LicenseeText;
            }
        }

    }
}
