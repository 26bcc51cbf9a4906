/*
 * Holds a competitor's personal text fields for a card and checks whether they fit the card's
 * storage before they are written. Validation first trims each field and removes ';' in place on
 * the caller's object. It then encodes the text into the card's byte form: ISO 8859-1 bytes
 * remapped into the printer code page for the default character set, or GB2312 bytes left as they
 * are for simplified Chinese. The byte counts are checked against GetFieldMaxLength, but only for
 * fields that FieldIsSupported allows. Card6 is checked field by field, while the other accepted
 * card types share one total across all their supported fields.
 */
using GaldaVio.CardBackup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace GaldaVio
{
    /// <summary>
    /// Class that is used to read/write the data of a card.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CardPersonalData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CardPersonalData() { }

        /// <summary>
        /// Constructor with an object initialize.
        /// </summary>
        /// <param name="itemToCopy">The object with data to add to this instance.</param>
        public CardPersonalData(CardPersonalData itemToCopy) {
            // Copies every stored string field, UniqueId included. A null itemToCopy throws on the
            // first access, before any field is set.
            this.Class = itemToCopy.Class;
            this.Phone = itemToCopy.Phone;
            this.City = itemToCopy.City;
            this.Club = itemToCopy.Club;
            this.Country = itemToCopy.Country;
            this.DateOfBirth = itemToCopy.DateOfBirth;
            this.Email = itemToCopy.Email;
            this.FirstName = itemToCopy.FirstName;
            this.LastName = itemToCopy.LastName;
            this.Sex = itemToCopy.Sex;
            this.StartNo = itemToCopy.StartNo;
            this.Street = itemToCopy.Street;
            this.ZipCode = itemToCopy.ZipCode;
            this.UniqueId = itemToCopy.UniqueId;
        }

        /// <summary>
        /// Strips the invalid chars from the string.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static string StripInvalidChars(string input)
        {
            // Null and empty both come back as string.Empty, so a field passed through here is
            // never null afterwards. Example: "Berg;Club" becomes "BergClub".
            if (!string.IsNullOrEmpty(input))
            {
                // ';' is the separation char within a FreeText, so it is not allowed
                return input.Replace(";", "");
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces ISO8859-1 with CP-437 printer charset.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="characterSet">The character set.</param>
        /// <param name="fromPrinter">if set to <c>true</c> then we parse bytes which have been sent from printer.</param>
        /// <returns></returns>
        public static byte[] ReplacePrinterCharsetBytes(byte[] input, SiCardCharacterSet characterSet, bool fromPrinter = false)
        {
            // This empty dictionary is always replaced by one of the two tables below. The tables
            // hold the same pairs with key and value swapped, so the fromPrinter flag only picks
            // the direction of the mapping.
            Dictionary<byte, byte> replace = new Dictionary<byte, byte>();
            if (fromPrinter)
            {
                // Reverse direction, for bytes received from the printer: every key here is a
                // value in the other table and maps back to that table's key.
                replace = new Dictionary<byte, byte>
                {
                    { 128, 199 }, // Ç
                    { 129, 252 }, // ü
                    { 130, 233 }, // é
                    { 131, 226 }, // â
                    { 132, 228 }, // ä
                    { 133, 224 }, // à
                    { 134, 229 }, // å
                    { 135, 231 }, // ç
                    { 136, 234 }, // ê
                    { 137, 235 }, // ë
                    { 138, 232 }, // è
                    { 139, 239 }, // ï
                    { 140, 238 }, // î
                    { 141, 236 }, // ì
                    { 142, 196 }, // Ä
                    { 143, 197 }, // Å
                    { 144, 201 }, // É
                    { 145, 230 }, // æ
                    { 146, 198 }, // Æ
                    { 147, 244 }, // ô
                    { 148, 246 }, // ö
                    { 149, 242 }, // ò
                    { 150, 251 }, // û
                    { 151, 249 }, // ù
                    { 152, 255 }, // ÿ
                    { 153, 214 }, // Ö
                    { 154, 220 }, // Ü
                    { 160, 225 }, // á
                    { 161, 237 }, // í
                    { 162, 243 }, // ó
                    { 163, 250 }, // ú
                    { 164, 241 }, // ñ
                    { 165, 209 }, // Ñ
                    { 225, 223 }, // ß
                };
            }
            else
            {
                // Direction used by GetRawBytes when preparing text for the card. A byte that is
                // not a key, such as any plain ASCII byte, passes through the final Select
                // unchanged.
                replace = new Dictionary<byte, byte>
                {
                    { 199, 128 }, // Ç
                    { 252, 129 }, // ü
                    { 233, 130 }, // é
                    { 226, 131 }, // â
                    { 228, 132 }, // ä
                    { 224, 133 }, // à
                    { 229, 134 }, // å
                    { 231, 135 }, // ç
                    { 234, 136 }, // ê
                    { 235, 137 }, // ë
                    { 232, 138 }, // è
                    { 239, 139 }, // ï
                    { 238, 140 }, // î
                    { 236, 141 }, // ì
                    { 196, 142 }, // Ä
                    { 197, 143 }, // Å
                    { 201, 144 }, // É
                    { 230, 145 }, // æ
                    { 198, 146 }, // Æ
                    { 244, 147 }, // ô
                    { 246, 148 }, // ö
                    { 242, 149 }, // ò
                    { 251, 150 }, // û
                    { 249, 151 }, // ù
                    { 255, 152 }, // ÿ
                    { 214, 153 }, // Ö
                    { 220, 154 }, // Ü
                    { 225, 160 }, // á
                    { 237, 161 }, // í
                    { 243, 162 }, // ó
                    { 250, 163 }, // ú
                    { 241, 164 }, // ñ
                    { 209, 165 }, // Ñ
                    { 223, 225 }, // ß
                };
            }

            // skip chinese card
            if (characterSet == SiCardCharacterSet.ChineseSimplified)
            {
                // The simplified Chinese set is returned before any remap, because GB2312 high
                // bytes belong to multi-byte characters. The same array instance is handed back,
                // not a copy.
                return input;
            }

            // Builds a new array of the same length, mapping byte by byte. Since the length never
            // changes, a byte count taken before or after the remap is the same. Example when
            // writing: key 228 becomes 132, while 65 is no key and stays 65.
            return input.Select(cc => replace.ContainsKey(cc) ? replace[cc] : cc).ToArray();
        }

        /// <summary>
        /// Trims all fields within this instance and strips chars that are invalid.
        /// </summary>
        public void StripInvalidCharsForAllFields()
        {
            // Each field is trimmed first and then stripped of ';', and a null field turns into an
            // empty string. UniqueId is left untouched by this pass. Example: "  Anna " becomes
            // "Anna".
            this.Class = CardPersonalData.StripInvalidChars(this.Class != null ? this.Class.Trim() : null);
            this.Phone = CardPersonalData.StripInvalidChars(this.Phone != null ? this.Phone.Trim() : null);
            this.City = CardPersonalData.StripInvalidChars(this.City != null ? this.City.Trim() : null);
            this.Club = CardPersonalData.StripInvalidChars(this.Club != null ? this.Club.Trim() : null);
            this.Country = CardPersonalData.StripInvalidChars(this.Country != null ? this.Country.Trim() : null);
            this.DateOfBirth = CardPersonalData.StripInvalidChars(this.DateOfBirth != null ? this.DateOfBirth.Trim() : null);
            this.Email = CardPersonalData.StripInvalidChars(this.Email != null ? this.Email.Trim() : null);
            this.FirstName = CardPersonalData.StripInvalidChars(this.FirstName != null ? this.FirstName.Trim() : null);
            this.LastName = CardPersonalData.StripInvalidChars(this.LastName != null ? this.LastName.Trim() : null);
            this.Sex = CardPersonalData.StripInvalidChars(this.Sex != null ? this.Sex.Trim() : null);
            this.Street = CardPersonalData.StripInvalidChars(this.Street != null ? this.Street.Trim() : null);
            this.ZipCode = CardPersonalData.StripInvalidChars(this.ZipCode != null ? this.ZipCode.Trim() : null);
            this.StartNo = CardPersonalData.StripInvalidChars(this.StartNo != null ? this.StartNo.Trim() : null);
        }

        /// <summary>
        /// Produces the bytes a field would take on the card. ValidatePersonalData only uses their
        /// count, through _getFieldByteCount.
        /// </summary>
        internal static byte[] GetRawBytes(string data, SiCardCharacterSet characterSet)
        {
            // Null and empty give a zero-length array, so missing fields count as 0 bytes.
            if (string.IsNullOrEmpty(data))
            {
                return new byte[0];
            }

            switch (characterSet)
            {
                case SiCardCharacterSet.Default:
                    // Characters outside ISO 8859-1 become one replacement byte each through the
                    // encoder's default fallback, so each still counts as one byte.
                    return ReplacePrinterCharsetBytes(Encoding.GetEncoding("iso8859-1").GetBytes(data), characterSet, false);
                case SiCardCharacterSet.ChineseSimplified:
                    // In GB2312 a Chinese character takes two bytes and an ASCII letter one, so a
                    // name of one Chinese character followed by "Li" counts as 4 bytes.
                    return ReplacePrinterCharsetBytes(Encoding.GetEncoding("gb2312").GetBytes(data), characterSet, false);
            }

            // Any other character set yields no bytes, so every field counts as 0 and validation
            // cannot report a field as too long.
            return new byte[0];
        }

        /// <summary>
        /// Only the length matters here. For the default set it equals the plain ISO 8859-1 length,
        /// because the remap keeps one byte per byte.
        /// </summary>
        private static int _getFieldByteCount(string data, SiCardCharacterSet characterSet)
        {
            return CardPersonalData.GetRawBytes(data, characterSet).Length;
        }

        /// <summary>
        /// Checks if all personal data fields fit into the current cardtype.
        /// </summary>
        /// <param name="cardType">Type of the card.</param>
        /// <param name="personalData">The personal data.</param>
        /// <param name="characterSet">The character set.</param>
        /// <param name="characterCurrentCount">The character count which was used in total.</param>
        /// <param name="characterMaxCount">The total possible count.</param>
        /// <returns>Valid or error</returns>
        public static PersonalDataValidationResult ValidatePersonalData(CardType cardType, CardPersonalData personalData, SiCardCharacterSet characterSet, out int characterCurrentCount, out int characterMaxCount)
        {
            // Starts as Valid and collects flags with OR, so several too-long fields on a Card6
            // are all reported in one result.
            PersonalDataValidationResult validationResult = PersonalDataValidationResult.Valid;
            // Both counts stay 0 for Card6 and for rejected card types; only the shared-total
            // branch fills them.
            characterMaxCount = 0;
            characterCurrentCount = 0;

            // Trims and strips ';' in place on the caller's object before measuring, so the caller
            // sees the cleaned fields even when the result is an error. A null personalData throws
            // here.
            personalData.StripInvalidCharsForAllFields();

            switch (cardType)
            {
                case CardType.Card6:
                    {
                        // Every limit comes from GetFieldMaxLength's Card6 table, and
                        // FieldIsSupported is true on Card6 for all eleven fields checked.
                        // Example: a 17-byte City exceeds 16 and sets FieldCityTooLong, while the
                        // remaining checks still run. Class, StartNo and UniqueId are not
                        // measured.
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.City) && _getFieldByteCount(personalData.City, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.City))
                            validationResult = validationResult | PersonalDataValidationResult.FieldCityTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Club) && _getFieldByteCount(personalData.Club, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Club))
                            validationResult = validationResult | PersonalDataValidationResult.FieldClubTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Country) && _getFieldByteCount(personalData.Country, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Country))
                            validationResult = validationResult | PersonalDataValidationResult.FieldCountryTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.DateOfBirth) && _getFieldByteCount(personalData.DateOfBirth, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.DateOfBirth))
                            validationResult = validationResult | PersonalDataValidationResult.FieldDobTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Email) && _getFieldByteCount(personalData.Email, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Email))
                            validationResult = validationResult | PersonalDataValidationResult.FieldEmailTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.FirstName) && _getFieldByteCount(personalData.FirstName, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.FirstName))
                            validationResult = validationResult | PersonalDataValidationResult.FieldFirstNameTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.LastName) && _getFieldByteCount(personalData.LastName, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.LastName))
                            validationResult = validationResult | PersonalDataValidationResult.FieldLastNameTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Sex) && _getFieldByteCount(personalData.Sex, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Sex))
                            validationResult = validationResult | PersonalDataValidationResult.FieldSexTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Street) && _getFieldByteCount(personalData.Street, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Street))
                            validationResult = validationResult | PersonalDataValidationResult.FieldStreetTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.Phone) && _getFieldByteCount(personalData.Phone, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.Phone))
                            validationResult = validationResult | PersonalDataValidationResult.FieldPhoneTooLong;
                        if (CardPersonalData.FieldIsSupported(CardType.Card6, PersonalDataField.ZipCode) && _getFieldByteCount(personalData.ZipCode, characterSet) > CardPersonalData.GetFieldMaxLength(CardType.Card6, PersonalDataField.ZipCode))
                            validationResult = validationResult | PersonalDataValidationResult.FieldZipCodeTooLong;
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
                    // These card types keep their supported fields in one shared area, so only the
                    // combined byte length is checked. Fields the card does not support add
                    // nothing to the total.
                    StringBuilder sb = new StringBuilder();

                    // Fields are joined with no separator, so the total is the plain sum of the
                    // field lengths. Example on Card8, where only the names are supported: "Anna"
                    // and "Berg" give 8 bytes against the limit of 23.
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.FirstName))
                        sb.Append(personalData.FirstName);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.LastName))
                        sb.Append(personalData.LastName);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Sex))
                        sb.Append(personalData.Sex);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.DateOfBirth))
                        sb.Append(personalData.DateOfBirth);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Club))
                        sb.Append(personalData.Club);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Email))
                        sb.Append(personalData.Email);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Phone))
                        sb.Append(personalData.Phone);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.City))
                        sb.Append(personalData.City);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Street))
                        sb.Append(personalData.Street);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.ZipCode))
                        sb.Append(personalData.ZipCode);
                    if (CardPersonalData.FieldIsSupported(cardType, PersonalDataField.Country))
                        sb.Append(personalData.Country);

                    characterCurrentCount = _getFieldByteCount(sb.ToString(), characterSet);
                    // For these card types GetFieldMaxLength returns the same value whatever the
                    // field, so asking for FirstName just reads the shared limit of 23 or 115.
                    characterMaxCount = CardPersonalData.GetFieldMaxLength(cardType, PersonalDataField.FirstName);
                    // A total equal to the limit passes. One byte over returns FieldsTooLong at
                    // once, with both out counts already set.
                    if (characterMaxCount < characterCurrentCount)
                        return PersonalDataValidationResult.FieldsTooLong;
                    break;
                default:
                    // Card types without a branch here, such as Card5, are rejected only after
                    // their fields were already cleaned.
                    return PersonalDataValidationResult.CardTypeNotSupported;
            }

            return validationResult;
        }

        /// <summary>
        /// Gets the maximum length of a field, based on cardtype.
        /// </summary>
        /// <param name="cardType">Type of the card.</param>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public static int GetFieldMaxLength(CardType cardType, PersonalDataField field)
        {
            // Limits are in bytes of encoded text, since ValidatePersonalData compares them with
            // byte counts rather than character counts.
            switch (cardType)
            {
                // Card6 has one fixed limit per field.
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
                    }
                    // A field without a Card6 entry leaves the inner switch and ends with the
                    // final 0.
                    break;
                // These types ignore the field and return one shared total: 23 bytes for this
                // group and 115 for the group below. Both lists match the card types
                // ValidatePersonalData measures as a total.
                case CardType.Card8:
                case CardType.Card9:
                case CardType.ComCardUp:
                    return 23;
                case CardType.Card10:
                case CardType.Card11:
                case CardType.PCard:
                case CardType.TCard:
                case CardType.ActiveCard:
                case CardType.ComCardPro:
                case CardType.ComCardAir:
                    return 115;
            }

            // Unknown card types give 0. ValidatePersonalData never reads this value, because its
            // default branch returns first.
            return 0;
        }

        /// <summary>
        /// Field name is a field of this type supported by the cardtype?
        /// </summary>
        /// <param name="cardType">Type of the card.</param>
        /// <param name="field">The field.</param>
        /// <returns>true, if supported</returns>
        public static bool FieldIsSupported(CardType cardType, PersonalDataField field)
        {
            // Support is decided by field group first and card type second. Any field not named
            // below is unsupported on every card.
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
                    // Detail fields are stored only by the seven card types listed. Card8, Card9,
                    // TCard and ComCardUp drop out to the final false, so on them only the names
                    // count toward the shared total.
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
                    }
                    break;
                case PersonalDataField.FirstName:
                case PersonalDataField.LastName:
                    // First and last names are supported on all eleven card types that
                    // ValidatePersonalData measures, Card6 included.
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
            // Reached only when a detail field is asked about for a card type outside the seven
            // listed above.
            return false;
        }

        /// <summary>
        /// Class of the competitor.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Class { get; set; }
        /// <summary>
        /// Private phone number of the competitor (16 chars max length).
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Phone { get; set; }
        /// <summary>
        /// Private City of the competitor (16 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string City { get; set; }
        /// <summary>
        /// Name of the club (36 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Club { get; set; }
        /// <summary>
        /// Country of the club/competitor (4 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Country { get; set; }
        /// <summary>
        /// Date of Birth of the competitor (YYYYMMDD; 10 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string DateOfBirth { get; set; }
        /// <summary>
        /// Get the localized date of birth
        /// </summary>
        public string DateOfBirthLocale
        {
            get
            {
                // Computed for display only. It carries no DataMember, so data contract
                // serialization leaves it out.
                if (string.IsNullOrEmpty(this.DateOfBirth))
                {
                    return string.Empty;
                }
                else
                {
                    // The starting value is overwritten by each TryParse call, so it never shows
                    // through in the result.
                    DateTime dobParsed = DateTime.MinValue;
                    // The stored yyyyMMdd form is parsed with a fixed culture, so it reads the
                    // same on every machine. Other text falls back to the current UI culture's
                    // rules. Example: "19850317" parses as 17 March 1985.
                    CultureInfo enCI = new CultureInfo("en-US");
                    CultureInfo curCI = CultureInfo.CurrentUICulture;

                    // ToString("d") formats with the current culture, not the UI culture used for
                    // the fallback parse, so the two can differ. In en-US the example shows as
                    // 3/17/1985.
                    if (DateTime.TryParseExact(this.DateOfBirth, "yyyyMMdd", enCI, DateTimeStyles.None, out dobParsed) ||
                        DateTime.TryParse(this.DateOfBirth, curCI, DateTimeStyles.None, out dobParsed))
                    {
                        // return localized version
                        return dobParsed.ToString("d");
                    }
                    else { 
                        // Text that neither parse accepts is shown exactly as stored.
                        return this.DateOfBirth;
                    }
                }
            }
        }
        /// <summary>
        /// Email (36 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Email { get; set; }
        /// <summary>
        /// Firstname (20 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string FirstName { get; set; }
        /// <summary>
        /// Lastname (20 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string LastName { get; set; }
        /// <summary>
        /// Sex of the competitor (4 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Sex { get; set; }
        /// <summary>
        /// Private street of the competitor (20 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Street { get; set; }
        /// <summary>
        /// Private zip code of the competitor (8 chars max length)
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ZipCode { get; set; }
        /// <summary>
        /// Unique ID, e.g. ISO-Code
        /// </summary>
        [DataMember(IsRequired = false)]
        public string UniqueId { get; set; }
        /// <summary>
        /// Start number of the competitor
        /// </summary>
        [DataMember(IsRequired = false)]
        public string StartNo { get; set; }
    }
}
