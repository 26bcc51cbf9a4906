// A stand-in for a station device: the station's framing, as the project's own code frames it
// (012 HardwareReader, 002 Instruction and Communication). Extended frames are
// STX cmd len data CRC(hi,lo) ETX for command bytes 0x80 and up except 0xC4; the older base frames
// are STX cmd data ETX with DLE (0x10) put before every data byte below 0x20. ACK (0x06) and
// NAK (0x15) travel as single bytes.
using System;
using System.Collections.Generic;

namespace StationSimulator
{
    public static class Frames
    {
        public const byte STX = 0x02, ETX = 0x03, ACK = 0x06, DLE = 0x10, NAK = 0x15;

        public static bool IsExtended(byte command)
        {
            return command >= 0x80 && command != 0xC4;
        }

        /// <summary>The station CRC: the first two bytes seed a 16-bit register, each later
        /// big-endian word is shifted in MSB first with polynomial 0x8005, an odd last byte is
        /// padded with zero and an even length gets one extra zero word.</summary>
        public static ushort Crc(byte[] data)
        {
            if (data.Length < 2) return 0;
            int crc = (data[0] << 8) | data[1];
            if (data.Length == 2) return (ushort)crc;
            int pos = 2;
            for (int words = data.Length >> 1; words > 0; words--)
            {
                int word;
                if (words > 1) { word = (data[pos] << 8) | data[pos + 1]; pos += 2; }
                else word = (data.Length & 1) == 1 ? data[pos] << 8 : 0;
                for (int bit = 0; bit < 16; bit++)
                {
                    bool top = (crc & 0x8000) != 0;
                    crc = (crc << 1) & 0xFFFF;
                    if ((word & 0x8000) != 0) crc++;
                    if (top) crc ^= 0x8005;
                    word = (word << 1) & 0xFFFF;
                }
            }
            return (ushort)crc;
        }

        /// <summary>STX cmd len data CRC ETX, the CRC taken over cmd, len and data.</summary>
        public static byte[] Extended(byte command, byte[] data)
        {
            var frame = new List<byte> { command, (byte)data.Length };
            frame.AddRange(data);
            ushort crc = Crc(frame.ToArray());
            frame.Insert(0, STX);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            frame.Add(ETX);
            return frame.ToArray();
        }

        /// <summary>STX cmd data ETX, each data byte below 0x20 preceded by DLE.</summary>
        public static byte[] Legacy(byte command, byte[] data)
        {
            var frame = new List<byte> { STX, command };
            foreach (byte b in data)
            {
                if (b < 0x20) frame.Add(DLE);
                frame.Add(b);
            }
            frame.Add(ETX);
            return frame.ToArray();
        }
    }

    /// <summary>Cuts the byte stream from the program into frames. Leading 0xFF/0x00 wake-up bytes
    /// and repeated STX bytes are skipped, as the code's own readers skip them.</summary>
    internal sealed class FrameReader
    {
        public delegate void FrameHandler(byte command, byte[] data, bool extended, bool crcOk);

        private readonly List<byte> _buf = new List<byte>();
        private bool _inFrame, _dle;

        public event FrameHandler Frame;
        public event Action<byte> SingleByte;

        public void Feed(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                if (!_inFrame)
                {
                    if (b == Frames.STX) { _inFrame = true; _dle = false; _buf.Clear(); }
                    else if (b == Frames.ACK || b == Frames.NAK) SingleByte?.Invoke(b);
                    continue;
                }
                if (_buf.Count == 0)
                {
                    if (b != Frames.STX) _buf.Add(b);
                    continue;
                }
                if (Frames.IsExtended(_buf[0]))
                {
                    _buf.Add(b);
                    // cmd len data(len) crc crc ETX
                    if (_buf.Count >= 2 && _buf.Count == _buf[1] + 5)
                    {
                        _inFrame = false;
                        var data = _buf.GetRange(2, _buf[1]).ToArray();
                        var head = _buf.GetRange(0, _buf[1] + 2).ToArray();
                        bool ok = b == Frames.ETX && Frames.Crc(head) == ((_buf[_buf.Count - 3] << 8) | _buf[_buf.Count - 2]);
                        Frame?.Invoke(_buf[0], data, true, ok);
                    }
                }
                else if (_dle) { _buf.Add(b); _dle = false; }
                else if (b == Frames.DLE) _dle = true;
                else if (b == Frames.ETX)
                {
                    _inFrame = false;
                    Frame?.Invoke(_buf[0], _buf.GetRange(1, _buf.Count - 1).ToArray(), false, true);
                }
                else _buf.Add(b);
            }
        }
    }
}
