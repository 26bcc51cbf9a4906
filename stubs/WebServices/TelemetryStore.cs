// A stand-in for the online services: the punch store that the telemetry services (Eider new server, ROC, o-Results
// BlueBox, SI Center, Zhanlong Sports) answer from, the stdin command "telemetry" that adds punches, keys and modem
// status to it, and the SI record (a station's extended punch frame, hex) that the Eider and ROC answers carry.
// State: telemetry/<family>/<serial>.csv, one punch a line: id;received (UTC);card;code;mode;time (station clock);
// telemetry/<family>/apikeys.txt, the keys the family accepts (one a line); telemetry/sicenter/<serial>.modem.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace WebServices
{
    public class TelemetryPunch
    {
        public long Id;
        public DateTime Received;   // UTC
        public int Card;
        public int Code;
        public string Mode;         // station mode name: Control, Start, Finish, Clear, Check, Readout
        public DateTime Time;       // the station's clock

        /// <summary>The station mode byte of the SI protocol, by its name.</summary>
        public int ModeNumber
        {
            get
            {
                switch (Mode)
                {
                    case "Start": return 3;
                    case "Finish": return 4;
                    case "Readout": return 5;
                    case "Clear": return 7;
                    case "Check": return 10;
                    default: return 2;
                }
            }
        }

        public static long EpochMilliseconds(DateTime time)
        {
            return (long)(time - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }
    }

    public static class TelemetryStore
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        /// <summary>The punches held for a serial with an id above lastId, in id order.</summary>
        public static List<TelemetryPunch> After(State state, string family, string serial, long lastId)
        {
            return All(state, family, serial).Where(p => p.Id > lastId).ToList();
        }

        public static List<TelemetryPunch> All(State state, string family, string serial)
        {
            string text = state.Read("telemetry", family, FileName(serial) + ".csv") ?? "";
            List<TelemetryPunch> punches = new List<TelemetryPunch>();
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = line.Trim().Split(';');
                punches.Add(new TelemetryPunch
                {
                    Id = long.Parse(f[0]),
                    Received = DateTime.ParseExact(f[1], TimeFormat, CultureInfo.InvariantCulture),
                    Card = int.Parse(f[2]),
                    Code = int.Parse(f[3]),
                    Mode = f[4],
                    Time = DateTime.ParseExact(f[5], TimeFormat, CultureInfo.InvariantCulture)
                });
            }
            return punches;
        }

        /// <summary>Keeps a punch that a device sent, under the next id of its serial.</summary>
        public static TelemetryPunch Add(State state, string family, string serial, int card, int code, string mode, DateTime time)
        {
            TelemetryPunch punch = null;
            state.Locked(() =>
            {
                List<TelemetryPunch> punches = All(state, family, serial);
                punch = new TelemetryPunch
                {
                    Id = punches.Count == 0 ? 1 : punches.Max(p => p.Id) + 1,
                    Received = DateTime.UtcNow,
                    Card = card,
                    Code = code,
                    Mode = mode,
                    Time = time
                };
                File.AppendAllText(state.PathOf("telemetry", family, FileName(serial) + ".csv"), string.Join(";",
                    punch.Id, punch.Received.ToString(TimeFormat, CultureInfo.InvariantCulture), card, code, mode,
                    time.ToString(TimeFormat, CultureInfo.InvariantCulture)) + "\n");
            });
            return punch;
        }

        /// <summary>Whether the family's key list holds this key.</summary>
        public static bool KeyAccepted(State state, string family, string key)
        {
            string keys = state.Read("telemetry", family, "apikeys.txt") ?? "";
            return !string.IsNullOrEmpty(key) && keys.Split('\n').Any(k => k.Trim() == key);
        }

        private static string FileName(string serial)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) serial = (serial ?? "").Replace(c, '_');
            return serial;
        }

        /// <summary>
        /// The station's extended punch record as the decoders read it (HardwareReader, command 0xD3): STX, D3, length
        /// 13, code (2), card series and number (4), day/half-day byte, seconds in the half day (2), 256ths of a second,
        /// memory address (3), CRC (2), ETX; as hex.
        /// </summary>
        public static string SiRecordHex(TelemetryPunch punch)
        {
            int series, number;
            CardBytes(punch.Card, out series, out number);
            TimeSpan time = punch.Time.TimeOfDay;
            bool pm = time.TotalHours >= 12;
            int seconds = (int)time.TotalSeconds - (pm ? 43200 : 0);
            int week = 0;
            byte td = (byte)((pm ? 1 : 0) | ((int)punch.Time.DayOfWeek << 1) | (week << 4));
            long address = 256 + (punch.Id - 1) * 8;
            List<byte> frame = new List<byte>
            {
                0xD3, 13, (byte)(punch.Code >> 8 & 0x7F), (byte)punch.Code, 0, (byte)series, (byte)(number >> 8), (byte)number,
                td, (byte)(seconds >> 8), (byte)seconds, (byte)(time.Milliseconds * 256 / 1000),
                (byte)(address >> 16), (byte)(address >> 8), (byte)address
            };
            ushort crc = Crc(frame.ToArray());
            frame.Insert(0, 0x02);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            frame.Add(0x03);
            return string.Concat(frame.Select(b => b.ToString("X2")));
        }

        /// <summary>A card number as the SI protocol sends it: a series byte and a 16-bit number.</summary>
        public static void CardBytes(int card, out int series, out int number)
        {
            if (card <= 65535) { series = 1; number = card; }
            else if (card < 500000) { series = card / 100000; number = card % 100000; }
            else { series = card >> 16; number = card & 0xFFFF; }
        }

        /// <summary>The SI protocol's CRC over command, length and data: polynomial 0x8005, two bytes at a time.</summary>
        private static ushort Crc(byte[] data)
        {
            if (data.Length < 2) return 0;
            int crc = (data[0] << 8) + data[1];
            if (data.Length == 2) return (ushort)crc;
            int index = 2;
            for (int words = data.Length / 2; words > 0; words--)
            {
                int next;
                if (words > 1) { next = (data[index] << 8) + data[index + 1]; index += 2; }
                else next = data.Length % 2 == 1 ? data[index] << 8 : 0;
                for (int bit = 0; bit < 16; bit++)
                {
                    bool top = (crc & 0x8000) != 0;
                    crc = ((crc << 1) & 0xFFFF) + ((next & 0x8000) != 0 ? 1 : 0);
                    if (top) crc ^= 0x8005;
                    next <<= 1;
                }
            }
            return (ushort)crc;
        }
    }

    /// <summary>
    /// telemetry FAMILY SERIAL CARD CODE [MODE] [HH:mm:ss | yyyy-MM-ddTHH:mm:ss]: a device sends a punch (FAMILY: eider,
    /// roc, bluebox, sicenter, zhanlong; the time defaults to now, the mode to Control).
    /// telemetry key FAMILY KEY: the family accepts this API key. telemetry modem SERIAL BATTERY SIGNAL OPERATOR: an
    /// SI Center LTE modem reports its status. telemetry push PORT | push stop: the Eider push WebSocket listener.
    /// </summary>
    public class TelemetryCommand : ICommand
    {
        public string Name { get { return "telemetry"; } }

        public void Run(string[] args, State state)
        {
            if (args.Length == 3 && args[0] == "key")
            {
                state.Locked(() => File.AppendAllText(state.PathOf("telemetry", args[1], "apikeys.txt"), args[2] + "\n"));
            }
            else if (args.Length >= 4 && args[0] == "modem")
            {
                state.Write(args[2] + ";" + args[3] + ";" + string.Join(" ", args.Skip(4)), "telemetry", "sicenter", args[1] + ".modem");
            }
            else if (args.Length == 2 && args[0] == "push")
            {
                if (args[1] == "stop") TelemetryEiderPush.StopAll();
                else Console.WriteLine("Eider push: " + TelemetryEiderPush.Start(state, int.Parse(args[1])));
            }
            else if (args.Length >= 4)
            {
                DateTime time = DateTime.Now;
                if (args.Length > 5)
                {
                    time = args[5].Contains("T") ? DateTime.ParseExact(args[5], new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None)
                        : DateTime.Today + TimeSpan.Parse(args[5], CultureInfo.InvariantCulture);
                }
                TelemetryPunch punch = TelemetryStore.Add(state, args[0], args[1], int.Parse(args[2]), int.Parse(args[3]), args.Length > 4 ? args[4] : "Control", time);
                Console.WriteLine("telemetry " + args[0] + " " + args[1] + ": punch " + punch.Id);
            }
            else
            {
                throw new ArgumentException("telemetry FAMILY SERIAL CARD CODE [MODE] [TIME] | key FAMILY KEY | modem SERIAL BATTERY SIGNAL OPERATOR | push PORT|stop");
            }
        }
    }
}
