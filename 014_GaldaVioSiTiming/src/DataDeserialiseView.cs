using System;
using System.Linq;
using System.Text;
using System.IO;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is the View to import (deserialise) GaldaVio Data.
    /// </summary>
    public class DataDeserialiseView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile filename;

        /// <summary>
        /// Create a new DataDeserialiseView using super View code.
        /// </summary>
        /// <param name="application">The application hosting the View.</param>
        /// <param name="parentView">The View that opened this View.</param>
        public DataDeserialiseView(SiTiming application, View parentView)
            : base(application, parentView, false)
        { }
        
        /// <summary>
        /// Build the contents on the first open (but after constructor and after OpenStartup)
        /// </summary>
        /// <remarks>
        /// Although this code is called on IWin.OpenStartup and IWin.OpenMenu, it is only called once in the parent View's life as IWin.OpenEnd calls this if necessary.
        /// This method is only called if the View's the first to open. Consider caching object values in here if they are reused and may be slow to fetch.
        /// </remarks>
        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "Filename";
            filename.SetFileExtension(".xml");

            Button submitDataButton = new Button(this);
            submitDataButton.SetAction(WinAction.ReadFile);
        }

        /// <summary>
        /// Get the name of this View, used for TabPage text.
        /// </summary>
        /// <returns>The name of this View.</returns>
        public override string GetName()
        {
            return "Deserialise GaldaVio Data";
        }
        
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.TimingProjectorResults;
        }

        /// <summary>
        /// Read the file in, deserialise it and then show a prompt.
        /// </summary>
        public void ReadFile()
        {
            if (ValidateView())
            {
                GaldaVio.Base.XmlSerialisationHelper.DeserialisedWithErrors<GaldaVio.Base.SiData.XSiData> data = null;

                try
                {
                    // Open the file and read the data in
                    using (TextReader file = new StreamReader(this.filename.Value))
                    {
                        data = Base.XmlSerialisationHelper.DeserialiseWithErrors<Base.SiData.XSiData>(file);
                    }
                }
                catch (Exception ex)
                {
                    Application.LogException(ex);
                }

                // A null result means reading or parsing failed and the exception was already
                // logged, so nothing is shown to the user.
                if (data == null)
                    return;

                // Any parse error blocks the save entirely; a partial import is never offered.
                if (data.Errors.Length > 0)
                {
                    // Show the error
                    Application.ShowError(string.Join("\r\n", data.Errors));
                }
                else if (data.Config != null)
                {
                    // Build the message
                    StringBuilder message = new StringBuilder();
                    message.Append("Read ");

                    // A missing download or punch array is reported as zero, so a file holding
                    // only one kind of data still produces a prompt.
                    if (data.Config.XDownloadData != null)
                        message.Append(data.Config.XDownloadData.Length.ToString());
                    else
                        message.Append("0");

                    message.Append(" downloads and ");

                    if (data.Config.XPunchData != null)
                        message.Append(data.Config.XPunchData.Length.ToString());
                    else
                        message.Append("0");

                    message.Append(" non-download punches.\r\n\r\nSave to database?");

                    // Show the details
                    Application.ShowQuestion(message.ToString(),
                        () =>
                        {
                            // Save the data
                            DataTableCacheGet.Event.SaveSiDataFromDeserialise(data.Config, Application.LogException);

                            Application.ShowMessage("GaldaVio data saved.");
                        });
                }
            }
        }
        
    }
}
