/*
 * Holds the data exchanged with a card: GaldavioCard gathers the punches, device details, memory
 * blocks and personal data, and CardPersonalData holds the person fields and checks whether they
 * fit on a given card type. Assigning Siid also recomputes CardType, so CardType always follows
 * the most recent Siid assignment. Validation cleans the fields in place first. It then uses
 * FieldIsSupported and GetFieldMaxLength to choose what to measure. Sizes are counted in encoded
 * bytes through _getFieldByteCount, GetRawBytes and ReplacePrinterCharsetBytes, not in characters,
 * so the chosen character set can change the result.
 */
using GaldaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace GaldaVio
{
	/// <summary>
	/// Container for all card data (host -> device part)
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed class GaldavioCard
	{
		/// <summary>
		/// Backing store for Siid; it is written only through the Siid setter, which keeps CardType
		/// derived from it.
		/// </summary>
		private string _siid;

		/// <summary>
		/// Clear counter, -1 if not set
		/// </summary>
		[DataMember(IsRequired = false)]
		public int ClearCounter { get; set; } = -1;

		/// <summary>
		/// The ClearCounter initializer (-1) runs before this body, so a new card starts with every
		/// punch as an empty object rather than null.
		/// </summary>
		public GaldavioCard()
		{
			Siid = string.Empty;
			// This must come after the Siid assignment: setting Siid calls
			// Helper.GetCardTypeFromSiid, and this line then overrides that result, so a new card
			// reports NotSet whatever the helper returns for an empty string.
			CardType = CardType.NotSet;
			PersonalData = new CardPersonalData();
			CheckPunch = new CardPunchData();
			ClearPunch = new CardPunchData();
			ClearPunchReserve = new CardPunchData();
			StartPunch = new CardPunchData();
			StartPunchReserve = new CardPunchData();
			FinishPunch = new CardPunchData();
			FinishPunchReserve = new CardPunchData();
			// Only the outer array of eight slots is allocated; each block entry stays null until
			// a caller assigns a byte array.
			BlockData = new byte[8][];
			ControlPunchList = new List<CardPunchData>();
			// DateTime.MinValue marks a date that has not been set.
			ProductionDate = DateTime.MinValue;
			BatteryDate = DateTime.MinValue;
			HardwareVersion = new Version(1, 0);
			SoftwareVersion = new Version(1, 0);
		}

		/// <summary>
		/// Card id set by the user
		/// </summary>
		[DataMember(IsRequired = false)]
		public int Id { get; set; }

		/// <summary>
		/// Person details stored on the card
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPersonalData PersonalData { get; set; }

		/// <summary>
		/// Check punch (type 'Start')
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData CheckPunch { get; set; }

		/// <summary>
		///  Clear punch
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData ClearPunch { get; set; }

		/// <summary>
		/// Clear punch reserve
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData ClearPunchReserve { get; set; }

		/// <summary>
		/// Start punch
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData StartPunch { get; set; }

		/// <summary>
		/// Start punch reserve
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData StartPunchReserve { get; set; }

		/// <summary>
		/// Finish punch
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData FinishPunch { get; set; }

		/// <summary>
		/// Finish punch reserve
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardPunchData FinishPunchReserve { get; set; }

		/// <summary>
		/// Control punch pointer (index into ControlPunchList)
		/// Most of the time this will be the same value as ControlPunchList.Count, but if a card is cleared directly via card writer or control,
		/// there may be data on the card that is not returned by ConnectionManager.ReadSICard
		/// </summary>
		[DataMember(IsRequired = false)]
		public int ControlPunchPointer { get; set; }

		/// <summary>
		/// List of control punches
		/// </summary>
		public List<CardPunchData> ControlPunchList { get; set; }

		/// <summary>
		/// Production date
		/// </summary>
		[DataMember(IsRequired = false)]
		public DateTime ProductionDate { get; set; }

		/// <summary>
		/// ReadOut date timestamp of SICard
		/// </summary>
		[DataMember(IsRequired = false)]
		public DateTime ReadoutDateTime { get; set; }

		/// <summary>
		/// Siid as long, 0 may indicate an unset or invalid value
		/// </summary>
		public long SiidValue => long.TryParse(Siid, out var n) ? n : 0;

		/// <summary>
		/// Siid as string
		/// </summary>
		[DataMember(IsRequired = false)]
		public string Siid
		{
			// Returns the raw text; use SiidValue for the numeric form.
			get => _siid;
			set
			{
				_siid = value;
				// Every assignment overwrites CardType, including one made directly through the
				// CardType setter before this call.
				CardType = Helper.GetCardTypeFromSiid(value);
			}
		}

		/// <summary>
		/// Card type, is computed by the Siid property and GaldavioCard.CardType is set automatically
		/// </summary>
		[DataMember(IsRequired = false)]
		public CardType CardType { get; set; }

		/// <summary>
		/// CardSeries has no DataMember attribute, so DataContract serialization leaves it out,
		/// unlike the neighbouring members.
		/// </summary>
		public byte CardSeries { get; set; }

		[DataMember(IsRequired = false)]
		public DateTime BatteryDate { get; set; }

		/// <summary>
		/// Battery voltage level
		/// </summary>
		[DataMember(IsRequired = false)]
		public double BatteryVoltage { get; set; }

		/// <summary>
		/// Battery voltage cutoff
		/// </summary>
		[DataMember(IsRequired = false)]
		public double BatteryLowThreshold { get; set; }

		/// <summary>
		/// Memory block data
		/// 8 blocks
		/// </summary>
		[DataMember(IsRequired = false)]
		public byte[][] BlockData { get; set; }

		/// <summary>
		/// Character set id
		/// </summary>
		[DataMember(IsRequired = false)]
		public byte CharacterSet { get; set; }

		/// <summary>
		/// Hardware version
		/// </summary>
		[DataMember(IsRequired = false)]
		public Version HardwareVersion { get; set; }

		/// <summary>
		/// Software version
		/// </summary>
		[DataMember(IsRequired = false)]
		public Version SoftwareVersion { get; set; }

		/// <summary>
		/// Feedback code for uncommon cards with special features
		/// </summary>
		[DataMember(IsRequired = false)]
		public byte[] FeedbackSel { get; set; }

		/// <summary>
		/// SIAC low battery level shown
		/// </summary>
		[DataMember(IsRequired = false)]
		public bool SiacIsLowBattery { get; set; }

		/// <summary>
		/// SIAC AlfTimer
		/// </summary>
		[DataMember(IsRequired = false)]
		public int SiacAlfOnTime { get; set; }
	}

	/// <summary>
	/// Person fields stored on a card, plus static helpers that encode text for the card and check
	/// it against the size limits of each card type.
	/// </summary>
	[Serializable]
	[DataContract]
	public class CardPersonalData
	{
		/// <summary>
		/// Leaves every field null; StripInvalidCharsForAllFields turns those nulls into empty
		/// strings.
		/// </summary>
		public CardPersonalData()
		{

		}

		/// <summary>
		/// Copies every property, UniqueId and StartNo included; strings are immutable, so the copy
		/// never shares changes with the source.
		/// </summary>
		public CardPersonalData(CardPersonalData itemToCopy)
		{
			Class = itemToCopy.Class;
			Phone = itemToCopy.Phone;
			City = itemToCopy.City;
			Club = itemToCopy.Club;
			Country = itemToCopy.Country;
			DateOfBirth = itemToCopy.DateOfBirth;
			Email = itemToCopy.Email;
			FirstName = itemToCopy.FirstName;
			LastName = itemToCopy.LastName;
			Sex = itemToCopy.Sex;
			StartNo = itemToCopy.StartNo;
			Street = itemToCopy.Street;
			ZipCode = itemToCopy.ZipCode;
			UniqueId = itemToCopy.UniqueId;
		}

		/// <summary>
		/// Removes every semicolon and returns empty for null or empty input, for example "a;b"
		/// becomes "ab".
		/// </summary>
		public static string StripInvalidChars(string input)
		{
			return !string.IsNullOrEmpty(input) ? input.Replace(";", "") : string.Empty;
		}

		/// <summary>
		/// Translates each byte through a fixed table in a single pass, leaving bytes outside the
		/// table unchanged; fromPrinter picks the direction, and the two tables hold the same pairs
		/// mirrored.
		/// </summary>
		public static byte[] ReplacePrinterCharsetBytes(byte[] input, SiCardCharacterSet characterSet, bool fromPrinter = false)
		{
			var keySet = new Dictionary<byte, byte>();
			if (fromPrinter)
			{
				// Direction used when reading bytes that come from the printer encoding.
				keySet = new Dictionary<byte, byte>
				{
					{0x80, 0xc7}, // Ç
					{0x81, 0xfc}, // ü
					{0x82, 0xe9}, // é
					{0x83, 0xe2}, // â
					{0x84, 0xe4}, // ä
					{0x85, 0xe0}, // à
					{0x86, 0xe5}, // å
					{0x87, 0xe7}, // ç
					{0x88, 0xea}, // ê
					{0x89, 0xeb}, // ë
					{0x8a, 0xe8}, // è
					{0x8b, 0xef}, // ï
					{0x8c, 0xee}, // î
					{0x8d, 0xec}, // ì
					{0x8e, 0xc4}, // Ä
					{0x8f, 0xc5}, // Å
					{0x90, 0xc9}, // É
					{0x91, 0xe6}, // æ
					{0x92, 0xc6}, // Æ
					{0x93, 0xf4}, // ô
					{0x94, 0xf6}, // ö
					{0x95, 0xf2}, // ò
					{0x96, 0xfb}, // û
					{0x97, 0xf9}, // ù
					{0x98, 0xff}, // ÿ
					{0x99, 0xd6}, // Ö
					{0x9a, 0xdc}, // Ü
					{0xa0, 0xe1}, // á
					{0xa1, 0xed}, // í
					{0xa2, 0xf3}, // ó
					{0xa3, 0xfa}, // ú
					{0xa4, 0xf1}, // ñ
					{0xa5, 0xd1}, // Ñ
					{0xe1, 0xdf}, // ß					
				};
			}
			else
			{
				// Direction used when writing card text; because each byte is looked up once, 0xe1
				// becomes 0xa0 here and is not translated again through its own entry as a value.
				keySet = new Dictionary<byte, byte>
				{
					{0xc7,0x80}, // Ç
					{0xfc,0x81}, // ü
					{0xe9,0x82}, // é
					{0xe2,0x83}, // â
					{0xe4,0x84}, // ä
					{0xe0,0x85}, // à
					{0xe5,0x86}, // å
					{0xe7,0x87}, // ç
					{0xea,0x88}, // ê					
					{0xeb,0x89}, // ë
					{0xe8,0x8a}, // è
					{0xef,0x8b}, // ï
					{0xee,0x8c}, // î				
					{0xec,0x8d}, // ì
					{0xc4,0x8e}, // Ä
					{0xc5,0x8f}, // Å
					{0xc9,0x90}, // É
					{0xe6,0x91}, // æ
					{0xc6,0x92}, // Æ
					{0xf4,0x93}, // ô
					{0xf6,0x94}, // ö
					{0xf2,0x95}, // ò
					{0xfb,0x96}, // û
					{0xf9,0x97}, // ù
					{0xff,0x98}, // ÿ
					{0xd6,0x99}, // Ö
					{0xdc,0x9a}, // Ü
					{0xe1,0xa0}, // á
					{0xed,0xa1}, // í
					{0xf3,0xa2}, // ó
					{0xfa,0xa3}, // ú
					{0xf1,0xa4}, // ñ
					{0xd1,0xa5}, // Ñ
					{0xdf,0xe1}, // ß
				};
			}

			// For the ChineseSimplified set the bytes pass through untouched, so the gb2312 output
			// in GetRawBytes is never remapped.
			if (characterSet != SiCardCharacterSet.ChineseSimplified)
			{
				// Builds a new array of the same length; the input array is left as it was.
				return input.Select(cc => keySet.ContainsKey(cc) ? keySet[cc] : cc).ToArray();
			}
			else
			{ 
				return input;
			}

		}

		/// <summary>
		/// Trims each field before removing semicolons, so " a ;" becomes "a " with the inner space
		/// kept. Null fields become empty strings. UniqueId is not touched.
		/// </summary>
		public void StripInvalidCharsForAllFields()
		{
			Class = StripInvalidChars(Class?.Trim());
			Phone = StripInvalidChars(Phone?.Trim());
			City = StripInvalidChars(City?.Trim());
			Club = StripInvalidChars(Club?.Trim());
			Country = StripInvalidChars(Country?.Trim());
			DateOfBirth = StripInvalidChars(DateOfBirth?.Trim());
			Email = StripInvalidChars(Email?.Trim());
			FirstName = StripInvalidChars(FirstName?.Trim());
			LastName = StripInvalidChars(LastName?.Trim());
			Sex = StripInvalidChars(Sex?.Trim());
			Street = StripInvalidChars(Street?.Trim());
			ZipCode = StripInvalidChars(ZipCode?.Trim());
			StartNo = StripInvalidChars(StartNo?.Trim());
		}

		/// <summary>
		/// Encodes text as the card will store it; the length of this array is what every size
		/// check measures.
		/// </summary>
		internal static byte[] GetRawBytes(string data, SiCardCharacterSet characterSet)
		{
			// Null or empty text counts as zero bytes.
			if (string.IsNullOrEmpty(data))
			{
				return new byte[0];
			}

			switch (characterSet)
			{
				case SiCardCharacterSet.Default:
				case SiCardCharacterSet.ExtAscii: // the configuration program's name for the default set
					// ISO 8859-1 gives one byte per character, and the table then remaps the
					// accented ones, so a 16-character city always measures 16 bytes.
					return ReplacePrinterCharsetBytes(System.Text.Encoding.GetEncoding("iso8859-1").GetBytes(data), characterSet);
				case SiCardCharacterSet.ChineseSimplified:
					// GB2312 uses two bytes per Chinese character, so under this set a Chinese
					// name takes double its character count against the limit.
					return ReplacePrinterCharsetBytes(System.Text.Encoding.GetEncoding("gb2312").GetBytes(data), characterSet);
			}

			// A character set not handled above yields zero bytes, so every field then passes the
			// length checks.
			return new byte[0];
		}

		/// <summary>
		/// Measures length in encoded bytes, which is what the card limits are compared against.
		/// </summary>
		private static int _getFieldByteCount(string data, SiCardCharacterSet characterSet)
		{
			var byteArray = GetRawBytes(data, characterSet);
			return byteArray.Length;
		}

		/// <summary>
		/// Mutates personalData first by trimming and stripping semicolons. Card6 is checked field
		/// by field and the result accumulates flags. Other supported types are checked as one
		/// combined total that is reported through the out counts. Any other type returns
		/// CardTypeNotSupported with both counts left at 0.
		/// </summary>
		public static PersonalDataValidationResult ValidatePersonalData(CardType cardType, CardPersonalData personalData, SiCardCharacterSet characterSet, out int characterCurrentCount, out int characterMaxCount)
		{
			var result = PersonalDataValidationResult.Valid;
			characterMaxCount = 0;
			characterCurrentCount = 0;

			personalData.StripInvalidCharsForAllFields();

			switch (cardType)
			{
				// For Card6 the out counts stay 0 and each over-long field adds its own value to
				// the result. For example, a 20-byte City (limit 16) and a 5-byte Country (limit
				// 4) add 4 and 16. Class, StartNo and UniqueId are not checked.
				case CardType.Card6:
					{
						if (FieldIsSupported(CardType.Card6, PersonalDataField.City) && _getFieldByteCount(personalData.City, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.City))
						{
							result += 4;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.Club) && _getFieldByteCount(personalData.Club, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Club))
						{
							result += 8;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.Country) && _getFieldByteCount(personalData.Country, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Country))
						{
							result += 16;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.DateOfBirth) && _getFieldByteCount(personalData.DateOfBirth, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.DateOfBirth))
						{
							result += 32;
						}
						if (FieldIsSupported(CardType.Card6, PersonalDataField.Email) && _getFieldByteCount(personalData.Email, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Email))
						{
							result += 64;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.FirstName) && _getFieldByteCount(personalData.FirstName, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.FirstName))
						{
							result += 128;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.LastName) && _getFieldByteCount(personalData.LastName, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.LastName))
						{
							result += 256;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.Sex) && _getFieldByteCount(personalData.Sex, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Sex))
						{
							result += 512;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.Street) && _getFieldByteCount(personalData.Street, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Street))
						{
							result += 1024;
						}
						if (FieldIsSupported(CardType.Card6, PersonalDataField.Phone) && _getFieldByteCount(personalData.Phone, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.Phone))
						{
							result += 2048;
						}

						if (FieldIsSupported(CardType.Card6, PersonalDataField.ZipCode) && _getFieldByteCount(personalData.ZipCode, characterSet) > GetFieldMaxLength(CardType.Card6, PersonalDataField.ZipCode))
						{
							result += 4096;
						}

					}

					break;
				case CardType.Card8:
				case CardType.Card9:
				case CardType.Card10:
				case CardType.Card11:
				case CardType.PCard:
				case CardType.TCard:
				case CardType.ActiveCard:
				case CardType.ComCardUp:
				case CardType.ComCardPro:
				case CardType.ComCardAir:
					// These types share one byte budget across all their supported fields, so the
					// supported fields are joined with no separator and measured together.
					var totalDataContent = new System.Text.StringBuilder();

					if (FieldIsSupported(cardType, PersonalDataField.FirstName))
					{
						totalDataContent.Append(personalData.FirstName);

					}
					if (FieldIsSupported(cardType, PersonalDataField.LastName))
					{
						totalDataContent.Append(personalData.LastName);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Sex))
					{
						totalDataContent.Append(personalData.Sex);

					}
					if (FieldIsSupported(cardType, PersonalDataField.DateOfBirth))
					{
						totalDataContent.Append(personalData.DateOfBirth);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Club))
					{
						totalDataContent.Append(personalData.Club);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Email))
					{
						totalDataContent.Append(personalData.Email);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Phone))
					{
						totalDataContent.Append(personalData.Phone);

					}
					if (FieldIsSupported(cardType, PersonalDataField.City))
					{
						totalDataContent.Append(personalData.City);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Street))
					{
						totalDataContent.Append(personalData.Street);

					}
					if (FieldIsSupported(cardType, PersonalDataField.ZipCode))
					{
						totalDataContent.Append(personalData.ZipCode);

					}
					if (FieldIsSupported(cardType, PersonalDataField.Country))
					{
						totalDataContent.Append(personalData.Country);
					}

					// The count is taken on the joined text after encoding; for Card8, which
					// supports only names, "Anna" and "Berg" measure 8 bytes.
					characterCurrentCount = _getFieldByteCount(totalDataContent.ToString(), characterSet);

					// For these types GetFieldMaxLength ignores the field argument, so asking for
					// FirstName returns the whole-card budget of 23 or 115.
					characterMaxCount = GetFieldMaxLength(cardType, PersonalDataField.FirstName);

					// Exceeding the budget returns FieldsTooLong at once; otherwise the initial
					// Valid value is returned, because no flags are added in this branch.
					if (characterMaxCount < characterCurrentCount)
					{
						return PersonalDataValidationResult.FieldsTooLong;
					}

					break;
				default:
					return PersonalDataValidationResult.CardTypeNotSupported;
			}

			return result;

		}

		/// <summary>
		/// Card6 has a separate byte limit for each field. The other known types have one limit
		/// that applies to the card as a whole. Anything else, including a field not listed for
		/// Card6, gives 0.
		/// </summary>
		public static int GetFieldMaxLength(CardType cardType, PersonalDataField field)
		{
			switch (cardType)
			{
				case CardType.Card6:
					switch (field)
					{
						case PersonalDataField.City:
							return 16;
						case PersonalDataField.Club:
							return 36;
						case PersonalDataField.Country:
							return 4;
						case PersonalDataField.DateOfBirth:
							return 10;
						case PersonalDataField.Email:
							return 36;
						case PersonalDataField.FirstName:
							return 20;
						case PersonalDataField.LastName:
							return 20;
						case PersonalDataField.Sex:
							return 4;
						case PersonalDataField.Street:
							return 20;
						case PersonalDataField.Phone:
							return 16;
						case PersonalDataField.ZipCode:
							return 8;
						default:
							return 0;
					}
				// These types share a 23-byte budget for the joined name fields.
				case CardType.Card8:
				case CardType.Card9:
				case CardType.ComCardUp:
					return 23;
				// These types share a 115-byte budget across all supported fields.
				case CardType.Card10:
				case CardType.Card11:
				case CardType.PCard:
				case CardType.TCard:
				case CardType.ActiveCard:
				case CardType.ComCardPro:
				case CardType.ComCardAir:
					return 115;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Name fields are supported on every listed type. The other details are supported only on
		/// types with room for them. Card8, Card9, TCard and ComCardUp therefore store names alone,
		/// and any field not listed here returns false.
		/// </summary>
		public static bool FieldIsSupported(CardType cardType, PersonalDataField field)
		{
			switch (field)
			{
				case PersonalDataField.City:
				case PersonalDataField.Club:
				case PersonalDataField.Country:
				case PersonalDataField.DateOfBirth:
				case PersonalDataField.Email:
				case PersonalDataField.Sex:
				case PersonalDataField.Street:
				case PersonalDataField.Phone:
				case PersonalDataField.ZipCode:
					switch (cardType)
					{
						case CardType.Card6:
						case CardType.Card10:
						case CardType.Card11:
						case CardType.PCard:
						case CardType.ActiveCard:
						case CardType.ComCardPro:
						case CardType.ComCardAir:
							return true;
						default:
							return false;
					}
				case PersonalDataField.FirstName:
				case PersonalDataField.LastName:
					switch (cardType)
					{
						case CardType.Card6:
						case CardType.Card8:
						case CardType.Card9:
						case CardType.Card10:
						case CardType.Card11:
						case CardType.PCard:
						case CardType.TCard:
						case CardType.ActiveCard:
						case CardType.ComCardUp:
						case CardType.ComCardPro:
						case CardType.ComCardAir:
							return true;
						default:
							return false;
					}
				default:
					return false;
			}
		}


		[DataMember(IsRequired = false)]
		public string Class { get; set; }

		[DataMember(IsRequired = false)]
		public string Phone { get; set; }

		[DataMember(IsRequired = false)]
		public string City { get; set; }

		[DataMember(IsRequired = false)]
		public string Club { get; set; }

		[DataMember(IsRequired = false)]
		public string Country { get; set; }

		[DataMember(IsRequired = false)]
		public string DateOfBirth { get; set; }

		/// <summary>
		/// A display form of DateOfBirth: it tries the compact yyyyMMdd form first, then the
		/// current UI culture, and returns the stored text unchanged if neither parse succeeds.
		/// </summary>
		public string DateOfBirthLocale
		{
			get
			{
				if (string.IsNullOrEmpty(DateOfBirth))
				{
					return string.Empty;
				}

				// The en-US culture only supplies the parse context for the fixed digit pattern;
				// it has no effect on how the result is shown.
				var dt = DateTime.MinValue;
				var enFormat = new System.Globalization.CultureInfo("en-US");
				var culture = System.Globalization.CultureInfo.CurrentUICulture;

				if (!DateTime.TryParseExact(DateOfBirth, "yyyyMMdd", enFormat, System.Globalization.DateTimeStyles.None, out dt))
				{
					// Free-form fallback for dates that were entered in the user's own format.
					if (!DateTime.TryParse(DateOfBirth, culture, System.Globalization.DateTimeStyles.None, out dt))
					{
						return DateOfBirth;
					}
				}

				// "d" formats with the current culture's short date pattern, so "19850312" shows
				// as "3/12/1985" under en-US.
				return dt.ToString("d");
			}
		}

		[DataMember(IsRequired = false)]
		public string Email { get; set; }

		[DataMember(IsRequired = false)]
		public string FirstName { get; set; }

		[DataMember(IsRequired = false)]
		public string LastName { get; set; }

		[DataMember(IsRequired = false)]
		public string Sex { get; set; }

		[DataMember(IsRequired = false)]
		public string Street { get; set; }

		[DataMember(IsRequired = false)]
		public string ZipCode { get; set; }

		/// <summary>
		/// UniqueId is neither trimmed nor stripped, nor measured against any card limit.
		/// </summary>
		[DataMember(IsRequired = false)]
		public string UniqueId { get; set; }

		/// <summary>
		/// StartNo is trimmed and stripped, but no card limit is checked against it.
		/// </summary>
		[DataMember(IsRequired = false)]
		public string StartNo { get; set; }
	}

}
