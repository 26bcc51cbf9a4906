// A stand-in for the online services: the SiEntries entries export that SiTiming's Import from SiEntries calls
// with an API key, the SiEntries event id and the report key. The state folder sientries/ holds the API keys that
// are accepted (apikeys.txt, one a line) and each event's reports, sientries/<EventID>/<ReportKey>.csv (entries CSV
// in the entries import's column order); the answer is the report asked for, 401 with a message for a key that is
// not accepted, 400 with a message for an event or report that is not there.
using System;
using System.Linq;
using System.Net;

namespace WebServices
{
    public class SiEntriesService : IService
    {
        private const string Path = "/api/v1/sitiming/export_to_csv.php";

        public bool Answers(HttpListenerRequest request)
        {
            return request.HttpMethod == "GET" && request.Url.AbsolutePath == Path;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string apiKey = context.Request.QueryString["ApiKey"] ?? "";
            string eventId = context.Request.QueryString["EventID"] ?? "";
            string reportKey = context.Request.QueryString["ReportKey"] ?? "";
            string[] apiKeys = (state.Read("sientries", "apikeys.txt") ?? "").Split('\n').Select(k => k.Trim()).ToArray();
            if (apiKey.Length == 0 || !apiKeys.Contains(apiKey))
            {
                Http.Reply(context, 401, "text/plain", "Invalid API key.");
                return;
            }
            string report = eventId.Length == 0 || reportKey.Length == 0 ? null
                : state.Read("sientries", Uri.EscapeDataString(eventId), Uri.EscapeDataString(reportKey) + ".csv");
            if (report == null)
                Http.Reply(context, 400, "text/plain", "No report \"" + reportKey + "\" for event \"" + eventId + "\".");
            else
                Http.Reply(context, 200, "text/csv; charset=utf-8", report);
        }
    }
}
