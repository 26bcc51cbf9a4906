/*
 * Controls added to a host view for browsing folders held by the online results web service. These
 * are a timeout, a year picker, a retry button, a licence notice and a club picker. OpenControl
 * fills the year list around a default date and resets the failure flag and club list. Changing
 * the year or club, or pressing retry, calls ListFolders. With club permissioning licensed, that
 * call first fetches the club list, and once a club is chosen later calls fetch folders. Without
 * that licence, folders are fetched directly. The service returns one field per line; these are
 * grouped into FolderData records and passed to the ShowFoldersYear callback. Configure recomputes
 * visibility after every fetch and every visibility change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    public class LoadOnlineControl<T> : IControl where T : DataTableCacheGetSingleton {
        /// <summary>
        /// The year list covers two years before the default year through one year after it; for a
        /// default year Y that is Y-2, Y-1, Y and Y+1.
        /// </summary>
        private const int YearsBeforeDefault = 2;
        private const int YearsAfterDefault = 1;
        
        private View<SiTiming, SiTimingDatabase, T> view;

        public delegate void LogMessageDelegate(string message);
        public delegate void ShowFoldersYear(FolderData[] folders);

        private ShowFoldersYear showFoldersYear;
        private LogMessageDelegate logMessage;

        /// <summary>
        /// Set by every web-service fetch. It shows the retry button and makes CanAddNewFolder
        /// return false until a later fetch succeeds or OpenControl resets it.
        /// </summary>
        private bool failedToGetFoldersData;

        /// <summary>
        /// The value of this spin box is passed to the web-service call as its timeout in minutes.
        /// </summary>
        private SpinBox timeoutMins;
        private DropDownList<int> yearSelector;
        private Button tryAgain;
        private Label upgradeLicence;
        private DropDownList<string> clubs;

        /// <summary>
        /// Kept separately because Configure combines it with the licence and failure state each
        /// time it runs, instead of the individual controls holding their own visibility.
        /// </summary>
        private bool visible = true;

        public LoadOnlineControl(View<SiTiming, SiTimingDatabase, T> view, ShowFoldersYear showFoldersYear, LogMessageDelegate logMessage) {
            this.view = view;

            this.showFoldersYear = showFoldersYear;
            this.logMessage = logMessage;

            this.timeoutMins = new SpinBox(view);
            this.timeoutMins.Text = "Timeout (mins)";
            this.timeoutMins.SetRange(1, 1, 20, 1);

            this.yearSelector = new DropDownList<int>(view);
            this.yearSelector.Label = "Year";
            this.yearSelector.ChangeDelegate = this.ChangeYear;

            this.tryAgain = new Button(view);
            this.tryAgain.Text = "Retry Get Folders";
            this.tryAgain.ClickDelegate = delegate {
                this.ListFolders();
            };

            this.upgradeLicence = new Label(view);
            this.upgradeLicence.SetFont(Label.FontType.Default, System.Drawing.Color.Red);
            this.upgradeLicence.Text = "This feature is not available with your current licence. To automatically load results online please visit www.eventtiming.example to upgrade your licence.";

            this.clubs = new DropDownList<string>(view);
            this.clubs.Label = "Select Club/Organisation";
            this.clubs.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.clubs.ChangeDelegate = this.ChangeClub;
        }

        private void ChangeYear() {
            this.ListFolders();
        }

        private void ChangeClub() {
            this.ListFolders();
        }

        public void OpenControl(Date defaultDate) {
            int year = defaultDate.Year;
            List<int> allYears = new List<int>();
            for (int i = year - YearsBeforeDefault; i <= year + YearsAfterDefault; ++i) {
                allYears.Add(i);
            }
            this.yearSelector.SetDataDirect(allYears.ToArray());
            this.yearSelector.Value = year;

            this.failedToGetFoldersData = false;
            // Emptying the club list makes the next ListFolders call fetch the clubs again before
            // any folders are shown.
            this.clubs.SetDataDirect(new string[0]);

            this.Configure();
        }

        private void Configure() {
            this.timeoutMins.Visible = this.visible;
            this.yearSelector.Visible = this.visible;
            this.tryAgain.Visible = this.visible && this.failedToGetFoldersData;
            // The red notice appears only when online downloading is not licensed, and the club
            // picker only when club permissioning is licensed. The two licence checks are
            // independent.
            this.upgradeLicence.Visible = this.visible && !this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.OnlineDownloading);
            this.clubs.Visible = this.visible && this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsUploadingAndDownloadingClubPermissioning);
            // A club is required only while the picker is visible.
            this.clubs.Required = this.clubs.Visible;
        }

        public void ListFolders() {
            if (!this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsUploadingAndDownloadingClubPermissioning)) {
                this.DoShowFoldersYear();
            }
            else {
                // The first call with permissioning fills the club list and shows no folders. A
                // later call shows folders only if a club is selected, and otherwise does nothing.
                if (this.clubs.Data.Length == 0) {
                    this.clubs.SetDataDirect(this.ListFoldersInternal(OnlineResultsCommand.ListClubs));
                }
                else {
                    if (this.clubs.ValueSelected) {
                        this.DoShowFoldersYear();
                    }
                }
            }
        }

        private string[] ListFoldersInternal(OnlineResultsCommand command) {
            // Without the online-downloading licence, the service is not called and the failure
            // flag keeps its previous value.
            if (!this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.OnlineDownloading)) {
                return new string[0];
            }
            else {
                List<string> foldersTemp = new List<string>();
                // Each response line becomes one entry. The failure flag is the inverse of the
                // call's success, so a failed call is recorded even if some lines were read.
                this.failedToGetFoldersData = !this.CallWebService(command, null, null, null, delegate(StreamReader responseStream) {
                    while (!responseStream.EndOfStream) {
                        foldersTemp.Add(responseStream.ReadLine());
                    }
                });
                // Runs before the result is checked, so the retry button reflects this fetch's
                // outcome.
                this.Configure();
                if (this.failedToGetFoldersData) {
                    this.view.Application.ShowError("Failed to get folder list from web service. Are you connected to the internet?");
                    // On failure the user gets an error and callers get an empty array. Any lines
                    // read before the failure are discarded.
                    return new string[0];
                }
                else {
                    return foldersTemp.ToArray();
                }
            }
        }

        private void DoShowFoldersYear() {
            string[] folders = this.ListFoldersInternal(OnlineResultsCommand.ListFolders);
            List<FolderData> folderDatas = new List<FolderData>();
            // every 4 items is another folder
            const int elementsPerFolder = 4;
            // The lines come in groups of four; for example, 8 lines become 2 folders, with index
            // i, i+1, i+2 and i+3 of each group used as below.
            for (int i = 0; i < folders.Length; i += elementsPerFolder) {
                // Fields are 
                // folder, fullUrl, title, encoded string containing metatags
                folderDatas.Add(new FolderData(folders[i], folders[i + 1], folders[i + 2], new ConnectionString(folders[i + 3])));
            }
            // The callback runs even when no folders were returned, so the receiver is given an
            // empty array.
            this.showFoldersYear(folderDatas.ToArray());
        }

        /// <summary>
        /// Builds the request parameters and calls the results service. Club, key, year and command
        /// are always sent. When permissioning is licensed, the selected club is added for every
        /// command except ListClubs. A non-empty folder and any extra parameters are added after
        /// that. Returns false without calling the service if no admin URL is set. Server messages
        /// are forwarded to the log delegate, and an exception is logged and also returns false.
        /// </summary>
        public bool CallWebService(OnlineResultsCommand command, string folder = null, NameValueCollection parametersExtra = null, WebServiceResult.RequestStreamWriteDelegate requestStreamWriteDelegate = null, WebServiceResult.ResponseStreamReadDelegate responseStreamReadDelegate = null) {
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("club", this.view.Application.Database.ActiveLicence.LicenceDetails.Club);
            parameters.Add("key", this.view.Application.Database.ActiveLicence.LicenceDetails.Key);
            parameters.Add("year", this.yearSelector.Value.ToString());
            parameters.Add("command", command.ToString());
            if (this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsUploadingAndDownloadingClubPermissioning)) {
                switch (command) {
                    case OnlineResultsCommand.ListClubs:
                        // no parameters
                        break;
                    default:
                        parameters.Add("clubhomefolder", this.clubs.Value);
                        break;
                }
            }
            if (!string.IsNullOrEmpty(folder)) {
                parameters.Add("folder", folder);
            }
            if (parametersExtra != null) {
                foreach (string key in parametersExtra.Keys) {
                    // Extra parameters are added after the standard ones. NameValueCollection.Add
                    // on a key that is already present adds another value instead of replacing the
                    // first.
                    parameters.Add(key, parametersExtra[key]);
                }
            }

            // The parameters are built before this check, but nothing is sent when the URL is
            // empty; the reason goes to the log delegate only.
            if (string.IsNullOrEmpty(this.view.Application.AdminBaseUrl)) {
                this.logMessage("No Admin URL set.");
                return false;
            }

            bool returnResult;
            try {
                // The service name is appended directly to the admin base URL, so that URL must
                // already end where the service path begins.
                WebServiceResult webSeriviceResult = WebServiceResult.CallGaldaVioWebService(this.view.Application.AdminBaseUrl + "resultsloader.service", this.timeoutMins.Value, parameters, null, requestStreamWriteDelegate, responseStreamReadDelegate);
                // Messages are logged whether or not the call succeeded. The return value comes
                // only from the result's Success flag.
                foreach (string message in webSeriviceResult.Messages) {
                    this.logMessage(message);
                }
                returnResult = webSeriviceResult.Success;
            }
            catch (Exception ex) {
                this.view.Application.LogExceptionNonVocal(ex);
                this.logMessage(this.view.Application.ExceptionMessage(ex));
                returnResult = false;
            }
            return returnResult;
        }

        /// <summary>
        /// Write-only. Setting it re-runs Configure, so the retry button and licence-dependent
        /// controls are hidden or shown together.
        /// </summary>
        public bool Visible {
            set {
                this.visible = value;
                this.Configure();
            }
        }

        /// <summary>
        /// Only the retry button and club picker are affected; the year and timeout controls stay
        /// as they are.
        /// </summary>
        public bool Enabled {
            set {
                this.tryAgain.Enabled = value;
                this.clubs.Enabled = value;
            }
        }

        /// <summary>
        /// A new folder is allowed only after a fetch that did not fail, and then only if
        /// permissioning is not licensed or a club is selected.
        /// </summary>
        public bool CanAddNewFolder() {
            if (this.failedToGetFoldersData) {
                return false;
            }
            else {
                bool okToAddNew = !this.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsUploadingAndDownloadingClubPermissioning) || this.clubs.ValueSelected;
                return okToAddNew;
            }
        }

        public int YearSelected {
            get {
                return this.yearSelector.Value;
            }
        }

        /// <summary>
        /// One folder entry from the service. Equality and hash code use only the folder name, so
        /// two records with the same folder but different titles or URLs compare equal.
        /// </summary>
        public class FolderData {
            private string folder;
            private string fullUrl;
            private string title;
            private ConnectionString metaTags;

            /// <summary>
            /// ReferenceEquals covers the case where both sides are null. The casts to object keep
            /// the null checks from calling this operator again.
            /// </summary>
            public static bool operator ==(FolderData x, FolderData y) {
                if (Object.ReferenceEquals(x, y)) {
                    return true;
                }
                else if ((Object)x == null || (Object)y == null) {
                    return false;
                }
                return x.Equals(y);
            }

            public static bool operator !=(FolderData x, FolderData y) {
                return !(x == y);
            }

            public FolderData(string folder, string fullUrl, string title, ConnectionString metaTags) {
                this.folder = folder;
                this.fullUrl = fullUrl;
                this.title = title;
                this.metaTags = metaTags;
            }

            public string Folder {
                get {
                    return this.folder;
                }
            }

            public string FullUrl {
                get {
                    return this.fullUrl;
                }
            }

            public string Title {
                get {
                    return this.title;
                }
            }

            /// <summary>
            /// The metatag is looked up by the enum member's name. A tag missing from the
            /// connection string gives an empty string rather than an error.
            /// </summary>
            public string GetMetaTag(OnlineResultsMetaTag metaTag) {
                if (this.metaTags.ContainsKey(metaTag.ToString())) {
                    return this.metaTags.GetValue(metaTag.ToString());
                }
                else {
                    return string.Empty;
                }
            }

            /// <summary>
            /// A FolderData argument goes to the folder-name comparison. Anything else, including
            /// null, falls back to reference equality and so is never equal.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj is FolderData) {
                    return this.Equals(obj as FolderData);
                }
                else {
                    return base.Equals(obj);
                }
            }

            public bool Equals(FolderData other) {
                // String equality here is ordinal and case-sensitive, so folder names that differ
                // only in letter case are different folders.
                return this.folder == other.folder;
            }

            public override int GetHashCode() {
                // The hash is taken from the same field that Equals compares, so equal records
                // hash alike in dictionaries and sets.
                return this.folder.GetHashCode();
            }

            public override string ToString() {
                return this.folder;
            }
        }
    }
}
