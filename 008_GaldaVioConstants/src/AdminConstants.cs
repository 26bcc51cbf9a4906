/*
 * Groups the fixed service names, admin base address, version-check settings and online results
 * page settings, plus one helper that turns an event date into text.
 */
namespace GaldaVio.Constants
{
    public static class AdminConstants
    {
        public const string AdminBaseUrl = "https://admin.timing-results.example/";
        public const string NewVersionCheckServiceName = "newversioncheck";
        public const string AdminMessageServiceName = "adminmessage";
        public const string LoadOnlineServiceName = "resultsloader";
        public const int NewVersionCheckEveryDays = 7;
        public const int LatestVersionLength = 20;
        public const string OnlineResultsIndexName = "index.html";
        public const string OnlineResultsMetaTagPrefix = "sitiming:";
        /// <summary>
        /// Formats as a four-digit year, two-digit month and two-digit day joined by hyphens, so
        /// the text sorts in date order.
        /// </summary>
        public static string OnlineResultsMetaTagEventDateFormat(Date date)
        {
            return date.ToString("yyyy-MM-dd");
        }
    }
}
