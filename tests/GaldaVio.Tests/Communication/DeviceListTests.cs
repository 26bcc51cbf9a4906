using System.IO.Ports;
using System.Linq;
using GaldaVio.Communication.UsbDevice;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The device list that ConfigPlus and ReaderUI offer: the machine's serial ports plus a port
    /// named in the settings, such as a pseudo-terminal, when it exists. ReaderUI's serial ports sort
    /// by their COM number.
    /// </summary>
    public class DeviceListTests
    {
        [Fact]
        public void DeviceListHasTheSerialPortsAndAPortFromTheSettings()
        {
            using (var pty = new CommTestPty())
            {
                DeviceInfo.AdditionalSerialPortNames.Clear();
                DeviceInfo.AdditionalSerialPortNames.Add(pty.PortName);
                DeviceInfo.AdditionalSerialPortNames.Add("/dev/no-such-port");
                try
                {
                    var devices = DeviceInfo.GetAvailableDeviceList();

                    var names = devices.Where(d => d.DeviceType == DeviceType.Serial).Select(d => d.DeviceName).ToList();
                    Assert.Contains(pty.PortName, names);
                    Assert.DoesNotContain("/dev/no-such-port", names);
                    Assert.All(SerialPort.GetPortNames(), name => Assert.Contains(name, names));
                    Assert.True(DeviceInfo.GetDeviceByDeviceName(pty.PortName, out var found));
                    Assert.Equal(DeviceType.Serial, found.DeviceType);
                }
                finally
                {
                    DeviceInfo.AdditionalSerialPortNames.Clear();
                }
            }
        }

        [Fact]
        public void ReaderSerialPortsSortByComNumberAndByNameWhenOneHasNone()
        {
            var devices = new[] { "COM10", "/dev/ttyS0", "COM2" }.Select(name => new ReaderDeviceInfo(new DeviceInfo(DeviceType.SerialPortRs232, name), ReaderDeviceType.SiDevice)).ToList();

            devices.Sort();

            Assert.Equal(new[] { "/dev/ttyS0", "COM2", "COM10" }, devices.Select(d => d.DeviceName));
        }
    }
}
