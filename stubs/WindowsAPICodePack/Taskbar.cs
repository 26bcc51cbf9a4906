// Stand-in for the Windows API Code Pack taskbar (Microsoft.WindowsAPICodePack.Taskbar). There is
// no Windows taskbar under Mono: the manager keeps the application id and the progress state and
// value it is given, so callers run unchanged. Written from ConfigPlus's callers.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    /// <summary>
    /// State of the progress bar shown on a taskbar button.
    /// </summary>
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8
    }

    /// <summary>
    /// The application's taskbar button (plain stand-in: keeps what it is told).
    /// </summary>
    public class TaskbarManager
    {
        private static readonly Lazy<TaskbarManager> _instance = new Lazy<TaskbarManager>(() => new TaskbarManager());

        private TaskbarManager()
        {
        }

        public static TaskbarManager Instance => _instance.Value;

        /// <summary>
        /// A Windows taskbar exists only on Windows 7 and later.
        /// </summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);

        public string ApplicationId { get; set; }

        public TaskbarProgressBarState ProgressState { get; private set; }

        public int ProgressValue { get; private set; }

        public int ProgressMaximum { get; private set; }

        public void SetProgressState(TaskbarProgressBarState state)
        {
            ProgressState = state;
        }

        public void SetProgressState(TaskbarProgressBarState state, IntPtr windowHandle)
        {
            SetProgressState(state);
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            ProgressMaximum = Math.Max(0, maximumValue);
            ProgressValue = Math.Max(0, Math.Min(currentValue, ProgressMaximum));
        }

        public void SetProgressValue(int currentValue, int maximumValue, IntPtr windowHandle)
        {
            SetProgressValue(currentValue, maximumValue);
        }
    }
}
