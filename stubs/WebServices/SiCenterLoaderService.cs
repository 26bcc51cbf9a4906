// A stand-in for the online services: the SI Center orienteering loader that SiTiming's Orienteering Results/Course
// Loader views post gzipped IOF XML 3.0 to (POST <base>/events/<id>/results or /courses, bearer token), and the
// task status they poll (GET <base>/tasks/<id>). The state folder sicenter/ holds the tokens accepted (tokens.txt,
// one a line), each event's last upload (sicenter/events/<id>/results.xml or courses.xml), the tasks
// (sicenter/tasks/<id>.json) and the last task id (lasttask.txt). An upload is stored and answered 202 with its task
// id; the task reports completed with what was stored (or failed when the XML is not the list the end point takes).
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Xml;

namespace WebServices
{
    public class SiCenterLoaderService : IService
    {
        private static readonly Regex Upload = new Regex("^/api/rest/v1/events/([0-9]+)/(results|courses)$");
        private static readonly Regex Task = new Regex("^/api/rest/v1/tasks/([0-9]+)$");

        public bool Answers(HttpListenerRequest request)
        {
            return (request.HttpMethod == "POST" && Upload.IsMatch(request.Url.AbsolutePath))
                || (request.HttpMethod == "GET" && Task.IsMatch(request.Url.AbsolutePath));
        }

        public void Answer(HttpListenerContext context, State state)
        {
            HttpListenerRequest request = context.Request;
            string[] tokens = (state.Read("sicenter", "tokens.txt") ?? "").Split('\n').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
            string authorization = request.Headers["Authorization"] ?? "";
            string token = authorization.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : "";
            if (!tokens.Contains(token))
            {
                Http.Reply(context, 401, "text/plain", "Invalid token.");
                return;
            }

            Match task = Task.Match(request.Url.AbsolutePath);
            if (task.Success)
            {
                string status = state.Read("sicenter", "tasks", task.Groups[1].Value + ".json");
                if (status == null) Http.Reply(context, 404, "text/plain", "No task " + task.Groups[1].Value + ".");
                else Http.Reply(context, 200, "application/json", status);
                return;
            }

            Match upload = Upload.Match(request.Url.AbsolutePath);
            string eventId = upload.Groups[1].Value, endPoint = upload.Groups[2].Value;
            byte[] body = Http.Body(request);
            string taskStatus, message;
            try
            {
                XmlDocument xml = new XmlDocument();
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(body)) xml.Load(stream);
                XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace("iof", "http://www.orienteering.org/datastandard/3.0");
                string root = endPoint == "results" ? "ResultList" : "CourseData";
                if (xml.DocumentElement.LocalName != root)
                    throw new XmlException("Expected an IOF XML 3.0 " + root + ", got " + xml.DocumentElement.LocalName + ".");
                state.Write(xml.OuterXml, "sicenter", "events", eventId, endPoint + ".xml");
                taskStatus = "completed";
                message = endPoint == "results"
                    ? "Stored " + xml.SelectNodes("//iof:ClassResult", ns).Count + " classes and " + xml.SelectNodes("//iof:PersonResult", ns).Count
                        + " person results for event " + eventId + "."
                    : "Stored " + xml.SelectNodes("//iof:Course", ns).Count + " courses for event " + eventId + ".";
            }
            catch (XmlException e)
            {
                taskStatus = "failed";
                message = e.Message;
            }

            int id = 0;
            state.Locked(() =>
            {
                id = int.Parse(state.Read("sicenter", "lasttask.txt") ?? "0") + 1;
                state.Write(id.ToString(), "sicenter", "lasttask.txt");
                state.Write(new JavaScriptSerializer().Serialize(new { id, status = taskStatus, message }), "sicenter", "tasks", id + ".json");
            });
            context.Response.Headers["X-Async-Task-Id"] = id.ToString();
            Http.Reply(context, 202, "text/plain", "Task " + id + " " + taskStatus + ".");
        }
    }
}
