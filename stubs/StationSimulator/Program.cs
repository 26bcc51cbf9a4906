// A stand-in for a station device: the command-line program around Station. It prints the
// program-side port name as its first line on stdout, logs to stderr, and takes commands on stdin.
using System;
using System.Globalization;

namespace StationSimulator
{
    public static class Program
    {
        private const string Usage =
            "usage: StationSimulator.exe [--state FILE] [--link PATH] [--verbose] [--KEY VALUE]...\n" +
            "  KEY: serial, product, board, firmware, mode, code, extended, autosend, handshake,\n" +
            "       production-date, battery-date, clock-offset, backup, backup-card, card (see README.md)\n" +
            "stdin: card NUMBER [PUNCHES] | hold NUMBER [PUNCHES] | out | punch NUMBER [TIME] | on | show | quit";

        public static int Main(string[] args)
        {
            var station = new Station();
            station.Log += text => Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + text);
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string key = args[i].TrimStart('-');
                    if (key == "verbose") station.Verbose = true;
                    else if (key == "help" || i + 1 >= args.Length) { Console.Error.WriteLine(Usage); return key == "help" ? 0 : 2; }
                    else if (key == "state") station.LoadFile(args[++i]);
                    else if (key == "link") station.LinkPath = args[++i];
                    else station.Apply(key, args[++i]);
                }
                station.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message + "\n" + Usage);
                return 2;
            }
            Console.WriteLine(station.PortName);
            Console.Out.Flush();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                try
                {
                    switch (parts[0].ToLowerInvariant())
                    {
                        case "card": station.InsertCard(parts[1]); break;
                        case "hold": station.InsertCard(parts[1], true); break;
                        case "out": station.RemoveCard(); break;
                        case "punch":
                            var p = parts[1].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                            station.PunchCard(Card.Parse(p[0]), p.Length > 1 ? station.Clock.Date + Card.ParseTime(p[1]) : station.Clock);
                            break;
                        case "on": station.PowerOn(); break;
                        case "show":
                            Console.Error.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                "serial {0}, code {1}, mode {2}, extended {3}, autosend {4}, on {5}, clock {6:yyyy-MM-dd HH:mm:ss}, backup pointer {7}, baud {8}, remote {9}, card {10}",
                                station.SerialNumber, station.CodeNumber, station.Mode, station.ExtendedProtocol, station.AutoSend, station.IsOn,
                                station.Clock, station.BackupPointer, station.BaudRate, station.RemoteMode, station.InsertedCard?.Number.ToString() ?? "none"));
                            break;
                        case "quit": station.Stop(); return 0;
                        default: Console.Error.WriteLine(Usage); break;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("error: " + ex.Message);
                }
            }
            // stdin closed: keep serving until killed.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
