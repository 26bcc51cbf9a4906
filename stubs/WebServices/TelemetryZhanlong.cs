// A stand-in for the online services: the Zhanlong Sports raw punch service (telemetry family "zhanlong"). GET
// /api/match/raw?EventId=&LastId= with the API key as the Authorization header answers {code:1,message,data:[{Id,
// EventId,CardNumber,ControlCode,TimeOfDay,DayOfWeek,StationMode,SiacVoltage}]}, the punches held for the event with
// an id above LastId; a key not in telemetry/zhanlong/apikeys.txt answers 401 with code 0 and a message.
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace WebServices
{
    public class TelemetryZhanlongService : IService
    {
        public bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath == "/api/match/raw";
        }

        public void Answer(HttpListenerContext context, State state)
        {
            HttpListenerRequest request = context.Request;
            if (!TelemetryStore.KeyAccepted(state, "zhanlong", request.Headers["Authorization"]))
            {
                Http.Reply(context, 401, "application/json", "{\"code\":0,\"message\":\"Invalid API key\",\"data\":null}");
                return;
            }
            string eventId = request.QueryString["EventId"];
            long lastId;
            long.TryParse(request.QueryString["LastId"], out lastId);
            string data = string.Join(",", TelemetryStore.After(state, "zhanlong", eventId, lastId).Select(p =>
                "{\"Id\":" + p.Id + ",\"EventId\":\"" + eventId + "\",\"CardNumber\":\"" + p.Card + "\",\"ControlCode\":\"" + p.Code +
                "\",\"TimeOfDay\":\"" + p.Time.ToString(p.Time.Millisecond == 0 ? "HH:mm:ss" : "HH:mm:ss.fff", CultureInfo.InvariantCulture) +
                "\",\"DayOfWeek\":" + (int)p.Time.DayOfWeek + ",\"StationMode\":" + p.ModeNumber + ",\"SiacVoltage\":0}"));
            Http.Reply(context, 200, "application/json", "{\"code\":1,\"message\":\"OK\",\"data\":[" + data + "]}");
        }
    }
}
