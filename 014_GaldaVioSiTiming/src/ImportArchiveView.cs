/*
 * Imports a card archive CSV either from a local file or from an online service reached by HTTP
 * GET. Configure shows one set of inputs per source and makes only the visible ones required, so
 * validation checks only the active source. ReadFile validates, asks the confirmation questions,
 * and only then runs rf, which performs the import and shows the result in the log. For downloads,
 * the service URL and password are saved to the ini file at import time, and OpenViewShowData
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Web;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportArchiveView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, IReadFileView
    {
        /// <summary>
        /// Shared prefix for the ini keys used by the service URL control and the password.
        /// </summary>
        private const string IniPrefix = "SiUKArchive";

        private const string IniPassword = IniPrefix + "Password";

        private DropDownList<bool> download;
        private Label warning;
        private CsvControl csvControl;
        private ServiceUrlControl serviceUrlControl;
        private TextBoxText password;
        private CheckBox gdprForDownload;
        private Label gdprForDownload1;
        private Label gdprForDownload2;
        private DropDownList<MembershipTypeConfig> membershipType;
        private ProgressBar progress;
        private LogWindowReportable log;

        public ImportArchiveView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            #region Initialise Controls

            download = new DropDownList<bool>(this);
            download.Label = "File Source";
            // Clearing the list falls back to its first entry, Local File, so download.Value
            // always names a source.
            download.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            download.ChangeDelegate = ChangeSource;
            download.Data = new List<DropDownList<bool>.DropDownListData> { new DropDownList<bool>.DropDownListData("Local File", false), new DropDownList<bool>.DropDownListData("GaldaVio Online Archive", true) }.ToArray();

            // Shown only for the local-file source; see Configure.
            warning = Application.CreateFileFormatChangedWarning(this, new Date(2023, 9, 1), true);

            csvControl = new CsvControl(this, true);
            csvControl.Label = "Filename";

            serviceUrlControl = new ServiceUrlControl(this, IniPrefix + "ServiceUrl", "https://archive.example/sicard_archive/clubs/p_download_archive_sitiming.php");

            password = new TextBoxText(this);
            password.Label = "Password";

            gdprForDownload = new CheckBox(this);
            gdprForDownload.Text = "I undertake to do the following:";

            gdprForDownload1 = new Label(this);
            gdprForDownload1.Text = "1. Only use the downloaded Information within " + Application.Name + ".";

            gdprForDownload2 = new Label(this);
            gdprForDownload2.Text = "2. To take reasonable security precautions to keep confidential the Information.";

            membershipType = new DropDownList<MembershipTypeConfig>(this);
            membershipType.Label = "Membership Type";

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            progress = new ProgressBar(this);

            log = new LogWindowReportable(this);
            #endregion
        }

        protected override Action[] Actions
        {
            get
            {
                // Adds a sample-file action to those inherited from the base view.
                return new List<Action>(base.Actions) {
        this.Application.ShowSampleFile("SiTimingArchive.csv", "Sample File")}.ToArray();
            }
        }

        public override string GetName()
        {
            return "Import " + Application.Name + " File";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            serviceUrlControl.ReadFromIni();
            password.Value = Application.GetIniSetting(IniPassword);

            List<DropDownList<MembershipTypeConfig>.DropDownListData> datas = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();
            // The first choice carries a null value and means the import has no membership
            // information.
            datas.Add(new DropDownList<MembershipTypeConfig>.DropDownListData("<No Membership Information>", null));

            foreach (MembershipTypeConfig membershipTypeConfig in this.DataTableCacheGet.Singleton.CardArchiveMembershipTypesAll)
            {
                datas.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(membershipTypeConfig.Name, membershipTypeConfig));
            }
            membershipType.Data = datas.ToArray();

            Configure();
        }
        
        private void ChangeSource()
        {
            Configure();
        }

        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();
            // The agreement tick is required only for downloads; the local-file path ignores it.
            if (download.Value && !gdprForDownload.Value)
            {
                gdprForDownload.ValidationError = "You must agree to the terms before downloading.";
                result = false;
            }
            return result;
        }

        private void Configure()
        {
            // Local-file controls and download controls are never visible together, because each
            // follows download.Value or its negation.
            warning.Visible = !download.Value;

            csvControl.Visible = !download.Value;
            csvControl.Required = !download.Value;

            serviceUrlControl.Visible = download.Value;
            serviceUrlControl.Required = download.Value;
            password.Visible = download.Value;
            password.Required = download.Value;

            gdprForDownload.Visible = download.Value;
            gdprForDownload1.Visible = download.Value;
            gdprForDownload2.Visible = download.Value;

            membershipType.Visible = !download.Value;
            membershipType.Required = !download.Value;
        }

        #region IReadFileView Members

        public void ReadFile()
        {
            if (ValidateView())
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();
                if (download.Value)
                {
                    // The service URL control may add its own questions before a download.
                    questions.AddRange(serviceUrlControl.StartQuestions());
                }
                // If there are no other questions, a plain confirmation is added so the import is
                // always confirmed first.
                if (questions.Count == 0)
                {
                    questions.Add(new MultipleQuestion("Import Archive file?", true, null, null));
                }
                // The import runs only through this callback, after the questions have been
                // answered.
                Application.MultipleQuestions(questions.ToArray(), () => rf());
            }
        }

        #endregion

        private bool rf()
        {
            ProcessingResultWithCount result;

            if (!download.Value)
            {
                // Local imports use the membership type chosen in the list and the file details
                // from the CSV control.
                result = ImportExportCSVArchive.ImportArchive(Application, Application.Database, membershipType.Value,
                                                                 progress, this.csvControl.Filename, this.csvControl.FileDetails);
            }
            else
            {
                // The settings are written before the request, so they persist even if the
                // download fails.
                serviceUrlControl.WriteToIni();
                Application.WriteIniSetting(IniPassword, password.Value);

                // Downloads always use a fixed standard membership type; the membership list is
                // hidden for this source.
                MembershipTypeConfig membershipType = MembershipTypeHelper.GetStandardType(MembershipTypeHelper.Standard.BritishOrienteering);

                string serviceUri = serviceUrlControl.Value;
                // The organisation comes from the active licence's club, and both query values are
                // URL-encoded.
                serviceUri += "?organisation=" + HttpUtility.UrlEncode(Application.Database.ActiveLicence.LicenceDetails.Club);
                serviceUri += "&password=" + HttpUtility.UrlEncode(password.Value);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serviceUri);
                request.KeepAlive = true;
                // The timeout is in milliseconds, so 600000 gives the request up to ten minutes.
                request.Timeout = 600000;
                request.Method = "GET";

                // CommonFunctions.GetWebResponse is given HttpStatusCode.OK as the expected
                // status.
                using (HttpWebResponse response = CommonFunctions.GetWebResponse(request, HttpStatusCode.OK))
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // The downloaded stream is parsed as comma-separated, with double quotes
                        // as the quote character.
                        result = (ImportExportCSVArchive.ImportArchive(Application, Application.Database, membershipType, progress, responseStream, new CSV.FileDetails(",", "\"")));
                    }

                }
            }

            // Both sources end here, so the log reports either kind of import the same way.
            log.ShowReport(result);
            return true;
        }
    }
}
