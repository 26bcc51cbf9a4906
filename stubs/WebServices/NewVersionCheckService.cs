// A stand-in for the online services: the admin version check (newversioncheck.service under the admin base URL).
// It answers the latest version of the application asked for, the first line of newversioncheck/<application>.txt
// (an empty answer, "no version known", when there is none), and keeps each usage report that an automatic check
// posts, in newversioncheck/reports/<club>/<time>-<messagetype>.txt.
using System.Net;

namespace WebServices
{
    public class NewVersionCheckService : ClubService
    {
        protected override string FileName
        {
            get { return "newversioncheck.service"; }
        }

        protected override void Answer(HttpListenerContext context, State state, string club)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod == "POST")
            {
                string report = "softwareversion: " + request.QueryString["softwareversion"] + "\n" + Http.BodyText(request);
                state.Write(report, "newversioncheck", "reports", Checked(club, "club"), Stamp() + "-" + Checked(request.QueryString["messagetype"], "message type") + ".txt");
            }
            string latest = state.Read("newversioncheck", Checked(request.QueryString["application"], "application") + ".txt") ?? "";
            Http.Reply(context, 200, "text/plain", latest.Split('\n')[0].Trim() + "\r\n");
        }
    }
}
