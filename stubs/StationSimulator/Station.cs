// A stand-in for a station device: a simulated punching station on a pseudo-terminal. It holds a
// system-data memory image, a backup memory ring, a clock offset and the card in its field, and
// answers the station commands the project's own code sends (012 HardwareReader, 002/006
// Communication) by computing from that state. Unknown commands and frames with a bad CRC get
// the station's NAK byte.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace StationSimulator
{
    public sealed class Station : IDisposable
    {
        /// <summary>Punch records ring from 256 up to BackupMemorySize; the memory itself reaches
        /// 0x800000 (the Galnera course area sits at its top).</summary>
        public const int FirstBackupAddress = 256, BackupMemorySize = 0x20000, MemoryTop = 0x800000;

        private static readonly Dictionary<string, int> Products = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "BSF7", 33175 }, { "BSF8", 33176 }, { "BSF9", 33182 }, { "BSM7", 37271 }, { "BSM8", 37272 },
            { "BS8SiMaster", 33160 }, { "BSF8Ostarter", 33168 }, { "BS7S", 38295 }, { "BS7P", 45463 },
            { "BS11LoopAntenna", 36249 }, { "BS11Large", 40346 }, { "BS11", 52635 },
        };
        private static readonly Dictionary<string, int> Modes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Siac", 1 }, { "Control", 2 }, { "Start", 3 }, { "Finish", 4 }, { "ReadSiCards", 5 }, { "Readout", 5 },
            { "Clear", 7 }, { "Check", 10 }, { "Printout", 11 }, { "StartTrigger", 12 }, { "FinishTrigger", 13 },
        };

        private readonly byte[] _sys = new byte[256];
        private readonly byte[] _backup = new byte[MemoryTop];
        private readonly byte[] _print = new byte[256];
        private byte[] _std, _factory;
        private byte[][] _cardBlocks;
        private readonly Queue<Card> _queued = new Queue<Card>();
        private readonly Queue<byte[]> _unsentPunches = new Queue<byte[]>();
        private readonly FrameReader _reader = new FrameReader();
        private readonly object _lock = new object();
        private TimeSpan _clockOffset;
        private byte _msMode = 0x4D, _baud = 1;
        private Card _card;
        private bool _cardFromQueue, _cardHeld;
        private DateTime _cardInsertedAt, _cardAckedAt = DateTime.MaxValue, _nextQueued, _lastFrameAt;
        private bool _heardHost;
        private Pty _pty;
        private Thread _thread;
        private volatile bool _running;

        public event Action<string> Log;
        public bool Verbose { get; set; }
        /// <summary>The program-side port name, e.g. /dev/pts/5 (null until Start).</summary>
        public string PortName { get { return _pty?.SlaveName; } }
        /// <summary>Optional symlink made to PortName on Start (for programs that list /dev/tty* names).</summary>
        public string LinkPath { get; set; }
        public bool IsOn { get; private set; } = true;
        public Card InsertedCard { get { return _card; } }
        /// <summary>The memory of the card in the station, blocks 0-7 in a row as the program writes
        /// them (EA, E0); null without a card.</summary>
        public byte[] CardMemory
        {
            get
            {
                lock (_lock)
                {
                    if (_card == null) return null;
                    var memory = new byte[_cardBlocks.Length * 128];
                    for (int i = 0; i < _cardBlocks.Length; i++) _cardBlocks[i].CopyTo(memory, i * 128);
                    return memory;
                }
            }
        }

        public Station()
        {
            for (int i = 0; i < _sys.Length; i++) _sys[i] = i >= 113 && i <= 116 ? (byte)0 : (byte)0xFF;
            foreach (var kv in new[] { "serial=500123", "product=BSF8", "firmware=656", "board=0", "mode=ReadSiCards", "code=31",
                     "extended=true", "autosend=false", "handshake=true", "production-date=2020-01-15", "battery-date=2020-01-15" })
                Apply(kv.Split('=')[0], kv.Split('=')[1]);
            _sys[13] = 0x80; _sys[51] = 0xC1;                               // backup memory size (KB), Card6 without 192 punches
            Put(24, 4, 1400 * 3600); Put(52, 4, 0);                         // battery capacity, consumption (mAs)
            _sys[61] = 0;                                                   // backup full flag
            Put(80, 2, 40610); Put(82, 2, 28100); Put(66, 2, 0);            // battery voltage, temperature
            Array.Copy(new byte[] { 0x30, 0x31, 0x30, 0x34 }, 0, _sys, 96, 4); // boot loader version
            Put(123, 3, 7202); Put(126, 2, 120);                            // working/operating time
            BackupPointer = FirstBackupAddress;
            StampModification();
            for (int i = 0; i < _print.Length; i++) _print[i] = 0xFF;
            _reader.Frame += OnFrame;
            _reader.SingleByte += b => { if (b == Frames.ACK) AcknowledgeCard(); };
        }

        #region State

        public int CodeNumber { get { return ((_sys[115] & 0xC0) << 2) + _sys[114]; } }
        public int Mode { get { return _sys[113] & 0x1F; } }
        public uint SerialNumber { get { return (uint)Get(0, 4); } }
        public bool ExtendedProtocol { get { return (_sys[116] & 0x01) != 0; } }
        public bool AutoSend { get { return (_sys[116] & 0x02) != 0; } }
        public DateTime Clock { get { return DateTime.Now + _clockOffset; } }
        public byte[] SystemData { get { lock (_lock) return (byte[])_sys.Clone(); } }
        public int BaudRate { get { return _baud == 0 ? 4800 : 38400; } }
        public bool RemoteMode { get { return _msMode == 0x53; } }

        /// <summary>Backup write pointer, kept in the system data at 28, 29, 33, 34.</summary>
        public int BackupPointer
        {
            get { return (_sys[28] << 24) | (_sys[29] << 16) | (_sys[33] << 8) | _sys[34]; }
            private set { _sys[28] = (byte)(value >> 24); _sys[29] = (byte)(value >> 16); _sys[33] = (byte)(value >> 8); _sys[34] = (byte)value; }
        }

        private long Get(int at, int n) { long v = 0; for (int i = 0; i < n; i++) v = (v << 8) | _sys[at + i]; return v; }
        private void Put(int at, int n, long v) { for (int i = n - 1; i >= 0; i--, v >>= 8) _sys[at + i] = (byte)v; }

        private static int Lookup(Dictionary<string, int> names, string value)
        {
            return names.TryGetValue(value, out int v) ? v : value.StartsWith("0x") ? Convert.ToInt32(value, 16) : int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static bool Flag(string value) { return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase); }

        private void Bit(int at, int mask, bool on) { _sys[at] = (byte)(on ? _sys[at] | mask : _sys[at] & ~mask); }

        /// <summary>Sets one item of the station's state, from the state file or the command line.</summary>
        public void Apply(string key, string value)
        {
            key = key.Trim().ToLowerInvariant(); value = value.Trim();
            lock (_lock)
                switch (key)
                {
                    case "serial": Put(0, 4, long.Parse(value, CultureInfo.InvariantCulture)); break;
                    case "product": Put(11, 2, Lookup(Products, value)); break;
                    case "board": _sys[4] = byte.Parse(value, CultureInfo.InvariantCulture); break;
                    case "firmware": for (int i = 0; i < 3; i++) _sys[5 + i] = (byte)value.PadLeft(3, '0')[i]; break;
                    case "mode": _sys[113] = (byte)((_sys[113] & 0xE0) | Lookup(Modes, value)); break;
                    case "code":
                        int code = int.Parse(value, CultureInfo.InvariantCulture);
                        _sys[114] = (byte)code; _sys[115] = (byte)(0x37 | ((code >> 8) << 6)); break;
                    case "extended": Bit(116, 0x01, Flag(value)); break;
                    case "autosend": Bit(116, 0x02, Flag(value)); break;
                    case "handshake": Bit(116, 0x04, Flag(value)); break;
                    case "production-date": PutDate(8, value); break;
                    case "battery-date": PutDate(21, value); break;
                    case "clock-offset": _clockOffset = TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture)); break;
                    case "backup":
                        var parts = value.Split(new[] { ' ', '@', ',' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        var at = parts.Length > 1 ? Clock.Date + Card.ParseTime(parts[1]) : Clock;
                        StoreRecord(Card.Parse(parts[0]), at); break;
                    case "backup-card": StoreCard(Card.Parse(value)); break;
                    case "card": _queued.Enqueue(Card.Parse(value)); break;
                    default: throw new ArgumentException("Unknown station setting: " + key);
                }
        }

        private void PutDate(int at, string value)
        {
            var d = DateTime.Parse(value, CultureInfo.InvariantCulture);
            _sys[at] = (byte)(d.Year - 2000); _sys[at + 1] = (byte)d.Month; _sys[at + 2] = (byte)d.Day;
        }

        /// <summary>Reads "key = value" lines; '#' starts a comment.</summary>
        public void LoadFile(string path)
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                int eq = line.IndexOf('=');
                if (eq > 0) Apply(line.Substring(0, eq), line.Substring(eq + 1));
            }
        }

        /// <summary>Last-modification stamp at 117-122: year, month, day, td, seconds high/low.</summary>
        private void StampModification()
        {
            Array.Copy(TimeBytes(Clock), 0, _sys, 117, 6);
        }

        /// <summary>Year-2000, month, day, td (bit 0 PM, weekday x2), seconds in the half day, 1/256 s.</summary>
        private static byte[] TimeBytes(DateTime t)
        {
            int secs = (int)t.TimeOfDay.TotalSeconds;
            return new[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)((secs >= 43200 ? 1 : 0) | ((int)t.DayOfWeek << 1)),
                           (byte)((secs % 43200) >> 8), (byte)(secs % 43200), (byte)(t.Millisecond * 256 / 1000) };
        }

        private void AppendBackup(byte[] record)
        {
            int p = BackupPointer;
            if (p + record.Length > BackupMemorySize) { p = FirstBackupAddress; _sys[61] = 1; }
            Array.Copy(record, 0, _backup, p, record.Length);
            BackupPointer = p + record.Length;
        }

        /// <summary>An 8-byte punch record: SI2 SI1 SI0, date word (year-2000 &lt;&lt; 10 | month &lt;&lt; 6 |
        /// day &lt;&lt; 1 | PM), seconds in the half day high/low, 1/256 s. Returns its address.</summary>
        private int StoreRecord(Card card, DateTime at)
        {
            var n = card.NumberBytes();
            var t = TimeBytes(at);
            int date = ((at.Year - 2000) << 10) | (at.Month << 6) | (at.Day << 1) | (t[3] & 1);
            int address = BackupPointer + 8 > BackupMemorySize ? FirstBackupAddress : BackupPointer;
            AppendBackup(new[] { n[1], n[2], n[3], (byte)(date >> 8), (byte)date, t[4], t[5], t[6] });
            return address;
        }

        private void StoreCard(Card card)
        {
            var blocks = card.Blocks(Clock.DayOfWeek);
            foreach (int b in card.BackupBlockOrder()) AppendBackup(blocks[b]);
        }

        #endregion

        #region Running

        /// <summary>Opens the port; the settings as they stand now become the station's default and
        /// factory settings.</summary>
        public void Start()
        {
            _factory = (byte[])_sys.Clone();
            _std = (byte[])_sys.Clone();
            _pty = new Pty();
            if (!string.IsNullOrEmpty(LinkPath))
            {
                File.Delete(LinkPath);
                Pty.Symlink(PortName, LinkPath);
            }
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = "StationSimulator" };
            _thread.Start();
            Say("station " + SerialNumber + " (code " + CodeNumber + ", mode " + Mode + ") on " + PortName);
        }

        public void Stop()
        {
            _running = false;
            _thread?.Join(2000);
            _pty?.Dispose();
            if (!string.IsNullOrEmpty(LinkPath) && _pty != null) File.Delete(LinkPath);
        }

        public void Dispose() { Stop(); }

        private void Run()
        {
            while (_running)
            {
                try
                {
                    var bytes = _pty.Read(100);
                    if (bytes != null)
                    {
                        if (Verbose) Say("IN  " + BitConverter.ToString(bytes));
                        lock (_lock) _reader.Feed(bytes);
                    }
                    lock (_lock) NextQueuedCard();
                }
                catch (Exception ex)
                {
                    Say("error: " + ex.Message);
                }
            }
        }

        /// <summary>Cards given in the state file or with --card go in one at a time once the program
        /// has talked to the station and then been quiet for a second; each comes out after the
        /// program acknowledges it (or after 10 s). A held card stays until it is taken out.</summary>
        private void NextQueuedCard()
        {
            var now = DateTime.Now;
            if (_card != null && _cardFromQueue && (now - _cardInsertedAt).TotalSeconds > 10) RemoveCard();
            if (_card != null && !_cardHeld && now - _cardAckedAt > TimeSpan.FromMilliseconds(300)) RemoveCard();
            if (_card == null && _heardHost && _queued.Count > 0 && now >= _nextQueued && (now - _lastFrameAt).TotalSeconds >= 1 && IsOn)
            {
                InsertCard(_queued.Dequeue());
                _cardFromQueue = true;
            }
        }

        private void Say(string text) { Log?.Invoke(text); }

        private void Send(byte[] frame)
        {
            if (Verbose) Say("OUT " + BitConverter.ToString(frame));
            _pty?.Write(frame);
        }

        private byte[] WithCode(params byte[] data)
        {
            var r = new byte[data.Length + 2];
            r[0] = (byte)(CodeNumber >> 8); r[1] = (byte)CodeNumber;
            Array.Copy(data, 0, r, 2, data.Length);
            return r;
        }

        private void Reply(byte command, params byte[] data) { Send(Frames.Extended(command, WithCode(data))); }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        #endregion

        #region Device events

        /// <summary>A card enters the station's field. A read-out station reports it (E5 Card5,
        /// E6 Card6, E8 others) and answers read-out commands from it; any other station takes it
        /// as a punch. A held card is not taken out by an acknowledgement, only by RemoveCard.</summary>
        public void InsertCard(Card card, bool hold = false)
        {
            lock (_lock)
            {
                if (!IsOn) return;
                if (Mode != 5 && Mode != 11) { PunchCard(card, Clock); return; }
                if (_card != null) RemoveCard();
                _card = card; _cardBlocks = card.Blocks(Clock.DayOfWeek); _cardFromQueue = false; _cardHeld = hold; _cardInsertedAt = DateTime.Now; _cardAckedAt = DateTime.MaxValue;
                StoreCard(card);
                Say("card " + card.Number + (hold ? " inserted and held (" : " inserted (") + card.Kind + ", " + card.Punches.Count + " punches)");
                byte cmd = card.Kind == CardKind.Card5 ? (byte)0xE5 : card.Kind == CardKind.Card6 ? (byte)0xE6 : (byte)0xE8;
                if (ExtendedProtocol) Reply(cmd, card.NumberBytes());
                else Say("base protocol: the station sends no card-detected frame");
            }
        }

        public void InsertCard(string spec, bool hold = false) { InsertCard(Card.Parse(spec), hold); }

        public void RemoveCard()
        {
            lock (_lock)
            {
                if (_card == null) return;
                if (ExtendedProtocol && IsOn) Reply(0xE7, _card.NumberBytes());
                Say("card " + _card.Number + " removed");
                _card = null; _cardAckedAt = DateTime.MaxValue; _nextQueued = DateTime.Now.AddSeconds(1);
            }
        }

        /// <summary>A card punches at this station: an 8-byte backup record, sent at once in
        /// auto-send mode (D3, or 53 in the base protocol), else kept for a D3 poll.</summary>
        public void PunchCard(Card card, DateTime at)
        {
            lock (_lock)
            {
                int address = StoreRecord(card, at);
                var n = card.NumberBytes();
                var t = TimeBytes(at);
                Say("card " + card.Number + " punched at " + at.ToString("HH:mm:ss") + ", record at " + address);
                var record = WithCode(n[0], n[1], n[2], n[3], t[3], t[4], t[5], t[6], (byte)(address >> 16), (byte)(address >> 8), (byte)address);
                if (!AutoSend) _unsentPunches.Enqueue(record);
                else if (ExtendedProtocol) Send(Frames.Extended(0xD3, record));
                else Send(Frames.Legacy(0x53, new[] { t[3], (byte)CodeNumber, n[1], n[2], n[3], (byte)0, t[4], t[5], (byte)0 }));
            }
        }

        public void PowerOn() { IsOn = true; Say("station switched on"); }

        private void AcknowledgeCard()
        {
            if (_card != null && _cardAckedAt == DateTime.MaxValue) { _cardAckedAt = DateTime.Now; Say("card " + _card.Number + " acknowledged"); }
        }

        #endregion

        #region Commands

        private void OnFrame(byte command, byte[] data, bool extended, bool crcOk)
        {
            if (!IsOn) return;
            _heardHost = true;
            _lastFrameAt = DateTime.Now;
            if (!crcOk) { Say("bad CRC on command 0x" + command.ToString("X2") + ": NAK"); Send(new[] { Frames.NAK }); return; }
            bool answered;
            try { answered = extended ? Extended(command, data) : Legacy(command, data); }
            catch (Exception ex) { Say("command 0x" + command.ToString("X2") + " failed: " + ex.Message); answered = false; }
            if (!answered)
            {
                Say("command 0x" + command.ToString("X2") + " not answered: NAK");
                Send(new[] { Frames.NAK });
            }
        }

        private bool Extended(byte cmd, byte[] d)
        {
            switch (cmd)
            {
                case 0xF0: // master/slave: 'M' direct, 'S' remote
                    if (d.Length > 0) _msMode = d[0];
                    Reply(cmd, _msMode); return true;
                case 0xF1: Reply(cmd, _msMode); return true;
                case 0x83: return ReadArea(cmd, _sys, d);      // system data: address, count
                case 0x82: return WriteArea(cmd, _sys, d);     // system data write: address, bytes
                case 0x85: return ReadArea(cmd, _print, d);    // printout template
                case 0x84: return WriteArea(cmd, _print, d);
                case 0x87: return ReadArea(cmd, _std, d);      // default settings (and mass start time)
                case 0x86: return WriteArea(cmd, _std, d);
                case 0x8F: // factory defaults: the operating settings go back to the station's own
                    Array.Copy(_factory, 113, _sys, 113, 15);
                    Say("factory defaults restored");
                    Reply(cmd); return true;
                case 0x81: // backup memory: 3-byte address, count
                {
                    if (d.Length < 4) return false;
                    int address = (d[0] << 16) | (d[1] << 8) | d[2];
                    if (address >= MemoryTop) return false;
                    int n = Math.Min(Math.Min((int)d[3], 250), MemoryTop - address);
                    var chunk = new byte[n];
                    Array.Copy(_backup, address, chunk, 0, n);
                    Reply(cmd, Concat(new[] { d[0], d[1], d[2] }, chunk)); return true;
                }
                case 0x80: // write backup memory: 3-byte address, bytes
                {
                    if (d.Length < 3) return false;
                    int address = (d[0] << 16) | (d[1] << 8) | d[2];
                    if (address >= MemoryTop) return false;
                    Array.Copy(d, 3, _backup, address, Math.Min(d.Length - 3, MemoryTop - address));
                    Reply(cmd, d[0], d[1], d[2]); return true;
                }
                case 0xF5: // clear backup memory
                    Array.Clear(_backup, 0, _backup.Length);
                    BackupPointer = FirstBackupAddress; _sys[61] = 0; _unsentPunches.Clear();
                    Say("backup memory cleared");
                    Reply(cmd); return true;
                case 0xF7: Reply(cmd, TimeBytes(Clock)); return true;
                case 0xF6: // set time: y m d td th tl tss
                {
                    if (d.Length < 6) return false;
                    var t = new DateTime(2000 + d[0], d[1], d[2]).AddSeconds(((d[4] << 8) | d[5]) + (d[3] & 1) * 43200)
                        .AddMilliseconds(d.Length > 6 ? d[6] * 1000 / 256 : 0);
                    _clockOffset = t - DateTime.Now;
                    Say("clock set to " + t.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    Reply(cmd, TimeBytes(Clock)); return true;
                }
                case 0xF8: // switch off
                    Reply(cmd);
                    IsOn = false; Say("station switched off"); return true;
                case 0xFE: // baud rate: 0 = 4800, 1 = 38400
                    if (d.Length > 0) _baud = d[0];
                    Say("baud rate " + BaudRate);
                    Reply(cmd, _baud); return true;
                case 0xF9: // beep / acknowledge
                case 0xFB:
                    AcknowledgeCard();
                    Reply(cmd, d); return true;
                case 0xD3: // poll for the next punch not yet sent
                    if (_unsentPunches.Count > 0) Send(Frames.Extended(cmd, _unsentPunches.Dequeue()));
                    else Send(Frames.Extended(cmd, new byte[] { 0 }));
                    return true;
                case 0xB1: // Card5 read-out
                    if (_card == null || _card.Kind != CardKind.Card5) return false;
                    Reply(cmd, _cardBlocks[0]); return true;
                case 0xE1: // Card6 block
                case 0xEF: // Card8 and later block
                {
                    if (_card == null || d.Length < 1 || d[0] > 7 || (_card.Kind == CardKind.Card6) != (cmd == 0xE1) || _card.Kind == CardKind.Card5) return false;
                    Reply(cmd, Concat(new[] { d[0] }, _cardBlocks[d[0]])); return true;
                }
                case 0xE0: // clear card
                    if (_card == null) return false;
                    _card.Punches.Clear(); _cardBlocks = _card.Blocks(Clock.DayOfWeek);
                    Say("card " + _card.Number + " cleared");
                    Reply(cmd); return true;
                case 0xEA: // write a 4-byte card word: word address, bytes
                case 0xEB: // read a card word: word address
                {
                    if (_card == null || _cardBlocks.Length < 8 || d.Length < (cmd == 0xEA ? 5 : 1)) return false;
                    int at = d[0] * 4;
                    if (cmd == 0xEA) { Array.Copy(d, 1, _cardBlocks[at / 128], at % 128, 4); Say("card word " + d[0] + " written: " + BitConverter.ToString(d, 1, 4)); }
                    var word = new byte[4];
                    Array.Copy(_cardBlocks[at / 128], at % 128, word, 0, 4);
                    Reply(cmd, Concat(new[] { d[0] }, word)); return true;
                }
                default: return false;
            }
        }

        /// <summary>Address then count (16 when the count is left out); the reply holds the address
        /// and the bytes.</summary>
        private bool ReadArea(byte cmd, byte[] area, byte[] d)
        {
            if (d.Length < 1) return false;
            int n = Math.Min(Math.Min(d.Length > 1 ? d[1] : 16, 252), area.Length - d[0]);
            var chunk = new byte[n];
            Array.Copy(area, d[0], chunk, 0, n);
            Reply(cmd, Concat(new[] { d[0] }, chunk));
            return true;
        }

        private bool WriteArea(byte cmd, byte[] area, byte[] d)
        {
            if (d.Length < 1) return false;
            Array.Copy(d, 1, area, d[0], Math.Min(d.Length - 1, area.Length - d[0]));
            Say("command 0x" + cmd.ToString("X2") + " wrote at " + d[0] + ": " + BitConverter.ToString(d, 1));
            Reply(cmd, d[0]);
            return true;
        }

        /// <summary>Base-protocol commands: 70/71 master-slave, 72/73 system data; replies carry
        /// one code-number byte.</summary>
        private bool Legacy(byte cmd, byte[] d)
        {
            switch (cmd)
            {
                case 0x70:
                    if (d.Length > 0) _msMode = d[0];
                    Send(Frames.Legacy(cmd, new[] { (byte)CodeNumber, _msMode })); return true;
                case 0x71: Send(Frames.Legacy(cmd, new[] { (byte)CodeNumber, _msMode })); return true;
                case 0x73:
                {
                    if (d.Length < 2) return false;
                    int n = Math.Min(d[1], _sys.Length - d[0]);
                    var chunk = new byte[n];
                    Array.Copy(_sys, d[0], chunk, 0, n);
                    Send(Frames.Legacy(cmd, Concat(new[] { (byte)CodeNumber, d[0] }, chunk))); return true;
                }
                case 0x72:
                    if (d.Length < 1) return false;
                    Array.Copy(d, 1, _sys, d[0], Math.Min(d.Length - 1, _sys.Length - d[0]));
                    Send(Frames.Legacy(cmd, new[] { (byte)CodeNumber, d[0] })); return true;
                default: return false;
            }
        }

        #endregion
    }
}
