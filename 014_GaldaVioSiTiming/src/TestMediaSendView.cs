/*
 * Sends one test message through one of two message sender implementations, using details typed
 * into the form. The sender instances are created in DelayedBuild and bound to a combo box that
 * does not allow a blank choice. WriteFile validates the form, copies it into a TestMediaMessage,
 * sets the chosen sender's connection string, opens the service, sends, reports the returned
 * status and closes the service. Access to the view depends on the licence product returned by
 * LicenceProductRequired.
 */
using GaldaVio.Base;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Linq;
using SocialMedia = GaldaVio.SiTimingBase.SocialMedia;

namespace GaldaVio.SiTiming
{
    public class TestMediaSendView : View<SiTiming>, IWriteFileView, ILicenceRestrictedView
    {

        private ComboBox3<MediaMessageSenderBase> mediaSender;
        private TextBoxText connectionString;
        private TextBoxText accountId;
        private TextBoxText body;
        private TextBoxText token;
        private TextBoxText secretKey;

        /// <summary>
        /// The combo box holds these same instances, so the selected sender is the object that gets
        /// configured, opened and closed when sending.
        /// </summary>
        private List<MediaMessageSenderBase> mediaMessageSenders = new List<MediaMessageSenderBase>();

        public TestMediaSendView(SiTiming application, View parentView)
            : base(application, parentView)
        { }

        protected override void DelayedBuild()
        {
            mediaMessageSenders.Add(new TheSMSWorks());
            mediaMessageSenders.Add(new TwitterHelper());

            mediaSender = new ComboBox3<MediaMessageSenderBase>(this);
            mediaSender.BlankMode = ComboBoxBlankMode.StaticNotAllowed;
            mediaSender.Label = "Service";
            mediaSender.SetDataDirect(mediaMessageSenders.ToArray());

            connectionString = new TextBoxText(this);
            connectionString.Label = "Connection String";

            accountId = new TextBoxText(this);
            accountId.Label = "Destination Account";

            body = new TextBoxText(this);
            body.Length = 160;
            body.Label = "Body";

            token = new TextBoxText(this);
            token.Label = "Token";
            // Token and secret key may be left empty; their values are copied into the message
            // either way.
            token.Required = false;

            secretKey = new TextBoxText(this);
            secretKey.Label = "Secret Key";
            secretKey.Required = false;

            Button btnSend = new Button(this);
            btnSend.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Test Media Send";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.ProductGaldavioOnlineResults;
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);
            ClearView();
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                TestMediaMessage message = new TestMediaMessage();
                // The message type comes from the selected sender, so the message matches the
                // service it is sent through.
                message.MessageType = mediaSender.Value.MessageType;
                message.AccountId = accountId.Value;
                message.MessageBody = body.Value;
                message.Token = token.Value;
                message.SecretKey = secretKey.Value;

                try
                {
                    // The connection string is set on the shared sender instance before opening,
                    // replacing whatever an earlier send used.
                    mediaSender.Value.ConnectionString = new ConnectionString(connectionString.Value);
                    mediaSender.Value.OpenService();
                    MessageSentStatus status = mediaSender.Value.SendMessage(message);
                    
                    if (status.SentOK)
                        Application.ShowMessage("Message sent.");
                    else
                        Application.ShowError(status.Error(Application));
                }
                catch (Exception ex)
                {
                    // Failures while connecting or sending are logged rather than reported through
                    // the status.
                    Application.LogException(ex);
                }
                finally
                {
                    // Runs whether the send succeeded, failed or threw, including when OpenService
                    // itself threw.
                    mediaSender.Value.CloseService();
                }
            }
        }

        /// <summary>
        /// Value type implementing IMediaMessage that holds only the form's values for a single
        /// send.
        /// </summary>
        private struct TestMediaMessage : IMediaMessage
        {
            public SocialMedia.SocialMediaType MessageType { get; set; }
            public string AccountId { get; set; }
            public string MessageBody { get; set; }
            public string Token { get; set; }
            public string SecretKey { get; set; }
        }
    }
}
