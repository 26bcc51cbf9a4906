using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// An SMS service that can also receive: RetrieveSMS returns the unread incoming messages and
    /// MarkSMSAsRead stops one being returned again. Used by OspreyDecoder
    /// and 014's OspreyReceiverViewBase.
    /// </summary>
    public abstract class SMSServiceBase : MediaMessageSenderBase
    {
        public override SocialMedia.SocialMediaType MessageType
        {
            get { return SocialMedia.SocialMediaType.SMS; }
        }

        public abstract SMSMessage[] RetrieveSMS();

        public abstract void MarkSMSAsRead(SMSMessage message);
    }
}
