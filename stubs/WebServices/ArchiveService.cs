// A stand-in for the online services: the card archive download that SiTiming's Import SiTiming File calls with
// the licence's club and the password the user gives. Each organisation has a folder of the state,
// archive/<organisation>/, holding its password (password.txt) and its card archive (archive.csv, the CSV that the
// import reads); the answer is that organisation's archive, or a refusal for an unknown organisation or a wrong password.
using System;
using System.Net;

namespace WebServices
{
    public class ArchiveService : IService
    {
        private const string Path = "/sicard_archive/clubs/p_download_archive_sitiming.php";

        public bool Answers(HttpListenerRequest request)
        {
            return request.HttpMethod == "GET" && request.Url.AbsolutePath == Path;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string organisation = context.Request.QueryString["organisation"] ?? "";
            string folder = Uri.EscapeDataString(organisation);
            string password = state.Read("archive", folder, "password.txt");
            string archive = state.Read("archive", folder, "archive.csv");
            if (organisation.Length == 0 || password == null || archive == null)
                Http.Reply(context, 404, "text/plain", "No card archive for organisation \"" + organisation + "\".");
            else if (context.Request.QueryString["password"] != password.Trim())
                Http.Reply(context, 403, "text/plain", "Wrong password for organisation \"" + organisation + "\".");
            else
                Http.Reply(context, 200, "text/csv; charset=utf-8", archive);
        }
    }
}
