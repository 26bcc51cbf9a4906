// A stand-in for the online services: the combined-event replication hub (replication.service, the Service URL of
// the Replicator Web Service view). Each combined event has a queue, replication/<combinedeventid>/, of the messages
// pushed up to it, one file a message named by the order the hub gave it (1, 2, ...). A push
// (replicationdirection=up, a posted ReplicationQueueMessage) is kept with its QueueOrder set to that order, and the
// order is the answer; a message pushed again (same ID) answers the order it already has. A pull
// (replicationdirection=down) answers the first message after lastqueueorder that another database than
// sourcedatabaseid pushed, or the nil message when there is none.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace WebServices
{
    public class ReplicationService : IService
    {
        private const string NilMessage =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<ReplicationQueueMessage xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:nil=\"true\" />";

        public bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath.EndsWith("/replication.service", StringComparison.OrdinalIgnoreCase);
        }

        public void Answer(HttpListenerContext context, State state)
        {
            HttpListenerRequest request = context.Request;
            Guid combinedEventId;
            if (!Guid.TryParse(request.QueryString["combinedeventid"], out combinedEventId))
            {
                Http.Reply(context, 400, "text/plain", "No combined event id given.");
                return;
            }
            string queue = Path.GetDirectoryName(state.PathOf("replication", combinedEventId.ToString(), "1.xml"));
            switch (request.QueryString["replicationdirection"])
            {
                case "up":
                    XDocument message = XDocument.Load(new MemoryStream(Http.Body(request)));
                    string id = (string)message.Root.Attribute("ID");
                    int order = 0;
                    state.Locked(() =>
                    {
                        XDocument[] held = Messages(queue);
                        XDocument same = held.FirstOrDefault(m => (string)m.Root.Attribute("ID") == id);
                        if (same != null)
                        {
                            order = (int)same.Root.Attribute("QueueOrder");
                            return;
                        }
                        order = held.Length + 1;
                        message.Root.SetAttributeValue("QueueOrder", order);
                        message.Save(Path.Combine(queue, order + ".xml"));
                    });
                    Http.Reply(context, 200, "text/plain", order.ToString());
                    return;
                case "down":
                    int last;
                    int.TryParse(request.QueryString["lastqueueorder"], out last);
                    string source = request.QueryString["sourcedatabaseid"];
                    XDocument next = null;
                    state.Locked(() => next = Messages(queue).FirstOrDefault(m =>
                        (int)m.Root.Attribute("QueueOrder") > last && !string.Equals((string)m.Root.Attribute("SourceDatabaseID"), source, StringComparison.OrdinalIgnoreCase)));
                    Http.Reply(context, 200, "text/xml", next == null ? NilMessage : next.Declaration + "\r\n" + next.ToString());
                    return;
                default:
                    Http.Reply(context, 400, "text/plain", "Unknown replication direction '" + request.QueryString["replicationdirection"] + "'.");
                    return;
            }
        }

        /// <summary>The event's queue in the hub's order.</summary>
        private static XDocument[] Messages(string queue)
        {
            return Directory.GetFiles(queue, "*.xml")
                .Select(file => new { file, order = int.Parse(Path.GetFileNameWithoutExtension(file)) })
                .OrderBy(m => m.order).Select(m => XDocument.Load(m.file)).ToArray();
        }
    }
}
