// A stand-in for a station device: the pseudo-terminal pair that the simulated station listens on.
// The station keeps the master end; the program under test opens the slave end (e.g. /dev/pts/5)
// by name as its serial port. libc is reached through DllImport (Mono maps "libc" to libc.so.6).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StationSimulator
{
    internal sealed class Pty : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;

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
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string linkPath);

        public static void Symlink(string target, string linkPath)
        {
            if (symlink(target, linkPath) != 0)
                throw new InvalidOperationException("Cannot link " + linkPath + " (errno " + Marshal.GetLastWin32Error() + ")");
        }

        private int _master = -1;
        private int _slave = -1;

        public string SlaveName { get; private set; }

        /// <summary>Opens the pair and puts the slave end in raw mode. The slave stays open here
        /// too, so the master never sees a hang-up while the program closes and reopens its port.</summary>
        public Pty()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new InvalidOperationException("Cannot open a pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
            var name = new byte[256];
            if (ptsname_r(_master, name, (IntPtr)name.Length) != 0)
                throw new InvalidOperationException("ptsname failed (errno " + Marshal.GetLastWin32Error() + ")");
            SlaveName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            _slave = open(SlaveName, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            if (_slave < 0 || tcgetattr(_slave, termios) != 0)
                throw new InvalidOperationException("Cannot open " + SlaveName + " (errno " + Marshal.GetLastWin32Error() + ")");
            cfmakeraw(termios);
            tcsetattr(_slave, 0, termios);
        }

        /// <summary>Waits up to timeoutMs for bytes from the program; returns null when none came.</summary>
        public byte[] Read(int timeoutMs)
        {
            // struct pollfd { int fd; short events; short revents; } as four shorts (little-endian fd).
            var fds = new short[] { (short)(_master & 0xFFFF), (short)(_master >> 16), POLLIN, 0 };
            if (_master < 0 || poll(fds, 1, timeoutMs) <= 0 || (fds[3] & POLLIN) == 0)
                return null;
            var buf = new byte[4096];
            int n = (int)read(_master, buf, (IntPtr)buf.Length);
            if (n <= 0)
                return null;
            Array.Resize(ref buf, n);
            return buf;
        }

        public void Write(byte[] data)
        {
            if (_master >= 0)
                write(_master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            if (_slave >= 0) close(_slave);
            if (_master >= 0) close(_master);
            _slave = _master = -1;
        }
    }
}
