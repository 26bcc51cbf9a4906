using System;

namespace GaldaVio.SiReader
{
    /// <summary>
    /// Throws when a not allowable Cardnumber was created.
    /// </summary>
    [Serializable()]
    public class CardNumberException : ApplicationException
    {
        /// <summary>
        /// Initialises a new CardNumberException.
        /// </summary>
        /// <param name="text">Exception Message.</param>
        public CardNumberException(string text) : base(text) { }
    }
}
