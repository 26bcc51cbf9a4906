/*
 * Recognises and decodes telemetry SMS texts from Osprey devices, and sends request texts back to
 * a station. A body is one lowercase letter naming the packet type, followed by hex digits.
 * ProcessOspreyMessage splits the hex into length-prefixed sub-messages, turns each into a
 * TelemetryPacket through ProcessSubMessage, and hands the batch to
 * TelemetryReceipt.ProcessPackets. Data payloads pass through the nested OspreySiReader, while
 * status payloads yield battery text. RerequestPacket and GetStatus build outgoing texts and send
 * them through the given SMS service.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiReader;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public class OspreyDecoder
    {
        private Application application;
        private OspreySiReader siReader;

        /// <summary>
        /// Accepts a trimmed body longer than one character whose first character is a lowercase
        /// ASCII letter and whose every later character is a hex digit. For example, "d0001"
        /// passes, but "D0001" and "dxyz" don't.
        /// </summary>
        public static bool IsOspreyMessage(GaldaVio.Base.SMSMessage sms)
        {
            string message = sms.MessageBody.Trim();
            bool isOsprey = false;
            if (message.Length > 1 && "abcdefghijklmnopqrstuvwxyz".Contains(message.Substring(0, 1)))
            {
                try
                {
                    for (int i = 1; i < message.Length; i++)
                    {
                        // Used only as a digit check: Convert.ToInt16 throws FormatException on a
                        // non-hex character, which ends the loop and leaves isOsprey false.
                        Convert.ToInt16(message.Substring(i, 1), 16);
                    }
                    isOsprey = true;
                }
                catch (FormatException)
                {
                    //Ok, its not Osprey
                }
            }
            return isOsprey;
        }

        private static OspreyPacketType ConvertTypeFromMessageStart(string messageType)
        {
            switch(messageType)
            {
                case "d":
                    return OspreyPacketType.Data;

                case "s":
                    return OspreyPacketType.Stats;

                case "c":
                    return OspreyPacketType.Temperature;

                case "e":
                    return OspreyPacketType.Error;

                case "v":
                    return OspreyPacketType.Battery;

                default:
                    // Any lowercase letter passes IsOspreyMessage, so ProcessOspreyMessage throws
                    // here for letters other than these five.
                    throw new ApplicationException("Unknown packet type: " + messageType);
            }
        }

        public OspreyDecoder(Application application)
        {
            this.application = application;
            siReader = new OspreySiReader(application);
        }

        public ProcessingResultWithCount ProcessOspreyMessage(TelemetryDevice device, SMSMessage sms)
        {
            string message = sms.MessageBody.Trim();
            OspreyPacketType type = ConvertTypeFromMessageStart(message.Substring(0, 1));
            message = message.Substring(1);
            List<TelemetryPacket> subMessages = new List<TelemetryPacket>();

            // Each sub-message has four hex digits of packet number, two of byte length, then two
            // per byte. For example, "0001" "03" "AABBCC" has length 3 and spans 3*2+6 = 12
            // characters. A body whose lengths don't add up to its size makes Substring throw.
            while (message.Length > 0)
            {
                int dataLength = Convert.ToInt32(message.Substring(4, 2), 16);
                subMessages.Add(ProcessSubMessage(sms.Sent, type, message.Substring(0, dataLength * 2 + 6)));
                message = message.Substring(dataLength * 2 + 6);
            }

            ProcessingResultWithCount count = TelemetryReceipt.ProcessPackets(application, device, subMessages.ToArray());
            foreach (TelemetryPacket subMessage in subMessages)
            {
                // This check runs after ProcessPackets has taken the whole batch. A status packet
                // with a number above zero that isn't already recorded for the device is flagged
                // as missing data; every other status packet still adds a note through AddError.
                if (subMessage.IsStatus)
                {
                    if (subMessage.PacketNumber > 0 && !TelemetryReceipt.AlreadyReceivedPacket(device, subMessage.PacketNumber))
                    {
                        count.AddError("Status message indicates missing packet(s)! Should have received " + subMessage.PacketNumber + " from " + device.SerialNumber);
                    }
                    else
                    {
                        count.AddError("Status message shows most recent packet received.");
                    }
                }
            }
            return count;
        }

        private TelemetryPacket ProcessSubMessage(DateTime sent, OspreyPacketType type, string subMessage)
        {
            int packetNumber = Convert.ToInt32(subMessage.Substring(0, 4), 16);

            PunchData punch = null;
            string error = null;
            string additionalInfo = null;

            if (type == OspreyPacketType.Data)
            {
                int dataLength = Convert.ToInt32(subMessage.Substring(4, 2), 16);
                byte[] data = new byte[dataLength];

                for (int i = 0; i < dataLength; i++)
                {
                    // Each byte comes from two hex digits starting at character 6; for example,
                    // byte 1 comes from characters 8–9.
                    data[i] = Convert.ToByte(subMessage.Substring(6 + i * 2, 2), 16);
                }

                TelemetrySiReader.PunchDataAndError punchAndError = siReader.ProcessData(data);
                punch = punchAndError.Punch;
                error = punchAndError.Error;
            }
            else
            {
                // A non-data sub-message needs at least 20 characters: characters 16–17 (payload
                // byte 5) hold the charging status and 18–19 (byte 6) the battery percentage. For
                // example, "02" then "50" gives "80% Charging".
                OspreyChargingStatus charging=(OspreyChargingStatus)int.Parse(subMessage.Substring(16, 2), System.Globalization.NumberStyles.HexNumber);
                additionalInfo = Convert.ToInt32(subMessage.Substring(18, 2), 16) + "% " + charging.ToString();

                // Stats packets carry only the battery text; the other status types also set an
                // error naming the type.
                if (type != OspreyPacketType.Stats)
                {
                    error = "Status: " + type.ToString() + " received from Osprey!";
                }
            }

            // The first argument is true for every non-data packet.
            return new TelemetryPacket(type!=OspreyPacketType.Data, packetNumber, sent, subMessage, error, punch, additionalInfo);
        }

        public void RerequestPacket(SMSServiceBase smsService, string stationSmsNumber, int[] packets)
        {
            List<RerequestRange> ranges = new List<RerequestRange>();
            RerequestRange currentRange = null;
            // Merges runs of consecutive numbers, which works only when the packets are listed in
            // ascending order; for example, [3,4,5,9] gives the ranges 3–5 and 9.
            foreach(int packet in packets)
            {
                if (currentRange != null && (currentRange.From == packet - 1 || (currentRange.To.HasValue && currentRange.To.Value == packet - 1)))
                {
                    currentRange.To = packet;
                }
                else
                {
                    currentRange = new RerequestRange();
                    currentRange.From = packet;
                    ranges.Add(currentRange);
                }
            }

            string sendMessage = "r";
            foreach(RerequestRange range in ranges)
            {
                // Convert.ToString(..., 16) gives lowercase hex without padding. Prefixing zeros
                // and keeping the last four characters pads it to four digits, so [3,4,5,9]
                // produces "r0003THRU00050009".
                string from = "0000" + Convert.ToString(range.From, 16);
                from = from.Substring(from.Length - 4);
                sendMessage += from;
                if (range.To.HasValue)
                {
                    string to = "0000" + Convert.ToString(range.To.Value, 16);
                    to = to.Substring(to.Length - 4);
                    sendMessage += "THRU" + to;
                }
            }

            ((MediaMessageSenderBase)smsService).SendMessage(new SMSMessage(stationSmsNumber, sendMessage));
        }

        public void GetStatus(SMSServiceBase smsService, string stationSmsNumber)
        {
            ((MediaMessageSenderBase)smsService).SendMessage(new SMSMessage(stationSmsNumber, "gs"));
        }

        public class OspreySiReader : TelemetrySiReader
        {
            public OspreySiReader(Application application)
                : base(application)
            {
            }

            public TelemetrySiReader.PunchDataAndError ProcessData(byte[] data)
            {
                List<byte> appendedData = new List<byte>();
                // Wraps the payload in the ASCII STX (0x02) and ETX (0x03) bytes before passing it
                // to ProcessDataInternal.
                appendedData.Add(0x02);
                appendedData.AddRange(data);
                appendedData.Add(0x03);
                return this.ProcessDataInternal(appendedData.ToArray());
            }
         
            protected override bool DLEAlreadyStripped { get { return true; } }
        }

        private class RerequestRange
        {
            public int From;
            public int? To;
        }

        private enum OspreyPacketType
        {
            Data,
            Stats,
            Temperature,
            Error,
            Battery
        }

        private enum OspreyChargingStatus
        {
            Fault2 = 0,
            Fault = 1,
            Charging = 2,
            NotCharging = 3,

            Powered = 4,
            FaultPowered = 5,
            ChargingPowered = 6,
            NotChargingPowered = 7

        }
    }
}
