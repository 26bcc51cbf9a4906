/*
 * Immutable pairing of a competitor's display text with card numbers, set once in the constructor;
 * the array is held and returned as given, not copied.
 */
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase {
    public class CompetitorForCalculatedResult {

        private string representation;
        private CardNumber[] cardNumbers;

        public CompetitorForCalculatedResult(string representation, CardNumber[] cardNumbers) {
            this.representation = representation;
            this.cardNumbers = cardNumbers;
        }

        public string Representation { get { return this.representation; } }
        public CardNumber[] CardNumbers { get { return this.cardNumbers; } }

    }

}
