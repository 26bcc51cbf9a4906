/*
 * Lists the ports a user can pick from two sources. The first is the serial ports the operating
 * system reports, described with WMI data where it can be found. The second is HID UART devices
 * found through the SLABHIDTOUART library under one vendor ID and a fixed set of product IDs.
 * GetPortsAll puts the serial list first and the HID list after it, each sorted on its own. Ports
 * are equal when their PortName matches, the hash code comes from PortName too, and a port
 * displays as its description when it has one.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.IO.Ports;
using SLABHIDTOUART_DLL;
using System.Text;
using System.IO;

namespace GaldaVio.WinBase {
    public abstract class COMPort {
        protected const ushort StandardVID = 0x10C4;
        /// <summary>
        /// Product IDs searched for under StandardVID, both in WMI PNP device IDs and in the HID
        /// enumeration.
        /// </summary>
        protected static readonly UInt16[] StandardPIDs = new ushort[] { (ushort)0x800A, (ushort)0x800B, (ushort)0x88C9, (ushort)0x89C6 };
        string name;
        string description;

        /// <summary>
        /// The reference check comes first, so two nulls are equal and a single null is unequal
        /// without Equals being called.
        /// </summary>
        public static bool operator ==(COMPort x, COMPort y) {
            if(object.ReferenceEquals(x, y)) { // same object or both null
                return true;
            }
            if(((object)x == null) || ((object)y == null)) { // one is null, so not equal
                return false;
            }
            return x.Equals(y);
        }

        public static bool operator !=(COMPort x, COMPort y) { return (!(x == y)); }

        public static COMPort[] GetPortsAll(WinApplication application) {
            List<COMPort> com = new List<COMPort>();
            com.AddRange(COMPortSerial.GetPortsSerial(application));
            com.AddRange(COMPortHID.GetPortsHID(application));
            return com.ToArray();
        }

        protected COMPort(string name, string description) {
            this.name = name;
            this.description = description;
        }

        public string PortName {
            get { return name; }
        }

        public string Description {
            get { return description; }
        }

        /// <summary>
        /// Any COMPort, serial or HID, matches on PortName alone. Other objects fall back to the
        /// base Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if(obj is COMPort) {
                return Equals((COMPort)obj);
            }
            return base.Equals(obj);
        }

        public bool Equals(COMPort port) {
            return port.PortName == PortName;
        }

        public override int GetHashCode() {
            return PortName.GetHashCode();
        }

        public override string ToString() {
            if(!string.IsNullOrEmpty(Description)) {
                return Description;
            } else {
                return PortName;
            }
        }
    }
    
    public class COMPortSerial : COMPort {
        /// <summary>
        /// If the WMI query takes longer than this, hadDeviceTimeout turns descriptions off for the
        /// rest of the process.
        /// </summary>
        private const float TooLongToGetDevicesSeconds = 5.0f;
        static bool hadDeviceTimeout;

        /// <summary>
        /// Runs the Win32_SerialPort WMI query once and times it. The empty loop enumerates the
        /// results inside both the timing and the try. Errors are logged and leave the ports
        /// without descriptions. Each name from SerialPort.GetPortNames becomes one entry,
        /// described by the matching WMI object when there is one.
        /// </summary>
        public static COMPortSerial[] GetPortsSerial(WinApplication application) {
            ManagementObjectCollection mngmtobj = null;
            if(!hadDeviceTimeout) {
                DateTime start = DateTime.Now;
                try {
                    mngmtobj = new ManagementObjectSearcher(new ManagementScope(@"\\.\root\CIMV2"), new SelectQuery("SELECT * FROM Win32_SerialPort")).Get();
                    foreach(ManagementObject managObj in mngmtobj) { }

                } catch(Exception ex) {
                    application.LogExceptionNonVocal(ex);
                }
                TimeSpan timeTaken = DateTime.Now - start;
                if(timeTaken.TotalSeconds > TooLongToGetDevicesSeconds) {
                    hadDeviceTimeout = true;
                    application.ShowError("It has taken too long to get your list of devices. This can be caused by certain Bluetooth devices. Device descriptions have been disabled.");
                }
            }
            List<COMPortSerial> com = new List<COMPortSerial>();
            string[] portNames = SerialPort.GetPortNames();
            // The port saved in the settings is offered even when the system does not list it
            // (as a pseudo-terminal on Linux is not).
            string savedPort = application.GetIniSetting("COMPort");
            // The saved port is added only when the list lacks it and a file exists at that path.
            if(!string.IsNullOrEmpty(savedPort) && Array.IndexOf(portNames, savedPort) < 0 && File.Exists(savedPort)) {
                portNames = new List<string>(portNames) { savedPort }.ToArray();
            }

            foreach(string port in portNames) {
                // Stays null when there is no WMI data or no object matches, leaving the port
                // without a description, so ToString shows the bare name.
                string portName = null;
                if(mngmtobj != null) {
                    try {
                        foreach(ManagementObject obj in mngmtobj) {
                            // The description grows in steps: the port name, then " - " and the
                            // WMI description, then the PNP device ID in brackets with the matched
                            // VID and PID prefix removed. A missing description or PNP ID stops at
                            // the step before it.
                            if(port == obj.Properties["DeviceID"].Value.ToString()) {
                                portName = port;
                                if(obj.Properties["Description"].Value == null) break;
                                portName += " - " + obj.Properties["Description"].Value.ToString();

                                if(obj.Properties["PNPDeviceID"].Value == null) break;

                                string pnpDeviceId = obj.Properties["PNPDeviceID"].Value.ToString();
                                foreach(var standardPid in StandardPIDs) {
                                    // Formatted as uppercase hex without padding, so product
                                    // 0x800A gives "PID_800A".
                                    string vidAndPid = @"USB\VID_" + StandardVID.ToString("X") + "&PID_" + standardPid.ToString("X") + @"\";
                                    if(pnpDeviceId.Contains(vidAndPid)) {
                                        pnpDeviceId = pnpDeviceId.Replace(vidAndPid, "");
                                        portName += " [" + pnpDeviceId + "]";
                                        break;
                                    }
                                }

                                break;
                            }
                        }
                    } catch(Exception ex) {
                        application.LogExceptionNonVocal(ex);
                    }
                }
                com.Add(new COMPortSerial(port, portName));
            }
            var allCom = com.ToArray();
            Array.Sort(allCom, Compare);
            return allCom;
        }

        /// <summary>
        /// Names are ordered by string comparison, except that two names made of COM plus a number
        /// compare numerically, so COM2 sorts before COM10.
        /// </summary>
        static int Compare(COMPortSerial x, COMPortSerial y) {
            int result = x.PortName.CompareTo(y.PortName);
            
            int xVal, yVal;
            if(x.PortName.StartsWith("COM") && y.PortName.StartsWith("COM") && int.TryParse(x.PortName.Substring(3), out xVal) && int.TryParse(y.PortName.Substring(3), out yVal)) {
                result = xVal.CompareTo(yVal);
            }

            return result;
        }

        private COMPortSerial(string portName, string description)
            : base(portName, description) {
        }
    }

    public class COMPortHID : COMPort {
        /// <summary>
        /// Name used when a device's string cannot be read. Such entries also get " Open?" appended
        /// to their description.
        /// </summary>
        const string SerialNumberForOpen = "XXXXXX";
        ushort vid;
        ushort pid;
        uint deviceNum;

        /// <summary>
        /// For each product ID, counts the attached devices and reads a string for each into a
        /// 260-character buffer to use as the port name. The return code of each count goes to
        /// CheckReturnCode. Any exception ends the search but keeps the devices already found, and
        /// a missing native DLL is logged with its own message. The device index is stored with the
        /// VID and PID.
        /// </summary>
        public static COMPortHID[] GetPortsHID(WinApplication application) {
            List<COMPortHID> com = new List<COMPortHID>();
            try {
                foreach(var standardPid in StandardPIDs) {
                    uint NumDevices = 0;
                    SLABHIDTOUART.CheckReturnCode(SLABHIDTOUART.HidUart_GetNumDevices(ref NumDevices, StandardVID, standardPid), "Failed to get HID devices");
                    for(uint device = 0; device < NumDevices; device++) {
                        string deviceString;
                        string openSuffix = String.Empty;
                        StringBuilder sn = new StringBuilder(260);

                        if(SLABHIDTOUART.HidUart_GetString(device, StandardVID, standardPid, sn, 4) == 0) {
                            deviceString = sn.ToString();
                        } else {
                            deviceString = SerialNumberForOpen;
                            openSuffix = " Open?";
                        }
                        com.Add(new COMPortHID(deviceString, deviceString + " - GaldaVio HID device [" + deviceString + "]" + openSuffix, StandardVID, standardPid, device));
                    }
                }
            } catch(DllNotFoundException dnfex) {
                application.LogException(new ApplicationException("Silicon Labs HID libraries not present. No GaldaVio HID devices can be used.", dnfex));
            } catch(Exception ex) {
                application.LogException(ex);
            }

            var allCom = com.ToArray();
            Array.Sort(allCom, Compare);
            return allCom;
        }

        /// <summary>
        /// Orders by PortName with a plain string comparison.
        /// </summary>
        static int Compare(COMPortHID x, COMPortHID y) {
            return x.PortName.CompareTo(y.PortName);
        }

        private COMPortHID(string portName, string description, ushort vid, ushort pid, uint deviceNum)
            : base(portName, description) {
            this.vid = vid;
            this.pid = pid;
            this.deviceNum = deviceNum;
        }

        public ushort VID { get { return vid; } }
        public ushort PID { get { return pid; } }
        public uint DeviceNum { get { return deviceNum; } }
    }
}
