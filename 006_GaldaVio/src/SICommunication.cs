using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using GaldaVio.Common;
using GaldaVio.UpdateCheck;

namespace GaldaVio;

/// <summary>Represents an instruction sent to or received from a station</summary>
public sealed class Instruction
{
    #region INSTRUCTION
        #region PRIVATEMETHODS
        /// <summary>Applies the dle-protocol</summary>
        /// <remarks>A dle-qualifier (0x10) is inserted before every control character (below 0x20) within the data array</remarks>
        /// <param name="data">The data to send to the control station</param>
        /// <returns>The sequence of data with the inserted dle-qualifiers</returns>
        private static IEnumerable<byte> _applyDle(IEnumerable<byte> data)
        {
            var ret = new List<byte>();
            foreach (var value in data)
            {
                // Every byte below 0x20 gets a DLE before it, and that includes DLE itself. For
                // example 0x02 becomes 0x10 0x02, so a data byte can't be taken for STX or ETX.
                if (value < 32 /* space */) // control characters (also DLE, SOH, STX and ETX)
                {
                    ret.Add((byte)DataCharacter.DLE);
                }
                ret.Add(value);
            }
            return ret.ToArray();
        }

        /// <summary>Returns the checksum as a 2-byte-array (big-endian)</summary>
        private static byte[] _getCrcAsByteArray(byte[] data)
        {
            return Helper.CRC_GetAsByteArray(Helper.Crc(data));
        }

        private bool _isNewInstruction()
        {
            // Commands from 0x80 upward use the framed format with length and CRC. 0xC4 is kept on
            // the old format even though it is above 0x80.
            return (CommandByte >= 0x80) & (CommandByte != 0xC4);
        }

        private void _new(byte commandByte, byte[] data)
        {
            CommandByte = commandByte;
            Data = data;
            // Old-format commands get no length byte or CRC. For them only the command and data
            // are stored.
            if (!_isNewInstruction()) return;
            if (Data != null)
                LenByte = Convert.ToByte(Data.Length);
            // The CRC covers the command, the length and the data, in that order. The same layout
            // is rebuilt in CrcOk.
            var crcData = new List<byte>(new [] { CommandByte, LenByte });
            if (Data != null)
                crcData.AddRange(Data);
            Crc = _getCrcAsByteArray(crcData.ToArray());
        }
        #endregion
        #region PUBLICMETHODS
        /// <summary>Creates a new instance for given commandByte</summary>
        /// <param name="commandByte">The command byte of the command</param>
        public Instruction(byte commandByte)
        {
            _new(commandByte, null);
        }

        /// <summary>Creates a new instance</summary>
        /// <param name="commandByte">The command byte of the command</param>
        /// <param name="data">The parameter passed to the command</param>
        public Instruction(byte commandByte, byte[] data)
        {
            _new(commandByte, data);
        }

        public Instruction(byte commandByte, byte lenByte, byte[] data, byte[] crc)
        {
            CommandByte = commandByte;
            LenByte = lenByte;
            // Data longer than 255 bytes is cut to the first 255, because a single length byte
            // can't describe more. LenByte is stored as given and is not recomputed.
            if ((data != null) && (data.Length > 0xff)) // throw away too much data
            {
                var temp = new byte[0xff];
                Array.ConstrainedCopy(data, 0, temp, 0, temp.Length);
                data = temp;
            }
            Data = data;
            // Only the first two CRC bytes are kept.
            if ((crc != null) && (crc.Length > 2)) // throw away too much data
            {
                var temp = new byte[2];
                Array.ConstrainedCopy(crc, 0, temp, 0, temp.Length);
                crc = temp;
            }
            Crc = crc;
        }

        /// <summary>Returns the complete instruction that is ready for sending and includes DLE.</summary>
        /// <param name="safeInitialisation">Forces the send of a wake up character</param>
        public byte[] GetCompleteInstruction(bool safeInitialisation = false)
        {
            var rt = new List<byte>();
            switch (CommandByte)
            {
                // The codes 0x06 and 0x15 are sent as a single bare byte, with no STX or ETX
                // framing. Only 0x06 can be preceded by a wake-up byte.
                case 0x06:
                    return safeInitialisation ? new[] {(byte)DataCharacter.IC3_WakeUp, CommandByte} : new[] {CommandByte};
                case 0x15:
                    return new[] {CommandByte};
            }
            if (safeInitialisation)
            {
                // The wake-up byte goes before STX and is not part of the framed instruction.
                rt.Add((byte)DataCharacter.IC3_WakeUp);
            }
            rt.Add((byte)DataCharacter.STX);
            rt.Add(CommandByte);
            if (_isNewInstruction())
                rt.Add(LenByte);
            if (Data != null)
                rt.AddRange(_isNewInstruction() ? Data : _applyDle(Data));
            if (_isNewInstruction() && (Crc != null))
                rt.AddRange(Crc);
            rt.Add((byte)DataCharacter.ETX);
            return rt.ToArray();
        }
        #endregion
        #region PROPERTIES
        /// <summary>Provides the command byte of the instruction</summary>
        /// <returns>A byte containing the command byte of the instruction</returns>
        [Description("Command byte of the instruction")]
        public byte CommandByte { get; private set; }

        /// <summary>Provides the length byte of the instruction (where available)</summary>
        /// <returns>a byte containing the number of data bytes of the instruction</returns>
        [Description("Length byte of the instruction (where available)")]
        public byte LenByte { get; private set; }

