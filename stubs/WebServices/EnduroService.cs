// A stand-in for the online services: the enduro results loader that SiTiming's Enduro Results Loader posts its
// JSON results to (gzipped, with an optional bearer token), at the Service URL typed in the view, e.g.
// http://127.0.0.1:8080/enduro/results. The state folder enduro/ keeps each race's last posted results,
// enduro/<raceInfo.guid>.json; when enduro/tokens.txt lists tokens (one a line), a post without one of them is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

namespace WebServices
{
    public class EnduroService : IService
    {
        private const string Path = "/enduro/results";

        public bool Answers(HttpListenerRequest request)
        {
            return request.HttpMethod == "POST" && request.Url.AbsolutePath == Path;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string[] tokens = (state.Read("enduro", "tokens.txt") ?? "").Split('\n').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
            string authorization = context.Request.Headers["Authorization"] ?? "";
            string token = authorization.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : "";
            if (tokens.Length > 0 && !tokens.Contains(token))
            {
                Http.Reply(context, 401, "text/plain", "Invalid token.");
                return;
            }

            string text = Http.BodyText(context.Request);
            Dictionary<string, object> results;
            Dictionary<string, object> race;
            try
            {
                results = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
                race = results["raceInfo"] as Dictionary<string, object>;
                if (race == null || !(race["guid"] is string) || !(results["results"] is System.Collections.ICollection))
                    throw new ArgumentException("raceInfo.guid and results are needed.");
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is KeyNotFoundException)
            {
                Http.Reply(context, 400, "text/plain", "Not enduro results: " + e.Message);
                return;
            }
            string guid = (string)race["guid"];
            state.Write(text, "enduro", Uri.EscapeDataString(guid) + ".json");
            int count = ((System.Collections.ICollection)results["results"]).Count;
            Http.Reply(context, 200, "text/plain", "Stored " + count + " results (" + results["resultStatus"] + ") for " + race["name"] + ".");
        }
    }
}
