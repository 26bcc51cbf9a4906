// A stand-in for the online services: the event backup upload (backupload.service, the Service URL box of Backup
// Event, "Online") and the backup download (backupdownload.service, the Service URL box of Restore Event, source
// "WebServiceDownload"). An upload, a posted ReplicationCollection, is kept as backup/<club>/<id>.xml, <id> being its
// first record's (the event backed up); one already held is replaced only when replacement=on. A download answers the
// backup of the combinedeventid asked for that the club holds.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace WebServices
{
    public class BackupUploadService : ClubService
    {
        protected override string FileName
        {
            get { return "backupload.service"; }
        }

        protected override void Answer(HttpListenerContext context, State state, string club)
        {
            HttpListenerRequest request = context.Request;
            byte[] body = Http.Body(request);
            XElement first = XDocument.Load(new MemoryStream(body)).Root.Elements("ReplicationRecord").FirstOrDefault();
            Guid id;
            if (first == null || !Guid.TryParse((string)first.Attribute("ID"), out id))
            {
                Http.Reply(context, 400, "text/plain", "The backup holds no event.");
                return;
            }
            string path = state.PathOf("backup", Checked(club, "club"), id + ".xml");
            bool refused = false;
            state.Locked(() =>
            {
                refused = File.Exists(path) && request.QueryString["replacement"] != "on";
                if (!refused) File.WriteAllBytes(path, body);
            });
            if (refused) Http.Reply(context, 409, "text/plain", "Event " + id + " is already held online: tick the replacement box to replace it.");
            else Http.Reply(context, 200, "text/plain", "");
        }
    }

    public class BackupDownloadService : ClubService
    {
        protected override string FileName
        {
            get { return "backupdownload.service"; }
        }

        protected override void Answer(HttpListenerContext context, State state, string club)
        {
            Guid id;
            string path = Guid.TryParse(context.Request.QueryString["combinedeventid"], out id) ? state.PathOf("backup", Checked(club, "club"), id + ".xml") : null;
            if (path == null || !File.Exists(path))
            {
                Http.Reply(context, 404, "text/plain", "No backup of event " + context.Request.QueryString["combinedeventid"] + " is held for " + club + ".");
                return;
            }
            Http.Reply(context, 200, "text/xml", File.ReadAllBytes(path));
        }
    }
}
