using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GaldaVio.Tests
{
    /// <summary>
    /// A pseudo-terminal pair for the communication tests: the test keeps the master end and
    /// plays the station; the library opens the slave end (PortName) as its serial port.
    /// </summary>
    internal sealed class CommTestPty : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, IntPtr buflen);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(short[] fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        private readonly int _master;
        private readonly int _slave;

        public string PortName { get; }

        public CommTestPty()
        {
            // The master end stays with the test. PortName below is the slave end the library
            // opens.
            _master = posix_openpt(2 | 0x100);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new InvalidOperationException("no pseudo-terminal");
            var name = new byte[256];
            // The name ends at the first zero byte in the buffer.
            ptsname_r(_master, name, (IntPtr)name.Length);
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            // the slave end stays open here so the line keeps its raw settings between opens
            _slave = open(PortName, 2 | 0x100);
            // The buffer is handed to tcgetattr, cfmakeraw and tcsetattr in turn, so raw mode is
            // set on top of the slave's current settings.
            var termios = new byte[256];
            tcgetattr(_slave, termios);
            cfmakeraw(termios);
            tcsetattr(_slave, 0, termios);
        }

        public void Write(byte[] data)
        {
            write(_master, data, (IntPtr)data.Length);
        }

        /// <summary>Bytes the library sent, waiting up to timeoutMs for the first ones.</summary>
        public byte[] Read(int timeoutMs)
        {
            var result = new List<byte>();
            var buffer = new byte[4096];
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                var left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                // One pollfd: the fd split into low and high 16 bits, then events, then revents.
                var fds = new short[] { (short)(_master & 0xFFFF), (short)(_master >> 16), 1, 0 };
                // Before the first byte, this waits the rest of the deadline, which is never
                // negative. After that it waits only 50 ms per chunk, so the call ends soon after
                // the sender goes quiet.
                if (poll(fds, 1, result.Count > 0 ? 50 : Math.Max(0, left)) <= 0)
                    break;
                var n = (long)read(_master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                    break;
                for (var i = 0; i < n; i++)
                    result.Add(buffer[i]);
            }
            // Empty when nothing arrived before the deadline.
            return result.ToArray();
        }

        public void Dispose()
        {
            // The slave is closed before the master.
            close(_slave);
            close(_master);
        }

        /// <summary>The station CRC as the protocol defines it: 16-bit words MSB first, polynomial 0x8005.</summary>
        public static ushort Crc(IList<byte> bytes)
        {
            // Fewer than two bytes give 0. Exactly two give the bytes as one word, e.g. {0x12,
            // 0x34} gives 0x1234.
            if (bytes.Count < 2) return 0;
            var crc = (ushort)((bytes[0] << 8) + bytes[1]);
            if (bytes.Count == 2) return crc;
            var index = 2;
            // The first word seeds the CRC. Then Count/2 words are shifted in. With 4 bytes that
            // is the second word and then a zero word. With 5 bytes it is the second word and then
            // the last byte as a high byte with a zero low byte.
            for (var i = bytes.Count >> 1; i > 0; i--)
            {
                ushort next;
                if (i > 1) { next = (ushort)((bytes[index] << 8) + bytes[index + 1]); index += 2; }
                else next = (bytes.Count & 1) > 0 ? (ushort)(bytes[index] << 8) : (ushort)0;
                for (var bit = 0; bit < 16; bit++)
                {
                    var carry = (crc & 0x8000) != 0;
                    crc = (ushort)(crc << 1);
                    if ((next & 0x8000) != 0) crc++;
                    if (carry) crc ^= 0x8005;
                    next = (ushort)(next << 1);
                }
            }
            return crc;
        }

        /// <summary>An extended frame: STX cmd len data CRC(hi, lo) ETX.</summary>
        public static byte[] Frame(byte command, params byte[] data)
        {
            // The CRC covers command, length and data, not STX or ETX. The length byte holds data
            // up to 255 bytes.
            var body = new List<byte> { command, (byte)data.Length };
            body.AddRange(data);
            var crc = Crc(body);
            var frame = new List<byte> { 0x02 };
            frame.AddRange(body);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            frame.Add(0x03);
            return frame.ToArray();
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            // The condition is tested before the deadline, so a condition already true returns
            // true even with a zero timeout. Otherwise it is retried every 20 ms.
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
