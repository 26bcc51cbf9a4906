using System;

namespace GaldaVio.SiReader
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
        /// Gets the CardType. Null if CardType could not be determined.
        /// </summary>
        public CardType? CardType
        {
            get
            {
                // The thresholds must stay in ascending order, because each test relies on the
                // earlier ones having failed. AttLog numbers fall into the null band below
                // 6000000.
                if (AsInt < 500000)
                    return SiReader.CardType.Card5;
                if (AsInt < 1000000)
                    return SiReader.CardType.Card6;
                if (AsInt < 2000000)
                    return SiReader.CardType.Card9;
                if (AsInt < 3000000)
                    return SiReader.CardType.Card8;
                if (AsInt < 4000000)
                    return null;
                if (AsInt < 5000000)
                    return SiReader.CardType.pCard;
                if (AsInt < 6000000)
                    return null;
                if (AsInt < 7000000)
                    return SiReader.CardType.tCard;
                if (AsInt < 8000000)
                    return SiReader.CardType.Card10;
                if (AsInt < 9000000)
                    return SiReader.CardType.Siac;
                if (AsInt < 10000000)
                    return SiReader.CardType.Card11;
                // Card6star covers 0xFF0000-0xFFFFFF, which is 16711680-16777215.
                if (AsInt >= 0xFF0000 && AsInt <= 0xFFFFFF)
                    return SiReader.CardType.Card6star;
                return null;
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
