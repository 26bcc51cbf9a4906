// A stand-in for the online services: a SIRAP sender (as OLA, ROC or a station relay sends punches to a SIRAP
// listener), the stdin command "sirap HOST PORT ola|roc|raw CARD CODE [HH:mm:ss[.fff]]": one punch a connection, sent
// and closed. ola: type 0, code (2), card (3: low, high, series), time of day in tenths of a second (4) at byte 11;
// roc: type 1 and the same fields one byte on, the time in milliseconds; raw: the station's SI record. Each punch
// sent is kept in sirap/sent.csv.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace WebServices
{
    public class SirapCommand : ICommand
    {
        public string Name { get { return "sirap"; } }

        public void Run(string[] args, State state)
        {
            if (args.Length < 5) throw new ArgumentException("sirap HOST PORT ola|roc|raw CARD CODE [HH:mm:ss[.fff]]");
            int card = int.Parse(args[3]), code = int.Parse(args[4]);
            TimeSpan time = args.Length > 5 ? TimeSpan.Parse(args[5], CultureInfo.InvariantCulture) : DateTime.Now.TimeOfDay;
            byte[] data;
            if (args[2] == "raw")
            {
                string hex = TelemetryStore.SiRecordHex(new TelemetryPunch { Id = 1, Card = card, Code = code, Mode = "Control", Time = DateTime.Today + time });
                data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            else
            {
                int offset = args[2] == "roc" ? 1 : 0;
                int series, number;
                TelemetryStore.CardBytes(card, out series, out number);
                long units = args[2] == "roc" ? (long)time.TotalMilliseconds : (long)(time.TotalMilliseconds / 100);
                data = new byte[15 + offset];
                data[0] = (byte)offset;
                data[1 + offset] = (byte)code;
                data[2 + offset] = (byte)(code >> 8);
                data[3 + offset] = (byte)number;
                data[4 + offset] = (byte)(number >> 8);
                data[5 + offset] = (byte)series;
                for (int i = 0; i < 4; i++) data[11 + offset + i] = (byte)(units >> (8 * i));
            }
            using (TcpClient client = new TcpClient(args[0], int.Parse(args[1])))
            using (NetworkStream stream = client.GetStream())
            {
                stream.Write(data, 0, data.Length);
            }
            state.Locked(() => File.AppendAllText(state.PathOf("sirap", "sent.csv"),
                string.Join(";", DateTime.Now.ToString("s", CultureInfo.InvariantCulture), args[0], args[1], args[2], card, code, time) + "\n"));
            Console.WriteLine("sirap: sent " + args[2] + " punch " + card + " " + code + " " + time + " to " + args[0] + ":" + args[1]);
        }
    }
}
