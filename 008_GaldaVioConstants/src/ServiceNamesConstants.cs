/*
 * Holds the constants and enums RalteRel uses when calling the admin server. They cover the base
 * URL and service names, plus the commands, meta tags and page statuses for online results pages.
 */
namespace GaldaVio.Constants
{
	public static class RalteRelToAdminConstants
	{
		public const string AdminBaseUrl = "https://admin.galdavio.example/";
		public const string NewVersionCheckServiceName = "newversioncheck";
		public const string AdminMessageServiceName = "adminmessage";
        public const string LoadOnlineServiceName = "resultsloader";

        public const int LatestVersionLength = 20;

        public const string OnlineResultsIndexName = "index.html";
        public const string OnlineResultsMetaTagPrefix = "ralterel:";

        /// <summary>
        /// Event dates in results meta tags use a fixed year-month-day pattern, so they sort as
        /// text.
        /// </summary>
        public static string OnlineResultsMetaTagEventDateFormat(Date date)
        {
            return date.ToString("yyyy-MM-dd");
        }
	}

	public enum AdminMessageType
	{
		ExceptionReport,
		UsageReport,
		KeyNotFound,
		LicenceViolation
	}

    public enum OnlineResultsCommand
    {
        UploadFile,
        ListClubs,
        ListFolders,
        DeleteFolder,
        CreateHoldingPage
    }

    public enum OnlineResultsMetaTag
    {
        EventID,
        EventName,
        EventDate,
        PageStatus,
        Hidden, EventDateTo
    }

    public enum OnlineResultsPageStatus
    {
        Holding,
        Provisional,
        Final
    }
}
