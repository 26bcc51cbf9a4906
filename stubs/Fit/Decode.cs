// Stand-in for the FIT decoder (Dynastream.Fit), which is not served by any package registry.
// Written from what 010's FITReader calls and from the public FIT file format: a 12- or 14-byte
// file header, records that are definition or data messages (normal or compressed-timestamp
// headers, little or big endian fields, developer fields skipped), and a CRC-16 over the file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Dynastream.Fit
{
    public delegate void MesgEventHandler(object sender, MesgEventArgs e);
    public delegate void MesgDefinitionEventHandler(object sender, MesgDefinitionEventArgs e);

    /// <summary>
    /// Thrown when a stream is not a valid FIT file (bad header, CRC mismatch, unknown local
    /// message type or truncated data).
    /// </summary>
    public class FitException : Exception
    {
        public FitException(string message) : base(message) { }
    }

    public class MesgEventArgs : EventArgs
    {
        public Mesg mesg;

        public MesgEventArgs(Mesg mesg)
        {
            this.mesg = mesg;
        }
    }

    public class MesgDefinitionEventArgs : EventArgs
    {
        public MesgDefinition mesgDef;

        public MesgDefinitionEventArgs(MesgDefinition mesgDef)
        {
            this.mesgDef = mesgDef;
        }
    }

    /// <summary>
    /// One field of a definition message: number, size in bytes and base type.
    /// </summary>
    public class FieldDefinition
    {
        public FieldDefinition(byte num, byte size, byte baseType)
        {
            Num = num;
            Size = size;
            BaseType = baseType;
        }

        public byte Num { get; private set; }
        public byte Size { get; private set; }
        public byte BaseType { get; private set; }
    }

    /// <summary>
    /// The layout that a definition message gives to later data messages of its local type.
    /// </summary>
    public class MesgDefinition
    {
        public MesgDefinition(byte localMesgNum, ushort globalMesgNum, bool bigEndian, List<FieldDefinition> fields, int developerDataSize)
        {
            LocalMesgNum = localMesgNum;
            GlobalMesgNum = globalMesgNum;
            IsBigEndian = bigEndian;
            Fields = fields;
            DeveloperDataSize = developerDataSize;
        }

        public byte LocalMesgNum { get; private set; }
        public ushort GlobalMesgNum { get; private set; }
        public bool IsBigEndian { get; private set; }
        public List<FieldDefinition> Fields { get; private set; }
        /// <summary>Total bytes of developer fields, skipped when reading data messages.</summary>
        public int DeveloperDataSize { get; private set; }
    }

    /// <summary>
    /// Reads a FIT stream and raises MesgDefinitionEvent for each definition message and
    /// MesgEvent for each data message, in file order.
    /// </summary>
    public class Decode
    {
        private const int TimestampFieldNum = 253;

        public event MesgEventHandler MesgEvent;
        public event MesgDefinitionEventHandler MesgDefinitionEvent;

        /// <summary>
        /// Reads every FIT file in the stream (FIT files may be chained). Throws FitException
        /// when the data is not a valid FIT file.
        /// </summary>
        public bool Read(Stream stream)
        {
            byte[] all;
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                all = memory.ToArray();
            }

            int position = 0;
            do
            {
                position = ReadFile(all, position);
            }
            while (position + 12 <= all.Length);
            return true;
        }

        /// <summary>
        /// Reads one file starting at offset and returns the offset just after its CRC.
        /// </summary>
        private int ReadFile(byte[] data, int offset)
        {
            if (data.Length - offset < 12)
            {
                throw new FitException("FIT header is too short.");
            }
            int headerSize = data[offset];
            if (headerSize < 12 || offset + headerSize > data.Length)
            {
                throw new FitException("FIT header size is invalid: " + headerSize.ToString());
            }
            if (data[offset + 8] != '.' || data[offset + 9] != 'F' || data[offset + 10] != 'I' || data[offset + 11] != 'T')
            {
                throw new FitException("Not a FIT file (no .FIT signature).");
            }
            uint dataSize = (uint)(data[offset + 4] | (data[offset + 5] << 8) | (data[offset + 6] << 16) | (data[offset + 7] << 24));
            if (headerSize >= 14)
            {
                ushort headerCrc = (ushort)(data[offset + 12] | (data[offset + 13] << 8));
                // A header CRC of zero means it was not computed.
                if (headerCrc != 0 && headerCrc != Crc.Compute(data, offset, 12))
                {
                    throw new FitException("FIT header CRC mismatch.");
                }
            }
            long end = (long)offset + headerSize + dataSize;
            if (end + 2 > data.Length)
            {
                throw new FitException("FIT file is truncated.");
            }
            ushort fileCrc = (ushort)(data[end] | (data[end + 1] << 8));
            if (fileCrc != Crc.Compute(data, offset, (int)(end - offset)))
            {
                throw new FitException("FIT file CRC mismatch.");
            }

            ReadRecords(data, offset + headerSize, (int)end);
            return (int)end + 2;
        }

        private void ReadRecords(byte[] data, int position, int end)
        {
            MesgDefinition[] definitions = new MesgDefinition[16];
            uint lastTimestamp = 0;

            while (position < end)
            {
                byte header = data[position++];
                if ((header & 0x80) != 0)
                {
                    // Compressed timestamp header: local type in bits 5-6, time offset in bits 0-4.
                    int localNum = (header >> 5) & 0x03;
                    uint timeOffset = (uint)(header & 0x1F);
                    uint timestamp = (lastTimestamp & ~0x1Fu) + timeOffset;
                    if (timeOffset < (lastTimestamp & 0x1Fu))
                    {
                        timestamp += 0x20;
                    }
                    lastTimestamp = timestamp;
                    Mesg mesg = ReadDataMesg(data, ref position, end, definitions[localNum], localNum);
                    if (!mesg.HasField(TimestampFieldNum))
                    {
                        mesg.SetFieldValue(TimestampFieldNum, timestamp);
                    }
                    RaiseMesg(mesg);
                }
                else if ((header & 0x40) != 0)
                {
                    MesgDefinition definition = ReadDefinition(data, ref position, end, (byte)(header & 0x0F), (header & 0x20) != 0);
                    definitions[definition.LocalMesgNum] = definition;
                    if (MesgDefinitionEvent != null)
                    {
                        MesgDefinitionEvent(this, new MesgDefinitionEventArgs(definition));
                    }
                }
                else
                {
                    int localNum = header & 0x0F;
                    Mesg mesg = ReadDataMesg(data, ref position, end, definitions[localNum], localNum);
                    object timestamp = mesg.GetFieldValue(TimestampFieldNum);
                    if (timestamp != null)
                    {
                        lastTimestamp = Convert.ToUInt32(timestamp);
                    }
                    RaiseMesg(mesg);
                }
            }
        }

        private void RaiseMesg(Mesg mesg)
        {
            if (MesgEvent != null)
            {
                MesgEvent(this, new MesgEventArgs(mesg));
            }
        }

        private static void Need(int position, int count, int end)
        {
            if (position + count > end)
            {
                throw new FitException("FIT record runs past the end of the data.");
            }
        }

        private static MesgDefinition ReadDefinition(byte[] data, ref int position, int end, byte localNum, bool hasDeveloperFields)
        {
            Need(position, 5, end);
            position++; // reserved
            bool bigEndian = data[position++] == 1;
            ushort globalNum = bigEndian
                ? (ushort)((data[position] << 8) | data[position + 1])
                : (ushort)(data[position] | (data[position + 1] << 8));
            position += 2;
            int fieldCount = data[position++];
            Need(position, fieldCount * 3, end);
            List<FieldDefinition> fields = new List<FieldDefinition>();
            for (int i = 0; i < fieldCount; i++)
            {
                fields.Add(new FieldDefinition(data[position], data[position + 1], data[position + 2]));
                position += 3;
            }
            int developerDataSize = 0;
            if (hasDeveloperFields)
            {
                Need(position, 1, end);
                int developerCount = data[position++];
                Need(position, developerCount * 3, end);
                for (int i = 0; i < developerCount; i++)
                {
                    developerDataSize += data[position + 1];
                    position += 3;
                }
            }
            return new MesgDefinition(localNum, globalNum, bigEndian, fields, developerDataSize);
        }

        private static Mesg ReadDataMesg(byte[] data, ref int position, int end, MesgDefinition definition, int localNum)
        {
            if (definition == null)
            {
                throw new FitException("Data message for local message type " + localNum.ToString() + " has no definition.");
            }
            Mesg mesg = new Mesg(definition.GlobalMesgNum);
            foreach (FieldDefinition field in definition.Fields)
            {
                Need(position, field.Size, end);
                object value = BaseTypes.Read(data, position, field.Size, field.BaseType, definition.IsBigEndian);
                if (value != null)
                {
                    mesg.SetFieldValue(field.Num, value);
                }
                position += field.Size;
            }
            Need(position, definition.DeveloperDataSize, end);
            position += definition.DeveloperDataSize;
            return mesg;
        }
    }

    /// <summary>
    /// The FIT file CRC: CRC-16 with the reflected polynomial 0xA001 and a start value of 0.
    /// </summary>
    public static class Crc
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }
    }

    /// <summary>
    /// Decodes field values by base type. The invalid value of each type (e.g. 0xFF for uint8,
    /// 0x7FFFFFFF for sint32) gives null. Arrays and strings keep their raw bytes.
    /// </summary>
    internal static class BaseTypes
    {
        public static object Read(byte[] data, int position, int size, byte baseType, bool bigEndian)
        {
            int typeNum = baseType & 0x1F;
            int typeSize = TypeSize(typeNum);
            if (typeSize == 0 || size != typeSize)
            {
                byte[] raw = new byte[size];
                Array.Copy(data, position, raw, 0, size);
                return raw;
            }
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int index = bigEndian ? position + i : position + size - 1 - i;
                value = (value << 8) | data[index];
            }
            switch (typeNum)
            {
                case 0x00: // enum
                case 0x02: // uint8
                case 0x0D: // byte
                    return value == 0xFF ? null : (object)(byte)value;
                case 0x0A: // uint8z
                    return value == 0 ? null : (object)(byte)value;
                case 0x01: // sint8
                    return value == 0x7F ? null : (object)(sbyte)(byte)value;
                case 0x03: // sint16
                    return value == 0x7FFF ? null : (object)(short)(ushort)value;
                case 0x04: // uint16
                    return value == 0xFFFF ? null : (object)(ushort)value;
                case 0x0B: // uint16z
                    return value == 0 ? null : (object)(ushort)value;
                case 0x05: // sint32
                    return value == 0x7FFFFFFF ? null : (object)(int)(uint)value;
                case 0x06: // uint32
                    return value == 0xFFFFFFFF ? null : (object)(uint)value;
                case 0x0C: // uint32z
                    return value == 0 ? null : (object)(uint)value;
                case 0x08: // float32
                    return value == 0xFFFFFFFF ? null : (object)BitConverter.ToSingle(BitConverter.GetBytes((uint)value), 0);
                case 0x09: // float64
                    return value == 0xFFFFFFFFFFFFFFFF ? null : (object)BitConverter.Int64BitsToDouble((long)value);
                case 0x0E: // sint64
                    return value == 0x7FFFFFFFFFFFFFFF ? null : (object)(long)value;
                case 0x0F: // uint64
                    return value == 0xFFFFFFFFFFFFFFFF ? null : (object)value;
                case 0x10: // uint64z
                    return value == 0 ? null : (object)value;
            }
            return null;
        }

        private static int TypeSize(int typeNum)
        {
            switch (typeNum)
            {
                case 0x00:
                case 0x01:
                case 0x02:
                case 0x0A:
                case 0x0D:
                    return 1;
                case 0x03:
                case 0x04:
                case 0x0B:
                    return 2;
                case 0x05:
                case 0x06:
                case 0x08:
                case 0x0C:
                    return 4;
                case 0x09:
                case 0x0E:
                case 0x0F:
                case 0x10:
                    return 8;
                default:
                    return 0; // string (0x07) and unknown types
            }
        }
    }
}
