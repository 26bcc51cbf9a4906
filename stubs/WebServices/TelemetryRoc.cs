// A stand-in for the online services: the ROC punch service (GET /getpunches_v4.php, telemetry family "roc") and the
// o-Results BlueBox service in the same format (GET /roc, family "bluebox"). ?unitId=&lastId=[&date=&time=] answers
// the punches held for the unit with an id above lastId (and, with date and time, punched since then), one a line,
// separated by ';': id;code;card;punch time;SI record hex;BlueBox receive time (Swedish time, BlueBox only);unit id.
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace WebServices
{
    public class TelemetryRocService : IService
    {
        public bool Answers(HttpListenerRequest request)
        {
            return Family(request) != null;
        }

        private static string Family(HttpListenerRequest request)
        {
            if (request.QueryString["unitId"] == null) return null;
            if (request.Url.AbsolutePath == "/getpunches_v4.php") return "roc";
            if (request.Url.AbsolutePath == "/roc") return "bluebox";
            return null;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            HttpListenerRequest request = context.Request;
            string family = Family(request), unit = request.QueryString["unitId"];
            long lastId;
            long.TryParse(request.QueryString["lastId"], out lastId);
            DateTime since;
            bool fromTime = DateTime.TryParseExact(request.QueryString["date"] + " " + request.QueryString["time"], "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out since);
            TimeZoneInfo swedish = TimeZoneInfo.FindSystemTimeZoneById("Europe/Stockholm");
            string lines = string.Concat(TelemetryStore.After(state, family, unit, lastId).Where(p => !fromTime || p.Time >= since).Select(p =>
                string.Join(";", p.Id, p.Code, p.Card, p.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), TelemetryStore.SiRecordHex(p),
                    family == "bluebox" ? TimeZoneInfo.ConvertTimeFromUtc(p.Received, swedish).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : "",
                    unit) + "\n"));
            Http.Reply(context, 200, "text/plain", lines);
        }
    }
}
