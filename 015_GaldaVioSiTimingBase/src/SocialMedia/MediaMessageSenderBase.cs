using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A service that sends messages of one SocialMediaType (SMS, X, ...). The caller sets
    /// ConnectionString, calls OpenService, sends any number of messages and calls CloseService.
    /// Used by OspreyDecoder and 014's TestMediaSendView.
    /// </summary>
    public abstract class MediaMessageSenderBase
    {
        /// <summary>The kind of message this sender delivers.</summary>
        public abstract SocialMedia.SocialMediaType MessageType { get; }

        /// <summary>Service settings (keys depend on the service, e.g. sender and token).</summary>
        public ConnectionString ConnectionString { get; set; }

        public virtual void OpenService() { }

        public virtual void CloseService() { }

        /// <summary>Sends one message; failures come back in the status rather than as exceptions.</summary>
        public abstract MessageSentStatus SendMessage(IMediaMessage message);

        /// <summary>Sends a text message to the SMS message's mobile number.</summary>
        public MessageSentStatus SendMessage(SMSMessage sms)
        {
            return SendMessage(new SimpleMediaMessage(MessageType, sms.MobileNumber, sms.MessageBody));
        }

        /// <summary>Name shown when a sender is chosen from a list.</summary>
        public virtual string DisplayName
        {
            get { return CommonFunctions.FormatEnumName(MessageType.ToString()); }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// "2 SMS and 1 X messages sent" style summary of per-type counts; types with a zero count
        /// are left out, and "No messages sent" is returned when every count is zero.
        /// </summary>
        public static string SentDescription(Dictionary<SocialMedia.SocialMediaType, int> counts, string sentWord)
        {
            List<string> parts = counts == null ? new List<string>()
                : counts.Where(kvp => kvp.Value > 0).OrderBy(kvp => kvp.Key).Select(kvp => kvp.Value + " " + CommonFunctions.FormatEnumName(kvp.Key.ToString())).ToList();
            if (parts.Count == 0)
                return "No messages " + sentWord;
            string joined = parts.Count == 1 ? parts[0] : string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[parts.Count - 1];
            return joined + (counts.Where(kvp => kvp.Value > 0).Sum(kvp => kvp.Value) == 1 ? " message " : " messages ") + sentWord;
        }

        private struct SimpleMediaMessage : IMediaMessage
        {
            public SimpleMediaMessage(SocialMedia.SocialMediaType type, string accountId, string body)
            {
                MessageType = type;
                AccountId = accountId;
                MessageBody = body;
                Token = null;
                SecretKey = null;
            }

            public SocialMedia.SocialMediaType MessageType { get; private set; }
            public string AccountId { get; private set; }
            public string MessageBody { get; private set; }
            public string Token { get; private set; }
            public string SecretKey { get; private set; }
        }
    }
}
