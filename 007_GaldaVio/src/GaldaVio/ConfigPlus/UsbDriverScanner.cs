using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Checks whether the driver of the stations' USB bridge (Silicon Labs CP210x) is installed.
    /// </summary>
    internal static class UsbDriverScanner
    {
        private const string DriverName = "cp210x";

        /// <summary>
        /// The driver's status, or null when it can't be told on this system.
        /// </summary>
        public static Task<UsbDriverStatus?> ScanAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // Any platform other than NT is treated as Linux. Any exception is logged and
                    // yields null, so the task never faults.
                    return Environment.OSVersion.Platform == PlatformID.Win32NT ? _scanWindows() : _scanLinux();
                }
                catch (Exception ex)
                {
                    Program.OnLogEvent("USB driver scan failed.", ex);
                    return (UsbDriverStatus?)null;
                }
            });
        }

        private static UsbDriverStatus? _scanWindows()
        {
            using (var searcher = new ManagementObjectSearcher(
                "SELECT DeviceName FROM Win32_PnPSignedDriver WHERE DeviceName LIKE '%CP210x%'"))
            {
                // Any signed driver whose name contains CP210x counts as up to date. No version is
                // compared.
                return searcher.Get().Count > 0 ? UsbDriverStatus.UpToDate : UsbDriverStatus.NotInstalled;
            }
        }

        private static UsbDriverStatus? _scanLinux()
        {
            // A loaded or built-in driver shows in sysfs.
            if (Directory.Exists("/sys/bus/usb-serial/drivers/" + DriverName) || Directory.Exists("/sys/module/" + DriverName))
                return UsbDriverStatus.UpToDate;

            // An empty release would point at /lib/modules itself. The check below returns null
            // instead, so modules of every kernel are never searched.
            var modules = Path.Combine("/lib/modules", _kernelRelease() ?? string.Empty);
            if (string.IsNullOrEmpty(_kernelRelease()) || !Directory.Exists(modules))
                return null;
            // The pattern also matches compressed modules, such as cp210x.ko.xz.
            return Directory.EnumerateFiles(modules, DriverName + ".ko*", SearchOption.AllDirectories).Any()
                ? UsbDriverStatus.UpToDate
                : UsbDriverStatus.NotInstalled;
        }

        private static string _kernelRelease()
        {
            const string file = "/proc/sys/kernel/osrelease";
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }
}
