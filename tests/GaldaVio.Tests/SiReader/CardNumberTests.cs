using GaldaVio.Base;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// The card number rules that downloads, entries and imports rest on (012 CardNumber).
    /// </summary>
    public class CardNumberTests
    {
        [Fact]
        public void ParseValidateAndTypeFollowTheNumberRanges()
        {
            int cardNumber;
            Assert.True(CardNumber.TryParse(" 8001234 ", out cardNumber));
            Assert.Equal(8001234, cardNumber);
            Assert.False(CardNumber.TryParse("70000", out cardNumber));      // gap between the Card5 ranges
            Assert.False(CardNumber.TryParse("abc", out cardNumber));

            Assert.Equal(CardType.Card5, CardNumber.CardType(465535));
            Assert.Equal(CardType.Card6, CardNumber.CardType(500000));
            Assert.Equal(CardType.Siac, CardNumber.CardType(8001234));
            Assert.True(CardNumber.Validate(8001234));
            Assert.False(CardNumber.Validate(3500000));                       // allowable but of no known type
            Assert.True(CardNumber.CardTypeIs(9000001, CardType.SiCard10Or11));
            Assert.False(CardNumber.CardTypeIs(8001234, CardType.SiCard10Or11));
        }

        [Fact]
        public void FromBytesJoinsSeriesAndNumberAsTheStationSendsThem()
        {
            // Series 1 keeps the 16-bit number; series 2 to 4 get a decimal prefix; higher series
            // multiply by 65536 (122 * 65536 + 0x16D2 = 8001234).
            Assert.Equal(4660, CardNumber.FromBytes(1, 0x12, 0x34));
            Assert.Equal(304660, CardNumber.FromBytes(3, 0x12, 0x34));
            Assert.Equal(8001234, CardNumber.FromBytes(122, 0x16, 0xD2));
            // 5 * 65536 + 0xFFFF = 393215 lies in the gap between the Card5 series 3 and 4 ranges.
            Assert.Throws<GaldaVio.SiReader.CardNumberException>(() => CardNumber.FromBytes(5, 0xFF, 0xFF));
        }
    }
}
