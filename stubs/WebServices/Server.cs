// A stand-in for the online services: an HTTP server on 127.0.0.1 that hands each request to the service that
// answers its path. Each service is a class of this assembly that implements IService; each command typed on
// stdin is a class that implements ICommand. Both are found by reflection, so a service is added by adding its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServices
{
    /// <summary>One online service: answers the requests whose path it claims, from its folder of the state.</summary>
    public interface IService
    {
        bool Answers(HttpListenerRequest request);
        void Answer(HttpListenerContext context, State state);
    }

    /// <summary>A command typed on the stand-in's stdin (or called by a test): its first word is Name.</summary>
    public interface ICommand
    {
        string Name { get; }
        void Run(string[] args, State state);
    }

    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<IService> services;
        private readonly List<ICommand> commands;

        public Server(string stateFolder, int port)
        {
            State = new State(stateFolder);
            Port = port;
            listener.Prefixes.Add(Url);
            services = Create<IService>();
            commands = Create<ICommand>();
        }

        public event Action<string> Log;
        public State State { get; private set; }
        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Listen) { IsBackground = true, Name = "WebServices" };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public bool RunCommand(string name, string[] args)
        {
            ICommand command = commands.FirstOrDefault(c => c.Name == name);
            if (command == null) return false;
            command.Run(args, State);
            return true;
        }

        private static List<T> Create<T>()
        {
            return typeof(Server).Assembly.GetTypes()
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (T)Activator.CreateInstance(t)).ToList();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status;
            try
            {
                IService service = services.FirstOrDefault(s => s.Answers(request));
                if (service == null) Http.Reply(context, 404, "text/plain", "No service at " + request.Url.AbsolutePath);
                else service.Answer(context, State);
                status = context.Response.StatusCode;
            }
            catch (Exception ex)
            {
                status = 500;
                try { Http.Reply(context, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
            Log?.Invoke(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
        }
    }

    /// <summary>The stand-in's state: a folder that each service keeps its own files in (one sub-folder each).</summary>
    public class State
    {
        private readonly object sync = new object();

        public State(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; private set; }

        /// <summary>The full path of a file or folder of the state, its folders made.</summary>
        public string PathOf(params string[] parts)
        {
            string path = Path.Combine(new[] { Folder }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        /// <summary>The text of a file of the state, or null when there is none.</summary>
        public string Read(params string[] parts)
        {
            lock (sync)
            {
                string path = PathOf(parts);
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        public void Write(string text, params string[] parts)
        {
            lock (sync) File.WriteAllText(PathOf(parts), text);
        }

        /// <summary>Runs an action that reads and writes several files as one step.</summary>
        public void Locked(Action action)
        {
            lock (sync) action();
        }
    }

    /// <summary>What the services share: reading a request's body and writing an answer.</summary>
    public static class Http
    {
        /// <summary>The request's body as bytes, unzipped when it was sent gzip-encoded.</summary>
        public static byte[] Body(HttpListenerRequest request)
        {
            using (MemoryStream body = new MemoryStream())
            {
                Stream input = request.InputStream;
                if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                    input = new GZipStream(input, CompressionMode.Decompress);
                input.CopyTo(body);
                return body.ToArray();
            }
        }

        public static string BodyText(HttpListenerRequest request)
        {
            return (request.ContentEncoding ?? Encoding.UTF8).GetString(Body(request));
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
