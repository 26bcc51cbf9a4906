namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Windows message bases (winuser.h).
    /// </summary>
    internal enum Wcmds
    {
        WM_USER = 0x0400
    }

    /// <summary>
    /// Progress bar messages, as offsets from WM_USER (commctrl.h).
    /// </summary>
    internal enum ProgressBarMessages
    {
        PBM_SETSTATE = 16,
        PBM_GETSTATE = 17
    }

    /// <summary>
    /// Progress bar states for PBM_SETSTATE (commctrl.h).
    /// </summary>
    internal enum ProgressBarSTATES
    {
        PBST_NORMAL = 1,
        PBST_ERROR = 2,
        PBST_PAUSED = 3
    }
}
