using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ReaderUI.Plugin;
using Xunit;

namespace GaldaVio.Tests
{
    /// <summary>
    /// ReaderUI's plug-in output: the loader finds plgSerialOut in a plugins folder, and with it chosen
    /// as the output it is started when the reader reports the output Open and gets the card read-out
    /// (as ReaderUI's main window hands them on); it sends one command-211 frame per punch to a second
    /// pseudo-terminal.
    /// </summary>
    public class PluginOutputTests
    {
        [Fact]
        public void PlgSerialOutChosenAsTheOutputSendsAFramePerPunch()
        {
            // The plug-in makes its controls: on the tests' one window thread.
            WindowThread.Run(SendAFramePerPunch);
        }

        private static void SendAFramePerPunch()
        {
            string pluginsPath = Path.Combine(Path.GetTempPath(), "readerui-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pluginsPath);
            File.Copy(typeof(plgSerialOut.Plugin).Assembly.Location, Path.Combine(pluginsPath, "plgSerialOut.dll"));
            var services = new PluginServices();
            try
            {
                services.FindPlugins(pluginsPath);
                AvailablePlugin plugin = services.AvailablePlugins.Find("GaldaVio Serial port output plug-in");
                Assert.NotNull(plugin);
                Assert.Same(services, plugin.Instance.Host);

                using (var outputPort = new CommTestPty())
                {
                    var serialOut = (plgSerialOut.Plugin)plugin.Instance;
                    serialOut.DeviceName = outputPort.PortName;
                    serialOut.Baudrate = 38400;
                    serialOut.ProtocolFormat = plgSerialOut.ProtocolFormat.CompatibleProtocol;
                    var errors = new List<string>();
                    plugin.Instance.PluginExceptionOccured += (s, e) => errors.Add(e.Message + " " + e.ThrownException);
                    bool started = false;

                    ReaderUiStationRun.ReadOneCard(new ReaderDeviceInfo(ReaderDeviceType.Plugin, plugin.Instance.Name), 7, reader =>
                    {
                        reader.OutputDeviceStateChanged += (s, e) =>
                        {
                            if (e.CurrentState == DeviceState.Open)
                            {
                                plugin.Instance.Start();
                                started = true;
                            }
                        };
                        reader.SiCardReadCompleted += (s, e) => plugin.Instance.CardRead(s, e);
                    });

                    Assert.True(started, "the plug-in was not started when the output opened");
                    Assert.Empty(errors);
                    byte[] sent = outputPort.Read(5000);
                    plugin.Instance.Stop();

                    // STX, 0xD3 (211), length 13, 13 data bytes, CRC (2 bytes), ETX
                    Assert.Equal(4 * 19, sent.Length);
                    var frames = Enumerable.Range(0, 4).Select(i => sent.Skip(i * 19).Take(19).ToArray()).ToList();
                    Assert.All(frames, frame => Assert.Equal(new byte[] { 0x02, 0xD3, 0x0D }, frame.Take(3)));
                    Assert.All(frames, frame => Assert.Equal(0x03, frame[18]));
                    Assert.Equal(new byte[] { 0, 31, 32, 0 }, frames.Select(frame => frame[4]));
                    // seconds of the 12-hour clock, big-endian: 10:00:00, 10:05:00, 10:09:12, 10:20:00
                    Assert.Equal(new[] { 36000, 36300, 36552, 37200 }, frames.Select(frame => frame[10] << 8 | frame[11]));
                }
            }
            finally
            {
                services.ClosePlugins();
                Directory.Delete(pluginsPath, true);
            }
        }
    }
}
