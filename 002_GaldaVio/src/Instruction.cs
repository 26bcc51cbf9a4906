/*
 * Builds and checks instruction frames in two forms chosen by the command byte: commands from 0x80
 * up, except 0xC4, use the new form with a length byte and a two-byte CRC, and all others use the
 * old form, where data bytes below 0x20 are escaped. The one- and two-argument constructors
 * compute length and CRC; the four-argument constructor stores the values as given, and CrcOk then
 * checks them. GetCompleteInstruction assembles the bytes to send.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace GaldaVio
{
    public sealed class Instruction
    {
        /// <summary>
        /// Puts 0x10 in front of each byte below 0x20; e.g. {0x05, 0x41} becomes {0x10, 0x05,
        /// 0x41}, and the result is a new array.
        /// </summary>
        private static IEnumerable<byte> _applyDle(IEnumerable<byte> data)
        {
            var newData = new List<byte>();

            foreach (var item in data)
            {
                if (item < 0x20)
                    newData.Add(0x10);
                newData.Add(item);
            }

            return newData.ToArray();
        }

        private static byte[] _getCrcAsByteArray(byte[] data)
        {
            return GaldaVio.Common.Helper.CRC_GetAsByteArray(GaldaVio.Common.Helper.Crc(data));
        }

        /// <summary>
        /// E.g. 0x80 and 0xC3 count as new, while 0xC4 and 0x7F count as old.
        /// </summary>
        private bool _isNewInstruction()
        {
            return CommandByte >= 0x80 && CommandByte != 0xC4;
        }

        /// <summary>
        /// For old commands only CommandByte and Data are set, so LenByte stays 0 and Crc stays
        /// null.
        /// </summary>
        private void _new(byte commandByte, byte[] data)
        {
            CommandByte = commandByte;
            Data = data;
            
            if (!_isNewInstruction())
                return;

            // Convert.ToByte throws OverflowException for more than 255 data bytes; with null
            // Data, LenByte stays 0 and the CRC covers only two bytes.
            if (Data != null)
                LenByte = Convert.ToByte(Data.Length);

            // The CRC covers command, length and data, in that order, matching the order CrcOk
            // rebuilds.
            var crcBuffer = new List<byte> { CommandByte, LenByte };

            if (Data != null)
                crcBuffer.AddRange(Data);

            Crc = _getCrcAsByteArray(crcBuffer.ToArray());
        }

        public Instruction(byte commandByte)
        {
            _new(commandByte, null);
        }

        public Instruction(byte commandByte, byte[] data)
        {
            _new(commandByte, data);
        }

        /// <summary>
        /// Takes length and CRC as given without computing or checking them; data longer than 255
        /// bytes and a CRC longer than 2 bytes are cut to their leading bytes.
        /// </summary>
        public Instruction(byte commandByte, byte lenByte, byte[] data, byte[] crc)
        {
            CommandByte = commandByte;
            LenByte = lenByte;

            if (data != null && data.Length > 255)
            {
                var dataExResev = new byte[255];
                Array.ConstrainedCopy(data, 0, dataExResev, 0, dataExResev.Length);
                data = dataExResev;
            }

            Data = data;

            if (crc != null && crc.Length > 2)
            {
                var crcExResev = new byte[2];
                Array.ConstrainedCopy(crc, 0, crcExResev, 0, crcExResev.Length);
                crc = crcExResev;
            }

            Crc = crc;
        }

        public byte[] GetCompleteInstruction(bool safeInitialisation = false)
        {
            var instruction = new List<byte>();

            switch (CommandByte)
            {
                // 0x06 is a single byte, with a leading 0xFF only when safeInitialisation is set;
                // 0x15 ignores safeInitialisation.
                case 0x06:
                    return safeInitialisation ? new byte[] { 0xFF, CommandByte } : new byte[] { CommandByte };
                case 0x15:
                    return new byte[] { CommandByte };
                default:
                    // Other commands get an optional 0xFF, then 0x02, the command, the length only
                    // for new commands, the data raw for new and escaped for old, the CRC for new,
                    // and 0x03; e.g. new command 0x83 with data {0x01} gives 02 83 01 01, the two
                    // CRC bytes, 03.
                    if (safeInitialisation)
                        instruction.Add(0xFF);

                    instruction.Add(0x02);
                    instruction.Add(CommandByte);

                    if (_isNewInstruction())
                        instruction.Add(LenByte);

                    if (Data != null)
                        instruction.AddRange(_isNewInstruction() ? Data : _applyDle(Data));

                    if (_isNewInstruction() && Crc != null)
                        instruction.AddRange(Crc);

                    instruction.Add(0x03);

                    return instruction.ToArray();
            }          
        }

        [Description("Command byte of the instruction")]
        public byte CommandByte { get; private set; }

        [Description("Length byte of the instruction (where available)")]
        public byte LenByte { get; private set; }

        /// <summary>
        /// No constructor here sets CodeNumber, so it stays 0 unless assigned.
        /// </summary>
        [Description("Code number of the station sent out the instruction (where available)")]
        public uint CodeNumber { get; set; }

        [Description("Indicates whether the instruction is from an old or new station")]
        public bool NewInstruction { get { return _isNewInstruction(); } }

        [Description("A byte array containing the data of the instruction (where available)")]
        public byte[] Data { get; private set; }

        [Description("A byte array containing the checksum of the instruction (where available)")]
        public byte[] Crc { get; private set; }

        [Description("Returns whether the checksum of the instruction is correct or not (where available). For old instructions this function will always return false.")]
        public bool CrcOk
        {
            // Recomputes the CRC over command, length and data and compares it with Crc read high
            // byte first, Crc[0] * 256 + Crc[1]; an instruction with no data reports false even
            // when a CRC is present.
            get
            {
                if (!_isNewInstruction())
                    return false;

                if (Crc == null || Crc.Length != 2)
                    return false;

                if (Data == null || Data.Length == 0)
                    return false;

                var buffer = new byte[Data.Length + 2];
                buffer[0] = CommandByte;
                buffer[1] = LenByte;
                Array.ConstrainedCopy(Data, 0, buffer, 2, Data.Length);

                ushort crcCheck = Common.Helper.Crc(buffer);

                return crcCheck == (256 * Crc[Crc.GetUpperBound(0) - 1] + Crc[Crc.GetUpperBound(0)]);
            }
        }
    }
}
