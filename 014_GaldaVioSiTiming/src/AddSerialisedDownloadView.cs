/*
 * Lets the user paste a download serialised as XML and store it against the current event.
 * ExtraValidation checks the text against the SiData.xsd schema and lists every error on the text
 * box. Save then deserialises the text inside a transaction and saves the download and its
 * punches. It also links the download to the SI-Card it should belong to, and the completion
 * delegate closes the view and reports where the download went.
 */
namespace GaldaVio.SiTiming
{
    using System;
    using GaldaVio.Data;
    using GaldaVio.Base;
    using GaldaVio.Base.SiData;
	using GaldaVio.SiTimingBase;
	using GaldaVio.WinBase;

    public class AddSerialisedDownloadView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView, ILicenceRestrictedView
    {
        private TextBoxText serialised;

        public AddSerialisedDownloadView(SiTiming application, View parentView)
            :
                base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            serialised = new TextBoxText(this);
            // The box has no length limit, so a whole XML document can be pasted.
            serialised.Length = Int32.MaxValue;
            serialised.Height = 250;

            Button save = new Button(this);
            save.Text = "Save";
            save.SetImage("Save.gif");
            save.ClickDelegate = SaveFromButton;
        }

        public override string GetName()
        {
            return "Add Serialised Download";
        }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.SiTiming;
        }

        protected override bool ExtraValidation()
        {
            bool extraValid = base.ExtraValidation();
            // Empty text skips the schema check here.
            if (!String.IsNullOrEmpty(serialised.Value))
            {
                XmlSerialisationHelper.DeserialisedWithErrors<XDownloadData> errors = XmlSerialisationHelper.DeserialiseWithErrors<XDownloadData>(serialised.Value, "SiData.xsd");
                if (errors.Errors.Length > 0)
                {
                    // Every schema error is listed, one per line, below the heading and a blank
                    // line.
                    serialised.ValidationError = "Invalid XML:\r\n\r\n" + String.Join("\r\n", errors.Errors);
                    extraValid = false;
                }
            }
            return extraValid;
        }

        private void SaveFromButton()
        {
            // The button goes through the application's Save action rather than calling Save
            // directly.
            Application.DoAction(WinAction.Save);
        }

        public void Save()
        {
            // This is set inside the transaction delegate and read afterwards by the second
            // delegate to choose the message.
            SiCard siCard = null;
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                siCard = SaveDownload(transaction);
            },
            delegate
            {
                Application.CloseView();
                string siCardMessage = "Download saved.";
                // Null means no SI-Card matched, so the download stays in the unidentified pool.
                if (siCard == null)
                {
                    siCardMessage = "Download saved to unidentified pool.";
                }
                else
                {
                    siCardMessage = "Download saved to " + siCard.EntryEvent.RecordRepresentationLong + ".";
                }
                Application.ShowMessage(siCardMessage);
            });
        }

        private SiCard SaveDownload(DataTransaction transaction)
        {
            // The download is bound to the view's current event from DataTableCacheGet.Event.
            Download download = new Download(DataTableCacheGet.Event, XDownloadData.DeserialiseDownload(serialised.Value));
            download.SaveAndPunches(transaction);
            SiCard siCard = SiCardDownload.SiCardShouldBe(download);
            if (siCard != null)
            {
                // need a new SiCardDownload because otherwise the originalRecord property of the download throws up an integrity error that the card has been changed
                new SiCardDownload(siCard, download).Save(transaction);
                // When the event allows card reuse, punches for the card are looked up again after
                // the new link is saved.
                if (DataTableCacheGet.Event.AllowCardReuse)
                {
                    siCard.FindPunches(transaction);
                }
            }
            return siCard;
        }
    }
}
