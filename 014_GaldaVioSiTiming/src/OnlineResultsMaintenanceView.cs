/*
 * Lets the user see and maintain the folders of online results held on a server, all through one
 * LoadOnlineControl that the outer view builds and the two nested views reach through it. The
 * outer view asks the control for the folder list, and the control passes the folders back through
 * ShowFolders, which stores them in folderData and fills the grid. Drilling into a row opens a
 * single reused folder view, which shows that folder's details and can open the mini site or
 * delete the folder. A holding-page view runs either as "add new folder" from the outer view's
 * navigation panel or as "overwrite" from the folder view. It validates against folderData and the
 * control's selected year, then sends a CreateHoldingPage command.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.Base;
    using GaldaVio.Constants;
    using SiTimingToAdminConstants = GaldaVio.Constants.RalteRelToAdminConstants;
    using GaldaVio.WinBase;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;

    /// <summary>
    /// Top-level list of result folders. It requires the Planner licence product through
    /// ILicenceRestrictedView.
    /// </summary>
    public class OnlineResultsMaintenanceView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>, ILicenceRestrictedView
    {
        /// <summary>
        /// A single instance is created once and reused for every drill-down. Its Folder is set
        /// just before each open.
        /// </summary>
        OnlineResultsMaintenanceView.OnlineResultsFolderView drillDownView;
        LoadOnlineControl<DataTableCacheGetSingleton> loadOnlineControl;
        Grid<LoadOnlineControl<DataTableCacheGetSingleton>.FolderData> folders;
        /// <summary>
        /// The folders from the latest listing. The nested views read it to re-find the chosen
        /// folder and to reject duplicate names.
        /// </summary>
        LoadOnlineControl<DataTableCacheGetSingleton>.FolderData[] folderData;

        public OnlineResultsMaintenanceView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // The new-folder view is passed this view both as parent and as the owner of the load
            // control, and newFolder is true.
            this.drillDownView = new OnlineResultsMaintenanceView.OnlineResultsFolderView(application, this);
            this.AddToNavigationPanel(new OnlineResultsMaintenanceView.OnlineResultsCreateHoldingPageView(application, this, this, true));
        }

        protected override void DelayedBuild()
        {
            // The nested views call this same control, so it must exist before they validate or
            // send commands. ShowFolders is the callback that receives listings, and errors go to
            // the application's message display.
            this.loadOnlineControl = new LoadOnlineControl<DataTableCacheGetSingleton>(this, this.ShowFolders, this.Application.ShowMessage);
            // Three columns, matching the three widths, the three titles and the three cell
            // strings built in ShowFolders.
            this.folders = new Grid<LoadOnlineControl<DataTableCacheGetSingleton>.FolderData>(this, 3);
            this.folders.setColumnWidths(new int[] { 200, 100, 400 });
            this.folders.SetTitles(new string[] { "Folder", "Hidden", "Title" });
            this.folders.DrillDownDelegate = this.DrillDown;
        }

        public override string GetName()
        {
            return "Online Results Maintenance";
        }

        public GaldaVio.Base.LicenceDetails.Products LicenceProductRequired()
        {
            return GaldaVio.Base.LicenceDetails.Products.Planner;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The control is opened with today's date only on a fresh open. A return from a child
            // just relists the folders.
            this.loadOnlineControl.OpenControl(Date.Today);
            this.ListFolders();
        }

        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            this.ListFolders();
        }

        private void ListFolders()
        {
            // The array is emptied before asking for a new list, so until ShowFolders delivers,
            // matching and duplicate checks see no folders rather than stale ones.
            this.folderData = new LoadOnlineControl<DataTableCacheGetSingleton>.FolderData[] { };
            this.loadOnlineControl.ListFolders();
        }

        private void ShowFolders(LoadOnlineControl<DataTableCacheGetSingleton>.FolderData[] folders)
        {
            this.folderData = folders;
            List<Grid<LoadOnlineControl<DataTableCacheGetSingleton>.FolderData>.GridRow> rows = new List<Grid<LoadOnlineControl<DataTableCacheGetSingleton>.FolderData>.GridRow>();
            foreach (LoadOnlineControl<DataTableCacheGetSingleton>.FolderData folder in folders)
            {
                // The Hidden cell is filled only when the meta tag equals bool.TrueString exactly.
                // For example, "True" shows "Hidden", but "true" or an empty value leaves the cell
                // blank.
                rows.Add(new Grid<LoadOnlineControl<DataTableCacheGetSingleton>.FolderData>.GridRow(folder, new string[] { folder.Folder, folder.GetMetaTag(OnlineResultsMetaTag.Hidden) == bool.TrueString ? "Hidden" : string.Empty, folder.Title }));
            }
            this.folders.SetData(rows.ToArray());
        }

        private void DrillDown(LoadOnlineControl<DataTableCacheGetSingleton>.FolderData folder)
        {
            // Assigning Folder also hands the folder on to the folder view's overwrite
            // holding-page view.
            this.drillDownView.Folder = folder;
            this.Application.OpenView(this.drillDownView);
        }

        /// <summary>
        /// Read-only detail page for one folder, with buttons to open its mini site and to delete
        /// it.
        /// </summary>
        private class OnlineResultsFolderView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>
        {
            OnlineResultsMaintenanceView onlineResultsMaintenanceView;
            OnlineResultsMaintenanceView.OnlineResultsCreateHoldingPageView createHoldingPageView;
            LoadOnlineControl<DataTableCacheGetSingleton>.FolderData folder;
            TextBoxText folderPath;
            TextBoxText indexPageTitle;
            Dictionary<OnlineResultsMetaTag, TextBoxText> metaTagValues;

            public OnlineResultsFolderView(SiTiming application, OnlineResultsMaintenanceView onlineResultsMaintenanceView) : base(application, onlineResultsMaintenanceView)
            {
                this.onlineResultsMaintenanceView = onlineResultsMaintenanceView;
                // The overwrite view (newFolder false) sits in this view's navigation panel. It
                // still uses the outer view for the load control and the folder list.
                this.AddToNavigationPanel(this.createHoldingPageView = new OnlineResultsCreateHoldingPageView(application, this, onlineResultsMaintenanceView, false));
            }

            protected override void DelayedBuild()
            {
                this.folderPath = new TextBoxText(this);
                this.folderPath.Label = "Folder";
                this.folderPath.Enabled = false;
                this.indexPageTitle = new TextBoxText(this);
                this.indexPageTitle.Label = "Index Title";
                this.indexPageTitle.Enabled = false;
                this.indexPageTitle.Required = false;
                this.metaTagValues = new Dictionary<OnlineResultsMetaTag, TextBoxText>();
                // One disabled text box per OnlineResultsMetaTag value, labelled from the enum
                // name. OpenViewShowData fills every box by iterating these keys.
                foreach (OnlineResultsMetaTag metaTag in Enum.GetValues(typeof(OnlineResultsMetaTag)))
                {
                    this.metaTagValues.Add(metaTag, new TextBoxText(this));
                    this.metaTagValues[metaTag].Label = CommonFunctions.FormatEnumName(metaTag.ToString());
                    this.metaTagValues[metaTag].Enabled = false;
                    this.metaTagValues[metaTag].Required = false;
                }
                LayoutPanel panel = new LayoutPanel(this, true);
                Button button = new Button(panel);
                button.Text = "View Mini Site";
                button.ClickDelegate = this.VisitSite;
                button = new Button(panel);
                button.SetImage("Delete.gif");
                button.Text = "Delete Folder";
                button.ClickDelegate = this.Delete;
            }

            public override string GetName()
            {
                return "Results Folder";
            }

            /// <summary>
            /// Relists the folders and looks up the stored folder by its Folder string with a
            /// case-sensitive match. When found, the fresh object replaces the old one, so the
            /// details and the holding-page view show current meta tags. When not found, including
            /// when the refreshed array is still empty, the view reports its data as deleted.
            /// </summary>
            protected override bool OpenViewCheckDataNotDeleted()
            {
                bool result = base.OpenViewCheckDataNotDeleted();
                this.onlineResultsMaintenanceView.ListFolders();       // Update the folder status in case the folder has been deleted elsewhere.
                bool found = false;
                foreach (LoadOnlineControl<DataTableCacheGetSingleton>.FolderData updatedFolder in this.onlineResultsMaintenanceView.folderData)     // Find the choice that was made in the onlineResultsMaintenanceView and, in case it has changed since then, make that the currently selected folder
                {
                    if (updatedFolder.Folder == this.folder.Folder)
                    {
                        this.Folder = updatedFolder;
                        found = true;
                        break;
                    }
                }
                if (!found)    // Perhaps back at onlineResultsMaintenanceView last time (which is now running again because this is being opened) the folder was deleted. Do nothing, just check for deleted data.
                {
                    result = false;
                }
                return result;
            }

            /// <summary>
            /// Returning from the holding-page view reloads the fields, so a newly written page's
            /// meta tags show up.
            /// </summary>
            protected override bool OpenViewFromChildReshowData
            {
                get { return true; }
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                // The folder box shows the full URL, while the name is used for commands.
                this.folderPath.Value = this.folder.FullUrl;
                this.indexPageTitle.Value = this.folder.Title;
                foreach (OnlineResultsMetaTag metaTag in this.metaTagValues.Keys)
                {
                    this.metaTagValues[metaTag].Value = this.folder.GetMetaTag(metaTag);
                }
            }

            private void VisitSite()
            {
                // The URL is passed to the shell, which opens it with the system's default
                // handler.
                Process.Start(this.folder.FullUrl);
            }

            private void Delete()
            {
                // The delete runs only if the user confirms. The web call sends just the folder
                // name, and the view closes only when the call reports success.
                this.Application.ShowSuperQuestion("Delete this folder? NOTE: No undo possible", delegate
                {
                    if (this.onlineResultsMaintenanceView.loadOnlineControl.CallWebService(OnlineResultsCommand.DeleteFolder, this.folder.Folder, null, null, null))
                    {
                        this.Application.CloseView();
                    }
                }, null);
            }

            /// <summary>
            /// Write-only: it keeps this view and its overwrite view pointing at the same folder
            /// object.
            /// </summary>
            public LoadOnlineControl<DataTableCacheGetSingleton>.FolderData Folder
            {
                set
                {
                    this.folder = value;
                    this.createHoldingPageView.Folder = value;
                }
            }
        }

        /// <summary>
        /// Writes a holding index page. In new-folder mode the user types the folder name. In
        /// overwrite mode the name comes from the folder set through Folder and cannot be edited.
        /// </summary>
        private class OnlineResultsCreateHoldingPageView : View<SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetSingleton>, IWriteFileView
        {
            OnlineResultsMaintenanceView onlineResultsMaintenanceView;
            bool newFolder;
            LoadOnlineControl<DataTableCacheGetSingleton>.FolderData folder;
            TextBoxText folderName;
            TextBoxText firstTitle;
            TextBoxDate secondTitleDate;
            TextBoxText secondTitleString;
            TextBoxText thirdTitle;
            TextBoxText message;
            CheckBox hide;

            /// <summary>
            /// parentView decides where the view sits in navigation. viewWithLoadOnlineControl
            /// gives access to the shared control and to folderData.
            /// </summary>
            public OnlineResultsCreateHoldingPageView(SiTiming application, View parentView, OnlineResultsMaintenanceView viewWithLoadOnlineControl, bool newFolder) : base(application, parentView, false)
            {
                this.onlineResultsMaintenanceView = viewWithLoadOnlineControl;
                this.newFolder = newFolder;
            }

            protected override void DelayedBuild()
            {
                this.folderName = new TextBoxText(this);
                this.folderName.Label = this.newFolder ? "New Folder" : "Folder";
                this.folderName.Enabled = this.newFolder;
                this.firstTitle = new TextBoxText(this);
                this.firstTitle.Label = "First Title (Event Name?)";
                this.firstTitle.Length = 50;
                this.secondTitleDate = new TextBoxDate(this);
                this.secondTitleDate.Label = "Second Title (Event Date)";
                this.secondTitleDate.Required = false;
                this.secondTitleString = new TextBoxText(this);
                this.secondTitleString.Label = "Second Title (Text)";
                this.secondTitleString.Length = 50;
                this.secondTitleString.Required = false;
                this.thirdTitle = new TextBoxText(this);
                this.thirdTitle.Label = "Third Title";
                this.thirdTitle.Length = 50;
                // These defaults come from ClearValue, so a cleared form starts with standard
                // wording for the third title and the message.
                this.thirdTitle.ClearValue = "Results";
                this.message = new TextBoxText(this);
                this.message.Label = "Message";
                this.message.ClearValue = "Results will be added here soon after the event has taken place.";
                this.hide = new CheckBox(this);
                this.hide.Text = "Hide?";
                Button buttonWrite = new Button(this);
                // The write button is bound to the WriteFile action that this view provides
                // through IWriteFileView.
                buttonWrite.SetAction(GaldaVio.WinBase.WinAction.WriteFile);
            }

            public override string GetName()
            {
                return this.newFolder ? "Add New Folder" : "Overwrite Holding Page";
            }

            /// <summary>
            /// The view opens in either mode only when the control says a folder can be added to.
            /// Otherwise the base error is replaced by this message.
            /// </summary>
            protected override string CanOpenViewError()
            {
                string error = base.CanOpenViewError();
                if (!this.onlineResultsMaintenanceView.loadOnlineControl.CanAddNewFolder())
                {
                    error = "Please select the folder to add to.";
                }
                return error;
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                // In overwrite mode the name box is prefilled from the folder the folder view
                // supplied. That name is the target of the write.
                if (!this.newFolder)
                {
                    this.folderName.Value = this.folder.Folder;
                }
            }

            protected override bool ExtraValidation()
            {
                bool result = base.ExtraValidation();
                // The event date must fall in the control's selected year. For example, with 2023
                // selected, a date of 1 March 2024 is rejected.
                if (this.secondTitleDate.Value != null && this.secondTitleDate.Value.Value.Year != this.onlineResultsMaintenanceView.loadOnlineControl.YearSelected)
                {
                    this.secondTitleDate.ValidationError = "This is not in the year for the folder selected.";
                    result = false;
                }
                // Both second-title forms entered together is an error, reported on the text box.
                // This keeps the write step from having to pick between them.
                if (this.secondTitleDate.Value != null && !string.IsNullOrEmpty(this.secondTitleString.Value))
                {
                    this.secondTitleString.ValidationError = "You can only enter one or other second title, not both.";
                    result = false;
                }
                // Empty names are left to the box's own required check.
                if (this.newFolder && !string.IsNullOrEmpty(this.folderName.Value))      // Check the new folder is valid and not duplicate, otherwise if those things happen the server returns an error
                {
                    if (!CommonFunctions.ValidateFolderNameHasNoPath(this.folderName.Value))
                    {
                        this.folderName.ValidationError = "Folder contains at least one invalid character. This could be spaces, full stops etc.";
                        result = false;
                    }
                    else
                    {
                        // Duplicates are compared case-insensitively. For example, "Results"
                        // clashes with an existing "results". Only folders in the latest listing
                        // are checked.
                        foreach (LoadOnlineControl<DataTableCacheGetSingleton>.FolderData folder in this.onlineResultsMaintenanceView.folderData)
                        {
                            if (this.folderName.Value.ToLower() == folder.Folder.ToLower())
                            {
                                this.folderName.ValidationError = "This folder already exists.";
                                result = false;
                                break;
                            }
                        }
                    }
                }
                return result;
            }

            public void WriteFile()
            {
                // The confirmation wording depends on what the current index page is, read from
                // its PageStatus meta tag.
                if (this.ValidateView())
                {
                    string question;
                    if (this.newFolder)
                    {
                        question = "Create new folder?";
                    }
                    else
                    {
                        string status = this.folder.GetMetaTag(OnlineResultsMetaTag.PageStatus);
                        OnlineResultsPageStatus statusEnum;
                        // An empty status means an old-format page. A status that does not parse
                        // means an unknown page. Holding gets the plain question. Final, or any
                        // other parsed value, warns that results will be overwritten.
                        if (string.IsNullOrEmpty(status))
                        {
                            question = "The current index page looks like an old results format. Continue with overwrite?";
                        }
                        else if (!Enum.TryParse(status, out statusEnum))
                        {
                            question = "The current index page has an unknown status. Continue with overwrite?";
                        }
                        else
                        {
                            switch (statusEnum)
                            {
                                case OnlineResultsPageStatus.Holding:
                                    question = "Write new holding page?";
                                    break;
                                case OnlineResultsPageStatus.Final:
                                default:
                                    question = "The current index page contains results. Continue with overwrite?";
                                    break;
                            }
                        }
                    }
                    this.Application.ShowQuestion(question, delegate
                    {
                        // The text second title is used unless a date was entered. A date replaces
                        // it with the HTML date format and also fills eventdate, which otherwise
                        // is sent empty.
                        string secondTitle = this.secondTitleString.Value;
                        string eventDate = string.Empty;
                        if (this.secondTitleDate.Value != null)       // Not required, so check for no-entry
                        {
                            secondTitle = HTMLFileBase.DateFormatHtml(this.secondTitleDate.Value.Value);
                            eventDate = SiTimingToAdminConstants.OnlineResultsMetaTagEventDateFormat(this.secondTitleDate.Value.Value);
                        }
                        NameValueCollection parameters = new NameValueCollection();
                        parameters.Add("firsttitle", this.firstTitle.Value);
                        parameters.Add("secondtitle", secondTitle);
                        parameters.Add("thirdtitle", this.thirdTitle.Value);
                        parameters.Add("message", this.message.Value);
                        parameters.Add("eventdate", eventDate);
                        // The checkbox value is sent as its ToString text, alongside the titles
                        // and message.
                        parameters.Add("hide", this.hide.Value.ToString());
                        // The folder name is the target in both modes. The view closes only when
                        // the web call reports success.
                        if (this.onlineResultsMaintenanceView.loadOnlineControl.CallWebService(OnlineResultsCommand.CreateHoldingPage, this.folderName.Value, parameters, null, null))
                        {
                            this.Application.CloseView();
                        }
                    }, null);
                }
            }

            public LoadOnlineControl<DataTableCacheGetSingleton>.FolderData Folder
            {
                // Set by the folder view's Folder setter, so it follows whichever folder that view
                // currently shows.
                set { this.folder = value; }
            }
        }
    }
}
