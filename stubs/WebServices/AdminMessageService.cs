// A stand-in for the online services: the admin message service (adminmessage.service under the admin base URL),
// which takes an exception report. It keeps each message, its log time and text, in
// adminmessage/<club>/<time>-<messagetype>.txt.
using System.Net;

namespace WebServices
{
    public class AdminMessageService : ClubService
    {
        protected override string FileName
        {
            get { return "adminmessage.service"; }
        }

        protected override void Answer(HttpListenerContext context, State state, string club)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST")
            {
                Http.Reply(context, 405, "text/plain", "A message is posted.");
                return;
            }
            string message = "datetime: " + request.QueryString["datetime"] + "\n" + Http.BodyText(request);
            state.Write(message, "adminmessage", Checked(club, "club"), Stamp() + "-" + Checked(request.QueryString["messagetype"], "message type") + ".txt");
            Http.Reply(context, 200, "text/plain", "");
        }
    }
}
