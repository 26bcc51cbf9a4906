using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Constants;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// Punch data from a station's raw bytes through 012's HardwareReader. The frames are built
    /// here as the reader defines them: STX, command, length, data, CRC (high byte first) and ETX,
    /// with the CRC over command, length and data as the reader computes it.
    /// </summary>
    public class HardwareReaderTests
    {
        /// <summary>The reader's CRC: 16-bit words shifted in MSB first, polynomial 0x8005.</summary>
        private static ushort Crc(IList<byte> bytes)
        {
            int length = bytes.Count;
            if (length < 2) return 0;
            int index = 0;
            ushort crc = (ushort)((bytes[index++] << 8) + bytes[index++]);
            if (length == 2) return crc;
            for (int i = length >> 1; i > 0; i--)
            {
                ushort next;
                if (i > 1)
                {
                    next = (ushort)((bytes[index++] << 8) + bytes[index++]);
                }
                else
                {
                    next = (length & 1) > 0 ? (ushort)(bytes[index] << 8) : (ushort)0;
                }
                for (int bit = 0; bit < 16; bit++)
                {
                    bool carry = (crc & 0x8000) != 0;
                    crc = (ushort)(crc << 1);
                    if ((next & 0x8000) != 0) crc++;
                    if (carry) crc ^= 0x8005;
                    next = (ushort)(next << 1);
                }
            }
            return crc;
        }

        /// <summary>A station reply: 02 cmd len data crcHi crcLo 03.</summary>
        private static byte[] Frame(byte command, params byte[] data)
        {
            var body = new List<byte> { command, (byte)data.Length };
            body.AddRange(data);
            ushort crc = Crc(body);
            var frame = new List<byte> { 0x02 };
            frame.AddRange(body);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)(crc & 0xFF));
            frame.Add(0x03);
            return frame.ToArray();
        }

        /// <summary>What the reader sends for a command: a 0xFF wake-up byte before the frame.</summary>
        private static byte[] Sent(byte command, params byte[] data)
        {
            return new byte[] { 0xFF }.Concat(Frame(command, data)).ToArray();
        }

        private static void NoErrors(HardwareReader reader)
        {
            HardwareReader.HardwareError error = reader.GetNextError();
            Assert.True(error == null, error == null ? null : error.Exception + " " + error.EndedTask);
        }

        [Fact]
        public void AutoSendPunchIsDecodedFromTheExtendedRecord()
        {
            var reader = new HardwareReader();
            // code 31; card 122/0x16D2 = 8001234; td 0x1B = PM, Friday, week 1; 3600 s; memory
            // address 0x000108 = record 2.
            reader.ProcessInput(Frame(0xD3, 0x00, 0x1F, 0x00, 0x7A, 0x16, 0xD2, 0x1B, 0x0E, 0x10, 0x00, 0x00, 0x01, 0x08));

            NoErrors(reader);
            PunchData punch = reader.GetNextPunch();
            Assert.NotNull(punch);
            Assert.Equal(8001234, punch.CardNumber);
            Assert.Equal(31, punch.ControlCode);
            Assert.Equal(new TimeSpan(13, 0, 0), punch.PunchDateTime.TimeOfDay);
            Assert.Equal(System.DayOfWeek.Friday, punch.PunchDateTime.Day);
            Assert.Equal(1, punch.PunchDateTime.WeekCounter);
            Assert.Equal(2, punch.MemorySlot);
            Assert.Null(reader.GetNextPunch());
        }

        [Fact]
        public void SiacRadioPunchCarriesModeRadioInfoAndLowBattery()
        {
            var reader = new HardwareReader();
            // Top bit of byte 0 marks the SIAC format: code 0x0022 = 34; td low nibble 0x0A is
            // Friday AM and bit 5 the low battery flag; 0x8CA0 = 10:00:00 plus 128/256 s; mode byte
            // 0x12 = Control as a beacon; radio punch 3 of 5.
            reader.ProcessInput(Frame(0xD3, 0x80, 0x22, 0x00, 0x7A, 0x16, 0xD2, 0x2A, 0x8C, 0xA0, 0x80, 0x12, 0x03, 0x05));

            NoErrors(reader);
            PunchData punch = reader.GetNextPunch();
            Assert.Equal(8001234, punch.CardNumber);
            Assert.Equal(34, punch.ControlCode);
            Assert.Equal(StationMode.Control, punch.PunchStationMode);
            Assert.Equal(new TimeSpan(0, 10, 0, 0, 500), punch.PunchDateTime.TimeOfDay);
            Assert.Equal(System.DayOfWeek.Friday, punch.PunchDateTime.Day);
            Assert.Equal(3, punch.VisitedOrder);
            Assert.Equal(5, punch.TotalPunches);
            Assert.True(punch.SiacLowBattery);
        }

        [Fact]
        public void SiacStatusPunchesArePassedOnOnlyWhenAskedFor()
        {
            // Code 255 in SIAC mode is a status punch.
            byte[] frame = Frame(0xD3, 0x80, 0xFF, 0x00, 0x7A, 0x16, 0xD2, 0x0A, 0x8C, 0xA0, 0x00, 0x01, 0x00, 0x00);

            var ignoring = new HardwareReader(SiacStatusPunches.None);
            ignoring.ProcessInput(frame);
            Assert.Null(ignoring.GetNextPunch());

            var including = new HardwareReader(SiacStatusPunches.All);
            including.ProcessInput(frame);
            PunchData status = including.GetNextPunch();
            Assert.Equal(SiacStatusPunches.ModeSiac, status.SiacStatusPunch);
            Assert.Equal(8001234, status.CardNumber);
        }

        [Fact]
        public void AFrameWithABadCrcGivesAnErrorAndNoPunch()
        {
            var reader = new HardwareReader();
            byte[] frame = Frame(0xD3, 0x00, 0x1F, 0x00, 0x7A, 0x16, 0xD2, 0x1B, 0x0E, 0x10, 0x00, 0x00, 0x01, 0x08);
            frame[frame.Length - 2] ^= 0xFF;
            reader.ProcessInput(frame);

            Assert.Null(reader.GetNextPunch());
            HardwareReader.HardwareError error = reader.GetNextError();
            Assert.NotNull(error);
            Assert.True(error.EndedTask);
        }

        /// <summary>A BSF8 in readout mode (5), code 2, serial 1000000, extended protocol.</summary>
        private static byte[] StationConfigurationReply()
        {
            byte[] f = new byte[135];
            f[0] = 0x02;
            f[1] = 0x83;
            f[2] = (byte)(f.Length - 6);
            f[3] = 0x00; f[4] = 0x02;                               // control code
            f[6] = 0x00; f[7] = 0x0F; f[8] = 0x42; f[9] = 0x40;     // serial number 1000000
            f[11] = (byte)'6'; f[12] = (byte)'5'; f[13] = (byte)'6'; // firmware 656
            f[17] = 0x81; f[18] = 0x98;                             // station type BSF8
            f[27] = 23; f[28] = 5; f[29] = 1;                       // battery date
            f[39] = 0x01; f[40] = 0x00;                             // backup pointer 256
            f[57] = 0xC1;
            f[82] = 0x04;                                           // USB
            f[86] = 0x9C; f[87] = 0x40;                             // battery
            f[119] = 0x05;                                          // mode: read SI-Cards
            f[122] = 0x01;                                          // extended protocol, no auto send
            f[123] = 23; f[124] = 5; f[125] = 1;
            f[129] = 0x00; f[130] = 0x1C; f[131] = 0x22;            // working time
            ushort crc = Crc(f.Skip(1).Take(f.Length - 4).ToList());
            f[132] = (byte)(crc >> 8);
            f[133] = (byte)(crc & 0xFF);
            f[134] = 0x03;
            return f;
        }

        private static void Punch(byte[] block, int offset, byte td, byte code, int secondsInHalfDay)
        {
            block[offset] = td;
            block[offset + 1] = code;
            block[offset + 2] = (byte)(secondsInHalfDay >> 8);
            block[offset + 3] = (byte)(secondsInHalfDay & 0xFF);
        }

        [Fact]
        public void CardReadOutGivesADownloadWithItsPunchesAndTheReadPunch()
        {
            var sent = new List<byte[]>();
            var reader = new HardwareReader(data => sent.Add(data));
            reader.WaitForDownload(true, false);

            // The reader first selects the master side, then reads the station's configuration.
            Assert.Equal(Sent(0xF0, 0x4D), sent.Last());
            reader.ProcessInput(Frame(0xF0, 0x00, 0x01, 0x4D));
            Assert.Equal(Sent(0x83, 0x00, 0x80), sent.Last());
            reader.ProcessInput(StationConfigurationReply());
            NoErrors(reader);
            BS789Config config = Assert.IsType<BS789Config>(reader.StationConfiguration);
            Assert.Equal(StationMode.ReadSiCards, config.StationMode.StationMode);
            Assert.Equal(2, config.ControlCode);
            Assert.Equal(1000000, config.SerialNumber);
            Assert.Equal(656, config.SoftwareVersion);
            Assert.Equal(new Date(2023, 5, 1), config.BatteryDate);
            Assert.True(config.ExtendedProtocol);
            Assert.False(config.AutoSend);

            // A Card9 (15 * 65536 + 0x4241 = 1000001) is inserted: the reader asks the time.
            reader.ProcessInput(Frame(0xE8, 0x00, 0x01, 0x00, 0x0F, 0x42, 0x41));
            Assert.Equal(Sent(0xF7), sent.Last());
            // 2024-05-17 (a Friday) 14:30:00: PM, 9000 s into the half day.
            reader.ProcessInput(Frame(0xF7, 0x00, 0x01, 24, 5, 17, 0x0B, 0x23, 0x28, 0x00));
            Assert.Equal(Sent(0xEF, 0x00), sent.Last());

            byte[] block0 = Enumerable.Repeat((byte)0xEE, 128).ToArray();
            block0[22] = 3;                                          // punch count
            block0[24] = 0x01;                                       // Card9
            block0[25] = 0x0F; block0[26] = 0x42; block0[27] = 0x41;
            Punch(block0, 0x0C, 0x0A, 0, 36000);                     // start 10:00:00
            Punch(block0, 0x10, 0x0B, 0, 51900 - 43200);             // finish 14:25:00
            Punch(block0, 0x38, 0x0A, 31, 36600);                    // 10:10:00
            Punch(block0, 0x3C, 0x0B, 32, 43500 - 43200);            // 12:05:00
            Punch(block0, 0x40, 0x0B, 33, 48645 - 43200);            // 13:30:45
            reader.ProcessInput(Frame(0xEF, new byte[] { 0x00, 0x01, 0x00 }.Concat(block0).ToArray()));
            NoErrors(reader);

            // The whole card came in one block, so the reader acknowledges with a bare ACK.
            Assert.Equal(new byte[] { 0x06 }, sent.Last());

            DownloadData download = reader.GetNextDownload();
            Assert.NotNull(download);
            Assert.Equal(1000001, download.CardNumber);
            Assert.Equal(PunchDataStatus.Electronic, download.DownloadStatus);
            Assert.False(download.Incomplete);

            IPunchData[] punches = download.AllPunches;
            Assert.Equal(
                new StationMode?[] { StationMode.Start, StationMode.Control, StationMode.Control, StationMode.Control, StationMode.Finish, StationMode.ReadSiCards },
                punches.Select(p => p.PunchStationMode).ToArray());
            Assert.Equal(new TimeSpan(10, 0, 0), punches[0].PunchDateTime.TimeOfDay);
            Assert.Equal(new int?[] { 31, 32, 33 }, punches.Skip(1).Take(3).Select(p => p.ControlCode).ToArray());
            Assert.Equal(new int?[] { 1, 2, 3 }, punches.Skip(1).Take(3).Select(p => p.VisitedOrder).ToArray());
            Assert.Equal(
                new[] { new TimeSpan(10, 10, 0), new TimeSpan(12, 5, 0), new TimeSpan(13, 30, 45) },
                punches.Skip(1).Take(3).Select(p => p.PunchDateTime.TimeOfDay).ToArray());
            Assert.Equal(System.DayOfWeek.Friday, punches[1].PunchDateTime.Day);
            Assert.Equal(new TimeSpan(14, 25, 0), punches[4].PunchDateTime.TimeOfDay);

            // The read punch takes the station's time and its code and serial number.
            IPunchData read = punches[5];
            Assert.Equal(2, read.ControlCode);
            Assert.Equal(1000000, read.SerialNumber);
            Assert.Equal(new TimeSpan(14, 30, 0), read.PunchDateTime.TimeOfDay);
            Assert.Equal(new Date(2024, 5, 17), read.PunchDateTime.Date);
            Assert.All(punches, p => Assert.Equal(1000001, p.CardNumber));
            Assert.Null(reader.GetNextDownload());
        }
    }
}
