using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A text message to or from a mobile number (such as an Osprey station's reports and the
    /// requests sent back to it). Sent is when it was sent: given for a received message, now for
    /// one made here.
    /// </summary>
    public class SMSMessage
    {
        public SMSMessage(string mobileNumber, string messageBody, DateTime? sent = null)
        {
            MobileNumber = mobileNumber;
            MessageBody = messageBody;
            Sent = sent ?? DateTime.Now;
        }

        public string MobileNumber { get; private set; }
        public string MessageBody { get; private set; }
        public DateTime Sent { get; private set; }
    }
}
