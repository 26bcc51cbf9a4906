// The online services stand-in (stubs/WebServices) in-process for the tests of this folder: on a free 127.0.0.1 port,
// with a state folder of its own, its request log collected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WebServices;

namespace GaldaVioTests.OnlineServices
{
    internal sealed class StandIn : IDisposable
    {
        /// <summary>The stand-in's log: one line a request, with the status it answered.</summary>
        public readonly List<string> Requests = new List<string>();

        public StandIn()
        {
            Folder = Path.Combine(Path.GetTempPath(), "webservices-" + Guid.NewGuid().ToString("N"));
            Server = new Server(Folder, FreePort());
            Server.Log += line => { lock (Requests) Requests.Add(line); };
            Server.Start();
        }

        /// <summary>With the club and key that the admin, backup and backup download services accept.</summary>
        public StandIn(string club, string key) : this()
        {
            Write(club + "\t" + key + "\n", "clubs", "keys.txt");
        }

        public Server Server { get; private set; }
        public State State { get { return Server.State; } }
        public string Folder { get; private set; }
        public string Url { get { return Server.Url; } }

        public void Write(string text, params string[] parts)
        {
            State.Write(text, parts);
        }

        /// <summary>The files of a folder of the state, by name, sorted.</summary>
        public string[] Files(params string[] parts)
        {
            string folder = Path.Combine(new[] { Folder }.Concat(parts).ToArray());
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public string Read(params string[] parts)
        {
            return File.ReadAllText(Path.Combine(new[] { Folder }.Concat(parts).ToArray()));
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Asks again every 200 ms, for up to 15 s, until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (DateTime deadline = DateTime.Now.AddSeconds(15); DateTime.Now < deadline; Thread.Sleep(200))
            {
                if (condition()) return true;
            }
            return false;
        }

        public void Dispose()
        {
            Server.Stop();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
