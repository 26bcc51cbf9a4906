/*
 * Describes one source of punch data (a hardware reader, text file, database, plugin or SOAP
 * service) and keeps a shared static list of the hardware readers found on the machine. Hardware
 * entries are wrapped from DeviceInfo records and tagged SiDevice. ToString builds a display name
 * that depends on the source type. CompareTo orders serial ports by their COM number and
 * everything else by name. Each call to GetAvailableDeviceList replaces AvailableDevices, and both
 * lookup helpers trigger that refresh before they search.
 */
namespace GaldaVio
{
    using GaldaVio.Communication.UsbDevice;
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class ReaderDeviceInfo : DeviceInfo, IComparable

    {
        /// <summary>
        /// This constant and the next two are USB vendor/product prefixes. ToString matches them
        /// against the instance path once its bus prefix is stripped.
        /// </summary>
        const string C_SI_USB_UNIT = "VID_10C4&PID_800A";

        const string C_SI_HID_UNIT = "VID_10C4&PID_88C9";

        const string C_AES_UNIT = "VID_10C4&PID_800B";

        /// <summary>
        /// Get-only, so it is set only by the constructors that take a type. The single-argument
        /// copy constructor leaves it at the enum default.
        /// </summary>
        public ReaderDeviceType ReaderDeviceType { get; }

        public string FilePath { get; set; }

        public DeviceType DeviceType { get; set; }

        public string Hostname { get; set; }

        public string SchemaName { get; set; }

        public DatabaseType DatabaseType { get; set; }

        public EthernetType NetworkType { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public ListFormat ListFormat { get; set; }

        // Added for SOAP Service
        public string SiLiveSoapApiKey { get; set; }

        public string SiLiveSoapUrl { get; set; }

        public long SiLiveSoapEventId { get; set; }

        public DateTime SiLiveSoapFilterStartDate { get; set; }

        public DateTime SiLiveSoapFilterEndDate { get; set; }

        public int SiLiveSoapFilterCn { get; set; }

        public int SiLiveSoapOffset { get; set; }

        /// <summary>
        /// General overwrite ToString() method.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the default branch (hardware devices) looks at device fields. The other source
            // types build their text from configuration properties, and none of the branches uses
            // Password.
            switch (ReaderDeviceType)
            {   
                case ReaderDeviceType.SiLiveSoapService:
                    return "GaldaVio Live SOAP Service";
                
                case ReaderDeviceType.Plugin:
                    return "Plugin";

                case ReaderDeviceType.Textfile:
                    return "Textfile: " + FilePath;

                case ReaderDeviceType.Database:
                    switch (DatabaseType)
                    {
                        // MsSql and SqLite show no port or user name. Every other database type
                        // shows both.
                        case DatabaseType.MsSql:
                        case DatabaseType.SqLite:
                            return string.Format("Database: {0}; Host: {1}; Schema: {2}", DatabaseType, Hostname, SchemaName);
                        
                        default:
                            return string.Format("Database: {0}; Host: {1}:{2}; Schema: {3}; Username: {4}", DatabaseType, Hostname, Port, SchemaName, UserName);
                    }

                default:
                    {
                        StringBuilder sb = new StringBuilder();
                        StringBuilder nt = new StringBuilder();

                        sb.Append(DeviceName);

                        // The path is uppercased before matching so the vendor check ignores case.
                        // Only a leading "USB\" or "\\?\HID#" is removed, so a path with any other
                        // prefix matches no vendor.
                        if (DeviceInstancePath != null && string.IsNullOrEmpty(DeviceInstancePath.InstancePath) == false)
                        {
                            string path = DeviceInstancePath.InstancePath.ToUpper();
                            
                            if (path.StartsWith("USB\\"))
                            {
                                path = path.Remove(0, 4);
                            }
                            else if (path.StartsWith(@"\\?\HID#"))
                            {
                                path = path.Remove(0, 8);
                            }

                            if (path.StartsWith(C_SI_USB_UNIT) || path.StartsWith(C_SI_HID_UNIT))
                            {
                                nt.Append("GaldaVio ");
                            }
                            else if (path.StartsWith(C_AES_UNIT))
                            {
                                nt.Append("AES ");
                            }
                        }

                        if (string.IsNullOrEmpty(DeviceFamily) == false)
                        {
                            // For example, a path "USB\VID_10C4&PID_800A\..." with family "F",
                            // serial 42 and interface "COM3" gives "Name (GaldaVio F #42 @ COM3)".
                            nt.AppendFormat("{0} #{1}", DeviceFamily, DeviceSerial);
                        }

                        if (string.IsNullOrEmpty(DeviceInterface) == false)
                        {
                            if (nt.Length > 0)
                            {
                                nt.Append(" @ ");
                            }

                            nt.Append(DeviceInterface);
                        }

                        // The description is used only when no vendor, family or interface text
                        // was gathered.
                        if (nt.Length == 0)
                        {
                            if (string.IsNullOrEmpty(DeviceDescription) == false)
                            {
                                nt.Append(DeviceDescription);
                            }
                        }

                        if (nt.Length > 0)
                        {
                            sb.AppendFormat(" ({0})", nt);
                        }

                        return sb.ToString();
                    }
            }
        }

        /// <summary>
        /// The copy constructors chain here so the description starts empty before being
        /// overwritten. The constructors that take only a type do not chain here.
        /// </summary>
        private ReaderDeviceInfo() => DeviceDescription = string.Empty;

        /// <summary>
        /// Copies every DeviceInfo field but not the reader type, which stays at its default.
        /// </summary>
        public ReaderDeviceInfo(DeviceInfo item) : this()
        {
            DeviceDescription = item.DeviceDescription;
            DeviceFamily = item.DeviceFamily;
            DeviceInstancePath = item.DeviceInstancePath;
            DeviceInterface = item.DeviceInterface;
            DeviceName = item.DeviceName;
            DeviceSerial = item.DeviceSerial;
            DeviceType = item.DeviceType;
        }

        public ReaderDeviceInfo(DeviceInfo item, ReaderDeviceType type) : this()
        {
            DeviceDescription = item.DeviceDescription;
            DeviceFamily = item.DeviceFamily;
            DeviceInstancePath = item.DeviceInstancePath;
            DeviceInterface = item.DeviceInterface;
            DeviceName = item.DeviceName;
            DeviceSerial = item.DeviceSerial;
            DeviceType = item.DeviceType;
            ReaderDeviceType = type;
        }

        public ReaderDeviceInfo(ReaderDeviceType type) => ReaderDeviceType = type;

        public ReaderDeviceInfo(ReaderDeviceType type, string name) : this(type) => DeviceName = name;

        /// <summary>
        /// Throws ArgumentException for null or for any other type, because the `is` test fails in
        /// both cases.
        /// </summary>
        public int CompareTo(object right)
        {
            if ((right is ReaderDeviceInfo) == false)
            {
                throw new ArgumentException("Argument is not a DeviceInfo instance.", "right");
            }

            ReaderDeviceInfo di = (ReaderDeviceInfo)right;

            // Numeric ordering applies only when both sides are RS232 ports. A mixed pair, or a
            // pair of other devices, is ordered by ordinal name.
            if (this.DeviceType != DeviceType.SerialPortRs232 || di.DeviceType != DeviceType.SerialPortRs232)
            {
                return string.Compare(this.DeviceName, di.DeviceName, StringComparison.Ordinal);
            }

            // COMx, beginnend mit 1

            string thisString = Regex.Match(this.DeviceName, @"(COM)([0-9]{1,3})").Groups[2].Value;
            // Group 2 holds the one to three digits after "COM". A name with no match gives an
            // empty string, which fails TryParse below and falls back to name order.
            string diString = Regex.Match(di.DeviceName, @"(COM)([0-9]{1,3})").Groups[2].Value;

            try
            {
                if (int.TryParse(thisString, out int i1) && int.TryParse(diString, out int i2))
                {
                    // Numeric order puts COM2 before COM10, whereas ordinal text order would put
                    // "COM10" first.
                    return i1.CompareTo(i2);
                }
                else
                {
                    return string.Compare(this.DeviceName, di.DeviceName, StringComparison.Ordinal);
                }
            }
            catch (Exception)
            {
                return string.Compare(this.DeviceName, di.DeviceName, StringComparison.Ordinal);
            }
        }

        #region static 

        // Liste mit allen verfügbaren Readern
        public static List<ReaderDeviceInfo> AvailableDevices { get; set; }

        /// <summary>
        /// Sucht einen Leser in der Reader-Liste, ausgehend vom Gerätenamen.
        /// Die Liste wird vorher aktualisiert.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool GetDeviceByDeviceName(string deviceName, out ReaderDeviceInfo device)
        {
            // Refreshes the list with descriptions first, so the search always runs on a freshly
            // built AvailableDevices. The match is exact and case-sensitive.
            device = null;
            GetAvailableDeviceList(true);

            if (AvailableDevices == null || AvailableDevices.Count == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(deviceName)) return false;

            device = AvailableDevices.FirstOrDefault(thisDevice => thisDevice.DeviceName == deviceName);
            return device != null;
        }

        /// <summary>
        /// Rebuilds AvailableDevices without descriptions on every call.
        /// </summary>
        public static bool IsDeviceValid(string deviceName)
            => GetAvailableDeviceList(false).Any(thisDevice => thisDevice.DeviceName == deviceName);

        /// <summary>
        /// Liste mit allen verfügbaren Lesern
        /// </summary>
        /// <param name="getDeviceDescription">Gerätebeschreibung (Anzeigename) ermitteln</param>
        /// <returns></returns>
        public static IEnumerable<ReaderDeviceInfo> GetAvailableDeviceList(bool getDeviceDescription = false)
        {
            // only available SI devices
            
            AvailableDevices = new List<ReaderDeviceInfo>();

            // AvailableDevices is reset just above, so an empty or null base result leaves an
            // empty list rather than the previous contents.
            List<DeviceInfo> availableDeviceList = DeviceInfo.GetAvailableDeviceList(getDeviceDescription);
 
            if (availableDeviceList == null || availableDeviceList.Count < 1)
            {
                return AvailableDevices;
            }

            AvailableDevices = availableDeviceList.Select(item => new ReaderDeviceInfo(item, ReaderDeviceType.SiDevice)).ToList();

            return AvailableDevices;
        }
        #endregion
    }

    internal class ReaderDeviceInfoComparer : IComparer<ReaderDeviceInfo>
    {
        /// <summary>
        /// Returns 1 whenever either argument is null, including when both are null. Otherwise it
        /// defers to CompareTo.
        /// </summary>
        public int Compare(ReaderDeviceInfo x, ReaderDeviceInfo y)
        {
            int returnValue = 1;

            if (x != null && y != null)
            {
                returnValue = x.CompareTo(y);
            }
            return returnValue;
        }
    }
}
