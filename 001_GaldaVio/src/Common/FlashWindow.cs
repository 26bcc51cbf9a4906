using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GaldaVio.Common
{
    /// <summary>
    /// Flashes a window's caption and taskbar button to draw the user's attention (user32
    /// FlashWindowEx). Where user32 is not available the call does nothing.
    /// </summary>
    public static class FlashWindow
    {
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes until the window comes to the foreground.
        /// </summary>
        public static bool Flash(Form form)
        {
            return _flash(form, FLASHW_ALL | FLASHW_TIMERNOFG, uint.MaxValue);
        }

        /// <summary>
        /// Flashes the given number of times.
        /// </summary>
        public static bool Flash(Form form, uint count)
        {
            return _flash(form, FLASHW_ALL, count);
        }

        private static bool _flash(Form form, uint flags, uint count)
        {
            if (form == null)
                return false;

            var info = new FLASHWINFO { hwnd = form.Handle, dwFlags = flags, uCount = count, dwTimeout = 0 };
            info.cbSize = Convert.ToUInt32(Marshal.SizeOf(info));
            try
            {
                return FlashWindowEx(ref info);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
