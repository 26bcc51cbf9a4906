using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Communication.UsbDevice;
using Xunit;
using Comm = GaldaVio.Communication.Communication;

namespace GaldaVio.Tests
{
    /// <summary>
    /// The station frames as the communication library builds and parses them: extended frames
    /// (STX cmd len data CRC ETX, command 0x80 and up) carry a CRC over cmd, len and data; base
    /// frames (STX cmd data ETX) put DLE before every data byte below 0x20.
    /// </summary>
    public class FrameTests
    {
        [Fact]
        public void ExtendedInstructionCarriesLengthAndCrc()
        {
            var instruction = new Instruction(0x83, new byte[] { 0x00, 0x80 });
            var crc = CommTestPty.Crc(new byte[] { 0x83, 0x02, 0x00, 0x80 });

            Assert.Equal(new byte[] { 0x02, 0x83, 0x02, 0x00, 0x80, (byte)(crc >> 8), (byte)crc, 0x03 }, instruction.GetCompleteInstruction());
            // the wake-up byte goes in front when asked for
            Assert.Equal(0xFF, instruction.GetCompleteInstruction(true)[0]);
            Assert.True(new Instruction(0x83, 0x02, new byte[] { 0x00, 0x80 }, new[] { (byte)(crc >> 8), (byte)crc }).CrcOk);
            Assert.False(new Instruction(0x83, 0x02, new byte[] { 0x00, 0x80 }, new[] { (byte)(crc >> 8), (byte)(crc ^ 1) }).CrcOk);
        }

        [Fact]
        public void BaseInstructionStuffsControlBytesWithDle()
        {
            var instruction = new Instruction(0x31, new byte[] { 0x05, 0x41, 0x10, 0x02 });

            Assert.Equal(new byte[] { 0x02, 0x31, 0x10, 0x05, 0x41, 0x10, 0x10, 0x10, 0x02, 0x03 }, instruction.GetCompleteInstruction());
            Assert.False(instruction.NewInstruction);
        }

        [Fact]
        public void ReceivedFramesAreParsedWithCrcAndDle()
        {
            using (var pty = new CommTestPty())
            {
                var received = new List<Instruction>();
                var comm = new Comm { DeviceConnection = new DeviceInfo(DeviceType.Serial, pty.PortName) };
                comm.InstructionCompleteAsync += (sender, e) => { lock (received) received.Add(e.Instruction); };
                comm.Open();
                try
                {
                    // an extended frame whose data holds STX, ETX and DLE values unescaped
                    var good = CommTestPty.Frame(0xD3, 0x00, 0x1F, 0x02, 0x03, 0x10, 0x15);
                    // the same frame with a damaged CRC
                    var bad = (byte[])good.Clone();
                    bad[bad.Length - 2] ^= 0xFF;
                    // a base frame: data 02 03 41 sent as DLE 02 DLE 03 41
                    var legacy = new byte[] { 0x02, 0x53, 0x10, 0x02, 0x10, 0x03, 0x41, 0x03 };
                    // split across writes, as a port delivers it
                    pty.Write(good.Take(4).ToArray());
                    System.Threading.Thread.Sleep(50);
                    pty.Write(good.Skip(4).Concat(bad).Concat(legacy).ToArray());

                    Assert.True(CommTestPty.WaitFor(() => { lock (received) return received.Count >= 3; }, 3000));
                    Instruction[] got;
                    lock (received) got = received.ToArray();

                    // the events come asynchronously, so they are told apart by content
                    var parsed = got.Single(i => i.CommandByte == 0xD3 && i.CrcOk);
                    Assert.Equal(new byte[] { 0x00, 0x1F, 0x02, 0x03, 0x10, 0x15 }, parsed.Data);
                    Assert.Equal(31u, parsed.CodeNumber);

                    Assert.Single(got, i => i.CommandByte == 0xD3 && !i.CrcOk);

                    var based = got.Single(i => i.CommandByte == 0x53);
                    Assert.Equal(new byte[] { 0x02, 0x03, 0x41 }, based.Data);
                }
                finally
                {
                    comm.Close();
                }
            }
        }

        [Fact]
        public void StringHexConversionGivesTheHexValueOfEachCharacter()
        {
            Assert.Equal("02 41 0A FF", GaldaVio.Common.Helper.BinaryToHexString("\u0002A\n\u00FF"));
            Assert.Equal(GaldaVio.Common.Helper.BinaryToHexString(new byte[] { 0x02, 0x41, 0x0A }, "-"), GaldaVio.Common.Helper.BinaryToHexString("\u0002A\n", "-"));
        }
    }
}
