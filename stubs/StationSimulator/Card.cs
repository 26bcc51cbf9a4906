// A stand-in for a station device: a card as the simulated station sees it (number and punches),
// laid out in 128-byte blocks the way the project's card parsers read them (012 HardwareReader's
// FinaliseCard5/6/8PlusDownload, 002 Communication's backup card blocks).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace StationSimulator
{
    public enum CardKind { Card5, Card6, Card8, Card9, PCard, Card10, Card11, Siac }

    public sealed class Punch
    {
        /// <summary>Control code; -1 start, -2 finish, -3 check.</summary>
        public int Code;
        public TimeSpan Time;
    }

    public sealed class Card
    {
        public const int Start = -1, Finish = -2, Check = -3;

        public uint Number;
        public List<Punch> Punches = new List<Punch>();

        public CardKind Kind
        {
            get
            {
                uint n = Number;
                if (n >= 1 && n <= 65000 || n >= 200001 && n <= 465000) return CardKind.Card5;
                if (n >= 500000 && n <= 999999) return CardKind.Card6;
                if (n >= 1000000 && n <= 1999999) return CardKind.Card9;
                if (n >= 2000000 && n <= 2999999) return CardKind.Card8;
                if (n >= 4000000 && n <= 4999999) return CardKind.PCard;
                if (n >= 7000000 && n <= 7999999) return CardKind.Card10;
                if (n >= 8000000 && n <= 8999999) return CardKind.Siac;
                if (n >= 9000000 && n <= 9999999) return CardKind.Card11;
                throw new FormatException("Card number " + n + " is not of a card type the simulator holds");
            }
        }

        /// <summary>"NUMBER [CODE,TIME;CODE,TIME...]": CODE is a number or S, F, C (start, finish,
        /// check); TIME is HH:MM[:SS] or seconds after midnight; ',' or '@' separate code and time.</summary>
        public static Card Parse(string spec)
        {
            var parts = spec.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var card = new Card { Number = uint.Parse(parts[0], CultureInfo.InvariantCulture) };
            var kind = card.Kind;
            if (parts.Length > 1)
                foreach (var item in parts[1].Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var cp = item.Split(',', '@');
                    string code = cp[0].Trim().ToUpperInvariant();
                    card.Punches.Add(new Punch
                    {
                        Code = code == "S" ? Start : code == "F" ? Finish : code == "C" ? Check : int.Parse(code, CultureInfo.InvariantCulture),
                        Time = cp.Length > 1 ? ParseTime(cp[1]) : DateTime.Now.TimeOfDay
                    });
                }
            return card;
        }

        public static TimeSpan ParseTime(string s)
        {
            s = s.Trim();
            return s.Contains(":") ? TimeSpan.Parse(s, CultureInfo.InvariantCulture) : TimeSpan.FromSeconds(double.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>SI3 SI2 SI1 SI0: the 5-series cards keep their series digit in SI2, the others
        /// the number's third byte; for the 8-series SI3 is the card-type byte.</summary>
        public byte[] NumberBytes()
        {
            uint n = Number, series = (n >> 16) & 0xFF, rest = n & 0xFFFF;
            if (Kind == CardKind.Card5) { series = n <= 65000 ? 1 : n / 100000; rest = n <= 65000 ? n : n % 100000; }
            byte si3 = Kind == CardKind.Card5 || Kind == CardKind.Card6 ? (byte)0 : TypeByte;
            return new[] { si3, (byte)series, (byte)(rest >> 8), (byte)rest };
        }

        /// <summary>Card-type nibble of the 8-series block 0, byte 24.</summary>
        private byte TypeByte
        {
            get
            {
                switch (Kind)
                {
                    case CardKind.Card9: return 0x01;
                    case CardKind.Card8: return 0x02;
                    case CardKind.PCard: return 0x04;
                    default: return 0x0F;
                }
            }
        }

        private List<Punch> Controls { get { return Punches.FindAll(p => p.Code >= 0); } }
        private Punch Special(int code) { return Punches.Find(p => p.Code == code); }

        /// <summary>A four-byte record: td (bit 0 PM, bits 1-3 weekday, bits 6-7 code bits 8-9),
        /// code low byte, seconds within the half day high and low.</summary>
        private static void Record(byte[] b, int at, Punch p, DayOfWeek day)
        {
            if (p == null) return;
            int secs = (int)p.Time.TotalSeconds % 86400, code = Math.Max(p.Code, 0);
            b[at] = (byte)((secs >= 43200 ? 1 : 0) | ((int)day << 1) | ((code >> 8) << 6));
            b[at + 1] = (byte)code;
            b[at + 2] = (byte)((secs % 43200) >> 8);
            b[at + 3] = (byte)(secs % 43200);
        }

        /// <summary>The card memory as 128-byte blocks 0-7 (a Card5 has only block 0).</summary>
        public byte[][] Blocks(DayOfWeek day)
        {
            var blocks = new byte[Kind == CardKind.Card5 ? 1 : 8][];
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = new byte[128];
                for (int j = 0; j < 128; j++) blocks[i][j] = Kind == CardKind.Card5 ? (byte)0 : (byte)0xEE;
            }
            var num = NumberBytes();
            var controls = Controls;
            var b0 = blocks[0];
            switch (Kind)
            {
                case CardKind.Card5:
                    b0[4] = num[2]; b0[5] = num[3]; b0[6] = num[1];
                    b0[31] = 0x07;
                    b0[0x17] = (byte)(controls.Count + 1);
                    int[] at = { 0x13, 0x15, 0x19 }, codes = { Start, Finish, Check };
                    for (int k = 0; k < 3; k++)
                    {
                        var p = Special(codes[k]);
                        int s = p == null ? 0xEEEE : (int)p.Time.TotalSeconds % 43200;
                        b0[at[k]] = (byte)(s >> 8); b0[at[k] + 1] = (byte)s;
                    }
                    for (int i = 0; i < controls.Count && i < 36; i++)
                    {
                        int s = (int)controls[i].Time.TotalSeconds % 43200;
                        if (i < 30) { int o = 0x21 + i * 3 + i / 5; b0[o] = (byte)controls[i].Code; b0[o + 1] = (byte)(s >> 8); b0[o + 2] = (byte)s; }
                        else b0[0x20 + (i - 30) * 16] = (byte)controls[i].Code;
                    }
                    break;
                case CardKind.Card6:
                    for (int i = 4; i < 8; i++) b0[i] = 0xED;
                    b0[10] = 0; b0[11] = num[1]; b0[12] = num[2]; b0[13] = num[3];
                    b0[0x12] = (byte)controls.Count;
                    Record(b0, 0x14, Special(Finish), day);
                    Record(b0, 0x18, Special(Start), day);
                    Record(b0, 0x1C, Special(Check), day);
                    for (int i = 0; i < controls.Count && i < 192; i++)
                        Record(blocks[i < 64 ? 6 + i / 32 : 2 + (i - 64) / 32], (i % 32) * 4, controls[i], day);
                    break;
                default:
                    for (int i = 4; i < 8; i++) b0[i] = 0xEA;
                    b0[0x16] = (byte)controls.Count;
                    b0[0x18] = num[0]; b0[0x19] = num[1]; b0[0x1A] = num[2]; b0[0x1B] = num[3];
                    Record(b0, 0x08, Special(Check), day);
                    Record(b0, 0x0C, Special(Start), day);
                    Record(b0, 0x10, Special(Finish), day);
                    for (int i = 0; i < controls.Count; i++)
                    {
                        if (Kind == CardKind.Card9 && i < 18) Record(b0, 0x38 + i * 4, controls[i], day);
                        else if (Kind == CardKind.Card9 && i < 50) Record(blocks[1], (i - 18) * 4, controls[i], day);
                        else if (Kind == CardKind.Card8 && i < 30) Record(blocks[1], (i + 2) * 4, controls[i], day);
                        else if (Kind == CardKind.PCard && i < 20) Record(blocks[1], (i + 12) * 4, controls[i], day);
                        else if (Kind >= CardKind.Card10 && i < 128) Record(blocks[4 + i / 32], (i % 32) * 4, controls[i], day);
                    }
                    if (Kind >= CardKind.Card10)
                    {
                        var b3 = blocks[3];
                        // Every Card10, Card11 and SIAC gets these same fixed battery, version and
                        // voltage bytes in this stub, whereas a real card reports its own values.
                        b3[60] = 20; b3[61] = 1; b3[62] = 1;           // battery date
                        b3[64] = 1; b3[65] = 0; b3[66] = 3; b3[67] = 0; // hardware, software version
                        b3[71] = 12; b3[72] = 0; b3[73] = 1; b3[85] = 0xAA; // voltage step, clear count, battery ok
                        b3[112] = 0x73; b3[113] = 0x69; b3[114] = 0x61; b3[115] = 0x63;
                    }
                    break;
            }
            return blocks;
        }

        /// <summary>The blocks a station without auto-send keeps in its backup memory for this card
        /// (the block order the code's backup parsers follow).</summary>
        public IEnumerable<int> BackupBlockOrder()
        {
            int n = Controls.Count;
            yield return 0;
            switch (Kind)
            {
                case CardKind.Card6:
                    if (n > 0) yield return 6;
                    if (n > 32) yield return 7;
                    for (int b = 2; b <= 5; b++) if (n > 64 + (b - 2) * 32) yield return b;
                    break;
                case CardKind.Card9: if (n > 18) yield return 1; break;
                case CardKind.Card8: case CardKind.PCard: if (n > 0) yield return 1; break;
                case CardKind.Card5: break;
                default:
                    if (Kind == CardKind.Siac) { yield return 1; if (n > 40) yield return 2; }
                    yield return 3;
                    for (int b = 4; b <= 7; b++) if (n > (b - 4) * 32) yield return b;
                    break;
            }
        }
    }
}
