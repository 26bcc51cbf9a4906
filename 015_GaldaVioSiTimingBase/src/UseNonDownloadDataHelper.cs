/*
 * Builds display text for a UseNonDownloadData value from its formatted enum name, appending an
 * explanation only for UntilDownload.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class UseNonDownloadDataHelper
    {
        public static string ToString(UseNonDownloadData value)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(CommonFunctions.FormatEnumName(value.ToString()));
            // Every other value gets no suffix, so its text is just the formatted name.
            switch (value)
            {
                case UseNonDownloadData.UntilDownload:
                    sb.Append(" (use Non-Download data for Interim reporting including commentary, but not for Final reporting)");
                    break;
            }
            return sb.ToString();
        }
    }
}
