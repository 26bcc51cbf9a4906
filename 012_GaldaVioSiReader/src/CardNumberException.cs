/*
 * Exception that carries only a message, passed to Exception.
 */
using System;

namespace GaldaVio.SiReader
{
    public class CardNumberException : Exception
    {
        public CardNumberException(string message)
            : base(message)
        {
        }
    }
}
