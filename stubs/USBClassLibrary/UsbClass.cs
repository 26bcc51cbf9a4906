// Stand-in for USBClassLibrary's UsbClass, which no package registry serves. A plain stand-in for a
// device notifier: it raises UsbDeviceAttached/UsbDeviceRemoved from the WM_DEVICECHANGE messages a
// window hands it (Windows sends them; under Mono none arrive, so no notice comes), and GetUsbDevice
// looks up the USB devices with a vendor and product id in /sys/bus/usb/devices (Linux). Written from
// ConfigPlus's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace USBClassLibrary
{
    public class UsbClass : IDisposable
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const string SysUsbDevices = "/sys/bus/usb/devices";

        private IntPtr _windowHandle;

        public delegate void UsbDeviceEventHandler(object sender, UsbDeviceEventArgs e);

        public event UsbDeviceEventHandler UsbDeviceAttached;
        public event UsbDeviceEventHandler UsbDeviceRemoved;

        /// <summary>
        /// Arguments of a plug or unplug notice.
        /// </summary>
        public class UsbDeviceEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
            public bool HookQueryRemove { get; set; }
        }

        /// <summary>
        /// A USB device found by GetUsbDevice.
        /// </summary>
        public class DeviceProperties
        {
            public uint VID { get; set; }
            public uint PID { get; set; }
            public string FriendlyName { get; set; }
            public string DeviceDescription { get; set; }
            public string DeviceManufacturer { get; set; }
            public string DeviceSerialNumber { get; set; }
            public string DevicePath { get; set; }
            public string COMPort { get; set; }
        }

        /// <summary>
        /// Starts (register) or stops passing on the device-change messages of a window.
        /// </summary>
        public bool RegisterForDeviceChange(bool register, IntPtr windowHandle)
        {
            _windowHandle = register ? windowHandle : IntPtr.Zero;
            return true;
        }

        public bool IsRegistered => _windowHandle != IntPtr.Zero;

        /// <summary>
        /// Turns a WM_DEVICECHANGE message into an attach or remove notice.
        /// </summary>
        public void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_DEVICECHANGE || !IsRegistered)
                return;
            switch (wParam.ToInt32())
            {
                case DBT_DEVICEARRIVAL:
                    UsbDeviceAttached?.Invoke(this, new UsbDeviceEventArgs());
                    handled = true;
                    break;
                case DBT_DEVICEREMOVECOMPLETE:
                    UsbDeviceRemoved?.Invoke(this, new UsbDeviceEventArgs());
                    handled = true;
                    break;
            }
        }

        /// <summary>
        /// Fills the list with the USB devices that have this vendor and product id; false when
        /// there are none.
        /// </summary>
        public static bool GetUsbDevice(uint vid, uint pid, ref List<DeviceProperties> devices)
        {
            if (devices == null)
                devices = new List<DeviceProperties>();
            devices.Clear();
            if (!Directory.Exists(SysUsbDevices))
                return false;
            foreach (var dir in Directory.GetDirectories(SysUsbDevices))
            {
                if (_readHex(dir, "idVendor") != vid || _readHex(dir, "idProduct") != pid)
                    continue;
                devices.Add(new DeviceProperties
                {
                    VID = vid,
                    PID = pid,
                    DeviceDescription = _read(dir, "product"),
                    FriendlyName = _read(dir, "product"),
                    DeviceManufacturer = _read(dir, "manufacturer"),
                    DeviceSerialNumber = _read(dir, "serial"),
                    DevicePath = dir,
                });
            }
            return devices.Count > 0;
        }

        private static string _read(string dir, string name)
        {
            try
            {
                var file = Path.Combine(dir, name);
                return File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static uint _readHex(string dir, string name)
        {
            return uint.TryParse(_read(dir, name), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : 0u;
        }

        public void Dispose()
        {
            _windowHandle = IntPtr.Zero;
        }
    }
}
