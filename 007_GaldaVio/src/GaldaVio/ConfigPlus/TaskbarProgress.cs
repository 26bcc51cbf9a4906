using Microsoft.WindowsAPICodePack.Taskbar;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Shows the progress of the current operation on the application's taskbar button.
    /// </summary>
    internal static class TaskbarProgress
    {
        public static void SetStateAndValue(TaskbarProgressBarState state, int value, int maximum)
        {
            // Without a registered taskbar (Main registers it) there is nothing to show.
            if (Program.WindowsTaskbar == null)
                return;
            Program.WindowsTaskbar.SetProgressState(state);
            if (state != TaskbarProgressBarState.NoProgress && state != TaskbarProgressBarState.Indeterminate)
                Program.WindowsTaskbar.SetProgressValue(value, maximum);
        }
    }
}
