using System;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// A failure the program expects and reports without stopping the work in hand (the download
    /// views catch it so that one failed print does not stop the next card).
    /// </summary>
    public class ExpectedException : ApplicationException
    {
        public ExpectedException(string message)
            : base(message)
        {
        }

        public ExpectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
