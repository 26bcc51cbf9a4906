// A stand-in for the online services: the SI Center punch service (telemetry family "sicenter"). GET
// /api/rest/v1/punches?modem=|eventId=|user=<serial>&afterId=[&after=<ms>] answers the JSON array of the punches held
// for that serial with an id above afterId (and a punch time from after on): {id,card,time,code,type,modem,
// receptionTimeUtc}, times in ms since 1970 (the punch time as the station's clock reads). GET
// /api/rest/v1/modems/<serial> answers the modem's status (telemetry/sicenter/<serial>.modem, set by the command
// "telemetry modem") and its last activity, the reception of its last punch; 404 for a modem never heard of.
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace WebServices
{
    public class TelemetrySiCenterService : IService
    {
        private const string Punches = "/api/rest/v1/punches", Modems = "/api/rest/v1/modems/";

        public bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath == Punches || request.Url.AbsolutePath.StartsWith(Modems);
        }

        public void Answer(HttpListenerContext context, State state)
        {
            HttpListenerRequest request = context.Request;
            if (request.Url.AbsolutePath.StartsWith(Modems))
            {
                string modem = request.Url.AbsolutePath.Substring(Modems.Length);
                string status = state.Read("telemetry", "sicenter", modem + ".modem");
                if (status == null) { Http.Reply(context, 404, "text/plain", "No modem " + modem); return; }
                string[] f = status.Trim().Split(new[] { ';' }, 3);
                TelemetryPunch last = TelemetryStore.All(state, "sicenter", modem).LastOrDefault();
                Http.Reply(context, 200, "application/json", "{\"serialNumber\":\"" + modem + "\",\"active\":true,\"lastActivity\":" +
                    (last == null ? 0 : TelemetryPunch.EpochMilliseconds(last.Received)) + ",\"batteryLevel\":" + int.Parse(f[0]) +
                    ",\"signalLevel\":" + int.Parse(f[1]) + ",\"networkOperator\":\"" + f[2].Replace("\"", "") + "\"}");
                return;
            }
            string serial = request.QueryString["modem"] ?? request.QueryString["eventId"] ?? request.QueryString["user"];
            long afterId, after;
            long.TryParse(request.QueryString["afterId"], out afterId);
            bool fromTime = long.TryParse(request.QueryString["after"], out after);
            string json = "[" + string.Join(",", TelemetryStore.After(state, "sicenter", serial, afterId)
                .Where(p => !fromTime || TelemetryPunch.EpochMilliseconds(p.Time) >= after)
                .Select(p => "{\"id\":" + p.Id + ",\"card\":\"" + p.Card + "\",\"time\":" + TelemetryPunch.EpochMilliseconds(p.Time) +
                    ",\"code\":" + p.Code + ",\"type\":\"" + p.Mode + "\",\"modem\":\"" + serial + "\",\"receptionTimeUtc\":" +
                    TelemetryPunch.EpochMilliseconds(p.Received) + "}")) + "]";
            Http.Reply(context, 200, "application/json", json);
        }
    }
}
