// A stand-in for the online services: the Eider new server (telemetry family "eider"). Pull: GET / with
// ?serial=&startid=[&starttime=]&limit=&types=record and "Authorization: Basic base64(key:key)" answers
// {"recs":[{id,ts,rec:{type:"si",pac:<SI record hex>}}]} from the punches held for the serial with id >= startid.
// Push: a WebSocket server of its own (RFC 6455: handshake and text frames; Mono's HttpListener takes no
// WebSockets), started on a port by the stdin command "telemetry push PORT"; the same query, with the key as the
// parameter Authorization, and every second the recs not yet sent as one text message. A key not in
// telemetry/eider/apikeys.txt is refused (401).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace WebServices
{
    public class TelemetryEiderService : IService
    {
        public bool Answers(HttpListenerRequest request)
        {
            return request.Url.AbsolutePath == "/" && request.QueryString["serial"] != null && request.QueryString["startid"] != null;
        }

        public void Answer(HttpListenerContext context, State state)
        {
            string json;
            if (!TelemetryEiderPush.Recs(state, context.Request.QueryString, context.Request.Headers["Authorization"], out json))
                Http.Reply(context, 401, "text/plain", "Invalid API key");
            else
                Http.Reply(context, 200, "application/json", json);
        }
    }

    public static class TelemetryEiderPush
    {
        private static readonly List<TcpListener> listeners = new List<TcpListener>();

        /// <summary>The recs answer for a query (serial, startid, starttime, limit), or false when the key is refused.</summary>
        public static bool Recs(State state, NameValueCollection query, string authorization, out string json)
        {
            json = null;
            string key = null;
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                try { key = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(':')[0]; }
                catch (FormatException) { }
            }
            if (!TelemetryStore.KeyAccepted(state, "eider", key)) return false;

            DateTime startTime;
            bool fromTime = DateTime.TryParseExact(query["starttime"] ?? "", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out startTime);
            int limit;
            if (!int.TryParse(query["limit"], out limit)) limit = 100;
            IEnumerable<TelemetryPunch> punches = TelemetryStore.After(state, "eider", query["serial"], long.Parse(query["startid"]) - 1)
                .Where(p => !fromTime || p.Received >= startTime).Take(limit);
            json = "{\"recs\":[" + string.Join(",", punches.Select(p => "{\"id\":" + p.Id + ",\"ts\":" + TelemetryPunch.EpochMilliseconds(p.Received) / 1000 +
                ",\"rec\":{\"type\":\"si\",\"pac\":\"" + TelemetryStore.SiRecordHex(p) + "\"}}")) + "]}";
            return true;
        }

        public static string Start(State state, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (listeners) listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    new Thread(() => Serve(state, client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "Eider push" }.Start();
            return "ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        public static void StopAll()
        {
            lock (listeners)
            {
                listeners.ForEach(l => l.Stop());
                listeners.Clear();
            }
        }

        private static void Serve(State state, TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string target = head[0].Split(' ')[1];
                    NameValueCollection query = new NameValueCollection();
                    foreach (string pair in target.Substring(target.IndexOf('?') + 1).Split('&').Where(p => p.Contains("=")))
                        query[Uri.UnescapeDataString(pair.Split('=')[0])] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1).Replace('+', ' '));
                    string socketKey = head.Where(h => h.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                        .Select(h => h.Substring(18).Trim()).FirstOrDefault();
                    string json;
                    if (socketKey == null || query["serial"] == null || query["startid"] == null || !Recs(state, query, query["Authorization"], out json))
                    {
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 401 Unauthorized\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                        return;
                    }
                    string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(socketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));

                    bool open = true;
                    new Thread(() => { while (ReadFrame(stream)) { } open = false; }) { IsBackground = true }.Start();
                    long next = long.Parse(query["startid"]);
                    int delay;
                    if (!int.TryParse(query["delay"], out delay) || delay < 1) delay = 1;
                    while (open)
                    {
                        List<TelemetryPunch> punches = TelemetryStore.After(state, "eider", query["serial"], next - 1);
                        if (punches.Count > 0)
                        {
                            query["startid"] = next.ToString();
                            Recs(state, query, query["Authorization"], out json);
                            next = punches.Max(p => p.Id) + 1;
                            SendText(stream, json);
                        }
                        Thread.Sleep(delay * 1000);
                    }
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        private static string ReadHead(Stream stream)
        {
            List<byte> head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 1] != '\n' || head[head.Count - 2] != '\r')
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Count > 16384) throw new IOException("Incomplete request");
                head.Add((byte)b);
            }
            return Encoding.ASCII.GetString(head.ToArray());
        }

        /// <summary>Reads one frame from the client; false once it closes (a close frame is answered).</summary>
        private static bool ReadFrame(Stream stream)
        {
            int first = stream.ReadByte(), second = stream.ReadByte();
            if (first < 0 || second < 0) return false;
            long length = second & 0x7F;
            if (length >= 126)
            {
                byte[] extended = ReadExactly(stream, length == 126 ? 2 : 8);
                length = extended.Aggregate(0L, (sum, b) => (sum << 8) + b);
            }
            byte[] mask = (second & 0x80) != 0 ? ReadExactly(stream, 4) : null;
            byte[] payload = ReadExactly(stream, (int)length);
            if (mask != null) for (int i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
            if ((first & 0x0F) == 8)
            {
                lock (stream) Write(stream, new byte[] { 0x88, 0 });
                return false;
            }
            return true;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n <= 0) throw new IOException("Connection closed");
            }
            return buffer;
        }

        private static void SendText(Stream stream, string text)
        {
            byte[] payload = Encoding.UTF8.GetBytes(text);
            List<byte> frame = new List<byte> { 0x81 };
            if (payload.Length < 126) frame.Add((byte)payload.Length);
            else if (payload.Length < 65536) frame.AddRange(new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length });
            else frame.AddRange(new byte[] { 127, 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(payload.Length).Reverse()));
            frame.AddRange(payload);
            lock (stream) Write(stream, frame.ToArray());
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
