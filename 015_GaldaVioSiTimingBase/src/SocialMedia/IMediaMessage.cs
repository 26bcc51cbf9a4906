namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// One message for a media sender: which service it is for, the destination account (a mobile
    /// number for SMS), the text, and the optional per-message credentials some services need.
    /// Used by MessageQueue rows and 014's TestMediaSendView.
    /// </summary>
    public interface IMediaMessage
    {
        SocialMedia.SocialMediaType MessageType { get; }
        string AccountId { get; }
        string MessageBody { get; }
        string Token { get; }
        string SecretKey { get; }
    }
}
