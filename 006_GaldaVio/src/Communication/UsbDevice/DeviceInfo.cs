namespace GaldaVio.Communication.UsbDevice
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Provides information for a specific instance of a USB device.
    /// </summary>
    public class DeviceInstancePath
    {
        /// <summary>
        /// Gets or sets the VID of the device.
        /// </summary>
        public uint Vid { get; set; }

        /// <summary>
        /// Gets or sets the PID of the device.
        /// </summary>
        public uint Pid { get; set; }

        /// <summary>
        /// Gets or sets the instance path of the device.
        /// </summary>
        public string InstancePath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInstancePath"/> class.
        /// </summary>
        public DeviceInstancePath()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInstancePath"/> class.
        /// </summary>
        /// <param name="vid">The device's Vendor ID (VID).</param>
        /// <param name="pid">The device's Product ID (PID).</param>
        public DeviceInstancePath(uint vid, uint pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }
    }

    /// <summary>
    /// Provides detailed information for a specific instance of a USB device.
    /// </summary>
    public class DeviceInfo : IComparable
    {
        /// <summary>
        /// The list of potentially available devices.
        /// </summary>
        /// <remarks>
        /// Is set by <see cref="GetAvailableDeviceList"/> on every call.
        /// </remarks>
        public static List<DeviceInfo> AvailableDevices { get; set; }

        /// <summary>
        /// Serial port names from a program's settings that <see cref="SerialPort.GetPortNames"/> does not
        /// list, such as a pseudo-terminal (/dev/pts/N); the ones that exist join the serial ports of
        /// <see cref="GetAvailableDeviceList"/>.
        /// </summary>
        public static List<string> AdditionalSerialPortNames { get; } = new List<string>();

        /// <summary>
        /// Gets or sets a value indicating whether to enable <see cref="DeviceQueryPerformanceInfo"/> or not.
        /// If enabled, <see cref="DeviceQueryPerformanceInfo"/> will contain performance measurements of the device list query.
        /// </summary>
        public static bool CreateDeviceQueryPerformanceInfo { get; set; }

        /// <summary>
        /// Gets access to the performance measurements of the last device list query.
        /// The debug information is only filled when <see cref="CreateDeviceQueryPerformanceInfo"/> is set to true.
        /// </summary>
        public static DebugWatch DeviceQueryPerformanceInfo { get; private set; }

        /// <summary>
        /// Gets or sets the name of the device/serial port resource ID.
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets the detailed description of the emulated serial port device.
        /// </summary>
        public string DeviceDescription { get; set; }

        /// <summary>
        /// Gets the device VID/PID and instance path of the device.
        /// </summary>
        public DeviceInstancePath DeviceInstancePath { get; set; }


        private string _deviceSerial = string.Empty;

        /// <summary>
        /// Gets or sets the GaldaVio serial number of the device.
        /// </summary>
        public string DeviceSerial
        {
            get
            {
                return _deviceSerial;
            }

            set
            {
                // A purely numeric serial is stored in canonical form, so "007" becomes "7". A
                // non-numeric value, including null, is kept unchanged.
                _deviceSerial = int.TryParse(value, out int validIntSerial) ? validIntSerial.ToString(CultureInfo.InvariantCulture) : value; // keep an invalid serial as is
            }
        }

        private ICommunicationHandler _customCommunicationHandler;
        
        /// <summary>
        /// Gets or sets the custom communication handler that can be used to communicate with this device.
        /// </summary>
        public ICommunicationHandler CustomCommunicationHandler
        {
            get
            {
                return _customCommunicationHandler;
            }

            set
            {
                _customCommunicationHandler = value;
            }
        }

        /// <summary>
        /// Gets the communication interface of the device.
        /// </summary>
        public string DeviceInterface { get; set; }

        /// <summary>
        /// Gets or sets the detected device family.
        /// </summary>
        public string DeviceFamily { get; set; }

        /// <summary>
        /// Gets the basic type of the device.
        /// </summary>
        public DeviceType DeviceType { get; }

        /// <summary>
        /// Gets or sets the detailed type of the device.
        /// </summary>
        public DeviceSubType DeviceSubType { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            var deviceDescriptionText = new StringBuilder();
            var deviceInterfaceText = new StringBuilder();

            deviceDescriptionText.Append(DeviceName);

            // The manufacturer prefix comes from the instance path. Without a path, only family,
            // serial and interface are shown.
            if (!string.IsNullOrEmpty(DeviceInstancePath?.InstancePath))
            {
                // loop through all available device data in order to find an identifiable manufacturer
                // there might be more strings/checks possible, in case new chipset/vendors are added in the future
                var instancePath = DeviceInstancePath.InstancePath.ToUpper();
                // The bus prefix is stripped so each path form starts at "VID_…". Plain USB paths
                // lose "USB\" (4 characters); HID interface paths lose "\\?\HID#" (8 characters).
                if (instancePath.StartsWith(@"USB\"))
                {
                    instancePath = instancePath.Remove(0, 4);
                }
                else if (instancePath.StartsWith(@"\\?\HID#"))
                {
                    instancePath = instancePath.Remove(0, 8);
                }

                if (instancePath.StartsWith(C_SI_USB_UNIT) || instancePath.StartsWith(C_SI_HID_UNIT))
                {
                    deviceInterfaceText.Append("GaldaVio ");
                }
                else if (instancePath.StartsWith(C_AES_UNIT) || instancePath.StartsWith(C_AES_HID_UNIT))
                {
                    deviceInterfaceText.Append("AES ");
                }
                else if (instancePath.StartsWith(C_SI_LABS_UNIT))
                {
                    deviceInterfaceText.Append("Silicon Labs ");
                }
                else if (instancePath.StartsWith(C_GALNERA2_UNIT))
                {
                    // Galnera 2 devices get no manufacturer prefix. The family text that follows
                    // already names them.
                    deviceInterfaceText.Append("");
                }
                else if (!string.IsNullOrEmpty(DeviceDescription))
                {
                    deviceInterfaceText.Append(DeviceDescription);
                }
            }

            // The serial is always appended, even when empty, so the text always contains a "#"
            // part.
            if (!string.IsNullOrEmpty(DeviceFamily))
            {
                deviceInterfaceText.AppendFormat("{0} #{1}", DeviceFamily, DeviceSerial);
            }
            else
            {
                deviceInterfaceText.AppendFormat("#{0}", DeviceSerial);
            }

            if (!string.IsNullOrEmpty(DeviceInterface))
            {
                // " @ " separates the interface from family and serial only when something
                // precedes it.
                if (deviceInterfaceText.Length > 0)
                {
                    deviceInterfaceText.Append(" @ ");
                }

                deviceInterfaceText.Append(DeviceInterface);
            }


            if ((deviceInterfaceText.Length == 0) && !string.IsNullOrEmpty(DeviceDescription))
            {
                deviceInterfaceText.Append(DeviceDescription);
            }

            if (deviceInterfaceText.Length > 0)
            {
                // Example: "COM3", family "SRR dongle", serial "2345" and interface "USB" give
                // "COM3 (GaldaVio SRR dongle #2345 @ USB)".
                deviceDescriptionText.AppendFormat(" ({0})", deviceInterfaceText);
            }

            return deviceDescriptionText.ToString();
        }

        private const string C_SI_USB_UNIT = "VID_10C4&PID_800A";
        private const string C_AES_HID_UNIT = "VID_10C4&PID_88C9";
        private const string C_SI_HID_UNIT = "VID_10C4&PID_89C6";
        private const string C_AES_UNIT = "VID_10C4&PID_800B";
        private const string C_SI_LABS_UNIT = "VID_10C4&PID_EA80";
        private const string C_GALNERA2_UNIT = "VID_2047&PID_03EE";

        /// <summary>
        /// Maps a serial number range to a family name, for GaldaVio USB or HID units only. A
        /// serial that does not parse as an int counts as 0, which falls in no range and yields
        /// "Unknown". The ranges 450000–499999 and above 599999 also yield "Unknown".
        /// </summary>
        private static string _getKnownDeviceFamily(string deviceClass, string deviceSerial)
        {
            var result = "Unknown";
            int serialNo;
            int.TryParse(deviceSerial, out serialNo);

            if (string.IsNullOrEmpty(deviceClass) || deviceClass.Length < 4)
            {
                return result;
            }

            // Drops the first four characters on the assumption that the id starts with "USB\".
            // Strings shorter than 4 characters have already returned.
            deviceClass = deviceClass.Substring(4); // remove USB\

            // Galnera 2 is recognised by VID/PID alone, before the serial ranges are checked.
            if (deviceClass.StartsWith(C_GALNERA2_UNIT))
            {
                return "SI-Point Galnera 2";
            }

            if (!(deviceClass.StartsWith(C_SI_USB_UNIT) || deviceClass.StartsWith(C_SI_HID_UNIT)))
            {
                return result;
            }

            if (serialNo >= 1 && serialNo <= 999)
            {
                result = "Actibelt";
            }
            else if (serialNo >= 1000 && serialNo <= 1999)
            {
                result = "USB-RS232 Converter";
            }
            else if (serialNo >= 2000 && serialNo <= 6999)
            {
                result = "SRR dongle";
            }
            else if (serialNo >= 7000 && serialNo <= 9999)
            {
                result = "USB-RS232 Converter";
            }
            else if (serialNo >= 10000 && serialNo <= 19999)
            {
                result = "HID USB-RS232 Converter";
            }
            else if (serialNo >= 20000 && serialNo <= 69999)
            {
                result = "SI-Reader";
            }
            else if (serialNo >= 70000 && serialNo <= 199999)
            {
                // "BS series 7/8" is reported for two separate ranges, 70000–199999 and
                // 500000–599999.
                result = "BS series 7/8";
            }
            else if (serialNo >= 200000 && serialNo <= 299999)
            {
                result = "GOLFident";
            }
            else if (serialNo >= 300000 && serialNo <= 399999)
            {
                result = "BS series 11";
            }
            else if (serialNo >= 400000 && serialNo <= 409999)
            {
                result = "SI-GSMDN";
            }
            else if (serialNo >= 410000 && serialNo <= 449999)
            {
                result = "LRR box";
            }
            else if (serialNo >= 500000 && serialNo <= 599999)
            {
                result = "BS series 7/8";
            }

            return result;
        }

        /// <summary>
        /// For Galnera 2 units the serial is the second hex field of the instance part. Example:
        /// "1A2B&amp;00C3&amp;0" gives "00C3". All other devices return the part unchanged.
        /// </summary>
        private static string _getKnownDeviceSerial(string deviceClass, string serialNoPart)
        {
            if (string.IsNullOrEmpty(serialNoPart))
            {
                return string.Empty;
            }

            deviceClass = deviceClass.Substring(4); // remove USB\
            if (!deviceClass.StartsWith(C_GALNERA2_UNIT))
            {
                return serialNoPart;
            }

            var regex = new Regex("^([0-9A-F]+)&([0-9A-F]+)&");
            var match = regex.Match(serialNoPart);

            // The group count depends on the pattern, not on success. A part that does not match
            // therefore reaches the next return and yields the empty value of the unmatched group.
            if (match.Groups.Count < 2)
            {
                return string.Empty;
            }

            return match.Groups[2].Value;
        }

        /// <summary>
        /// Create a pretty representation of the device info.
        /// </summary>
        /// <param name="device">Device instance</param>
        /// <returns>String with the Family, Serial number and name, or empty string if the <paramref name="device"/> is null.</returns>
        public static string GetPrettyDeviceName(DeviceInfo device)
        {
            string deviceName = string.Empty;
            if (device == null)
            {
                return deviceName;
            }

            // Uses "family #serial" when a family is known, otherwise the description, then " - "
            // and the name. Example: "SI-Reader #23456 - COM4".
            deviceName = (string.IsNullOrEmpty(device.DeviceFamily)
                ? string.IsNullOrEmpty(device.DeviceDescription) ? string.Empty : device.DeviceDescription
                : device.DeviceFamily + " #" + device.DeviceSerial) + " - " + device.DeviceName;
            return deviceName;
        }

        /// <summary>
        /// This constructor sets only the description, to empty, so copies start from a non-null
        /// description.
        /// </summary>
        protected DeviceInfo()
        {
            DeviceDescription = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="item">The item the new instance should use.</param>
        public DeviceInfo(DeviceInfo item)
            : this()
        {
            // The instance path object is shared with the source, not copied. Changing its Vid,
            // Pid or path on one instance changes it on both.
            this.DeviceInstancePath = item.DeviceInstancePath;
            this.DeviceInterface = item.DeviceInterface;
            this.DeviceSerial = item.DeviceSerial;
            this.DeviceName = item.DeviceName;
            this.DeviceType = item.DeviceType;
            this.DeviceSubType = item.DeviceSubType;
            this.DeviceDescription = item.DeviceDescription;
            this.DeviceFamily = item.DeviceFamily;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="type">The type of the device.</param>
        public DeviceInfo(DeviceType type)
        {
            this.DeviceType = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="type">The type of the device.</param>
        /// <param name="name">The name of the device/serial port resource ID.</param>
        public DeviceInfo(DeviceType type, string name)
            : this(type)
        {
            this.DeviceName = name;
            this.DeviceInstancePath = new DeviceInstancePath();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="type">The type of the device.</param>
        /// <param name="subtype">The sub-type of the device.</param>
        /// <param name="name">The name of the device/serial port resource ID.</param>
        public DeviceInfo(DeviceType type, DeviceSubType subtype, string name)
            : this(type)
        {
            this.DeviceSubType = subtype;
            this.DeviceName = name;
            this.DeviceInstancePath = new DeviceInstancePath();
        }

        /// <summary>
        /// Compares this instance with another <see cref="DeviceInfo"/>; serial ports are ordered by their port number.
        /// </summary>
        /// <param name="right">The <see cref="DeviceInfo"/> to compare with.</param>
        /// <returns>The sort priority number.</returns>
        public int CompareTo(object right)
        {
            if (!(right is DeviceInfo))
            {
                throw new ArgumentException("Argument is not a DeviceInfo instance.", nameof(right));
            }

            var other = (DeviceInfo)right;
            // Names are compared ordinally unless both devices are serial ports.
            if (this.DeviceType != DeviceType.Serial || other.DeviceType != DeviceType.Serial)
            {
                return string.Compare(DeviceName, other.DeviceName, StringComparison.Ordinal);
            }

            // The pattern is not anchored and accepts one to three digits, so "COM12" also matches
            // inside a longer name.
            const string portPattern = "(COM)([0-9]{1,3})";
            if (!Regex.IsMatch(DeviceName, portPattern) || !Regex.IsMatch(other.DeviceName, portPattern))
            {
                return string.Compare(DeviceName, other.DeviceName, StringComparison.Ordinal);
            }

            var thisPortNumber = Regex.Match(DeviceName, portPattern).Result("$2");
            var otherPortNumber = Regex.Match(other.DeviceName, portPattern).Result("$2");

            // Ports are compared by number, so COM3 sorts before COM12. An ordinal string compare
            // would put COM12 first.
            if (int.TryParse(thisPortNumber, out int thisPort) && int.TryParse(otherPortNumber, out int otherPort))
            {
                return thisPort.CompareTo(otherPort);
            }

            return string.Compare(DeviceName, other.DeviceName, StringComparison.Ordinal);
        }

        /// <summary>
        /// The exception that occured during the last query of <see cref="GetAvailableDeviceList"/>.
        /// </summary>
        public static Exception LastQueryException { get; private set; }

        /// <summary>
        /// Searches the <see cref="AvailableDevices"/> list for a device matching the <paramref name="deviceName"/>.
        /// </summary>
        /// <param name="deviceName">The device to search for (i.e 'COM1')</param>
        /// <param name="device">The <see cref="DeviceInfo"/> of <paramref name="deviceName"/> if found.</param>
        /// <returns>True if the device was found, false otherwise.</returns>
        public static bool GetDeviceByDeviceName(string deviceName, out DeviceInfo device)
        {
            device = null;

            // An empty or missing list triggers one full query, including WMI descriptions, before
            // the search.
            if (AvailableDevices == null || AvailableDevices.Count == 0)
            {
                GetAvailableDeviceList(true); // refresh AvailableDevices list
            }

            if (AvailableDevices == null || AvailableDevices.Count == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            // There is no early exit, so if several devices share a name, the last one in the list
            // is returned.
            foreach (var thisDevice in AvailableDevices)
            {
                if (thisDevice.DeviceName == deviceName)
                {
                    device = thisDevice;
                }
            }

            return device != null;
        }

        /// <summary>
        /// Gets a list of all supported VID's and PID's used by USB HID and serial port communication.
        /// </summary>
        public static IEnumerable<DeviceInstancePath> GetSupportedDeviceList()
        {
            // Only VID 0x10C4 entries are listed here. The Galnera 2 VID/PID that is recognised
            // elsewhere is not part of this list.
            var supportedDevices = new List<DeviceInstancePath>
                                       {
                                           new DeviceInstancePath(0x10C4, 0x800A),
                                           new DeviceInstancePath(0x10C4, 0x89C6),
                                           new DeviceInstancePath(0x10C4, 0x800B),
                                           new DeviceInstancePath(0x10C4, 0x88C9),
                                           new DeviceInstancePath(0x10C4, 0xEA80),
                                       };

            return supportedDevices;
        }

        /// <summary>
        /// Checks whether the device is available and valid.
        /// </summary>
        /// <param name="deviceName">The device name of the device to check (i.e 'COM1')</param>
        /// <returns>True if valid and available, false otherwise.</returns>
        public static bool IsDeviceValid(string deviceName)
        {
            // This runs a fresh query without descriptions and replaces AvailableDevices as a side
            // effect.
            var availableDevices = GetAvailableDeviceList();

            return availableDevices.Any(thisDevice => thisDevice.DeviceName == deviceName);
        }

        /// <summary>
        /// Gets the list of all currently VALID hardware devices attached to the PC.
        /// </summary>
        /// <param name="getDeviceDescription">A boolean value indicating whether the device description should also be retreived or not.</param>
        /// <param name="filterDevices">The device types to include in the returned list of devices, using bitmasking, i.e. (<see cref="GaldaVio.Communication.UsbDevice.DeviceType.Serial"/> | <see cref="GaldaVio.Communication.UsbDevice.DeviceType.UsbHid"/>)</param>
        /// <remarks>
        /// Getting the device description may take significantly longer.
        /// </remarks>
        public static List<DeviceInfo> GetAvailableDeviceList(bool getDeviceDescription = false, int filterDevices = (int)DeviceType.Unknown /* that's the default*/)
        {
            // The shared list is emptied at the start and filled only at the end. Readers during
            // the query see an empty list, never a partial one.
            AvailableDevices = new List<DeviceInfo>();
            var tmpAvailableDevices = new List<DeviceInfo>();

            DeviceQueryPerformanceInfo = new DebugWatch();
            LastQueryException = null;

            if (CreateDeviceQueryPerformanceInfo)
            {
                DeviceQueryPerformanceInfo.Start();
            }

            // Unknown means no filter was given; it selects both serial and HID devices.
            if (filterDevices == (int)DeviceType.Unknown)
            {
                filterDevices = (int)DeviceType.Serial | (int)DeviceType.UsbHid;
            }

            // Serial port communication
            if ((filterDevices & (int)DeviceType.Serial) == (int)DeviceType.Serial)
            {
                string[] serialDeviceIds = SerialPort.GetPortNames()
                    .Concat(AdditionalSerialPortNames.Where(name => !string.IsNullOrEmpty(name) && File.Exists(name)))
                    .Distinct()
                    .ToArray();
                if (serialDeviceIds.Length > 0)
                {
                    tmpAvailableDevices.AddRange(from device in serialDeviceIds select new DeviceInfo(DeviceType.Serial, device));

                    var comparer = new DeviceInfoComparer();
                    // Only the serial ports are sorted, by port number. HID devices are appended
                    // afterwards in enumeration order, so serial ports always come first.
                    tmpAvailableDevices.Sort(comparer);
                }
            }

            if (CreateDeviceQueryPerformanceInfo)
            {
                DeviceQueryPerformanceInfo.AddSplit("After GetSerialPortDevices");
            }

            // USB HID
            var hidDeviceCount = 0;
            if ((filterDevices & (int)DeviceType.UsbHid) == (int)DeviceType.UsbHid)
            {
                try
                {
                    // An enumeration failure is swallowed, and the list then holds the serial
                    // ports only.
                    var hidDevices = UsbHid.UsbHidDevice.GetDevices().ToArray();
                    if (hidDevices.Length > 0)
                    {
                        tmpAvailableDevices.AddRange(hidDevices);
                        // This count decides below whether a CP2110 device must match its exact
                        // serial.
                        hidDeviceCount += hidDevices.Length;
                    }
                }
                catch (Exception) // avoid crash on enumeration error!
                {
                }
            }

            if (getDeviceDescription)
            {
                if (CreateDeviceQueryPerformanceInfo)
                {
                    DeviceQueryPerformanceInfo.AddSplit("After GetHidDevices");
                }

                var deviceDescription = string.Empty;
                var devicePnpId = string.Empty;
                var deviceCaption = string.Empty;
                var succeeded = false;
                var retry = 0;

                // The WMI query is tried up to 3 times, 200 ms apart. If all three attempts fail,
                // devices keep their defaults and LastQueryException holds the last error.
                while (!succeeded & retry < 3)
                {
                    retry++;
                    try
                    {
                        var scope = new ManagementScope(@"\\.\root\CIMV2");
                        // Only PnP entities whose DeviceID starts with "USB\VID" are returned. The
                        // doubled backslashes escape both the C# string and the WQL LIKE pattern.
                        var query = new SelectQuery("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB\\\\VID%'");
                        var searcher = new ManagementObjectSearcher(scope, query);
                        var result = searcher.Get();

                        if (CreateDeviceQueryPerformanceInfo)
                        {
                            DeviceQueryPerformanceInfo.AddSplit("After CreateManagementScope " + retry);
                        }

                        foreach (ManagementObject obj in result)
                        {
                            deviceCaption = _getObjectAsString(obj.Properties["Caption"].Value);
                            deviceDescription = _getObjectAsString(obj.Properties["Description"].Value);
                            devicePnpId = _getObjectAsString(obj.Properties["PNPDeviceID"].Value);
                            var deviceService = _getObjectAsString(obj.Properties["Service"].Value);

                            // Every device is checked against every WMI entity, so each one takes
                            // the data of the last matching entity.
                            foreach (var device in tmpAvailableDevices)
                            {
                                switch (device.DeviceType)
                                {
                                    case DeviceType.Serial:
                                        // A serial port is matched by the caption ending in
                                        // "(COMn)". Example: "USB Serial Port (COM3)" matches COM3
                                        // but not COM13.
                                        if (deviceCaption.EndsWith(device.DeviceName + ")"))
                                        {
                                            device.DeviceDescription = deviceDescription;
                                            device.DeviceInstancePath.InstancePath = devicePnpId;
                                            var deviceParts = devicePnpId.Split(new[] { @"\" }, StringSplitOptions.None);
                                            // The first path segment, such as "USB", becomes the
                                            // interface text.
                                            device.DeviceInterface = deviceParts[0];

                                            if (deviceParts.Length >= 2 && !string.IsNullOrEmpty(deviceParts[1]))
                                            {
                                                var regex = new Regex("^VID_([0-9A-F]{4})&PID_([0-9A-F]{4})");
                                                var match = regex.Match(deviceParts[1]);

                                                if (match.Success && match.Groups.Count >= 3)
                                                {
                                                    // since its prob the same port and device as before for serial devices, just update vid/pid
                                                    device.DeviceInstancePath.Vid = Convert.ToUInt32(match.Groups[1].Value, 16);
                                                    device.DeviceInstancePath.Pid = Convert.ToUInt32(match.Groups[2].Value, 16);
                                                }
                                            }

                                            if (_isKnownPnpDeviceId(devicePnpId))
                                            {
                                                // Index 2 assumes the PnP id has at least three
                                                // "\"-separated segments, bus\VID_PID\instance.
                                                // Recognised ids carry this form.
                                                device.DeviceSerial = _getKnownDeviceSerial(devicePnpId, deviceParts[2]);
                                                device.DeviceFamily = _getKnownDeviceFamily(devicePnpId, device.DeviceSerial);
                                            }
                                        }

                                        break;
                                    case DeviceType.UsbHid:
                                        // Only entities served by the HIDUSB driver are considered
                                        // for HID devices, compared case-insensitively.
                                        if (deviceService.ToLower() != "HIDUSB".ToLower())
                                        {
                                            continue;
                                        }

                                        if (_isKnownPnpDeviceId(devicePnpId) && devicePnpId.Contains(string.Format("VID_{0:X4}&PID_{1:X4}", device.DeviceInstancePath.Vid, device.DeviceInstancePath.Pid)))
                                        {
                                            device.DeviceDescription = deviceDescription;
                                            device.DeviceInterface = "USB HID";
                                            // With more than one HID device attached, a CP2110
                                            // entry takes data only from the entity whose path
                                            // ends in its serial padded to six digits. Example:
                                            // serial "1234" must appear as "…\001234". Otherwise
                                            // same-VID/PID units would overwrite each other.
                                            if ((device.DeviceSubType == DeviceSubType.Cp2110) && (hidDeviceCount > 1) && !devicePnpId.Contains(string.Format("VID_{0:X4}&PID_{1:X4}\\{2}", device.DeviceInstancePath.Vid, device.DeviceInstancePath.Pid, device.DeviceSerial.PadLeft(6, '0'))))
                                            {
                                                continue;
                                            }

                                            device.DeviceInstancePath.InstancePath = devicePnpId;
                                            var deviceParts = devicePnpId.Split(new[] { @"\" }, StringSplitOptions.None);
                                            device.DeviceSerial = deviceParts[2];

                                            // Instance parts of the form "a&b&c&d" keep only the
                                            // second field as the serial. Other forms are kept
                                            // whole.
                                            if (!string.IsNullOrEmpty(device.DeviceSerial) && Regex.IsMatch(device.DeviceSerial, "^.*&(.*)&.*&.*$"))
                                            {
                                                device.DeviceSerial = Regex.Match(device.DeviceSerial, "^.*&(.*)&.*&.*$").Groups[1].Value;
                                            }

                                            device.DeviceFamily = _getKnownDeviceFamily(devicePnpId, device.DeviceSerial);
                                        }

                                        break;
                                }
                            }
                        }

                        if (CreateDeviceQueryPerformanceInfo)
                        {
                            DeviceQueryPerformanceInfo.AddSplit("After EnumerateDeviceObjectSet " + retry);
                        }

                        succeeded = true;
                    }
                    catch (Exception ex)
                    {
                        LastQueryException = ex;
                        Thread.Sleep(200);
                    }
                } // while(! succeeded)
            } // if(getDeviceDescription)

            // The new list replaces AvailableDevices only after all enrichment, so the same list
            // is returned and published.
            AvailableDevices = tmpAvailableDevices;

            if (getDeviceDescription && CreateDeviceQueryPerformanceInfo)
            {
                DeviceQueryPerformanceInfo.AddSplit("After SetAvailableDevices ");
            }

            return tmpAvailableDevices;
        }

        private static string _getObjectAsString(object value)
        {
            return value != null ? value.ToString() : string.Empty;
        }

        private static bool _isKnownPnpDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            deviceId = deviceId.ToUpper();

            if (!deviceId.StartsWith(@"USB\"))
            {
                return false;
            }

            deviceId = deviceId.Substring(4); // remove USB\

            return deviceId.StartsWith(C_SI_USB_UNIT)
                   || deviceId.StartsWith(C_SI_HID_UNIT)
                   || deviceId.StartsWith(C_AES_UNIT)
                   || deviceId.StartsWith(C_AES_HID_UNIT)
                   || deviceId.StartsWith(C_SI_LABS_UNIT)
                   || deviceId.StartsWith(C_GALNERA2_UNIT);
        }
    }

    /// <summary>
    /// Provides basic performance measuring by extending the .Net framework's <see cref="Stopwatch"/> class with debugging functionality.
    /// </summary>
    public sealed class DebugWatch : Stopwatch
    {
        /// <summary>
        /// Gets the list of measured performance timers in ticks.
        /// </summary>
        public List<KeyValuePair<string, long>> Splits { get; private set; } = new List<KeyValuePair<string, long>>();

        /// <summary>
        /// Gets the list of measured performance timers deltas.
        /// </summary>
        public List<KeyValuePair<string, long>> DeltaSplits { get; private set; } = new List<KeyValuePair<string, long>>();

        /// <summary>
        /// Adds the elapsed time as a split to the timer list.
        /// </summary>
        /// <param name="name">The name of the timer.</param>
        /// <returns>The ticks elapsed since the previous split.</returns>
        public long AddSplit(string name)
        {
            // When the watch is stopped, nothing is recorded and 0 is returned. Splits only
            // accumulate while it runs.
            if (!this.IsRunning)
            {
                return 0;
            }

            var splitTime = this.ElapsedTicks;
            // The first split has a delta of 0. Later deltas are measured from the previous split,
            // not from the start.
            var deltaSplitTime = this.Splits.Count != 0 ?
                                 splitTime - this.Splits[this.Splits.Count - 1].Value :
                                 0;

            this.DeltaSplits.Add(new KeyValuePair<string, long>(name, deltaSplitTime));
            this.Splits.Add(new KeyValuePair<string, long>(name, splitTime));

            return deltaSplitTime;
        }

        /// <summary>
        /// Gets the elapsed ticks since the last timer split.
        /// </summary>
        public long TicksSinceLastSplit
        {
            get
            {
                if (!this.IsRunning)
                {
                    return 0;
                }

                // With no split yet, this is the total elapsed ticks.
                return this.Splits.Count == 0 ? this.ElapsedTicks : (this.ElapsedTicks - this.Splits[this.Splits.Count - 1].Value);
            }
        }

        /// <summary>
        /// Resets the elapsed ticks and clears the split lists.
        /// </summary>
        public new void Reset()
        {
            // This hides Stopwatch.Reset, so the lists are cleared only when it is called through
            // a DebugWatch reference.
            this.Splits = new List<KeyValuePair<string, long>>();
            this.DeltaSplits = new List<KeyValuePair<string, long>>();
            base.Reset();
        }
    }

    /// <summary>
    /// Provides functionality to compare two <see cref="DeviceInfo"/> instances.
    /// </summary>
    internal class DeviceInfoComparer : IComparer<DeviceInfo>
    {
        /// <summary>
        /// Implements IComparer&lt;DeviceInfo&gt;.Compare
        /// </summary>
        /// <param name="x">The left side DeviceInfo instance.</param>
        /// <param name="y">The right side DeviceInfo instance.</param>
        /// <returns>The sort priority number.</returns>
        public int Compare(DeviceInfo x, DeviceInfo y)
        {
            // If either side is null, the result is 1, with no ordering rule for nulls.
            var result = 1;
            if (x != null && y != null)
            {
                result = x.CompareTo(y);
            }

            return result;
        }
    }
}
