/*
 * Result of one attempt to send a message, built only through the static factories because the
 * constructor is private. Success sets just SentOK. Each Fail overload leaves SentOK false and
 * records either an error text with caller-chosen retry and attention flags, or an exception with
 * both flags forced on. Error turns whichever was recorded into text, and an exception takes
 * priority over the plain string.
 */
using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// Status of SMS/email message sent to competitor/organiser.
    /// </summary>
    public class MessageSentStatus
    {
        public static MessageSentStatus Success()
        {
            MessageSentStatus m = new MessageSentStatus();
            m.sentOK = true;
            return m;
        }
        
        /// <summary>
        /// Used when the remote service replied with a known failure, so the caller decides whether
        /// a retry makes sense and whether a person should look at it.
        /// </summary>
        public static MessageSentStatus Fail(string error, bool needRetry, bool flagAttention)
        {
            MessageSentStatus m = new MessageSentStatus();
            m.error = error;
            m.needRetry = needRetry;
            m.flagAttention = flagAttention;
            return m;
        }
        
        public static MessageSentStatus Fail(Exception e)
        {
            MessageSentStatus m = new MessageSentStatus();
            m.exception = e;
            m.needRetry = true;   // if it was an exception it could have been a temporary error
            m.flagAttention = true;
            return m;
        }
        
        /// <summary>
        /// Private so instances only come from the factories; every flag starts false and both text
        /// fields start null.
        /// </summary>
        private MessageSentStatus()
        {
        }

        private bool sentOK;
        public bool SentOK
        {
            get { return sentOK; }
        }
        
        private bool needRetry;
        public bool NeedRetry
        {
            get { return needRetry; }
        }

        private bool flagAttention;
        public bool FlagAttention
        {
            get { return flagAttention; }
        }
        
        private string error;
        private Exception exception;
        /// <summary>
        /// A recorded exception is formatted through the supplied Application. For a Success result
        /// neither field is set, so this returns null.
        /// </summary>
        public string Error(Application application)
        {
            if (exception != null)
                return application.ExceptionMessage(exception);
            
            return error;
        }
        
        public Exception Exception
        {
            get { return exception; }
        }
    }
}
