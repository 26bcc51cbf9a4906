using System;
using GaldaVio.SiReader;

namespace GaldaVio.Base
{
    /// <summary>
    /// Represents the number of an SI card.
    /// </summary>
    [Serializable]
    public class CardNumber
    {
        private int cardNumberAsInt;

        /// <summary>
        /// Greatest allowable number for Card5 (465535).
        /// </summary>
        public static readonly CardNumber MaxCard5 = new CardNumber(465535);

        /// <summary>
        /// Standard SI cards are called SIAC, SI6 and SI5.
        /// Additionally there are AttLogCards named U00000 to U65535.
        /// If true, reading AttLogCards is allowed.
        /// </summary>
        public static bool AttLogCardsAllowed = false;

        /// <summary>
        /// Compares two CardNumbers.
        /// </summary>
        /// <param name="x">First CardNumber.</param>
        /// <param name="y">Second CardNumber.</param>
        /// <returns>1 if First CardNumber is greater, 0 if equal or -1 if Second CardNumber is greater.</returns>
        public static int Compare(CardNumber x, CardNumber y)
        {
            return x.AsInt.CompareTo(y.AsInt);
        }

        /// <summary>
        /// Compares two CardNumbers.
        /// </summary>
        public static bool operator ==(CardNumber x, CardNumber y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Casting to object avoids calling this operator recursively.
            if ((object)x == null || (object)y == null) return false;
            return x.Equals(y);
        }

