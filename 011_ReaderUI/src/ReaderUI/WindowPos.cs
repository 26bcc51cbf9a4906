using System;
using System.Runtime.InteropServices;

namespace ReaderUI
{
    /// <summary>
    /// The WINDOWPOS structure that WM_WINDOWPOSCHANGING points to (the window's new place and size).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowPos
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public SWP flags;
    }

    /// <summary>
    /// SetWindowPos flags of a WINDOWPOS.
    /// </summary>
    [Flags]
    internal enum SWP : uint
    {
        NoSize = 0x0001,
        NoMove = 0x0002,
        NoZOrder = 0x0004,
        NoRedraw = 0x0008,
        NoActivate = 0x0010,
        FrameChanged = 0x0020,
        ShowWindow = 0x0040,
        HideWindow = 0x0080,
        NoCopyBits = 0x0100,
        NoOwnerZOrder = 0x0200,
        NoSendChanging = 0x0400
    }

    /// <summary>
    /// Panels of the output settings, by the index _outputActivatePanel takes.
    /// </summary>
    internal static class OutputWorkingMode
    {
        public const int Idle = 0;
        public const int TextFile = 2;
        public const int Database = 3;
    }
}
