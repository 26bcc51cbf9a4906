// A stand-in for the online services: the MapRun public results that SiTiming's MapRun API Reader reads for the
// event it names. The state folder maprun/ holds each event's results, maprun/<eventName>.json (a JSON array of
// result objects with the fields MapRun gives: Firstname, Surname, StartPunchTimeLocal, FinishPunchTimeLocal,
// TotalTimeSecs, punchControlIds, punchTimeAfterStartSecs, ...); the answer wraps them in MapRun's response, or
// reports the error flag and a message for an event that is not there.
using System;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServices
{
    public class MapRunService : IService
    {
        private const string Path = "/resultsGetPublicForEventv2";

        public bool Answers(HttpListenerRequest request)
        {
            return request.HttpMethod == "GET" && request.Url.AbsolutePath == Path;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string eventName = context.Request.QueryString["eventName"] ?? "";
            string results = eventName.Length == 0 ? null : state.Read("maprun", Uri.EscapeDataString(eventName) + ".json");
            JavaScriptSerializer json = new JavaScriptSerializer();
            object answer;
            if (results == null)
                answer = new { errorFlag = true, statusMessage = "Event not found: " + eventName, warningFlag = false, warningMessage = "" };
            else
            {
                object[] list = json.Deserialize<object[]>(results);
                answer = new { errorFlag = false, statusMessage = list.Length + " results", warningFlag = false, warningMessage = "", results = list };
            }
            Http.Reply(context, 200, "application/json; charset=utf-8", json.Serialize(answer));
        }
    }
}