        /// <summary>
        /// Compares two CardNumbers.
        /// </summary>
        public static bool operator !=(CardNumber x, CardNumber y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Returns a new CardNumber with the value 0, used as trigger card number.
        /// </summary>
        public static CardNumber TriggerCardNumber
        {
            // Returns a new instance on every call, so compare it with == and not by reference.
            get { return new CardNumber(0); }
        }

        private static string FormatAttLogNumber(string prefix, int number)
        {
            // Pads to five digits, e.g. 42 gives "0000042" and then "00042". ToString passes only
            // values 0-65535, so five digits are always enough.
            string cardNumber = "00000" + number;
            cardNumber = cardNumber.Substring(cardNumber.Length - 5);
            return prefix + cardNumber;
        }

        /// <summary>
        /// Initialises a new CardNumber.
        /// </summary>
        /// <param name="series">CardNumber Series.</param>
        /// <param name="high">High part of SIAC.</param>
        /// <param name="low">Low part of SIAC.</param>
        public CardNumber(byte series, byte high, byte low)
        {
            // Joins the two bytes into a 16-bit value, e.g. high 0x12, low 0x34 gives 4660.
            int number = (high << 8) + low;

            // Series 1 keeps the plain 16-bit number. Series 2 to 4 are shown with a decimal
            // prefix (series 3 with 4660 gives 304660). Any other series is multiplied by 65536,
            // so series 85 lands in the AttLog block.
            switch (series)
            {
                case 1:
                    Initialise(number);
                    break;
                case 2:
                case 3:
                case 4:
                    Initialise(series * 100000 + number);
                    break;
                default:
                    Initialise(series * 65536 + number);
                    break;
            }
        }

        /// <summary>
        /// Initialises a new CardNumber.
        /// </summary>
        /// <param name="cardNumber">CardNumber as String.</param>
        public CardNumber(string cardNumber)
        {
            string numberAsString = cardNumber;
            int offset = 0;
            if (AttLogCardsAllowed && numberAsString.StartsWith("U"))
            {
                numberAsString = numberAsString.Substring(1);
                // Moves U-numbers into the AttLog block: 65536 * 85 = 5570560, so "U00123" becomes
                // 5570683. ToString reverses this. When AttLogCardsAllowed is false, a leading "U"
                // is left in place, TryParse fails and a CardNumberException is thrown.
                offset = 65536 * 85;
            }

            int number;
            if (int.TryParse(numberAsString, out number))
            {
                Initialise(offset+number);
            }
            else
            {
                throw new CardNumberException("SI-Card must be a number: " + cardNumber);
            }
        }

        /// <summary>
        /// Initialises a new CardNumber.
        /// </summary>
        /// <param name="cardNumberAsInt">CardNumber as int.</param>
        public CardNumber(int cardNumberAsInt)
        {
            Initialise(cardNumberAsInt);
        }

        private void Initialise(int cardNumberAsInt)
        {
            // The value is stored before validation so that the exception message can show the
            // rejected number through ToString.
            this.cardNumberAsInt = cardNumberAsInt;

            bool isError = false;

            // The checks reject the gaps between the Card5 ranges 1-65535, 200000-265535,
            // 300000-365535 and 400000-465535. The whole 100000 block is rejected because series 1
            // never adds an offset.
            if (cardNumberAsInt > 16777216)
                isError = true;
            else if (cardNumberAsInt > 65535 && cardNumberAsInt < 100000)
                isError = true;
            else if (cardNumberAsInt >= 100000 && cardNumberAsInt < 200000)
                isError = true;
            else if (cardNumberAsInt > 265535 && cardNumberAsInt < 300000)
                isError = true;
            else if (cardNumberAsInt > 365535 && cardNumberAsInt < 400000)
                isError = true;
            else if (cardNumberAsInt > 465535 && cardNumberAsInt < 500000)
                isError = true;
            else if (cardNumberAsInt>=65536*85 && cardNumberAsInt<65536*86 && !AttLogCardsAllowed)
                isError = true;

            if (isError)
                throw new CardNumberException("SI-Card not an allowable number: " + this.ToString());
        }

        /// <summary>
        /// Gets the Cardnumber as an Integer.
        /// </summary>
        public int AsInt
        {
            get { return this.cardNumberAsInt; }
        }

        /// <summary>
        /// Gets the CardType of a card number. Null if CardType could not be determined.
        /// </summary>
        public static CardType? CardType(int cardNumber)
        {
                // The thresholds must stay in ascending order, because each test relies on the
                // earlier ones having failed. AttLog numbers fall into the null band below
                // 6000000.
                if (cardNumber < 500000)
                    return Base.CardType.Card5;
                if (cardNumber < 1000000)
                    return Base.CardType.Card6;
                if (cardNumber < 2000000)
                    return Base.CardType.Card9;
                if (cardNumber < 3000000)
                    return Base.CardType.Card8;
                if (cardNumber < 4000000)
                    return null;
                if (cardNumber < 5000000)
                    return Base.CardType.pCard;
                if (cardNumber < 6000000)
                    return null;
                if (cardNumber < 7000000)
                    return Base.CardType.tCard;
                if (cardNumber < 8000000)
                    return Base.CardType.Card10;
                if (cardNumber < 9000000)
                    return Base.CardType.Siac;
                if (cardNumber < 10000000)
                    return Base.CardType.Card11;
                // Card6star covers 0xFF0000-0xFFFFFF, which is 16711680-16777215.
                if (cardNumber >= 0xFF0000 && cardNumber <= 0xFFFFFF)
                    return Base.CardType.Card6star;
                return null;
        }

        /// <summary>
        /// Parses a card number as the string constructor does (a "U" prefix only when
        /// AttLogCardsAllowed); false when it is not an allowable number.
        /// </summary>
        public static bool TryParse(string text, out int cardNumber)
        {
            cardNumber = 0;
            if (text == null)
            {
                return false;
            }
            try
            {
                cardNumber = new CardNumber(text.Trim()).AsInt;
                return true;
            }
            catch (CardNumberException)
            {
                return false;
            }
        }

        /// <summary>
        /// True for a number of 1 or more that the constructor accepts and whose CardType is
        /// known.
        /// </summary>
        public static bool Validate(int cardNumber)
        {
            try
            {
                new CardNumber(cardNumber);
            }
            catch (CardNumberException)
            {
                return false;
            }
            return cardNumber > 0 && CardType(cardNumber).HasValue;
        }

        /// <summary>
        /// The card number from the three bytes a station sends, as the byte constructor builds
        /// it.
        /// </summary>
        public static int FromBytes(byte series, byte high, byte low)
        {
            return new CardNumber(series, high, low).AsInt;
        }

        /// <summary>
        /// True when the number's CardType is one of the types in cardType.
        /// </summary>
        public static bool CardTypeIs(int cardNumber, CardType cardType)
        {
            CardType? type = CardType(cardNumber);
            return type.HasValue && (type.Value & cardType) != 0;
        }

        /// <summary>
        /// Lowest number CardType gives the type for. Types without a number range of their own
        /// (combinations, fCard, None) give an empty range, Min above Max.
        /// </summary>
        public static int MinCardNumberForType(CardType cardType)
        {
            switch (cardType)
            {
                case Base.CardType.Card5: return 1;
                case Base.CardType.Card6: return 500000;
                case Base.CardType.Card9: return 1000000;
                case Base.CardType.Card8: return 2000000;
                case Base.CardType.pCard: return 4000000;
                case Base.CardType.tCard: return 6000000;
                case Base.CardType.Card10: return 7000000;
                case Base.CardType.Siac: return 8000000;
                case Base.CardType.Card11: return 9000000;
                case Base.CardType.Card6star: return 0xFF0000;
                default: return 1;
            }
        }

        /// <summary>
        /// Highest number CardType gives the type for; see MinCardNumberForType.
        /// </summary>
        public static int MaxCardNumberForType(CardType cardType)
        {
            switch (cardType)
            {
                case Base.CardType.Card5: return MaxCard5.AsInt;
                case Base.CardType.Card6: return 999999;
                case Base.CardType.Card9: return 1999999;
                case Base.CardType.Card8: return 2999999;
                case Base.CardType.pCard: return 4999999;
                case Base.CardType.tCard: return 6999999;
                case Base.CardType.Card10: return 7999999;
                case Base.CardType.Siac: return 8999999;
                case Base.CardType.Card11: return 9999999;
                case Base.CardType.Card6star: return 0xFFFFFF;
                default: return 0;
            }
        }

        /// <summary>
        /// Checks if two CardNumbers are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CardNumber)
                return CardNumber.Compare(this, obj as CardNumber) == 0;
            // Any object that is not a CardNumber, including null, is compared by reference and so
            // is never equal.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the hashcode of the Cardnumber.
        /// </summary>
        public override int GetHashCode()
        {
            return this.cardNumberAsInt.GetHashCode();
        }

        /// <summary>
        /// Gets the Cardnumber as String.
        /// </summary>
        public override string ToString()
        {
            if (cardNumberAsInt >= 65536 * 85 && cardNumberAsInt < 65536 * 86)
                return FormatAttLogNumber("U", cardNumberAsInt - 65536 * 85);
            return this.cardNumberAsInt.ToString();
        }
    }
}
