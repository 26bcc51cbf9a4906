/*
 * Rebuilds card records from the raw blocks of a station's backup memory, decodes single punch
 * records, and handles closing, baud rate changes, transport creation and instruction retries for
 * the connected device. _backupParseCardMemoryBlock spots a block 0 by identifier bytes or by Card
 * 5 plausibility checks, then numbers each following block using the shared fields
 * _backupCurrCard, _backupCurrChipType, _backupLastCardBlock and _backupNextCardBlock, which
 * _backupCompleteCard stores and resets. _parsePunchMemoryRecord picks its layout from the record
 * length and turns half-day seconds, date bits and 1/256-second fractions into a CardPunchData.
 * The timeout tick and _backupCompleteCard both take _thisLock, and the retry path resends the
 * current action until its retry limit, then clears the queue and reports failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using GaldaVio.Communication.UsbDevice;
using GaldaVio.Common;

namespace GaldaVio.Communication
{
  public partial class Communication
  {
    // Parse card backup memory methods (backup memory = internal reference)
    private static bool _backupValidateBlockId(IList<byte> data, BlockIdentifier id, byte address)
    {
      // Returns true only when the four bytes at address all match the identifier; a null block,
      // or one shorter than 6 bytes or than address + 4, never matches, so with address 4 at least
      // 8 bytes are needed.
      if (data == null || data.Count < 6 || data.Count < (address + 4)) return false;
      // Siac3 is compared with a fixed four-byte sequence instead of a repeated identifier byte.
      if (id == BlockIdentifier.Siac3)
      {
        return data[address] == 0x73 && data[address + 1] == 0x69 && data[address + 2] == 0x61 && data[address + 3] == 0x63;
      }

      // Every other identifier is its enum value cast to a byte and repeated four times.
      return data[address] == (byte)id && data[address + 1] == (byte)id && data[address + 2] == (byte)id && data[address + 3] == (byte)id;
    }

    /// <summary>
    /// Decides by elimination whether a block is the single block of a Card 5: blocks that identify
    /// as Siac1, Siac2 or Siac3, empty blocks, unknown series bytes, a failing checksum or an
    /// implausible punch count are rejected. It is reached only after the Card6 and CardX block-0
    /// tests failed.
    /// </summary>
    private static bool _backupIsCard5Block(IList<byte> data)
    {
      if (data == null || data.Count < 126) return false;

      var identifier = _getBlockIdentifierFromBlock(data);
      if (identifier == BlockIdentifier.Siac1 || identifier == BlockIdentifier.Siac2 || identifier == BlockIdentifier.Siac3) return false;

      // important: Check for empty card blocks
      if (data[124] == 0xEE && data[125] == 0xEE && data[126] == 0xEE && data[127] == 0xEE) return false;

      // Important: Check if card is SI card 5! Check BEFORE using XOR bytes, because the punch count accidentally is a valid XOR checksum sometimes!
      var cardNr = data[6];
      // Byte 6 must be 0 to 4 or one of the two Card 5 series constants; this runs before the
      // checksum because a punch count can pass the checksum by chance.
      if (!(cardNr <= 4 || cardNr == C_SERIES_R_CARD5 || cardNr == C_SERIES_U_CARD5)) return false;

      // now check XOR
      if ((((data[17] + data[18] + data[28]) & 0xFF) != data[29])) return false;

      // Check punch count:
      var punchCount = (data[4] << 8) + data[5];
      // The punch count is big-endian in bytes 4 and 5; zero or more than 65000 rejects the block,
      // while 0x01 0x02 gives 258 and passes.
      if (!(punchCount > 0 && punchCount <= 65000)) return false;

      return true;
    }

    /// <summary>
    /// Finishes the card being assembled and resets the shared parse state. With no card yet it
    /// only initializes; a card without Siid returns early without being stored or reset, so it
    /// stays current. Otherwise sub-second corrections are applied, the card is numbered, appended
    /// to _backupCards, and OnBackupMemoryPartReceived gets a snapshot array of all cards so far.
    /// </summary>
    private void _backupCompleteCard()
    {
      if (_backupCurrCard == null)
      {
        // This is called for complete initialization
        _backupCurrCard = new GaldavioCard();
        _backupCurrChipType = ChipType.NotSet;
        _backupLastCardBlock = -1;
        // 202 stands for no explicit next block; any value of 8 or more makes the block parser
        // fall back to _backupLastCardBlock + 1.
        _backupNextCardBlock = 202;
        _currentCardTss = null;
        _currentCardOwnerBytes = null;
        _currentCardOwnerData = null;

        return;
      }

      // A card without Siid never got a valid block 0, so it is neither stored nor replaced.
      if (string.IsNullOrEmpty(_backupCurrCard.Siid))
        return;

      if (this.CardsReadMode == CardsReadMode.ReadCards)
      {
        // Sub-second times are added only in ReadCards mode, when allowed, for software version
        // 4.0 or later and when the card has punches.
        if (AllowCardReadSubSeconds && _backupCurrCard.SoftwareVersion >= new Version(4, 0) && _backupCurrCard.ControlPunchList.Count > 0)
        {
          if (_currentCardTss != null)
          {
            for (var i = 0; i < _backupCurrCard.ControlPunchList.Count; i++)
            {
              // The Tss array may be shorter than the punch list; punches beyond it keep
              // whole-second times.
              if (i >= _currentCardTss.Length) break;

              // Missing punches, mode 238, modes below 17 and negative Tss values are left
              // unchanged.
              if (!_backupCurrCard.ControlPunchList[i].IsMissingOrEmpty && _currentCardTss[i].Mode != 238 && _currentCardTss[i].Mode >= 17 && _currentCardTss[i].Tss >= 0)
              {
                // Tss counts 1/256 seconds and is floored to milliseconds, e.g. Tss 128 gives 500
                // ms and Tss 1 gives 3 ms.
                var ms = (int)Math.Floor(_currentCardTss[i].Tss * 1000.0 / 256);
                _backupCurrCard.ControlPunchList[i].PunchDateTimeValidMs = true;
                _backupCurrCard.ControlPunchList[i].PunchDateTime = _backupCurrCard.ControlPunchList[i].PunchDateTime.AddMilliseconds(ms);
              }
            }
          }
        }
      }

      // Card ID
      _backupCurrCard.Id = _backupCards.Count + 1;
      _backupCurrCard.ReadoutDateTime = DateTime.Now;

      // The list is appended under _thisLock, the same lock the timeout tick holds while it
      // retries an instruction.
      lock (_thisLock)
      {
        _backupCards.Add(_backupCurrCard);
      }

      OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Card SIID #{0}, ChipType '{1}' completed", _backupCurrCard.Siid, _backupCurrChipType), LogLevel.Finest);

      // Prepare next memory block...
      _backupCurrCard = new GaldavioCard();
      // The reset repeats the initialization branch so Tss and owner data of this card cannot
      // carry over into the next one.
      _backupCurrChipType = ChipType.NotSet;
      _backupLastCardBlock = -1;
      _backupNextCardBlock = 202;
      _currentCardTss = null;
      _currentCardOwnerBytes = null;
      _currentCardOwnerData = null;

      // notify program
      OnBackupMemoryPartReceived(_backupCards.ToArray());
    }

    /// <summary>
    /// Feeds one block of backup memory into the card being rebuilt; blocks under 128 bytes are
    /// ignored. A block that looks like block 0 of a Card 6, a CardX-type card or a Card 5 first
    /// completes any open card and starts a new one; any other block is numbered from the current
    /// card type and the last and next block fields and handed to the matching parser. The card is
    /// stored at the end once it is marked complete.
    /// </summary>
    private void _backupParseCardMemoryBlock(byte[] blockData)
    {
      var correctedBlockNr = 0;
      if (blockData == null || blockData.Length < 128) return;

      // The Card6 and CardX block-0 tests, with the identifier at offset 4, are skipped while the
      // chip type is Series5.
      if ((_backupCurrChipType != ChipType.Series5) && _backupValidateBlockId(blockData, BlockIdentifier.Card6, 4))
      {
        // Old block was not complete...?
        _backupCompleteCard();

        _backupCurrChipType = ChipType.Series6;
        _backupLastCardBlock = correctedBlockNr = 0;
        // The Card 6 block-0 parser returns the number of the block it expects next.
        _backupNextCardBlock = _cardParseCard6Block0(blockData, ref _backupCurrCard);

        OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
        return;
      }
      else if ((_backupCurrChipType != ChipType.Series5) && _backupValidateBlockId(blockData, BlockIdentifier.CardX, 4))
      {
        // Old block was not complete...?
        _backupCompleteCard();

        // The Siid comes from bytes 24 to 27, and the card type derived from it selects the block
        // layout below.
        _backupCurrCard.Siid = Helper.GetSiidFromBytes(new[] { blockData[24], blockData[25], blockData[26], blockData[27] });
        _backupCurrCard.CardType = Helper.GetCardTypeFromSiid(_backupCurrCard.Siid);
        _backupLastCardBlock = correctedBlockNr = 0;

        // Card types not listed keep chip type NotSet and the reset next block 202.
        switch (_backupCurrCard.CardType)
        {
          case CardType.Card10:
          case CardType.Card11:
          case CardType.ActiveCard:
          case CardType.ComCardPro:
          case CardType.ComCardAir:
            // chipType = siac if block 0 had been read from EEPROM
            _backupCurrChipType = ChipType.Siac;

            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
            _cardParseSiacBlock0(blockData, ref _backupCurrCard);
            // The next block is 2 in auto-send mode with 192 records, otherwise 4.
            _backupNextCardBlock = Device.AutoSendMode && Device.Card6With192Records ? 2 : 4;
            break;

          case CardType.Card8:
          case CardType.Card9:
          case CardType.PCard:
          case CardType.ComCardUp:
            _backupCurrChipType = ChipType.SiHtag;
            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
            _backupNextCardBlock = _cardParseHtagsBlock0(blockData, ref _backupCurrCard);
            break;

          case CardType.TCard:
            _backupCurrChipType = ChipType.SiHtag;
            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
            _backupNextCardBlock = _cardParseTcardBlock0(blockData, ref _backupCurrCard);
            break;
        }
        return;
      }
      else if (_backupIsCard5Block(blockData))
      {
        // Any open card is completed before the Card 5 block overwrites the shared state.
        _backupCompleteCard();

        _backupCurrChipType = ChipType.Series5;
        _cardParseCard5Block0(blockData, ref _backupCurrCard);
        // Card 5 data fits in this one block, so the card is completed right after parsing instead
        // of waiting for further blocks.
        _backupLastCardBlock = correctedBlockNr = 0;

        OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);

        // Complete card = block 0 contains all required data!
        _backupCompleteCard();
      }
      else
      {
        // A continuation block with no card started means block 0 was never seen; a new card
        // instance is created so the type switch below can still run.
        if (_backupCurrCard == null)
        {
          OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: No block 0 identifier found at backup memory address {0:X4}, but the card instance is NULL. Something is wrong here, probably the backup memory is corrupted.", _backupCurrentAddress), LogLevel.Severe);
          _backupCurrCard = new GaldavioCard();
        }
        switch (_backupCurrCard.CardType)
        {
          case CardType.Card10:
          case CardType.Card11:
          case CardType.ActiveCard:
          case CardType.ComCardPro:
          case CardType.ComCardAir:
            // Blocks 1 and 3 are recognised by their own identifiers at offsets 44 and 112; other
            // blocks are numbered from the state, e.g. next block 4 gives 4, while next 202 with
            // last block 5 gives 6.
            if (_backupValidateBlockId(blockData, BlockIdentifier.Siac1, 44)) correctedBlockNr = 1;
            else if (_backupValidateBlockId(blockData, BlockIdentifier.Siac3, 112)) correctedBlockNr = 3;
            else correctedBlockNr = _backupNextCardBlock < 8 ? _backupNextCardBlock : _backupLastCardBlock + 1;

            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);

            switch (correctedBlockNr)
            {
              case 1:
                // In auto-send mode with 192 records blocks 1, 2 and 3 follow in order, whatever
                // the parser returned.
                _backupNextCardBlock = _cardParseSiacBlock1(blockData, ref _backupCurrCard);
                if (Device.AutoSendMode && Device.Card6With192Records) _backupNextCardBlock = 2;
                break;
              case 2:
                _backupNextCardBlock = _cardParseSiacBlock2(blockData, ref _backupCurrCard);
                if (Device.AutoSendMode && Device.Card6With192Records) _backupNextCardBlock = 3;
                break;
              case 3:
                _cardParseSiacBlock3(blockData, ref _backupCurrCard);
                // After block 3 and after blocks 4 to 7 the next block is unknown, so the
                // following one is numbered last + 1.
                _backupNextCardBlock = 202;
                break;
              case 4:
              case 5:
              case 6:
              case 7:
                _cardParseSiacBlock4To7(blockData, correctedBlockNr, ref _backupCurrCard);
                _backupNextCardBlock = 202;
                break;
            }

            // Block 7 is the last one; it marks the card complete and does not update
            // _backupLastCardBlock.
            if (correctedBlockNr == 7) _backupNextCardBlock = CARD_COMPLETE;
            else _backupLastCardBlock = correctedBlockNr;
            break;

          case CardType.Card8:
          case CardType.Card9:
          case CardType.PCard:
          case CardType.ComCardUp:
            // Only block 1 is parsed for these types and it always completes the card; other block
            // numbers are only logged.
            correctedBlockNr = _backupNextCardBlock < 8 ? _backupNextCardBlock : _backupLastCardBlock + 1;
            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
            if (correctedBlockNr == 1)
            {
              _cardParseHtagsBlock1(blockData, ref _backupCurrCard);
              _backupNextCardBlock = CARD_COMPLETE;
            }
            break;

          case CardType.TCard:
            correctedBlockNr = _backupNextCardBlock < 8 ? _backupNextCardBlock : _backupLastCardBlock + 1;
            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);
            if (correctedBlockNr == 1)
            {
              _cardParseTcardBlock1(blockData, ref _backupCurrCard);
              _backupNextCardBlock = CARD_COMPLETE;
            }
            break;

          case CardType.Card6:
            switch (_backupLastCardBlock)
            {
              // After block 0 of a Card 6 the next block in memory may be block 1 or one further
              // on, and the block content decides.
              case 0:
                // Problem with card 6 readout: During read, new punch is stored. The current memory pos is incremented but not copied to remote host.
                // Solution: Check if block 0 is a regular block 0. If it is invalid, set the block address to 1 (currently reading memory address for punches 1..128)
                var incorrectAdress = false;
                byte[] invalidMemorySequence = { 0x20, 0x20, 0x20 }; // invalid 3 bytes from empty space " "
                // A run of three 0x20 bytes anywhere in the block marks it as block 1; Skip past
                // the end yields an empty sequence, so the last positions simply never match.
                for(int i = 0; i <= blockData.Length; i++)
                {
                    if (Enumerable.SequenceEqual(invalidMemorySequence, blockData.Skip(i).Take(invalidMemorySequence.Length)))
                        incorrectAdress = true;
                }
                if (!incorrectAdress)
                {
                  var race_day = blockData[124];
                  var race_month = blockData[125];
                  // Bytes 124 to 127 are read as day, month and a year of byte 126 times 100 plus
                  // byte 127; if they form a valid yyyy-MM-dd date the block is also taken as
                  // block 1.
                  var race_year = blockData[126] * 100 + blockData[127];

                  DateTime invalidResult;
                  if (DateTime.TryParseExact(race_year + "-" + race_month + "-" + race_day, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out invalidResult)) incorrectAdress = true;

                }
                // Without either marker the block counts as block 2 in auto-send mode with 192
                // records, otherwise as block 6.
                if (incorrectAdress) correctedBlockNr = 1;
                else if (Device.AutoSendMode && Device.Card6With192Records) correctedBlockNr = 2;
                else correctedBlockNr = 6;
                break;
              case 1:
                if (Device.AutoSendMode)
                {
                  correctedBlockNr = Device.Card6With192Records ? 2 : 6;
                }
                else
                {
                  // Outside auto-send mode a punch pointer above 64 means block 2 follows,
                  // otherwise block 6.
                  correctedBlockNr = _backupCurrCard.ControlPunchPointer > 64 ? 2 : 6;
                }
                break;
              default:
                // The same fallback as for other card types, e.g. next 202 and last block 2 gives
                // 3.
                correctedBlockNr = _backupNextCardBlock < 8 ? _backupNextCardBlock : _backupLastCardBlock + 1;
                break;
            }

            OnLogEventAsync(string.Format("ParseCardMemoryBlock ::: Found SIID #{0}, ChipType '{1}', Block {2} at backup memory address 0x{3:X4}", _backupCurrCard.Siid, _backupCurrChipType, correctedBlockNr, _backupCurrentAddress), LogLevel.Finest);

            switch (correctedBlockNr)
            {
              case 1:
                _backupNextCardBlock = _cardParseCard6Block1(blockData, ref _backupCurrCard);
                break;
              case 2:
              case 3:
              case 4:
              case 5:
              case 6:
              case 7:
                _backupNextCardBlock = _cardParseCard6Block2To7(blockData, correctedBlockNr, ref _backupCurrCard);
                break;
              default:
                // Block numbers outside 1 to 7 are only logged; the else branch below still
                // records them as the last block.
                OnLogEventAsync(string.Format("Card memory SIID #N/A from station backup refers to invalid block #{0}", correctedBlockNr), LogLevel.Warning);
                break;
            }

            if (correctedBlockNr == 7) _backupNextCardBlock = CARD_COMPLETE;
            else _backupLastCardBlock = correctedBlockNr;
            break;
        }
      }

      // Completion is checked once here so every branch that set CARD_COMPLETE stores the card.
      if (_backupNextCardBlock == CARD_COMPLETE)
        _backupCompleteCard();
    }

    // Parse card punch records
    private bool _parsePunchMemoryRecord(byte[] recordData, out CardPunchData retVal, bool msAllowed = true)
    {
      // Decodes one punch record whose layout follows its byte length: 1 to 3 bytes carry only
      // code and time, 4, 6 and 8 bytes are autonomous backup formats, 9 carries a station serial,
      // 13 a SIAC punch and 16 a station serial with plain date bytes. False comes back for null,
      // empty or over-16-byte input and for the FF restart markers; other input returns true, and
      // unlisted lengths keep the defaults below.
      var val1 = 0;
      var timeH = (byte)0;
      var timeL = (byte)0;
      var day = 1;
      var month = 1;
      // rawContent holds the year; the default 2000 also means no date was decoded.
      var rawContent = 2000;
      // Mode -1 means no day of week was decoded, so it is later taken from the computed punch
      // date.
      var mode = -1;
      // punchTicks -1 marks a missing sub-second part.
      var punchTicks = -1;
      var stationNo = 0;
      var cardFull = string.Empty;
      var battery = -1.0d;
      var isLegacyAutonomousBackupRecordWithChecksum = false;

      // init return value to default.
      retVal = new CardPunchData();

      if (recordData == null || recordData.Length < 1 || recordData.Length > 16) return false;

      // The device code number and operating mode are only defaults; most formats override them.
      retVal.CodeNumber = (uint)Device.CodeNumber;
      retVal.OperatingMode = Device.OperatingMode;
      switch (recordData.Length)
      {
        case 1: // station no., no punch
          timeH = 0;
          timeL = 0;
          retVal.CodeNumber = recordData[0];
          retVal.OperatingMode = OperatingMode.Unknown;
          // Mode 7 is the no-day-of-week value used by the short formats.
          mode = 7;
          break;
        case 2: // time only, no punch
          timeH = recordData[0];
          timeL = recordData[1];
          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          if (timeH == 0xFF && timeL == 0xFF)
            return false;
          retVal.CodeNumber = 0;
          retVal.OperatingMode = OperatingMode.Unknown;
          mode = 7;
          break;
        case 3: // station no. and time, no punch
          timeH = recordData[1];
          timeL = recordData[2];
          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          if (timeH == 0xFF && timeL == 0xFF)
            return false;
          retVal.CodeNumber = recordData[0];
          retVal.OperatingMode = OperatingMode.Unknown;
          mode = 7;
          break;
        case 4: // autonomous backup (no SIID no., no battery)
          timeH = recordData[2];
          timeL = recordData[3];
          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          val1 = recordData[0];
          if (val1 == 0xFF && timeH == 0xFF && timeL == 0xFF)
            return false;
          // Bits 3 to 1 of the flag byte hold the day of week, e.g. 0b00000110 gives 3.
          mode = (byte)((val1 & 0b00001110) >> 1);
          retVal.CodeNumber = 0;
          retVal.OperatingMode = OperatingMode.Unknown;
          // With bit 7 set and ms allowed, byte 1 is a 1/256-second fraction; otherwise byte 1 is
          // the code number with bit 6 of byte 0 as bit 8, e.g. 0x40 and 0x05 give 261.
          if (msAllowed && (recordData[0] & 0b10000000) == 0b10000000)
          {
            punchTicks = (int)Math.Floor(recordData[1] * 1000.0 / 256);
          }
          else
          {
            retVal.CodeNumber = (uint)((recordData[0] & 0b01000000) << 2) + recordData[1];
          }

          break;
        case 6: // autonomous backup (no battery, with SIID no.)
          // The Siid is built from bytes 5, 0 and 1 under a zero top byte.
          cardFull = Helper.GetSiidFromBytes(new byte[] { 0, recordData[5], recordData[0], recordData[1] });

          timeH = recordData[2];
          timeL = recordData[3];
          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          val1 = recordData[4];
          if (val1 == 0xFF && timeH == 0xFF && timeL == 0xFF)
            return false;
          mode = (byte)((val1 & 0b00001110) >> 1);
          break;
        case 8: // autonomous backup (with SIID no. and battery)
                // Byte 7 b3-b0: Battery voltage
          cardFull = Helper.GetSiidFromBytes(new byte[] { 0, recordData[0], recordData[1], recordData[2] });

          // val1 is a 16-bit word: bits 15 to 10 are the year offset, 9 to 6 the month, 5 to 1 the
          // day and bit 0 the second half day; 0x28CB gives offset 10, month 3, day 5 and the
          // second half.
          val1 = (recordData[3] << 8) + recordData[4];
          timeH = recordData[5];
          timeL = recordData[6];

          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          if (val1 == 0xFF && timeH == 0xFF && timeL == 0xFF)
            return false;

          // The low nibble of byte 7 is a voltage code only when the backup carries voltage info;
          // otherwise the whole byte is a 1/256-second fraction.
          if (_backupContainsVoltageInfo)
          {
            battery = _calculateVoltage((byte)(recordData[7] & 0b00001111));
          }
          else
          {
            punchTicks = (int)Math.Floor(recordData[7] * 1000.0 / 256);
          }

          rawContent = 2000 + ((val1 & 0b1111110000000000) >> 10);

          month = (byte)((val1 & 0b0000001111000000) >> 6);
          // An out-of-range month or day falls back to 1 instead of failing the record.
          if (month < 1 | month > 12) month = 1;

          day = (byte)((val1 & 0b0000000000111110) >> 1);
          if (day < 1 | day > 31) day = 1;
          break;
        case 9: // punch with station serial
          // Bytes 1 to 3 are reversed into the buffer so BitConverter reads them as a big-endian
          // 24-bit value on little-endian machines; the shift by 6 drops the low six bits of byte
          // 3, which belong to the date word.
          stationNo = BitConverter.ToInt32(new byte[] { recordData[3], recordData[2], recordData[1], 0 }, 0);
          stationNo >>= 6;

          val1 = (recordData[3] << 8) + recordData[4];
          timeH = recordData[5];
          timeL = recordData[6];
          punchTicks = (int)Math.Floor(recordData[7] * 1000.0 / 256);

          retVal.CodeNumber = recordData[0];
          retVal.OperatingMode = OperatingMode.Unknown;
          retVal.StationSerial = stationNo;

          // First SIAC after "Memory backtracking" reset: "FF FF" is sent to indicate restart of backtracking by timer
          if (val1 == 0xFF && timeH == 0xFF && timeL == 0xFF)
            return false;

          // Only four year bits exist here; values below 2014 move up by 16, so bits 0 give 2016
          // and bits 14 stay 2014.
          rawContent = 2000 + ((val1 & 0b0011110000000000) >> 10);
          if (rawContent < 2014)
          {
            rawContent += 16;
          }

          month = (byte)((val1 & 0b0000001111000000) >> 6);
          if (month < 1 | month > 12) month = 1;

          day = (byte)((val1 & 0b0000000000111110) >> 1);
          if (day < 1 | day > 31) day = 1;

          break;
        case 13: // siac punch
          // Bytes 2 to 5 form the Siid, byte 6 holds flags, bytes 7 and 8 the time and byte 9 the
          // fraction.
          cardFull = Helper.GetSiidFromBytes(new byte[] { recordData[2], recordData[3], recordData[4], recordData[5] });
          val1 = recordData[6];
          timeH = recordData[7];
          timeL = recordData[8];
          punchTicks = (int)Math.Floor(recordData[9] * 1000.0 / 256);
          mode = (byte)((val1 & 0b00001110) >> 1);
          var radioMode = (recordData[0] >> 7) == 0x1;
          uint codeNo = 0;

          // The code number is bit 0 of byte 0 as bit 8 plus byte 1, e.g. 0x81 and 0x2C give 300,
          // and bit 7 of 0x81 also selects radio mode.
          codeNo = recordData[0] & (uint)0b00000001;
          codeNo = (codeNo << 8) + recordData[1];
          retVal.CodeNumber = codeNo;

          retVal.Source = StampSource.Online;
          retVal.SourceDevice = retVal.Siid;
          if (radioMode)
          {
            // In radio mode the low five bits of byte 10 give the operating mode.
            retVal.OperatingMode = (OperatingMode)(recordData[10] & 0b00011111);

            // DControl records and code 0xFF skip the record counters, flags and fraction checks.
            if (retVal.OperatingMode != OperatingMode.DControl && retVal.CodeNumber != 0xFF)
            {
              retVal.SiacRecordNo = recordData[11];
              retVal.SiacRecordCount = recordData[12];
              retVal.SiacIsGateMode = (recordData[6] & 0b10000000) == 0b10000000;

              // The top two bits of byte 10 select the radio send flag.
              switch (recordData[10] & 0b11000000)
              {
                case 0b01000000:
                  retVal.SrRadioFlags = AirPlusRadioMode.SrRadioSendLast;
                  break;
                case 0b11000000:
                  retVal.SrRadioFlags = AirPlusRadioMode.SrRadioSendAllNew;
                  break;
                case 0b10000000:
                  retVal.SrRadioFlags = AirPlusRadioMode.SrRadioSendAll;
                  break;
                default:
                  retVal.SrRadioFlags = AirPlusRadioMode.NotSetOrDisabled;
                  break;
              }

              // For these modes a zero fraction means no sub-second time was stored, so it is
              // marked missing.
              if (retVal.OperatingMode == OperatingMode.Clear ||
                  retVal.OperatingMode == OperatingMode.Check ||
                  retVal.OperatingMode == OperatingMode.Control ||
                  retVal.OperatingMode == OperatingMode.DControl)
              {
                // If the SIAC does not contain timestamps in 1/256 sec resolution, punch timestamp information is not valid.
                if (punchTicks == 0)
                {
                  punchTicks = -1;
                }
              }

              if (retVal.OperatingMode == OperatingMode.Start ||
                  retVal.OperatingMode == OperatingMode.Finish)
              {
                // Start and Finish keep a zero fraction only when the code number is 0.
                if (punchTicks == 0 && codeNo != 0)
                {
                  punchTicks = -1;
                }
              }

              retVal.SiacIsCardFull = (recordData[6] & 0b10000) == 0b10000;
              retVal.SiacIsLowBattery = (recordData[6] & 0b100000) == 0b100000;

              retVal.BeaconTimingMode = BeaconTimingMode.Unknown;
              // Bit 5 of byte 10 sets the beacon mode only for operating modes above 16.
              if ((int)retVal.OperatingMode > 16)
              {
                retVal.BeaconTimingMode = (recordData[10] & 0b100000) == 0b100000 ? BeaconTimingMode.SrBeaconPlus : BeaconTimingMode.Default;
              }
            }

            // Bit 7 of byte 10 or more than one record marks a radio readout; a day of week of 7
            // or more is replaced by today's.
            if ((recordData[10] & 0b10000000) == 0b10000000 || retVal.SiacRecordCount > 1)
            {
              retVal.Source = StampSource.RadioReadout;
              // radio backup stamp contains time of beacon readout!
              mode = mode < 7 ? mode : (int)DateTime.Now.DayOfWeek;
            }
          }
          else
          {
            // Outside radio mode the battery comes from byte 9 only for a DControl device in
            // auto-send mode with code 123, using the _calculateVoltage formula rounded to two
            // places, e.g. 10 gives 2.8.
            if (Device.OperatingMode == OperatingMode.DControl && Device.AutoSendMode && Device.CodeNumber == 123)
            {
              retVal.OperatingMode = OperatingMode.DControl;
              var batt = recordData[9];
              if (batt <= 0)
              {
                battery = 1.90;
              }
              else if (batt < 16)
              {
                battery = Math.Round(1.90 + 0.09 * batt, 2);
              }
              else
              {
                battery = -1;
              }
            }
            // Bytes 10 to 12 form a big-endian 24-bit memory pointer, read like the station
            // serial.
            retVal.MemoryPointer = BitConverter.ToUInt32(new byte[] { recordData[12], recordData[11], recordData[10], 0 }, 0);
            retVal.SiacRecordNo = 0;
            retVal.SiacRecordCount = 1;
          }
          // A Siid equal to SIAC_RSSI_SIID marks a record whose bytes 7 to 9 hold signal values
          // instead of a punch; it is finished after the error, empty and range checks.
          isLegacyAutonomousBackupRecordWithChecksum = cardFull == SIAC_RSSI_SIID.ToString();
          break;
        case 16:
          // set radio station serial
          cardFull = string.Empty;
          // Serial bytes 11 to 13 are read big-endian; the date is plain bytes here, year offset
          // in byte 4, month in 5 and day in 6.
          stationNo = BitConverter.ToInt32(new byte[] { recordData[13], recordData[12], recordData[11], 0 }, 0);
          rawContent = recordData[4];
          rawContent += 2000;

          month = recordData[5];
          if (month < 1 | month > 12) month = 1;

          day = recordData[6];
          if (day < 1 | day > 31) day = 1;

          val1 = recordData[7];
          timeH = recordData[8];
          timeL = recordData[9];
          punchTicks = (int)Math.Floor(recordData[10] * 1000.0 / 256);

          retVal.StationSerial = stationNo;
          break;
      }

      retVal.Siid = cardFull;
      // Only 0 to 7 are cast; -1 leaves the day of week to be derived from the date.
      if (mode >= 0 && mode <= 7)
      {
        retVal.DayOfWeek = (DayOfWeek)mode;
      }

      retVal.SiacBatteryVoltage = battery;
      retVal.ReadoutDateTime = DateTime.Now;
      retVal.RawValue = recordData;

      var baseDateTime = DateTime.MinValue;
      // The date base is built only when a year was decoded; an invalid combination leaves
      // DateTime.MinValue, and this value serves only error and empty records.
      if (rawContent != 2000)
      {
        try
        {
          baseDateTime = new DateTime(rawContent, month, day, 0, 0, 0);
        }
        catch (Exception)
        {
        }
      }

      // A time high byte of 240 or more encodes an error numbered by its low nibble, e.g. 0xF3
      // gives "Err3"; this runs before the empty and range checks.
      if ((timeH >= 240))
      {
        // last punch mode = error
        retVal.PunchDateTime = baseDateTime;
        retVal.BackupMemoryErrorCode = "Err" + (timeH & 0x0F).ToString("X1");
        return true;
      }

      // 238 in both time bytes marks an empty slot, still returned as a valid record.
      if ((timeH == 238 && timeL == 238))
      {
        // last punch mode = empty
        retVal.PunchDateTime = baseDateTime;
        return true;
      }

      // Now, check for invalid time (too high!)
      var val = (timeH * 256) + timeL;
      // The time field counts seconds within a half day; 43200 is twelve hours, so larger values
      // cannot be a time and get DateTime.MinValue.
      if (val > 43200)
      {
        // no punch date/time could be calculated...
        retVal.PunchDateTime = DateTime.MinValue;
        return true;
      }

      // Bit 0 of val1 adds the second half day, e.g. 0x12 0x34 is 4660 s, and with an odd val1
      // 47860 s, which is 13:17:40.
      var timeSeconds = ((timeH * 256) + timeL) + ((val1 % 2) * 43200);

      if (retVal.OperatingMode == OperatingMode.BcCheck)
      {
        // In BcCheck mode the field counts 2-minute units, so 30 gives 3600 s; day, code and
        // fraction are cleared.
        timeSeconds = ((timeH * 256) + timeL) * 2 * 60; // timeSeconds contains 2-m-values (2-minute-based SI time-of-day)
        mode = 7;
        retVal.DayOfWeek = DayOfWeek.NotSetOrInvalid;
        retVal.CodeNumber = 0;
        punchTicks = -1;
        val1 = 0;
      }

      // set record as valid radio backup readout request
      if (isLegacyAutonomousBackupRecordWithChecksum)
      {
        // The signal record uses the readout time as punch time and returns before any date
        // arithmetic.
        retVal.DayOfWeek = DayOfWeek.NotSetOrInvalid;
        retVal.PunchDateTime = retVal.ReadoutDateTime;
        retVal.PunchDateTimeValidMs = false;
        retVal.RssiInformation = string.Format("Sum: {0}, Master: {1}, Slave: {2}, Gate ref: {3}", recordData[7] + recordData[8], recordData[7], recordData[8], recordData[9]);
        return true;
      }

      // A missing fraction counts as 0 ms in the sum below but is flagged as not valid.
      if (punchTicks < 0)
      {
        retVal.PunchDateTimeValidMs = false;
        punchTicks = 0;
      }
      else
      {
        retVal.PunchDateTimeValidMs = true;
      }

      var baseTime = new DateTime(2000, 1, 1);
      try
      {
        // An invalid year, month and day, such as day 31 in month 2 which passes the clamps above,
        // keeps the default base.
        baseTime = new DateTime(rawContent, month, day);
      }
      catch (Exception)
      {
      }

      // punchTicks already holds milliseconds, e.g. a fraction byte of 128 adds 500 ms to the
      // half-day seconds.
      retVal.PunchDateTime = baseTime.AddSeconds(timeSeconds).AddMilliseconds(punchTicks);
      if (mode == -1)
      {
        // With no decoded day of week, the day is taken from the resulting punch date.
        retVal.DayOfWeek = (DayOfWeek)(byte)retVal.PunchDateTime.DayOfWeek;
      }

      retVal.TimeSI = new GaldavioTime(_getTimeSiFromTimeOfDayAndDayOfWeek(retVal.PunchDateTime, retVal.DayOfWeek));
      return true;
    }

    /// <summary>
    /// Maps a 4-bit voltage code to volts in steps of 0.09 from 1.90, e.g. 5 gives about 2.35; 16
    /// or more returns -1, though the 8-byte format masks its input to a nibble first.
    /// </summary>
    private static double _calculateVoltage(byte b)
    {
      if (b == 0)
      {
        return 1.90;
      }
      if (b < 16)
      {
        return 1.90 + 0.09 * b;
      }
      return -1;
    }

    /// <summary>
    /// Runs _deviceClose with errors suppressed on a new thread and returns at once, so the retry
    /// path does not wait for the transport to close.
    /// </summary>
    private void _deviceCloseAsync()
    {
      var closeThread = new Thread(() =>
      {
        _deviceClose(true);
        return;
      });
      closeThread.Start();
    }

    private void _deviceClose(bool suppressErrors = false)
    {
      // The timer is stopped and the state set to disconnected before the connection is checked,
      // so both happen even when no connection exists.
      Thread.Sleep(10);
      _stopInstructionTimeOutTimer();

      DeviceState = UsbDevice.DeviceState.D4Disconnected;

      if (_deviceConnection == null)
      {
        OnLogEventAsync("Device instance not initialized (_currentDevice == null)", LogLevel.Severe);
        return;
      }

      var success = false;
      // Each connection type closes its own transport; DeviceType.None is logged and returns
      // before the closing message.
      if (_deviceConnection.DeviceType == DeviceType.AndroidUSBSerial)
      {
        SerialDataTranslator.Close();
        success = true;
      }
      else if (_deviceConnection.DeviceType == DeviceType.UsbHid)
      {
        if (_usbHidDevice != null && _usbHidDevice.IsOpen)
          _usbHidDevice.Close();
        success = true;
      }
      else if (_deviceConnection.DeviceType != DeviceType.None)
      {
        _closeSerialPort();
        success = true;
      }
      else
      {
        OnLogEventAsync("Unknown or not supported device type.", LogLevel.Severe);
        return;
      }

      if (success)
        OnLogEventAsync(string.Format("Device {0} closed.", _deviceConnection), LogLevel.Finest);
      else
        OnLogEventAsync(string.Format("Closing device {0} failed.", _deviceConnection), LogLevel.Warning);
    }
    /// <summary>
    /// Applies a baud rate to the active transport; the Android translator is re-initialized
    /// instead of receiving the value, and with no transport nothing changes.
    /// </summary>
    private void _setDeviceBaudrate(int baudrate)
    {

      if (DeviceConnection.DeviceType == DeviceType.AndroidUSBSerial)
      {
        SerialDataTranslator.Initialize();
      }
      else if (DeviceConnection.DeviceType == DeviceType.UsbHid)
      {
        if (_usbHidDevice != null)
          _usbHidDevice.BaudRate = (uint)baudrate;
      }
      else if (_serialPort != null)
      {
        _serialPort.BaudRate = baudrate;
      }
    }

    /// <summary>
    /// Create the device instance to use in the current context. 
    /// Unsupported or unknown devices will yield an error, but can be implemnetd if required.
    /// </summary>
    /// <returns>True if device was created successfully.</returns>
    private bool _deviceCreateInstance()
    {
      // Creates but does not open the transport for the configured connection type; a plain serial
      // port also needs a device name, otherwise setup is logged as failed and false is returned.
      if (DeviceConnection.DeviceType == DeviceType.AndroidUSBSerial)
      {
        // serial port
        SerialDataTranslator = new TranslatorClass();
        // Removing the handler before adding it keeps at most one subscription of it.
        SerialDataTranslator.DataReceived -= _serialDataTranslatorDataReceived;
        SerialDataTranslator.DataReceived += _serialDataTranslatorDataReceived;
      }
      else if (DeviceConnection.DeviceType == DeviceType.UsbHid)
      {
        // USB HID (CP2110 bridge), named "HID#" and the device serial
        _usbHidDevice = new UsbDevice.UsbHid.UsbHidDevice("HID#" + DeviceConnection.DeviceSerial, (uint)CurrentBaudRate);
        _usbHidDevice.DataReceived -= _usbHidDataReceived;
        _usbHidDevice.DataReceived += _usbHidDataReceived;
      }
      else if (DeviceConnection.DeviceType != DeviceType.None && !string.IsNullOrEmpty(DeviceConnection.DeviceName))
      {
        // serial port (COMn, /dev/ttyUSBn, a pseudo-terminal /dev/pts/n)
        _serialPort = new System.IO.Ports.SerialPort(DeviceConnection.DeviceName, CurrentBaudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One)
        {
          ReadTimeout = 100,
          WriteTimeout = 1000,
        };
      }
      else
      {
        OnLogEventAsync(string.Format("Device setup failed:  The given device is not valid (DeviceType '{0}' is unknown or not supported)", DeviceConnection.DeviceType), LogLevel.Severe);
        return false;
      }

      return true;
    }
    /// <summary>
    /// Called when instruction timed out OR received bytes did not match expected result
    /// </summary>
    private void _retryCurrentInstruction(bool keepBaudrate = true)
    {
      // Stopping the timer first keeps a further timeout tick from retrying the same instruction
      // while this run is busy.
      _stopInstructionTimeOutTimer();

      if (_actions?.CurrentAction == null) return;
      // A pending global cancel is consumed here: flags are reset and the device closed on another
      // thread instead of retrying.
      if (_globalCancel)
      {
        _globalCancel = false;
        _connectionKeepAlive = false;
        _deviceCloseAsync();
        return;
      }

      // An action's own retry limit wins when positive, else MAX_INSTRUCTION_TRY_COUNT applies.
      var maxRetryCount = (_actions.CurrentAction.MaxRetryCount > 0) ? _actions.CurrentAction.MaxRetryCount : MAX_INSTRUCTION_TRY_COUNT;
      // Once the limit is reached nothing is resent; the failed action is captured before the
      // queue is cleared so a resumable one can be kept.
      if (_actionRetryCount >= maxRetryCount)
      {
        // the station did not answer: nothing more is sent, a resumable action can be resumed
        var failedAction = _actions?.CurrentAction;

        // PCROC-321: Close device in case there are remaining actions (automatic backup/... after readout)
        if (CardsReadMode == CardsReadMode.ReadCards && !_connectionKeepAlive)
          _deviceCloseAsync();

        if (_actions?.CurrentAction != null)
        {
          OnCommunicationFailed(_actions.CurrentAction, _actions.CurrentAction.Instruction);
          OnLogEventAsync(string.Format("Communication failed after {0} tries. Sorry, I'm giving up for instruction ", _actionRetryCount) + "'"
                                        + (string.IsNullOrEmpty(_actions?.CurrentAction?.Description)
                                            ? string.Empty
                                            : _actions?.CurrentAction?.Description) + "'",
                          LogLevel.Severe);
        }
        else
        {
          OnCommunicationFailed(null, null);
          OnLogEventAsync(string.Format("Communication failed after {0} tries. Sorry, I'm giving up for instruction '(null)'", _actionRetryCount),
                          LogLevel.Severe);
        }

        // Clearing drops every queued action, including those after the failed one; only the
        // failed action may be kept for resume.
        _actions.Clear();
        if (failedAction != null && failedAction.AllowResume)
          _actions.LastResumeableAction = failedAction;
        // An open device goes back to D0Online so new actions can be queued.
        if (IsOpen)
          DeviceState = DeviceState.D0Online;
      }
      else
      {
        OnCommunicationRetried(_actions.CurrentAction, _actions.CurrentAction.Instruction);

        OnLogEventAsync(string.Format("Error received or instruction timed out after {0} ms, this was the {1}. try", _currentTimeoutMs, _actionRetryCount),
                        LogLevel.Warning);

        // The keepBaudrate argument is overwritten here: only GetMsMode and SetMsMode retries may
        // switch the baud rate.
        if (_actions.CurrentAction != null &&
            (_actions.CurrentAction.Command == Command.GetMsMode || _actions.CurrentAction.Command == Command.SetMsMode)
           )
        {
          keepBaudrate = false;
        }
        else
        {
          keepBaudrate = true;
        }

        if (Device != null)
        {
          // These product families always run at high speed, so that rate is forced and kept.
          switch (Device.Product.ProductFamily)
          {
            case ProductFamily.SimSrr:
            case ProductFamily.URec:
            case ProductFamily.LoRec:
            case ProductFamily.UBox:
              CurrentBaudRate = DeviceBaudrate.HighSpeed;
              keepBaudrate = true;
              break;
          }
        }

        // Switching happens only with automatic baud rate detection: the device is closed, the
        // rate toggled between high and low speed, applied, reopened and given 300 ms.
        if (!keepBaudrate && _baudrateSetting == BAUDRATE_AUTO_DETECT) // else use same baudrate
        {
          _deviceClose(true);
          CurrentBaudRate = CurrentBaudRate == DeviceBaudrate.HighSpeed ? DeviceBaudrate.LowSpeed : DeviceBaudrate.HighSpeed;
          OnLogEventAsync(string.Format("Changing baudrate to {0}", CurrentBaudRate), LogLevel.Info);
          _setDeviceBaudrate(CurrentBaudRate);
          _deviceOpen();
          OnLogEventAsync("Sleeping 300 ms after opening device connection", LogLevel.Finest);
          Thread.Sleep(300);
        }

        // Cancel is checked again because the reopen and pause may have taken a while.
        if (_globalCancel)
        {
          _globalCancel = false;
          _connectionKeepAlive = false;
          _deviceCloseAsync();
          return;
        }

        // Per-action waits of 1 to 10000 ms are honoured; any other value falls back to 100 ms.
        if (_actions?.CurrentAction != null && (_actions.CurrentAction.RetryWaitTimeMs > 0 && _actions.CurrentAction.RetryWaitTimeMs <= 10000))
        {
          OnLogEventAsync(string.Format("Sleeping {0} ms before resending instruction", _actions.CurrentAction.RetryWaitTimeMs), LogLevel.Finest);
          Thread.Sleep(_actions.CurrentAction.RetryWaitTimeMs);
        }
        else
        {
          OnLogEventAsync("Sleeping 100 ms before resending instruction", LogLevel.Finest);
          Thread.Sleep(100);
        }

        if (_actions?.CurrentAction != null)
        {
          // A SetTime instruction is not resent as is: it is replaced by one rebuilt with
          // _getSystemTime and half the measured round-trip time, inserted at 0 when the queue is
          // empty after removal, else at 1, and the send time is stamped again.
          if (_actions.CurrentAction.Command == Command.SetTime
              && _actions.CurrentAction.Instruction.CommandByte == C_SET_TIME
          )
          {
            var secs = Device.DeviceTime.RoundTripTimeMs / 2;
            _actions.RemoveCurrent();
            _actions.InsertAt(_actions.Actions.Count == 0 ? 0 : 1, new ActionItem(Command.SetTime, new Instruction(C_SET_TIME, _getSystemTime(secs)), 2000)
            { Description = "Get SetSystemTime", MaxRetryCount = maxRetryCount, RetryWaitTimeMs = 500 });

            // Prepare next time delta calculation
            Device.DeviceTime.PcGetTimeSend = DateTime.Now;
          }
          else if ((_actions.CurrentAction.Command == Command.GetTime || _actions.CurrentAction.Command == Command.SetTime)
                   && _actions.CurrentAction.Instruction.CommandByte == C_GET_TIME
                  )
          {
            // A GetTime retry restamps the send time so the round-trip measurement starts at the
            // resend.
            Device.DeviceTime.PcGetTimeSend = DateTime.Now;
          }
        }

        // Resends whichever action is current after the replacements above.
        _sendCurrentInstruction();
      }
    }
    /// <summary>
    /// Timeout callback of the instruction timer; it retries while holding _thisLock, the lock
    /// _backupCompleteCard also takes, so a retry and storing a card never overlap.
    /// </summary>
    private void _timeOutTimerTick(object stateInfo)
    {
      lock (_thisLock)
      {
        // a timer stopped while this tick waited for the lock has been answered meanwhile
        if (_timeOutTimer == null)
          return;
        _retryCurrentInstruction();
      }
    }
  }
}