        /// <summary>Provides the code number of the station sent out the instruction (where available)</summary>
        [Description("Code number of the station sent out the instruction (where available)")]
        public uint CodeNumber { get; set; }

        /// <summary>Indicates whether the instruction is from an old or new station</summary>
        [Description("Indicates whether the instruction is from an old or new station")]
        public bool NewInstruction => _isNewInstruction();

        /// <summary>Provides the data as byte array</summary>
        /// <returns>The data of the instruction as byte-array</returns>
        [Description("A byte array containing the data of the instruction (where available)")]
        public byte[] Data { get; private set; }

        /// <summary>Provides the checksum as byte array</summary>
        /// <returns></returns>
        [Description("A byte array containing the checksum of the instruction (where available)")]
        public byte[] Crc { get; private set; }

        /// <summary>Returns if the CRC-Checksum is alright</summary>
        [Description(
            "Returns whether the checksum of the instruction is correct or not (where available). For old instructions this function will always return false.")]
        public bool CrcOk
        {
            get
            {
                if (!_isNewInstruction()) return false;

                if (Crc == null || Crc.Length != 2) return false;

                // An instruction without data always reports a bad checksum, even if its CRC would
                // match.
                if (Data == null || Data.Length <= 0) return false;

                var crcData = new byte[Data.Length + 2];
                crcData[0] = CommandByte;
                crcData[1] = LenByte;
                Array.ConstrainedCopy(Data, 0, crcData, 2, Data.Length);
                // The last two CRC bytes are read big-endian: high byte first, then low byte.
                return Helper.Crc(crcData) == (256 * Crc[Crc.GetUpperBound(0) - 1]) + Crc[Crc.GetUpperBound(0)];
            }
        }
        #endregion
    #endregion
}

/// <summary>Provides a mechanism to pass an instruction with event arguments</summary>
public sealed class InstructionEventArgs : EventArgs
{
    /// <summary>
    ///     The instruction
    /// </summary>
    public Instruction Instruction { get; private set; }

    /// <summary>Retrieves information about where an instruction was created.</summary>
    public object Source { get; private set; }

    /// <summary>Creates a new instance of the argument-class</summary>
    /// <param name="instruction">The instruction for the event</param>
    public InstructionEventArgs(Instruction instruction)
    {
        Instruction = instruction;
    }

    /// <summary>Creates a new instance of the argument-class</summary>
    /// <param name="instruction">The instruction for the event</param>
    /// <param name="source">Information regarding the source of the event.</param>
    public InstructionEventArgs(Instruction instruction, object source) : this(instruction)
    {
        Source = source;
    }
}

/// <summary>Provides data after an GaldavioDataEvent</summary>
[Serializable]
[DefaultProperty("Cards")]
public sealed class GaldavioDataEventArgs : EventArgs
{
    #region GENERAL PROPERTIES
    /// <summary>
    /// Returns all punches from the card
    /// </summary>
    public CardPunchData[] PunchData { get; private set; }

    /// <summary>
    /// Returns all cards from the readout process
    /// </summary>
    public GaldavioCard[] Cards { get; private set; }

    /// <summary>
    /// Returns whether the readout has cards (and thus is a card readout)
    /// </summary>
    public bool HasCards
    {
        get
        {
            return (Cards != null) && (Cards.Length > 0);
        }
    }

    /// <summary>
    /// Returns whether the readout has punches (and thus is a backup or airplus readout)
    /// </summary>
    public bool HasPunchData
    {
        get
        {
            return (PunchData != null) && (PunchData.Length > 0);
        }
    }

    /// <summary>
    /// Provides the datetime the data was read out off the station.
    /// </summary>
    public DateTime ReadoutDateTime { get; private set; }

    /// <summary>
    /// Used to uniquely identify a readout to associate multiple punches from the same card.
    /// </summary>
    public string EventId { get; private set; }
    #endregion

    #region CONSTRUCTORS
    /// <summary>Create an instance of GaldavioDataEventArgs</summary>
    public GaldavioDataEventArgs(GaldavioCard card, DateTime readoutDateTime, string eventId = "")
    {
        PunchData = null;
        // A null card still gives a one-element array, so HasCards is true.
        Cards = new []{card};
        ReadoutDateTime = readoutDateTime;
        EventId = eventId;
    }

    /// <summary>Create an instance of GaldavioDataEventArgs</summary>
    public GaldavioDataEventArgs(GaldavioCard[] cards, string eventId = "")
    {
        // This overload leaves ReadoutDateTime at default(DateTime).
        PunchData = null;
        Cards = cards;
        EventId = eventId;
    }

    /// <summary>Create an instance of GaldavioDataEventArgs</summary>
    public GaldavioDataEventArgs(CardPunchData[] punchData, DateTime readoutDateTime, string eventId = "")
    {
        PunchData = punchData;
        Cards = null;
        ReadoutDateTime = readoutDateTime;
        EventId = eventId;
    }
    /// <summary>Create an instance of GaldavioDataEventArgs</summary>
    public GaldavioDataEventArgs(CardPunchData[] punchData, GaldavioCard card, DateTime readoutDateTime, string eventId = "")
    {
        PunchData = punchData;
        Cards = new []{card};
        ReadoutDateTime = readoutDateTime;
        EventId = eventId;
    }

    #endregion
}
