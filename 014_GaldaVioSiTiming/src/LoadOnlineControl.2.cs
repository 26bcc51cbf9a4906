/*
 * Lets the user pick a year and, when the licence allows several clubs, a club, then fetches
 * folder lists from an online results web service and passes them to a callback. A year or club
 * change calls ListFolders, which either loads the club list first or calls DoShowFoldersYear.
 * That in turn calls ListFoldersInternal and CallWebService, reading response lines and grouping
 * them four at a time into FolderData. The visible and failedToGetFoldersData flags are shared
 * through Configure, which recomputes which widgets show. OpenControl must run first to fill the
 * year list and clear the club list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
    public class LoadOnlineControl : IControl
    {
        public delegate void LogMessageDelegate(string message);
        public delegate void ShowFoldersYear(FolderData[] folders);

        /// <summary>
        /// Passed as the timeout argument of every call made in CallWebService.
        /// </summary>
        private const int Timeout = 20;
        /// <summary>
        /// With a default year Y, OpenControl offers Y-2 through Y+1, which is four entries.
        /// </summary>
        private const int YearsBeforeDefault = 2;
        private const int YearsAfterDefault = 1;

        private View<SiTiming> view;
        private ShowFoldersYear showFoldersYear;
        private LogMessageDelegate logMessage;

        private bool visible = true;

        /// <summary>
        /// Set by each ListFoldersInternal call that reaches the service, and reset by OpenControl.
        /// While true, the retry button shows and CanAddNewFolder returns false.
        /// </summary>
        private bool failedToGetFoldersData = false;

        private DropDownList<int> yearSelector;
        private Button tryAgain;
        private Label upgradeLicence;
        private DropDownList<string> clubs;

        /// <summary>
        /// Identity rests on the folder string alone: equality, hashing and ToString all use it,
        /// and the URL, title and meta tags are ignored.
        /// </summary>
        public class FolderData
        {
            /// <summary>
            /// Reference and null checks run before Equals, so comparing null with null gives true
            /// and null with an instance gives false.
            /// </summary>
            public static bool operator ==(FolderData x, FolderData y)
            {
                if (Object.ReferenceEquals(x, y))
                {
                    return true;
                }

                if (((object)x == null) || ((object)y == null))
                {
                    return false;
                }

                return (x.Equals(y));
            }

            public static bool operator !=(FolderData x, FolderData y)
            {
                return !(x == y);
            }

            private string folder;
            private string fullUrl;
            private string title;
            private ConnectionString metaTags;

            public FolderData(string folder, string fullUrl, string title, ConnectionString metaTags)
            {
                this.folder = folder;
                this.fullUrl = fullUrl;
                this.title = title;
                this.metaTags = metaTags;
            }

            public string Folder
            {
                get
                {
                    return folder;
                }
            }

            public string FullUrl
            {
                get
                {
                    return fullUrl;
                }
            }

            public string Title
            {
                get
                {
                    return title;
                }
            }

            /// <summary>
            /// The key is the enum member's name. An absent tag yields an empty string rather than
            /// an error.
            /// </summary>
            public string GetMetaTag(OnlineResultsMetaTag metaTag)
            {
                if (metaTags.ContainsKey(metaTag.ToString()))
                {
                    return metaTags.GetValue(metaTag.ToString());
                }

                else
                {
                    return string.Empty;
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is FolderData)
                {
                    return Equals(obj as FolderData);
                }
                else
                {
                    // A non-FolderData argument falls back to object equality.
                    return base.Equals(obj);
                }
            }

            public bool Equals(FolderData other)
            {
                return folder == other.folder;
            }

            public override int GetHashCode()
            {
                return folder.GetHashCode();
            }

            public override string ToString()
            {
                return folder;
            }
        }

        /// <summary>
        /// Only wires up the widgets and their handlers; no data is loaded until OpenControl and
        /// ListFolders run.
        /// </summary>
        public LoadOnlineControl(View<SiTiming> view, ShowFoldersYear showFoldersYear, LogMessageDelegate logMessage)
        {
            this.view = view;
            this.showFoldersYear = showFoldersYear;
            this.logMessage = logMessage;

            yearSelector = new DropDownList<int>(view);
            yearSelector.Label = "Year";
            yearSelector.ChangeDelegate = ChangeYear;

            tryAgain = new Button(view);
            tryAgain.Text = "Retry Get Folders";
            // Retry reruns the whole ListFolders path, so under a multi-club licence with an empty
            // club list it refetches clubs rather than folders.
            tryAgain.ClickDelegate = () => { ListFolders(); };

            upgradeLicence = new Label(view);
            upgradeLicence.SetFont(Label.FontType.Big, Color.Red);
            upgradeLicence.Text = "This feature is not available with your current licence. To automatically load results online please visit www.results-vendor.example to upgrade your licence.";

            clubs = new DropDownList<string>(view);
            clubs.Label = "Select Club/Organisation";
            // The blank option means no club counts as selected until the user picks one, so
            // ListFolders will not fetch folders before that.
            clubs.BlankMode = DropDownListBlankMode.AddBlankOption;
            clubs.ChangeDelegate = ChangeClub;
        }

        private void ChangeYear()
        {
            ListFolders();
        }

        private void ChangeClub()
        {
            ListFolders();
        }

        public void OpenControl(GaldaVio.Constants.Date defaultDate)
        {
            int defaultYear = defaultDate.Year;

            List<int> years = new List<int>();

            for (int year = defaultYear - YearsBeforeDefault; year <= defaultYear + YearsAfterDefault; year++)
            {
                years.Add(year);
            }

            yearSelector.SetDataDirect(years.ToArray());
            yearSelector.Value = defaultYear;

            failedToGetFoldersData = false;

            // Emptying the club list makes the next ListFolders fetch clubs again, for example
            // after the year has changed.
            clubs.SetDataDirect(new string[] {});

            Configure();
        }

        /// <summary>
        /// Recomputes every widget's visibility from the visible flag, the failure flag and the
        /// licence, so it must be called after any of these change.
        /// </summary>
        private void Configure()
        {
            yearSelector.Visible = visible;
            tryAgain.Visible = visible && failedToGetFoldersData;
            upgradeLicence.Visible = visible && !view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsOnline);
            clubs.Visible = visible && view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.MultipleResultsOnline);
            // The club choice is required exactly when it is shown.
            clubs.Required = clubs.Visible;
        }

        public bool Visible
        {
            set
            {
                visible = value;
                Configure();
            }
        }

        /// <summary>
        /// The year selector is left untouched here, so the year stays selectable while disabled.
        /// </summary>
        public bool Enabled
        {
            set
            {
                tryAgain.Enabled = value;
                clubs.Enabled = value;
            }
        }

        /// <summary>
        /// Without a multi-club licence, it goes straight to folders. With one, an empty club list
        /// triggers a club fetch and no folders are shown. After the user picks a club, ChangeClub
        /// calls this again, and folders are fetched for that club. An empty club fetch leaves the
        /// list empty, so the next call tries clubs again.
        /// </summary>
        public void ListFolders()
        {
            if (!view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.MultipleResultsOnline))
            {
                DoShowFoldersYear();
                return;
            }

            if (clubs.Data.Length == 0)
            {
                clubs.SetDataDirect(ListFoldersInternal(OnlineResultsCommand.ListClubs));
            }

            else if (clubs.ValueSelected)
            {
                DoShowFoldersYear();
            }
        }

        private string[] ListFoldersInternal(OnlineResultsCommand command)
        {
            // Without the results licence, it returns empty without contacting the service and
            // leaves the failure flag as it was.
            if (!view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ResultsOnline))
            {
                return new string[] { };
            }

            List<string> foldersTemp = new List<string>();

            // Each response line becomes one array entry, with no parsing here.
            failedToGetFoldersData = !CallWebService(command, null, null, null, (responseStream) =>
            {
                while (!responseStream.EndOfStream)
                {
                    foldersTemp.Add(responseStream.ReadLine());
                }
            });

            // Runs before the error dialog so the retry button already reflects the new failure
            // state.
            Configure();

            if (failedToGetFoldersData)
            {
                view.Application.ShowError("Failed to get folder list from web service. Are you connected to the internet?");
                return new string[] { };
            }

            return foldersTemp.ToArray();
        }

        private void DoShowFoldersYear()
        {
            string[] foldersString = ListFoldersInternal(OnlineResultsCommand.ListFolders);

            List<FolderData> folders = new List<FolderData>();

            // Lines come in groups of four: folder, full URL, title and a meta-tag string. Eight
            // lines give two folders, built from indices 0 and 4.
            for (int folderNum = 0; folderNum < foldersString.Length; folderNum += 4)
            {
                folders.Add(new FolderData(foldersString[folderNum], foldersString[folderNum + 1], foldersString[folderNum + 2], new ConnectionString(foldersString[folderNum + 3])));
            }

            // Called even with an empty array, for example on failure or when unlicensed, so the
            // receiver sees the cleared list.
            showFoldersYear(folders.ToArray());
        }

        public int YearSelected
        {
            get
            {
                return yearSelector.Value;
            }
        }

        public bool CallWebService(OnlineResultsCommand command, string folder = null, NameValueCollection parametersExtra = null, WebServiceResult.RequestStreamWriteDelegate requestStreamWriteDelegate = null, WebServiceResult.ResponseStreamReadDelegate responseStreamReadDelegate = null)
        {
            NameValueCollection webParameters = new NameValueCollection();

            webParameters.Add("club", view.Application.Database.ActiveLicence.LicenceDetails.Club);
            webParameters.Add("key", view.Application.Database.ActiveLicence.LicenceDetails.Key);
            webParameters.Add("year", yearSelector.Value.ToString());
            webParameters.Add("command", command.ToString());

            // The club is omitted for ListClubs, because that list is fetched before any club can
            // be chosen.
            if (view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.MultipleResultsOnline) && (command != OnlineResultsCommand.ListClubs))
            {
                webParameters.Add("clubhomefolder", clubs.Value);
            }

            if (!string.IsNullOrEmpty(folder))
            {
                webParameters.Add("folder", folder);
            }

            if (parametersExtra != null)
            {
                // These are added after the standard parameters. NameValueCollection.Add on an
                // existing key appends a value rather than replacing it.
                foreach (string key in parametersExtra.Keys)
                {
                    webParameters.Add(key, parametersExtra[key]);
                }
            }

            // Checked only after the parameters are built. An empty admin URL is logged and
            // reported as failure without any request being made.
            if (string.IsNullOrEmpty(view.Application.AdminBaseUrl))
            {
                logMessage("No Admin URL set.");
                return false;
            }

            try
            {
                // The service name is appended directly to the admin base URL, with no separator
                // inserted.
                WebServiceResult result = WebServiceResult.CallGaldaVioWebService(view.Application.AdminBaseUrl + "resultsloader.service", Timeout, webParameters, null, requestStreamWriteDelegate, responseStreamReadDelegate);

                foreach (string message in result.Messages)
                {
                    logMessage(message);
                }

                return result.Success;
            }

            catch (Exception ex)
            {
                view.Application.LogExceptionNonVocal(ex);
                logMessage(view.Application.ExceptionMessage(ex));
                return false;
            }
        }

        /// <summary>
        /// A folder can be added only after a successful fetch. Under a multi-club licence, a club
        /// must also be selected.
        /// </summary>
        public bool CanAddNewFolder()
        {
            if (failedToGetFoldersData)
            {
                return false;
            }

            return !view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.MultipleResultsOnline) || clubs.ValueSelected;
        }
    }
}
