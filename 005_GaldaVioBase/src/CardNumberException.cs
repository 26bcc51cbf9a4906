/*
 * Exception type that carries only a caller-supplied message and adds no data of its own.
 */
using System;

namespace GaldaVio.Base
{
    public class CardNumberException : Exception
    {
        public CardNumberException (string message) : base(message)
        {
        }
    }
}
