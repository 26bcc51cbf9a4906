using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GaldaVio.GPS;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// Reading a recorded route (track points and split times) from GPX, FIT and TCX files, as
    /// the test bench and GPS punch import do through IRouteDataReader.
    /// </summary>
    public class RouteReaderTests
    {
        /// <summary>
        /// Picks the reader from the file extension alone and reads the whole file from memory.
        /// </summary>
        private static RouteData Read(string extension, byte[] file)
        {
            IRouteDataReader reader = RouteDataReaderHelper.GetRouteDataReader(extension);
            using (var stream = new MemoryStream(file))
            {
                return reader.ReadData(stream);
            }
        }

        [Fact]
        public void GpxTrackPointsWithTimeAreReadWithTheirExtensions()
        {
            // The second point has no time, and the third sits in a second segment with no
            // extensions.
            string gpx =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\" " +
                "xmlns:gpxtpx=\"http://www.garmin.com/xmlschemas/TrackPointExtension/v1\">" +
                "<trk><trkseg>" +
                "<trkpt lat=\"51.5\" lon=\"-0.25\"><ele>12.5</ele><time>2024-05-17T10:00:00Z</time>" +
                "<extensions><gpxtpx:TrackPointExtension><gpxtpx:atemp>21.7</gpxtpx:atemp>" +
                "<gpxtpx:hr>140</gpxtpx:hr><gpxtpx:cad>85</gpxtpx:cad></gpxtpx:TrackPointExtension></extensions></trkpt>" +
                "<trkpt lat=\"51.6\" lon=\"-0.2\"></trkpt>" +
                "</trkseg><trkseg>" +
                "<trkpt lat=\"51.7\" lon=\"-0.15\"><time>2024-05-17T10:00:10Z</time><fix>3d</fix></trkpt>" +
                "</trkseg></trk></gpx>";

            RouteData route = Read(".gpx", Encoding.UTF8.GetBytes(gpx));

            // The point without a time is skipped; both segments are read in order.
            Assert.Equal(2, route.Trackpoints.Length);
            GenericTrackpoint first = route.Trackpoints[0];
            Assert.Equal(-0.25, first.LonLat.X, 9);
            Assert.Equal(51.5, first.LonLat.Y, 9);
            Assert.Equal(12.5, first.Altitude);
            Assert.Equal(140, first.HeartRate);
            Assert.Equal(85, first.Cadence);
            // An atemp of 21.7 is expected as 21, so the fraction is dropped rather than rounded
            // to 22.
            Assert.Equal(21, first.Temperature);
            // GPX carries no distance, so it stays null rather than zero.
            Assert.Null(first.Distance);
            Assert.Null(route.Trackpoints[1].Altitude);
            Assert.Equal(TimeSpan.FromSeconds(10), route.Trackpoints[1].DateTime - first.DateTime);
            // The end of the track is the one split time.
            Assert.Equal(new[] { route.Trackpoints[1].DateTime }, route.SplitTimes);
        }

        [Fact]
        public void GpxWithOnlyWaypointsReadsAsAnEmptyRoute()
        {
            string gpx =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">" +
                "<wpt lat=\"51.5\" lon=\"-0.25\"><name>31</name></wpt></gpx>";

            RouteData route = Read(".gpx", Encoding.UTF8.GetBytes(gpx));

            Assert.Empty(route.Trackpoints);
            Assert.Empty(route.SplitTimes);
        }

        /// <summary>
        /// Writes a FIT file as the public format defines it: a 14-byte header with its CRC,
        /// definition and data messages (little and big endian), a compressed-timestamp record
        /// and the file CRC.
        /// </summary>
        private class FitWriter
        {
            private readonly List<byte> records = new List<byte>();

            /// <summary>
            /// Bitwise CRC-16 with the reflected polynomial 0xA001, starting from 0. It is used for
            /// both the header CRC and the file CRC.
            /// </summary>
            public static ushort Crc(IEnumerable<byte> bytes)
            {
                ushort crc = 0;
                foreach (byte b in bytes)
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++)
                    {
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                    }
                }
                return crc;
            }

            /// <summary>fields: (field number, size, base type).</summary>
            public void Definition(byte local, ushort global, bool bigEndian, params (byte num, byte size, byte type)[] fields)
            {
                // 0x40 marks a definition message for the local type in the low bits. Then come a
                // reserved byte and the architecture byte, with 1 for big endian.
                records.Add((byte)(0x40 | local));
                records.Add(0);
                records.Add((byte)(bigEndian ? 1 : 0));
                // The global message number follows the architecture just declared, high byte
                // first only when big endian.
                records.AddRange(bigEndian ? new[] { (byte)(global >> 8), (byte)global } : new[] { (byte)global, (byte)(global >> 8) });
                records.Add((byte)fields.Length);
                foreach (var f in fields)
                {
                    records.Add(f.num);
                    records.Add(f.size);
                    records.Add(f.type);
                }
            }

            /// <summary>
            /// Each value is cut to its size, least significant byte first, then reversed for big
            /// endian. For example, 0x7FFFFFFF over 4 bytes becomes FF FF FF 7F.
            /// </summary>
            public void Data(byte header, bool bigEndian, params (long value, int size)[] values)
            {
                records.Add(header);
                foreach (var v in values)
                {
                    byte[] bytes = new byte[v.size];
                    for (int i = 0; i < v.size; i++)
                    {
                        bytes[i] = (byte)(v.value >> (8 * i));
                    }
                    if (bigEndian) Array.Reverse(bytes);
                    records.AddRange(bytes);
                }
            }

            public byte[] ToFile()
            {
                // Header length 14, then the protocol and profile version bytes. Next come the
                // data size and the ".FIT" tag, and the header CRC covers these first 12 bytes.
                var file = new List<byte> { 14, 0x10, 0x08, 0x08 };
                // The data size counts only the records, not the header or the trailing CRC.
                int size = records.Count;
                file.AddRange(new[] { (byte)size, (byte)(size >> 8), (byte)(size >> 16), (byte)(size >> 24) });
                file.AddRange(Encoding.ASCII.GetBytes(".FIT"));
                ushort headerCrc = Crc(file);
                file.Add((byte)headerCrc);
                file.Add((byte)(headerCrc >> 8));
                file.AddRange(records);
                // The file CRC covers the header, including its own CRC, and every record.
                ushort crc = Crc(file);
                file.Add((byte)crc);
                file.Add((byte)(crc >> 8));
                return file.ToArray();
            }
        }

        /// <summary>
        /// FIT timestamps count whole seconds from this UTC moment.
        /// </summary>
        private static readonly DateTime FitEpoch = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        private static long Semicircles(double degrees)
        {
            // Degrees scaled so that 180 degrees is 2^31. For example, 90 degrees gives 2^30 =
            // 1,073,741,824.
            return (long)Math.Round(degrees * Math.Pow(2, 31) / 180.0);
        }

        [Fact]
        public void FitRecordsAndLapsGiveTrackPointsAndSplitTimes()
        {
            uint start = (uint)(new DateTime(2024, 5, 17, 10, 0, 0, DateTimeKind.Utc) - FitEpoch).TotalSeconds;
            var fit = new FitWriter();
            // record: timestamp, lat, long, altitude (scale 5, offset 500), heart rate, cadence,
            // distance (scale 100), temperature
            fit.Definition(0, 20, false, (253, 4, 0x86), (0, 4, 0x85), (1, 4, 0x85), (2, 2, 0x84), (3, 1, 0x02), (4, 1, 0x02), (5, 4, 0x86), (13, 1, 0x01));
            // Altitude 12 m is stored as (12 + 500) * 5 = 2560. Distance 0 here, and 1234 in the
            // next record, are in hundredths of a metre.
            fit.Data(0x00, false, (start, 4), (Semicircles(51.5), 4), (Semicircles(-0.25), 4), ((12 + 500) * 5, 2), (140, 1), (85, 1), (0, 4), (21, 1));
            fit.Data(0x00, false, (start + 5, 4), (Semicircles(51.501), 4), (Semicircles(-0.249), 4), ((13 + 500) * 5, 2), (150, 1), (86, 1), (1234, 4), (20, 1));
            // No position fix (invalid sint32) and no heart rate (invalid uint8).
            fit.Data(0x00, false, (start + 9, 4), (0x7FFFFFFF, 4), (0x7FFFFFFF, 4), ((13 + 500) * 5, 2), (0xFF, 1), (86, 1), (2000, 4), (20, 1));
            // A record with only a position, its time given by a compressed-timestamp header
            // (local type 1, offset 12 from the last timestamp's low five bits).
            fit.Definition(1, 20, false, (0, 4, 0x85), (1, 4, 0x85));
            // Takes start + 9 with its low five bits replaced by 12. If that falls before start +
            // 9, it moves on 32 s, as the five-bit offset rolls over. For example, low bits of 20
            // would give 8 s earlier, so 24 s later after the roll.
            uint compressed = (start + 9) & ~0x1Fu | 12;
            if (compressed < start + 9) compressed += 0x20;
            // Bit 7 marks a compressed-timestamp header, bits 5-6 hold local type 1, and the low
            // five bits hold the offset 12.
            fit.Data((byte)(0x80 | (1 << 5) | 12), false, (Semicircles(51.502), 4), (Semicircles(-0.248), 4));
            // laps, big endian: timestamp, start time, total elapsed time (scale 1000)
            fit.Definition(2, 19, true, (253, 4, 0x86), (2, 4, 0x86), (7, 4, 0x86));
            // A split is the start time plus elapsed/1000, not the lap timestamp. Here that is
            // start + 5500/1000 = start + 5.5, then start + 5 + 4 = start + 9.
            fit.Data(0x02, true, (start + 5, 4), (start, 4), (5500, 4));
            fit.Data(0x02, true, (start + 9, 4), (start + 5, 4), (4000, 4));
            // an earlier lap end than the last kept one is dropped
            fit.Data(0x02, true, (start + 9, 4), (start, 4), (1000, 4));

            RouteData route = Read(".fit", fit.ToFile());

            // Four records, the fourth timed only by the compressed header.
            Assert.Equal(4, route.Trackpoints.Length);
            GenericTrackpoint first = route.Trackpoints[0];
            Assert.Equal(FitEpoch.AddSeconds(start), first.DateTime);
            Assert.Equal(51.5, first.LonLat.Y, 6);
            Assert.Equal(-0.25, first.LonLat.X, 6);
            // The raw value 2560 / 5 - 500 = 12 m.
            Assert.Equal(12.0, first.Altitude.Value, 3);
            Assert.Equal(140, first.HeartRate);
            Assert.Equal(85, first.Cadence);
            Assert.Equal(21, first.Temperature);
            Assert.Equal(12.34, route.Trackpoints[1].Distance.Value, 3);
            Assert.Null(route.Trackpoints[2].LonLat);
            Assert.Null(route.Trackpoints[2].HeartRate);
            // Still read although position and heart rate are invalid: 2000 / 100 = 20 m.
            Assert.Equal(20.0, route.Trackpoints[2].Distance.Value, 3);
            Assert.Equal(FitEpoch.AddSeconds(compressed), route.Trackpoints[3].DateTime);
            Assert.Equal(51.502, route.Trackpoints[3].LonLat.Y, 6);

            Assert.Equal(
                new[] { FitEpoch.AddSeconds(start + 5.5), FitEpoch.AddSeconds(start + 9) },
                route.SplitTimes);
        }

        [Fact]
        public void TcxTrackPointsAndLapSplitsAreRead()
        {
            // The splits are lap StartTime plus TotalTimeSeconds: 10:00:00 + 65.5 s = 10:01:05.5,
            // and 10:01:05.5 + 30 s = 10:01:35.5. Trackpoint times play no part in them.
            string tcx =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<TrainingCenterDatabase xmlns=\"http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2\">" +
                "<Activities><Activity Sport=\"Running\"><Id>2024-05-17T10:00:00Z</Id>" +
                "<Lap StartTime=\"2024-05-17T10:00:00Z\"><TotalTimeSeconds>65.5</TotalTimeSeconds><Track>" +
                "<Trackpoint><Time>2024-05-17T10:00:00Z</Time><Position><LatitudeDegrees>51.5</LatitudeDegrees>" +
                "<LongitudeDegrees>-0.25</LongitudeDegrees></Position><AltitudeMeters>12.5</AltitudeMeters>" +
                "<DistanceMeters>0</DistanceMeters><HeartRateBpm><Value>140</Value></HeartRateBpm><Cadence>85</Cadence></Trackpoint>" +
                "<Trackpoint><Time>2024-05-17T10:01:00Z</Time><DistanceMeters>250.5</DistanceMeters></Trackpoint>" +
                "</Track></Lap>" +
                "<Lap StartTime=\"2024-05-17T10:01:05.5Z\"><TotalTimeSeconds>30</TotalTimeSeconds><Track>" +
                "<Trackpoint><Time>2024-05-17T10:01:30Z</Time><Position><LatitudeDegrees>51.6</LatitudeDegrees>" +
                "<LongitudeDegrees>-0.2</LongitudeDegrees></Position></Trackpoint>" +
                "</Track></Lap></Activity></Activities></TrainingCenterDatabase>";

            RouteData route = Read(".tcx", Encoding.UTF8.GetBytes(tcx));

            Assert.Equal(3, route.Trackpoints.Length);
            GenericTrackpoint first = route.Trackpoints[0];
            Assert.Equal(new DateTime(2024, 5, 17, 10, 0, 0, DateTimeKind.Utc), first.DateTime);
            Assert.Equal(51.5, first.LonLat.Y, 9);
            Assert.Equal(-0.25, first.LonLat.X, 9);
            Assert.Equal(12.5, first.Altitude);
            Assert.Equal(140, first.HeartRate);
            Assert.Equal(85, first.Cadence);
            // Unlike a GPX point without a time, a TCX point without a Position is kept, with
            // LonLat null.
            Assert.Null(route.Trackpoints[1].LonLat);
            Assert.Equal(250.5, route.Trackpoints[1].Distance);
            Assert.Equal(
                new[] { new DateTime(2024, 5, 17, 10, 1, 5, 500, DateTimeKind.Utc), new DateTime(2024, 5, 17, 10, 1, 35, 500, DateTimeKind.Utc) },
                route.SplitTimes);
        }
    }
}
