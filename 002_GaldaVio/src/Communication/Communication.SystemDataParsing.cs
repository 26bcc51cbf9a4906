/*
 * Merges a chunk of raw system-data bytes received for one station module into a per-module
 * buffer, then decodes the device properties stored in that buffer. The shared `_systemData` field
 * keeps one growing byte list per module index, so partial reads at different offsets build up one
 * image, which is handed to the device as a fresh array on every call. Header fields (firmware,
 * production date, serial, product) are decoded when the `from`/`to` window covers their bytes.
 * For the listed types with firmware value 700 or more, the rest goes to
 * `_parseBsFw700SystemData`. Otherwise nested offset tests decode each 16-byte block from the one
 * holding `from` onward, while the buffer is long enough. Later blocks are read according to the
 * product family and firmware value already on the device, so they rely on a header decoded in
 * this call or an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Text;
using System.Threading;
using GaldaVio.Common;
using Timer = System.Timers.Timer;

namespace GaldaVio.Communication
{
    /// <summary>
    /// GaldaVio Link Class.
    /// enables reading and writing of a GaldaVio- Station.
    /// </summary>
    public partial class Communication
    {
        /// <summary>
        /// Copies `data` into the module buffer starting at offset `from`, and stores the whole
        /// buffer on `currDevice.CurrentSystemData`. It then updates the decoded fields that the
        /// write window can affect. `from` is the first written offset. `to` is only used for the
        /// header tests, as the last offset the caller says the window reaches. `currDevice` is
        /// passed by ref and has its properties set in place.
        /// </summary>
        private void _parseSystemData(int moduleIndex, ref GaldavioDevice currDevice, byte[] data, byte from, int to)
        {
            // The buffer table is created on first use with three slots, one list per module
            // index; later calls reuse the stored lists.
            if (_systemData == null)
            {
                _systemData = new List<byte>[3];
            }

            // A module index past the three slots is ignored without touching the device, so
            // nothing is copied or decoded for it.
            if (moduleIndex >= _systemData.Length)
            {
                return;
            }

            // A new module buffer starts as 128 zero bytes. Any field below offset 128 that no
            // write has covered yet therefore decodes from zeros rather than failing on a short
            // buffer.
            if (_systemData[moduleIndex] == null)
            {
                _systemData[moduleIndex] = new List<byte>(Helper.CreateInitializedByteArray(128, 0x00));
            }

            // Grows the list with zeros so that the last written byte fits. Example: a buffer of
            // 128 bytes and a 16-byte chunk at `from` 120 need 136 bytes, so 8 zeros are appended
            // before the copy.
            if (_systemData[moduleIndex].Count < from + data.Length)
            {
                _systemData[moduleIndex].AddRange(Helper.CreateInitializedByteArray(from + data.Length - _systemData[moduleIndex].Count, 0x00));
            }

            // Overwrites the bytes at `from` onward. Bytes outside the window keep what earlier
            // calls stored, which lets separate reads of different ranges combine into one image.
            for (int i = 0; i < data.Length; i++)
            {
                _systemData[moduleIndex][i + from] = data[i];
            }

            // Every decode step below reads from this snapshot of the full buffer, not from
            // `data`. A field can therefore be decoded from bytes written by an earlier call.
            byte[] array = _systemData[moduleIndex].ToArray();
            currDevice.CurrentSystemData = array;
            // Without the first 16 bytes the header fields cannot be read, so nothing is decoded.
            if (array.Length < 16)
            {
                return;
            }

            byte[] bytes = new byte[16];
            int year;
            int month;
            int day;
            DateTime date;
            // The firmware version is three characters at offsets 5 to 7, decoded as Latin-1. It
            // is only read when the write window spans all three bytes.
            if (from <= 5 & to >= 7) //FW Version
            {
                currDevice.FirmwareVersion = System.Text.Encoding.GetEncoding("iso8859-1").GetString(new byte[] { array[5], array[6], array[7] });
                // The numeric value is used later to choose decoding paths. Example: text "656"
                // gives 656, while any text that is not a whole number, such as "6.5", gives 0.
                currDevice.FirmwareVersionValue = int.TryParse(currDevice.FirmwareVersion, out var temp) ? temp : 0;
            }

            // The production date is three single bytes at offsets 8 to 10, in the order year,
            // month, day, with a two-digit year.
            if (from <= 8 & to >= 10) //productionDate
            {                
                year = array[8];
                month = array[9];
                day = array[10];

                date = new DateTime(2000, 01, 01);
                // Two-digit year mapping: values from 0 up to the current year minus 2000 become
                // 20xx. Values above that up to 99 become 19xx, so 99 becomes 1999. A byte above
                // 99 is left as it is.
                if (year >= 0 && year <= DateTime.Now.Year - 2000)
                {
                    year += 2000;
                }
                else if (year >= DateTime.Now.Year - 2000 + 1 && year <= 99)
                {
                    year += 1900;
                }
                // `TryParse` writes its out value even on failure, setting `DateTime.MinValue`. So
                // an impossible date such as month 0 or day 32 stores `MinValue`, not the
                // 2000-01-01 preset.
                DateTime.TryParse(string.Format("{0:0000}-{1:00}-{2:00}", year, month, day), out date);
                currDevice.ProductionDate = date;
            }

            // This block runs whenever `from` is at most 10 and `to` is at least 3. It reads
            // `currDevice.Product` as it stood before this call, because the product block below
            // is decoded afterwards.
            if (from <= 10 && to >= 3) //ISO Number
            {
                uint iso = 0;
                // SimSrr units use a 24-bit number from bytes 1 to 3. All other products use 32
                // bits from bytes 0 to 3. Both are most-significant byte first on a little-endian
                // host.
                if (currDevice.Product.ProductType == ProductType.SimSrr)
                {
                    // Example: bytes 1 to 3 = 01 E2 40 give 0x01E240 = 123456. An all-0xFF field
                    // (0x00FFFFFF) means unset and becomes serial "0".
                    iso = BitConverter.ToUInt32(new byte[] { array[3], array[2], array[1], 0x00 }, 0);
                    if (iso == 0x00FFFFFF)
                    {
                        iso = 0;
                    }

                    currDevice.SerialNumber = iso.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // Example: bytes 0 to 3 = 00 01 E2 40 give 123456. An all-0xFF field
                    // (0xFFFFFFFF) means unset and becomes serial "0". The text uses invariant
                    // culture, so it is plain digits.
                    iso = BitConverter.ToUInt32(new byte[] { array[3], array[2], array[1], array[0] }, 0);
                    if (iso == 0xFFFFFFFF)
                    {
                        iso = 0;
                    }

                    currDevice.SerialNumber = iso.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // The product block needs the window to cover bytes 4 to 13. These hold the inputs to
            // `_getProduct` and the backup-memory size byte.
            if (from <= 4 && to >= 13) //ProductID
            {
                // `_getProduct` takes bytes 12, 11 and 4 in that order and also reports the
                // attached SRR module. Every later switch in this method then branches on this
                // product.
                currDevice.Product = _getProduct(array[12], array[11], array[4], out var attachedSrrModule);
                currDevice.AttachedSrrModule = attachedSrrModule;
                // Only these families carry a backup-memory size in byte 13; there, 0xFF means
                // none and becomes 0. Every other family gets 0xFF as a marker value instead.
                switch (currDevice.Product.ProductFamily)
                {
                    case ProductFamily.Bs8SiMaster:
                    case ProductFamily.Bsx8Ostarter:
                    case ProductFamily.Bsx7:
                    case ProductFamily.Bsx8:
                    case ProductFamily.Bs11LoopAntenna:
                    case ProductFamily.Bs11Large:
                    case ProductFamily.Bs11Small:
                    case ProductFamily.Bsf9:
                    case ProductFamily.Bsm9:
                        currDevice.BackupMemorySize = array[13] == 0xFF ? 0x00 : array[13];
                        break;
                    default:
                        currDevice.BackupMemorySize = 0xFF;
                        break;
                }

                // Only the SimSrr and Bsm8 product types are marked as having no battery; every
                // other type is marked as having one.
                if (currDevice.Product.ProductType == ProductType.SimSrr || currDevice.Product.ProductType == ProductType.Bsm8)
                {
                    currDevice.HasBattery = false;
                }
                else
                {
                    currDevice.HasBattery = true;
                }
            }

            // With no known product type, none of the blocks after the header can be interpreted,
            // so decoding stops here. The header fields and `CurrentSystemData` are already set.
            if (currDevice.Product.ProductType == ProductType.NotSet)
            {
                return;
            }

            // These product types with a firmware value of 700 or more use a different layout. For
            // them, everything past the header is handed to `_parseBsFw700SystemData`, and the
            // nested decoding below is skipped.
            if ((currDevice.Product.ProductType == ProductType.Bs8SiMaster ||
                currDevice.Product.ProductType == ProductType.Bsf8Ostarter ||
                currDevice.Product.ProductType == ProductType.Bsf7 ||
                currDevice.Product.ProductType == ProductType.Bsf8 ||
                currDevice.Product.ProductType == ProductType.Bsf9 ||
                currDevice.Product.ProductType == ProductType.Bs11LoopAntenna ||
                currDevice.Product.ProductType == ProductType.Bsm7 ||
                currDevice.Product.ProductType == ProductType.Bsm8 ||
                currDevice.Product.ProductType == ProductType.Bsm9 ||
                currDevice.Product.ProductType == ProductType.Bs7S ||
                currDevice.Product.ProductType == ProductType.Bs11Large ||
                currDevice.Product.ProductType == ProductType.Bs7P ||
                currDevice.Product.ProductType == ProductType.Bs11Small) &&
                currDevice.FirmwareVersionValue >= 700)
            {
                // Passes the same module index and `from`, so the other parser can work on the
                // same accumulated buffer in `_systemData`.
                _parseBsFw700SystemData(moduleIndex, ref currDevice, from);
            }
            else
            {
                // Each nesting level stands for one 16-byte block, from 240 down to 16. A block's
                // code runs only when `from` is below that block's end. Example: `from` = 100
                // skips the blocks ending at or before 96 and starts with the 96–111 block's code.
                // After each block, a length check returns once the buffer ends before the next
                // block.
                if (from < 240)
                {
                    if (from < 224)
                    {
                        if (from < 208)
                        {
                            if (from < 192)
                            {
                                if (from < 176)
                                {
                                    if (from < 160)
                                    {
                                        if (from < 144)
                                        {
                                            if (from < 128)
                                            {
                                                if (from < 112)
                                                {
                                                    if (from < 96)
                                                    {
                                                        if (from < 80)
                                                        {
                                                            if (from < 64)
                                                            {
                                                                if (from < 48)
                                                                {
                                                                    if (from < 32)
                                                                    {
                                                                        // Block 16–31 holds the battery date and capacity.
                                                                        // It is reached only when the write began before
                                                                        // offset 32.
                                                                        if (from < 16)
                                                                        {
                                                                            // A write that starts in the first block resets the
                                                                            // battery readings: voltage and capacity to 0, and
                                                                            // consumed capacity to -1. If later blocks are
                                                                            // present in the buffer, they overwrite these values
                                                                            // further down.
                                                                            currDevice.BatteryVoltage = -0;
                                                                            currDevice.BatteryCapacityConsumed = -1;
                                                                            currDevice.BatteryCapacity = 0;
                                                                        }

                                                                        // Stops once the buffer does not reach offset 32, so
                                                                        // bytes 21 to 27 are never read past its end.
                                                                        if (array.Length < 32)
                                                                        {
                                                                            return;
                                                                        }

                                                                        // Only these families store a battery date and
                                                                        // capacity here. Other families keep the values set
                                                                        // before.
                                                                        switch (currDevice.Product.ProductFamily)
                                                                        {
                                                                            case ProductFamily.Bsx8:
                                                                            case ProductFamily.Bs8SiMaster:
                                                                            case ProductFamily.Bsx8Ostarter:
                                                                            case ProductFamily.Bsx7:
                                                                            case ProductFamily.Bsf9:
                                                                            case ProductFamily.Bsm9:
                                                                            case ProductFamily.Bs11LoopAntenna:
                                                                            case ProductFamily.Bs11Small:
                                                                            case ProductFamily.Bs11Large:
                                                                                // The battery date uses the same three-byte,
                                                                                // two-digit-year format as the production date, at
                                                                                // offsets 21 to 23.
                                                                                year = array[21];
                                                                                month = array[22];
                                                                                day = array[23];

                                                                                date = new DateTime(2000, 01, 01);
                                                                                if (year >= 0 && year <= DateTime.Now.Year - 2000)
                                                                                {
                                                                                    year += 2000;
                                                                                }
                                                                                else if (year >= DateTime.Now.Year - 2000 + 1 && year <= 99)
                                                                                {
                                                                                    year += 1900;
                                                                                }
                                                                                DateTime.TryParse(string.Format("{0:0000}-{1:00}-{2:00}", year, month, day), out date);
                                                                                currDevice.BatteryDate = date;

                                                                                // zuerst dachte man Batteriekapaziaet wird in 0,1 Amperesekunden angeben (Faktor 360). Aber man benutzt das gleiche (3600) wie bei ConsumedBatteryCapacity
                                                                                byte[] capacityBytes = new byte[4] { array[27], array[26], array[25], array[24] };
                                                                                // Bytes 24 to 27, read most-significant first, are
                                                                                // divided by 3600. Example: a raw 3,600,000 gives
                                                                                // 1000.0, and a raw 0 gives 0.
                                                                                currDevice.BatteryCapacity = (BitConverter.ToUInt32(capacityBytes, 0)) / 3600.0;
                                                                                
                                                                                if (currDevice.BatteryCapacity >= 100000)
                                                                                {
                                                                                    // Diese Datensatz werden fälschlicher Weise auf BSx7 und BSx8 Stationen als Batteriekapazität interpretiert
                                                                                    currDevice.BatteryCapacity = 0;
                                                                                }
                                                                                break;
                                                                            default:
                                                                                break;
                                                                        }
                                                                    }

                                                                    // Block 32–47 is decoded only when the buffer
                                                                    // reaches offset 48.
                                                                    if (array.Length < 48)
                                                                    {
                                                                        return;
                                                                    }

                                                                    switch (currDevice.Product.ProductFamily)
                                                                    {
                                                                        case ProductFamily.Bsx8:
                                                                        case ProductFamily.Bs8SiMaster:
                                                                        case ProductFamily.Bsx7:
                                                                        case ProductFamily.Bsx8Ostarter:
                                                                        case ProductFamily.Bsf9:
                                                                        case ProductFamily.Bsm9:
                                                                            // On a little-endian host the pointer is built as
                                                                            // byte 28, then 29, then 33, then 34, from most to
                                                                            // least significant. Bytes 30 to 32 are not part of
                                                                            // it.
                                                                            byte[] pointerBytes = new byte[4] { array[34], array[33], array[29], array[28] };
                                                                            currDevice.BackupMemoryPointer = BitConverter.ToInt32(pointerBytes, 0);
                                                                            // Keeps the low 20 bits. Example: bytes 28, 29, 33
                                                                            // and 34 = AB 01 23 45 give 0xAB012345, which masks
                                                                            // to 0x12345 = 74565.
                                                                            currDevice.BackupMemoryPointer = currDevice.BackupMemoryPointer & 0xFFFFF;
                                                                            break;
                                                                        case ProductFamily.Bs11LoopAntenna:
                                                                        case ProductFamily.Bs11Small:
                                                                        case ProductFamily.Bs11Large:
                                                                        case ProductFamily.Bs12GsmUart:
                                                                        case ProductFamily.Bs12Gsm:
                                                                            break;
                                                                        default:
                                                                            break;
                                                                    }
                                                                }

                                                                // Block 48–63 holds backup status, counters and
                                                                // SimSrr radio settings. It needs the buffer to
                                                                // reach offset 64.
                                                                if (array.Length < 64)
                                                                {
                                                                    return;
                                                                }

                                                                switch (currDevice.Product.ProductFamily)
                                                                {
                                                                    case ProductFamily.Bsx8:
                                                                    case ProductFamily.Bs8SiMaster:
                                                                    case ProductFamily.Bsx8Ostarter:
                                                                    case ProductFamily.Bsx7:
                                                                    case ProductFamily.Bsf9:
                                                                    case ProductFamily.Bsm9:
                                                                        // The backup-full value is byte 61 without its top
                                                                        // bit; for example 0x85 gives 5. The counter is byte
                                                                        // 49 as it stands, and a byte 51 of 0xFF sets the
                                                                        // 192-record card flag.
                                                                        currDevice.BackupMemoryFull = array[61] & 0x7F;
                                                                        currDevice.EwdCounter = array[49];

                                                                        /*XCard nur mit 192 Records*/
                                                                        currDevice.Card6With192Records = (array[51] == 0xFF) ? true : false;
                                                                        break;
                                                                    case ProductFamily.Bs11LoopAntenna:
                                                                    case ProductFamily.Bs11Small:
                                                                    case ProductFamily.Bs11Large:
                                                                        // For the Bs11 families the backup pointer is set to
                                                                        // the fixed 256 here. This replaces anything decoded
                                                                        // earlier for these families.
                                                                        currDevice.BackupMemoryPointer = 256;
                                                                        break;
                                                                    case ProductFamily.Bs12GsmUart:
                                                                    case ProductFamily.Bs12Gsm:
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }

                                                                switch (currDevice.Product.ProductFamily)
                                                                {
                                                                    case ProductFamily.Bsx8:
                                                                    case ProductFamily.Bs8SiMaster:
                                                                    case ProductFamily.Bsx8Ostarter:
                                                                    case ProductFamily.Bsx7:
                                                                    case ProductFamily.Bsf9:
                                                                    case ProductFamily.Bsm9:
                                                                        // Consumed capacity is bytes 52 to 55,
                                                                        // most-significant first, divided by 3600. Example:
                                                                        // a raw 7200 gives 2.0. Only byte 52 is tested for
                                                                        // 0xFF, and that marks the value as unknown with -1.
                                                                        currDevice.BatteryCapacityConsumed = array[52] == 0xFF ? -1 : (BitConverter.ToUInt32(new byte[4] { array[55], array[54], array[53], array[52] }, 0)) / 3600.0;
                                                                        break;
                                                                    case ProductFamily.SimSrr:
                                                                        // The channel number in byte 52 is kept only if it
                                                                        // matches a defined `SimSrrFrequencyChannels` value.
                                                                        // Any other byte gives `NotSetOrInvalid`.
                                                                        currDevice.SimSrrChannel = Enum.IsDefined(typeof(SimSrrFrequencyChannels), (int)array[52]) ? (SimSrrFrequencyChannels)array[52] : SimSrrFrequencyChannels.NotSetOrInvalid;
                                                                        // Telegram mode defaults to 1. From firmware value
                                                                        // 450, byte 61 replaces it, but only when that byte
                                                                        // is 0 or 1.
                                                                        currDevice.SimSrrTelegramMode = 1;
                                                                        if (currDevice.FirmwareVersionValue >= 450)
                                                                        {
                                                                            if (array[61] <= 1)
                                                                            {
                                                                                currDevice.SimSrrTelegramMode = array[61];
                                                                            }
                                                                        }

                                                                        // Handshake mode defaults to 1. From firmware value
                                                                        // 402, byte 62 replaces it, but only when it is 0 or
                                                                        // 1.
                                                                        currDevice.SimSrrHandshakeMode = 1;
                                                                        if (currDevice.FirmwareVersionValue >= 402)
                                                                        {
                                                                            if (array[62] <= 1)
                                                                            {
                                                                                currDevice.SimSrrHandshakeMode = array[62];
                                                                            }
                                                                        }

                                                                        // The Mod D3 setting defaults to 0xFF as "unknown".
                                                                        // From firmware value 312, byte 63 replaces it, but
                                                                        // only when it is 0 or 1.
                                                                        currDevice.SimSrrUseModD3Protocol = 0xFF;
                                                                        if (currDevice.FirmwareVersionValue >= 312)
                                                                        {
                                                                            if (array[63] <= 1)
                                                                            {
                                                                                currDevice.SimSrrUseModD3Protocol = array[63];
                                                                            }
                                                                        }
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }
                                                            }

                                                            // Block 64–79 needs the buffer to reach offset 80;
                                                            // no family decodes anything from it here.
                                                            if (array.Length < 80)
                                                            {
                                                                return;
                                                            }

                                                            switch (currDevice.Product.ProductFamily)
                                                            {
                                                                case ProductFamily.Bsx8:
                                                                case ProductFamily.Bs8SiMaster:
                                                                case ProductFamily.Bsx8Ostarter:
                                                                case ProductFamily.Bsx7:
                                                                case ProductFamily.Bs11LoopAntenna:
                                                                case ProductFamily.Bs11Small:
                                                                case ProductFamily.Bs11Large:
                                                                case ProductFamily.Bsf9:
                                                                case ProductFamily.Bsm9:
                                                                case ProductFamily.Bs12GsmUart:
                                                                case ProductFamily.Bs12Gsm:
                                                                case ProductFamily.SimSrr:
                                                                    break;
                                                            }
                                                        }

                                                        // Block 80–95 holds the battery temperature and
                                                        // voltage, and needs the buffer to reach offset 96.
                                                        if (array.Length < 96)
                                                        {
                                                            return;
                                                        }

                                                        switch (currDevice.Product.ProductFamily)
                                                        {
                                                            case ProductFamily.Bsx8:
                                                            case ProductFamily.Bs8SiMaster:
                                                            case ProductFamily.Bsx8Ostarter:
                                                            case ProductFamily.Bsx7:
                                                            case ProductFamily.Bs11LoopAntenna:
                                                            case ProductFamily.Bs11Small:
                                                            case ProductFamily.Bs11Large:
                                                            case ProductFamily.Bsf9:
                                                            case ProductFamily.Bsm9:
                                                                // Temperature (bytes 82–83) and voltage (bytes
                                                                // 80–81) are unsigned and most-significant first.
                                                                // The signed temperature offset comes from bytes
                                                                // 66–67 of the accumulated buffer, so it is zero
                                                                // until some write has covered them.
                                                                byte[] temperatureBytes = new byte[2] { array[83], array[82] };
                                                                byte[] temperatureOffsetBytes = new byte[2] { array[67], array[66] };
                                                                byte[] voltageBytes = new byte[2] { array[81], array[80] };
                                                                ushort temperatureValue = BitConverter.ToUInt16(temperatureBytes, 0);
                                                                ushort voltageValue = BitConverter.ToUInt16(voltageBytes, 0);
                                                                // The offset is read as a signed 16-bit value, so
                                                                // for example bytes 66–67 = FF F6 give -10.
                                                                short temperatureOffset = BitConverter.ToInt16(temperatureOffsetBytes, 0);
                                                                // A raw voltage of 0xFFFF is turned into 0. It
                                                                // therefore falls below 2.5 and gets the `NotSet`
                                                                // status further down.
                                                                if (voltageValue == 65535)
                                                                {
                                                                    // Wird von einigen altet Stationen zurückgegeben bei Voll- und Unterspannung
                                                                    voltageValue = 0;
                                                                }

                                                                switch (currDevice.Product.ProductFamily)
                                                                {
                                                                    case ProductFamily.Bs11LoopAntenna:
                                                                    case ProductFamily.Bs11Large:
                                                                    case ProductFamily.Bs11Small:
                                                                        // Bs11 stations report tenths of a degree and
                                                                        // hundredths of a volt. Example: raw temperature 215
                                                                        // gives 21.5, and raw voltage 340 gives 3.40.
                                                                        currDevice.BatteryTemperature = temperatureValue / 10.0;
                                                                        currDevice.BatteryVoltage = voltageValue / 100.0;
                                                                        // Bs11 thresholds: below 2.5 is `NotSet`, up to 3.35
                                                                        // is `Critical`, up to 3.5 is `Medium`, and above
                                                                        // that is `Ok`. So 3.40 is `Medium`, and exactly
                                                                        // 3.35 is `Critical`.
                                                                        if (currDevice.BatteryVoltage < 2.5)
                                                                        {
                                                                            // Unterspannung, keine Batterie - Batterie kann beschädigt sein, wenn sie nicht innerhalb von 3 Tagen aufgeladen wird
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.NotSet;
                                                                        }
                                                                        else if (currDevice.BatteryVoltage <= 3.35)
                                                                        {
                                                                            // Batteriespannung niedrig - bitte Batterie aufladen or tauschen
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Critical;
                                                                        }
                                                                        else if (currDevice.BatteryVoltage <= 3.5)
                                                                        {
                                                                            // Batteriespannung mittel - erneutes Aufladen wird empfohlen
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Medium;
                                                                        }
                                                                        else
                                                                        {
                                                                            // Batteriespannung ok
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Ok;
                                                                        }
                                                                        break;
                                                                    default:
                                                                        // Other families take the raw count minus 25800,
                                                                        // plus the stored offset, divided by 92. Example:
                                                                        // raw 27640 with offset 0 gives 1840 / 92 = 20.0.
                                                                        currDevice.BatteryTemperature = (temperatureValue - 25800.0 + temperatureOffset) / 92.0;
                                                                        // A raw value above 13100 is divided by 131, and a
                                                                        // smaller one is used as it is. Both results are
                                                                        // treated as hundredths of a volt on the next line.
                                                                        currDevice.BatteryVoltage = voltageValue > 13100 ? voltageValue / 131.0 : voltageValue;
                                                                        // Rounds down to whole hundredths before dividing by
                                                                        // 100. Example: raw 41920 / 131 = 320.0, which gives
                                                                        // 3.20. Raw 350 stays 350 and gives 3.50.
                                                                        currDevice.BatteryVoltage = Math.Floor(currDevice.BatteryVoltage) / 100.0;
                                                                        // Thresholds for these families: below 2.5 is
                                                                        // `NotSet`, up to 3.0 is `Critical`, up to 3.2 is
                                                                        // `Medium`, and above that is `Ok`. So 3.20 is
                                                                        // `Medium`, and 3.50 is `Ok`.
                                                                        if (currDevice.BatteryVoltage < 2.5)
                                                                        {
                                                                            // Unterspannung, keine Batterie - Batterie wird in den nächsten Stationen beschädigt, wenn sie nicht innerhalb von 3 Tagen aufgeladen wird
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.NotSet;
                                                                        }
                                                                        else if (currDevice.BatteryVoltage <= 3.0)
                                                                        {
                                                                            // Batteriespannung niedrig - bitte Batterie aufladen or tauschen
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Critical;
                                                                        }
                                                                        else if (currDevice.BatteryVoltage <= 3.2)
                                                                        {
                                                                            // Batteriespannung mittel - erneutes Aufladen wird empfohlen
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Medium;
                                                                        }
                                                                        else
                                                                        {
                                                                            // Batteriespannung ok
                                                                            currDevice.BatteryVoltageStatus = BatteryHealthStatus.Ok;
                                                                        }
                                                                        break;
                                                                }

                                                                break;
                                                            case ProductFamily.SimSrr:
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }

                                                    // Block 96–111 holds the boot version and the
                                                    // allowed function modes. It needs the buffer to
                                                    // reach offset 112.
                                                    if (array.Length < 112)
                                                    {
                                                        return;
                                                    }

                                                    // Every family starts with all mode bits set. Only
                                                    // the families listed below replace that value with
                                                    // the bits stored in the buffer.
                                                    currDevice.AllowedFunctionModes = ulong.MaxValue;
                                                    switch (currDevice.Product.ProductFamily)
                                                    {
                                                        case ProductFamily.Bsx8:
                                                        case ProductFamily.Bs8SiMaster:
                                                        case ProductFamily.Bsx8Ostarter:
                                                        case ProductFamily.Bsx7:
                                                        case ProductFamily.Bs11LoopAntenna:
                                                        case ProductFamily.Bs11Small:
                                                        case ProductFamily.Bs11Large:
                                                        case ProductFamily.Bsf9:
                                                        case ProductFamily.Bsm9:
                                                            // The boot version is four Latin-1 characters at
                                                            // bytes 96–99, taken in stored order with no
                                                            // reordering.
                                                            byte[] bootVersionBytes = new byte[4] { array[96], array[97], array[98], array[99] };
                                                            currDevice.BootVersion = System.Text.Encoding.GetEncoding("iso8859-1").GetString(bootVersionBytes);

                                                            // The 64-bit mode mask is bytes 100–107,
                                                            // most-significant first. So byte 107 supplies the
                                                            // lowest eight bits, and byte 100 the highest eight.
                                                            byte[] functionModeBytes = new byte[8] { array[107], array[106], array[105], array[104], array[103], array[102], array[101], array[100] };
                                                            currDevice.AllowedFunctionModes = BitConverter.ToUInt64(functionModeBytes, 0);
                                                            break;
                                                        default:
                                                            break;
                                                    }
                                                }

                                                // The operating mode is cleared before the length
                                                // check. A buffer that ends before offset 128
                                                // therefore leaves the mode `Unknown`, not a stale
                                                // value.
                                                currDevice.OperatingMode = OperatingMode.Unknown;
                                                if (array.Length < 128)
                                                {
                                                    return;
                                                }

                                                switch (currDevice.Product.ProductFamily)
                                                {
                                                    case ProductFamily.Bsx8:
                                                    case ProductFamily.Bs8SiMaster:
                                                    case ProductFamily.Bsx8Ostarter:
                                                    case ProductFamily.Bsx7:
                                                    case ProductFamily.Bs11LoopAntenna:
                                                    case ProductFamily.Bs11Small:
                                                    case ProductFamily.Bs11Large:
                                                    case ProductFamily.Bsf9:
                                                    case ProductFamily.Bsm9:
                                                        // The code number is byte 114 plus high bits from
                                                        // byte 115. With board version 10 or more, bit 6
                                                        // adds 256. Below 10, bits 6 and 7 add up to 768.
                                                        // Example: byte 115 = 0xC0 and byte 114 = 0x10 give
                                                        // 272 on a newer board and 784 on an older one.
                                                        currDevice.CodeNumber = currDevice.Product.BoardVersion >= 10 ? ((array[115] & 0x40) << 2) + array[114] : ((array[115] & 0xC0) << 2) + array[114];
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                switch (currDevice.Product.ProductFamily)
                                                {
                                                    case ProductFamily.Bsx8:
                                                    case ProductFamily.Bs8SiMaster:
                                                    case ProductFamily.Bsx8Ostarter:
                                                    case ProductFamily.Bsx7:
                                                    case ProductFamily.Bs11LoopAntenna:
                                                    case ProductFamily.Bs11Small:
                                                    case ProductFamily.Bs11Large:
                                                    case ProductFamily.Bsf9:
                                                    case ProductFamily.Bsm9:
                                                        // On a little-endian host, bytes 127/126 give byte
                                                        // 126 as the high byte. The reversal for firmware
                                                        // value 700 and above makes byte 127 the high byte
                                                        // instead.
                                                        byte[] operatingTimeBytes = new byte[2] { array[127], array[126] };
                                                        if (currDevice.FirmwareVersionValue >= 700)
                                                        {
                                                            Array.Reverse(operatingTimeBytes);
                                                        }

                                                        int operatingTime = BitConverter.ToUInt16(operatingTimeBytes, 0);
                                                        // The value counts minutes and is clamped to between
                                                        // 2 and 5759. Example: 0 becomes 2 minutes, and 6000
                                                        // becomes 5759, which is 95 hours 59 minutes.
                                                        if (operatingTime < 2)
                                                        {
                                                            operatingTime = 2;
                                                        }

                                                        if (operatingTime > 5759)
                                                        {
                                                            operatingTime = 5759;
                                                        }

                                                        // This `TimeSpan` constructor takes hours, minutes
                                                        // and seconds, so the value is used as minutes;
                                                        // values of 60 or more roll over into hours.
                                                        currDevice.OperatingTime = new TimeSpan(0, operatingTime, 0);
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                switch (currDevice.Product.ProductFamily)
                                                {
                                                    case ProductFamily.Bsx8:
                                                    case ProductFamily.Bs8SiMaster:
                                                    case ProductFamily.Bsx8Ostarter:
                                                    case ProductFamily.Bsx7:
                                                    case ProductFamily.Bs11LoopAntenna:
                                                    case ProductFamily.Bs11Small:
                                                    case ProductFamily.Bs11Large:
                                                    case ProductFamily.Bsf9:
                                                    case ProductFamily.Bsm9:
                                                        // The mode number is the low five bits of byte 113.
                                                        // A number with no matching `OperatingMode` member
                                                        // is stored as mode 0.
                                                        int opMode = array[113] & 0x1F;
                                                        currDevice.OperatingMode = (OperatingMode)(Enum.IsDefined(typeof(OperatingMode), opMode) == true ? opMode : 0);
                                                        // In byte 115, bit 2 sets the acoustic signal and
                                                        // bit 0 sets the optical signal.
                                                        currDevice.SignalMaskFlags.AcousticSignal = (array[115] & 0x04) == 0x04;
                                                        currDevice.SignalMaskFlags.OpticalSignal = (array[115] & 0x01) == 0x01;

                                                        // SR radio flags default to disabled. They are read
                                                        // only when the raw mode number is above 16 and the
                                                        // board qualifies: version 10 or more, or versions 7
                                                        // to 9 with a firmware value of 588 or more.
                                                        currDevice.SrRadioFlags = AirPlusRadioMode.NotSetOrDisabled;
                                                        if (opMode > 16 && (currDevice.Product.BoardVersion >= 10 || (currDevice.Product.BoardVersion >= 7 && currDevice.Product.BoardVersion < 10 && currDevice.FirmwareVersionValue >= 588)))
                                                        {
                                                            // The top two bits of byte 113 choose the radio
                                                            // mode: 0x40, 0x80 and 0xC0 map to the three send
                                                            // modes. 0x00 keeps the disabled default.
                                                            switch (array[113] & 0xC0)
                                                            {
                                                                case 0x40:
                                                                    currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendLast;
                                                                    break;
                                                                case 0x80:
                                                                    currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendAll;
                                                                    break;
                                                                case 0xC0:
                                                                    currDevice.SrRadioFlags = AirPlusRadioMode.SrRadioSendAllNew;
                                                                    break;
                                                                default:
                                                                    break;
                                                            }
                                                        }
                                                        // Beacon timing is read from bit 5 (value 32) of
                                                        // byte 113, and only on board version 10 or more.
                                                        // Older boards get `NotSetOrDisabled`.
                                                        currDevice.BeaconModeFlags = currDevice.Product.BoardVersion >= 10 ? ((array[113] & 32) == 32 ? BeaconTimingMode.On : BeaconTimingMode.Off) : BeaconTimingMode.NotSetOrDisabled;
                                                        currDevice.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.NotSetOrDisabled;

                                                        // The special mode depends on the decoded operating
                                                        // mode and the code number computed above. In
                                                        // `DControl` the code number is used directly if it
                                                        // is a defined special mode. In `BcDControl` only
                                                        // code 0x7C is recognised.
                                                        switch (currDevice.OperatingMode)
                                                        {
                                                            case OperatingMode.DControl:
                                                                currDevice.OperatingModeAirPlusSpecialMode = Enum.IsDefined(typeof(AirPlusSpecialMode), currDevice.CodeNumber) ? (AirPlusSpecialMode)currDevice.CodeNumber : AirPlusSpecialMode.NotSetOrDisabled;
                                                                break;
                                                            case OperatingMode.BcDControl:
                                                                if (currDevice.CodeNumber == 0x7C) //SiacCode
                                                                {
                                                                    currDevice.OperatingModeAirPlusSpecialMode = AirPlusSpecialMode.SiacTest;
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }

                                                        // Byte 116 holds option bits. Bit 0 is inverted, so
                                                        // a set bit clears `LegacyProtocolMode`. Bits 1, 2,
                                                        // 3 and 5 set auto send, communication mode, sprint
                                                        // mode and stop-if-backup-full.
                                                        currDevice.LegacyProtocolMode = !((array[116] & 0x01) == 0x01);
                                                        currDevice.AutoSendMode = (array[116] & 0x02) == 0x02;
                                                        currDevice.CommunicationMode = (array[116] & 0x04) == 0x04;
                                                        currDevice.SprintMode = (array[116] & 0x08) == 0x08;
                                                        currDevice.StopIfBackupFull = (array[116] & 0x20) == 0x20;

                                                        // The last configuration change is stored as a date
                                                        // at bytes 117–119, using the same two-digit-year
                                                        // mapping as the other dates, plus a time in bytes
                                                        // 120–122.
                                                        year = array[117];
                                                        month = array[118];
                                                        day = array[119];
                                                        date = DateTime.MinValue;
                                                        if (year >= 0 && year <= DateTime.Now.Year - 2000)
                                                        {
                                                            year += 2000;
                                                        }
                                                        else if (year >= DateTime.Now.Year - 2000 + 1 && year <= 99)
                                                        {
                                                            year += 1900;
                                                        }

                                                        // Only a date that parses gets the time added. An
                                                        // unparseable date stores `DateTime.MinValue`
                                                        // instead.
                                                        if (DateTime.TryParse(string.Format("{0:0000}-{1:00}-{2:00}", year, month, day), out date))
                                                        {
                                                            // `isMorning` is the low bit of byte 120. When it is
                                                            // 1, twelve hours (43200 seconds) are added on top
                                                            // of the seconds value.
                                                            int isMorning = array[120] % 2;
                                                            int hoursIndex0 = array[121];
                                                            int hoursIndex1 = array[122];
                                                            // Bytes 121–122 form a seconds count, high byte
                                                            // first. Example: 0x0E 0x10 gives 3600, and with
                                                            // byte 120 odd that becomes 46800 seconds, or 13:00.
                                                            int hoursIndexValue = hoursIndex0 * 256 + hoursIndex1;
                                                            // A seconds count of 43200 or more is ignored, so
                                                            // the stored value is the date at midnight.
                                                            if (hoursIndexValue < 12 * 3600)
                                                            {
                                                                date = date.Add(new TimeSpan(0, 0, hoursIndexValue + 12 * 3600 * isMorning));
                                                            }

                                                            currDevice.LastConfigModification = date;
                                                        }
                                                        else
                                                        {
                                                            currDevice.LastConfigModification = DateTime.MinValue;
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            // From here on, the remaining levels decode nothing
                                            // before offset 176. Each return stops processing once
                                            // the buffer does not reach the end of the next block.
                                            if (array.Length < 144)
                                            {
                                                return;
                                            }
                                        }

                                        if (array.Length < 160)
                                        {
                                            return;
                                        }
                                    }

                                    if (array.Length < 176)
                                    {
                                        return;
                                    }
                                }

                                // Blocks from 176 upward are used only when a write has extended
                                // the buffer past its initial 128 bytes to at least the end of
                                // that block.
                                if (array.Length < 192)
                                {
                                    return;
                                }

                                bytes = new byte[16];
                                Array.ConstrainedCopy(array, 176, bytes, 0, 16);
                            }

                            if (array.Length < 208)
                            {
                                return;
                            }

                            bytes = new byte[16];
                            Array.ConstrainedCopy(array, 192, bytes, 0, 16);
                        }

                        if (array.Length < 224)
                        {
                            return;
                        }

                        bytes = new byte[16];
                        Array.ConstrainedCopy(array, 208, bytes, 0, 16);
                    }

                    if (array.Length < 240)
                    {
                        return;
                    }

                    bytes = new byte[16];
                    Array.ConstrainedCopy(array, 224, bytes, 0, 16);
                }

                // The final check requires the buffer to reach offset 256 before the 240–255 block
                // is taken.
                if (array.Length < 256)
                {
                    return;
                }

                bytes = new byte[16];
                Array.ConstrainedCopy(array, 240, bytes, 0, 16);
            }
        }
    }
}
