// A stand-in for the online services: the command-line program around Server. It prints the address it
// listens on as its first line on stdout, logs to stderr, and takes commands on stdin.
using System;
using System.Linq;

namespace WebServices
{
    public static class Program
    {
        private const string Usage =
            "usage: WebServices.exe --port PORT [--state FOLDER]\n" +
            "stdin: quit | a command of a service (see README.md)";

        public static int Main(string[] args)
        {
            int port = 0;
            string state = "state";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--state") state = args[i + 1];
            }
            if (port <= 0) { Console.Error.WriteLine(Usage); return 2; }

            Server server = new Server(state, port);
            server.Log += text => Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text);
            server.Start();
            Console.WriteLine(server.Url);
            Console.Out.Flush();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    if (!server.RunCommand(words[0], words.Skip(1).ToArray())) Console.Error.WriteLine(Usage);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("error: " + ex.Message);
                }
            }
            if (line == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);   // stdin closed: keep serving until killed
            server.Stop();
            return 0;
        }
    }
}
