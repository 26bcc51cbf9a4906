// A stand-in for the online services: the SI Live SOAP 1.1 stamps service (path /stamps/soap, reached by ReaderUI
// through Settings.SiLiveSoapUrl) that ReaderUI's "SI Live download" input queries and its "SI Live upload" output
// inserts into. It answers the count queries (SelectStampsCount[Control][BtwTime]), the paged list queries
// (SelectStampListFromEvent[BtwTime], SelectStampListByControl[BtwTime]) and InsertStampList from the stamps it
// holds, one file per event: silive/events/<event id>.csv, a header line naming the fields, then one stamp a line in
// the order the service sends an item's fields. A call whose apikey header is not the key in silive/apikey.txt is
// answered with error code 10 (no rights for the event).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace WebServices
{
    public class SiLiveService : IService
    {
        private const string Namespace = "https://stamps.example:8453/stamps/soap";
        private const int ErrorNotEnoughRights = 10, ErrorDuplicatePunch = 19;

        /// <summary>An item's fields in the order they are sent (the downloader reads them by position).</summary>
        private static readonly string[] Fields =
        {
            "id_stamp", "id_event", "stamp_card_id", "stamp_control_code", "stamp_control_mode", "stamp_station_serial",
            "stamp_pointer", "stamp_type", "stamp_readout_datetime", "stamp_punch_timesi", "stamp_punch_datetime",
            "stamp_punch_ms", "stamp_punch_wday", "last_modification"
        };

        /// <summary>The requests the programs send: the downloader's count and list queries, the uploader's insert.</summary>
        private static readonly string[] Operations =
        {
            "SelectStampsCountRequest", "SelectStampsCountBtwTimeRequest", "SelectStampsCountControlRequest", "SelectStampsCountControlBtwTimeRequest",
            "SelectStampListFromEventRequest", "SelectStampListFromEventBtwTimeRequest", "SelectStampListByControlRequest",
            "SelectStampListByControlBtwTimeRequest", "InsertStampListRequest"
        };

        public bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath.TrimEnd('/').Equals("/stamps/soap", StringComparison.OrdinalIgnoreCase);
        }

        public void Answer(HttpListenerContext context, State state)
        {
            XmlDocument envelope = new XmlDocument { XmlResolver = null };
            envelope.Load(new MemoryStream(Http.Body(context.Request)));
            XmlElement call = Child(Child(envelope.DocumentElement, "Body"), null);
            XmlElement header = Child(envelope.DocumentElement, "Header");
            XmlElement key = header == null ? null : header.GetElementsByTagName("*").Cast<XmlElement>().FirstOrDefault(e => e.LocalName == "apikey");
            string operation = call == null ? "" : call.LocalName;
            if (!Operations.Contains(operation))
            {
                Http.Reply(context, 500, "text/xml; charset=utf-8", Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation "
                    + SecurityElement.Escape(operation) + "</faultstring></soap:Fault>"));
                return;
            }
            operation = operation.Substring(0, operation.Length - "Request".Length);
            string stateKey = state.Read("silive", "apikey.txt");
            bool allowed = key != null && stateKey != null && key.InnerText.Trim() == stateKey.Trim();

            string reply;
            if (operation == "InsertStampList") reply = Insert(state, call, allowed);
            else if (!allowed) reply = operation.StartsWith("SelectStampsCount") ? Return(ErrorNotEnoughRights, 1, "0") : Return(ErrorNotEnoughRights, 0, "");
            else reply = Select(state, operation, call);
            Http.Reply(context, 200, "text/xml; charset=utf-8", Envelope("<" + operation + "Response xmlns=\"" + Namespace + "\">" + reply + "</" + operation + "Response>"));
        }

        /// <summary>A count or list query: param0 the event, then the control code (…Control…, …ByControl…), the offset
        /// and count (…List…) and the punch time window (…BtwTime), in the order of the query's name.</summary>
        private static string Select(State state, string operation, XmlElement call)
        {
            int next = 0;
            Func<string> param = () => Child(call, "param" + next++)?.InnerText ?? "";
            string eventId = param();
            IEnumerable<string[]> stamps = Read(state, eventId);
            if (operation.Contains("Control"))
            {
                string code = param();
                stamps = stamps.Where(s => s[3] == code);
            }
            int offset = 0, count = 0;
            bool list = operation.StartsWith("SelectStampList");
            if (list)
            {
                int.TryParse(param(), out offset);
                int.TryParse(param(), out count);
            }
            if (operation.EndsWith("BtwTime"))
            {
                string from = param(), to = param();
                stamps = stamps.Where(s => string.CompareOrdinal(s[10], from) >= 0 && string.CompareOrdinal(s[10], to) <= 0);
            }
            if (!list) return Return(0, 1, stamps.Count().ToString());

            List<string[]> page = stamps.Skip(offset).Take(count).ToList();
            StringBuilder items = new StringBuilder();
            foreach (string[] stamp in page)
                items.Append("<item>").Append(string.Concat(Fields.Select((f, i) => "<" + f + ">" + SecurityElement.Escape(stamp[i]) + "</" + f + ">"))).Append("</item>");
            return Return(0, page.Count, items.ToString());
        }

        /// <summary>InsertStampList: each item of param0 is added to its event's stamps with the next id; a stamp the
        /// event already holds (same card, code, punch time and milliseconds) is not added again.</summary>
        private static string Insert(State state, XmlElement call, bool allowed)
        {
            if (!allowed) return Return(ErrorNotEnoughRights, 0, "");
            int added = 0, duplicates = 0;
            state.Locked(() =>
            {
                foreach (XmlElement item in Child(call, "param0").ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "item"))
                {
                    string[] stamp = Fields.Select(f => Child(item, f)?.InnerText.Trim() ?? "").ToArray();
                    List<string[]> held = Read(state, stamp[1]).ToList();
                    if (held.Any(s => s[2] == stamp[2] && s[3] == stamp[3] && s[10] == stamp[10] && s[11] == stamp[11]))
                    {
                        duplicates++;
                        continue;
                    }
                    stamp[0] = (held.Count + 1).ToString();
                    stamp[13] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    string path = FileOf(state, stamp[1]);
                    if (!File.Exists(path)) File.WriteAllText(path, string.Join(";", Fields) + "\n");
                    File.AppendAllText(path, string.Join(";", stamp) + "\n");
                    added++;
                }
            });
            return Return(duplicates > 0 ? ErrorDuplicatePunch : 0, added, added.ToString());
        }

        private static IEnumerable<string[]> Read(State state, string eventId)
        {
            string path = FileOf(state, eventId);
            if (!File.Exists(path)) return new string[0][];
            return File.ReadAllLines(path).Skip(1).Where(line => line.Length > 0).Select(line => line.Split(';'))
                .Where(s => s.Length == Fields.Length).ToList();
        }

        private static string FileOf(State state, string eventId)
        {
            long id;
            if (!long.TryParse(eventId, out id)) throw new ArgumentException("Invalid event id: '" + eventId + "'");
            return state.PathOf("silive", "events", id + ".csv");
        }

        private static string Return(int errorCode, int resultCount, string result)
        {
            return "<return><errorCode>" + errorCode + "</errorCode><resultCount>" + resultCount + "</resultCount><result>" + result + "</result></return>";
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + body + "</soap:Body></soap:Envelope>";
        }

        /// <summary>The first child element with the local name (any name when null), whatever its namespace.</summary>
        private static XmlElement Child(XmlElement parent, string localName)
        {
            return parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => localName == null || e.LocalName == localName);
        }
    }
}
