/*
 * Holds a golf course setup for a device and packs it into a 2176-byte image of seventeen 128-byte
 * blocks. The first block reuses bytes 128 to 255 of the device's CurrentSystemData, patched with
 * course size, counts, tee colours, number and name. Ten blocks hold per-course holes, indexes and
 * Rs values, five are 0xff filler, and the last holds par and time bytes. GalneraCourseFileLoader
 * fills these properties, and each GalneraCourse's list position decides which block it lands in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GaldaVio.Communication
{
    [System.Serializable]
    public class GalneraConfiguration
    {
        public byte PhysicalHole { get; set; }
        public byte MaxScore { get; set; }
        public byte Flags { get; set; }
        public bool DemoMode { get; set; }
        public bool ModemEnabled { get; set; }
        public bool ActiveLong { get; set; }
        public bool ExtendedStart { get; set; }
        public ushort ActiveTime { get; set; }
        public ushort ActiveTimeL { get; set; }
        public byte GsmDelay { get; set; }
        public string ProviderApn { get; set; }
        public string ProviderApnUserName { get; set; }
        public string ProviderApnPassword { get; set; }
        public string SimPin { get; set; }
        public uint SimId { get; set; }
        public string CourseNumber { get; set; }
        public string CourseName { get; set; }
        public byte CourseSize { get; set; }
        public byte[] CoursePar { get; set; }
        public byte[] CourseTime { get; set; }
        public byte NumberOfTees { get; set; }
        public byte NumberOfCourses { get; set; }
        /// <summary>
        /// Starts as eight bytes because the serializer copies indexes 0 to 7 into header offsets
        /// 21 to 28.
        /// </summary>
        public byte[] TeeColours { get; set; } = new byte[8];

        /// <summary>
        /// Serialization writes at most the first ten entries and reads Holes, Indexes and Rs of
        /// each, so all three must be set.
        /// </summary>
        public List<GalneraCourse> Courses;

        public static byte[] SerializeToByteArray(GaldavioDevice device, GalneraConfiguration instance)
        {
            var data = new List<byte>();

            // With fewer than 256 bytes of system data the header starts as 0xff; otherwise bytes
            // not patched below keep the device's current values.
            data.AddRange(
                device.CurrentSystemData.Length < 256
                    ? GaldaVio.Common.Helper.CreateInitializedByteArray(128, 0xff)
                    : device.CurrentSystemData.Skip(128).Take(128));

            data[0x00 + 2] = instance.CourseSize;
            data[0x00 + 16] = instance.NumberOfCourses;
            data[0x00 + 20] = instance.NumberOfTees;
            for (var j = 0; j < 8; j++)
                data[0x00 + 21 + j] = instance.TeeColours[j];
            // Example: "123;" trims to "123", stays within six characters and becomes "123;",
            // giving four bytes then three 0xee fillers at 0x60 to 0x66.
            var courseNumber = instance.CourseNumber.TrimEnd(';');

            if (courseNumber.Length > 6)
                courseNumber = courseNumber.Substring(0, 6);
            
            courseNumber += ";";
            var courseNumberBytes = Encoding.Default.GetBytes(courseNumber);
            for (var i = 0; i < 7; i++)
                data[0x60 + i] = i < courseNumberBytes.Length ? courseNumberBytes[i] : (byte) 0xee;

            var courseName = instance.CourseName.TrimEnd(';');
            if (courseName.Length > 15)
                courseName = courseName.Substring(0, 15);
            
            courseName += ";";
            // Name bytes land at 103 to 118, right after the seven course-number bytes, with the
            // same ';' ending and 0xee padding.
            var courseNameBytes = Encoding.Default.GetBytes(courseName);
            for (var j = 0; j < 16; j++)
                data[0x00 + 103 + j] = j < courseNameBytes.Length ? courseNameBytes[j] : (byte) 0xee;
            // Course blocks start at byte 128; each uses 32 bytes of holes, 32 of indexes and 64
            // of Rs, so index advances by exactly 128 per course.
            var index = 128;
            for (var i = 0; i < 10; i++)
            {
                data.AddRange(GaldaVio.Common.Helper.CreateInitializedByteArray(128, 0xee));
                // Courses.Count does not change in the loop, so once a slot is skipped every later
                // one is too, and index never lags behind a block that still needs filling.
                if (instance.Courses.Count <= i)
                    continue;
                
                for (var j = 0; j < 18; j++)
                    data[index + j] = j < instance.Courses[i].Holes.Length ? instance.Courses[i].Holes[j] : (byte) 0xee;
                
                index += 32;
                for (var j = 0; j < 18; j++)
                    data[index + j] = j < instance.Courses[i].Indexes.Length ? instance.Courses[i].Indexes[j] : (byte) 0xee;
                
                index += 32;
                for (var j = 0; j < 24; j++)
                    if (j < instance.Courses[i].Rs.Length)
                    {
                        // Each Rs value is stored low byte first: 0x1234 becomes 0x34, 0x12.
                        data[index + 2 * j] = (byte)(instance.Courses[i].Rs[j] & 0xff);
                        data[index + 2 * j + 1] = (byte)((instance.Courses[i].Rs[j] & 0xff00) >> 8);
                    }
                    else
                    {
                        data[index + 2 * j] = 0x00;
                        data[index + 2 * j + 1] = 0x00;
                    }
                
                index += 64;
            }

            for (var i = 0; i < 5; i++)
                data.AddRange(GaldaVio.Common.Helper.CreateInitializedByteArray(128, 0xff));
            
            // After the header, ten course blocks and five filler blocks, index is 2048.
            index = data.Count;
            data.AddRange(GaldaVio.Common.Helper.CreateInitializedByteArray(128, 0xee));
            
            for (var i = 0; i < 27; i++)
                data[index + i] = i < instance.CoursePar.Length ? instance.CoursePar[i] : (byte) 0x00;
            
            // Time bytes start at 2080; par and time each keep 27 bytes, zero-padded, and the
            // block's remaining bytes stay 0xee.
            index += 32;
            for (var i = 0; i < 27; i++)
                data[index + i] = i < instance.CourseTime.Length ? instance.CourseTime[i] : (byte) 0x00;
            
            return data.ToArray();
        }
    }



    [System.Serializable]
    public class GalneraCourse
    {
        public int Id;
        public byte[] Holes;
        public byte[] Indexes;
        public ushort[] Rs;
    }
}
