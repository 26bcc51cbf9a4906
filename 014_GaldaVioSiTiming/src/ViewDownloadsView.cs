/*
 * Displays the SI-Cards attached to one entry's event and their downloads: a punch grid with one
 * time column per card, and a collapsible panel per card listing its downloads with View and
 * action buttons. RefreshGrids rebuilds the grid from the raw punches of every card and binds one
 * DownloadDetailsPanel per card, reusing existing panels and hiding surplus ones rather than
 * removing them. Each panel fills DownloadDetailsRow controls from DownloadDetailsData snapshots:
 * attached downloads, an optional empty "add" slot, then unidentified downloads for the card
 * number. Row actions run in a transaction and then call RefreshGrids, while ReloadData only
 * re-binds existing panels and rows and throws when the cards or downloads no longer line up with
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Button = GaldaVio.WinBase.Button;
using CheckBox = GaldaVio.WinBase.CheckBox;
using Label = GaldaVio.WinBase.Label;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View of one entry event's downloads, offered only when the event allows downloads; its child
    /// views are opened from the rows of its card panels.
    /// </summary>
    public class ViewDownloadsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>
    {
        #region Members
        /// <summary>
        /// Thrown by ReloadData and DownloadDetailsPanel.ReloadSiCard when the cards no longer
        /// match the panels built by the last RefreshGrids.
        /// </summary>
        private const string SiCardsChangedError   = "The SI-Cards attached to this entry have changed.";
        /// <summary>
        /// Thrown by the reload path when a card's download list no longer matches the rows built
        /// earlier, by count, record or original status.
        /// </summary>
        private const string DownloadsChangedError = "The Downloads have changed.";
        /// <summary>
        /// Opened from a row whose download is linked to the card; it also offers copying another
        /// card's download.
        /// </summary>
        private SiCardDownloadDetailsView siCardDownloadDetailsView;
        /// <summary>
        /// Opened from a row holding an unidentified download, one with no SiCardDownload link.
        /// </summary>
        private DownloadDetailsView<DataTableCacheGetDownload> downloadDetailsView;
        private LayoutPanel downloadsPanel;
        /// <summary>
        /// Panel at index i always shows SiCards[i] of the entry; the list only grows, and panels
        /// past the current card count are emptied.
        /// </summary>
        private List<DownloadDetailsPanel> downloadsPanels;
        private CheckBox ignorePunchesNotThisEvent;
        private GridNoData grid;
        public ViewDownloadsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            this.siCardDownloadDetailsView = new SiCardDownloadDetailsView(application, this);
            this.downloadDetailsView       = new DownloadDetailsView<DataTableCacheGetDownload>(application, this);

            return;
        }
        #endregion
        #region Initialisation
        protected override void DelayedBuild()
        {
            // Registers ReloadData with the base view's transaction reload handling, so data can
            // be re-bound without rebuilding controls.
            this.AddTransactionReloadData(ReloadData);

            this.downloadsPanel  = new LayoutPanel(this, false);
            this.downloadsPanels = new List<DownloadDetailsPanel>();

            // Its value is loaded from the event each time the view opens; toggling it only
            // re-renders the grid and is never saved back.
            this.ignorePunchesNotThisEvent = new CheckBox(this);
            this.ignorePunchesNotThisEvent.Text           = "Ignore punches not at controls on this Event?";
            this.ignorePunchesNotThisEvent.ChangeDelegate = ChangeIgnorePunchesNotThisEvent;

            // The column count given here is replaced on every refresh by Redimension to one
            // column plus one per card.
            this.grid = new GridNoData(this, 2);
            this.grid.MinHeight = 250;

            return;
        }
        #endregion
        #region Attributes
        public override string GetName()
        {
            return "View Downloads";
        }
        #endregion
        #region Display
        /// <summary>
        /// Even when the base allows it, the view stays hidden for events whose NumberDownloads
        /// setting is Zero.
        /// </summary>
        protected override Boolean CanShowView()
        {
            Boolean rc = base.CanShowView();

            if (this.DataTableCacheGet.EntryEvent.Event.NumberDownloads == NumberDownloads.Zero)
            {
                rc = false;
            }

            return rc;
        }
        /// <summary>
        /// True so that, on returning from a child view such as the download details or copy view,
        /// data is shown again, since those views can change downloads.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Resets the checkbox to the event's setting on every open, discarding any earlier
            // local toggle.
            this.ignorePunchesNotThisEvent.Value = this.DataTableCacheGet.EntryEvent.Event.IgnorePunchesNotFromThisEvent;

            // Panels and grid are rebuilt here, which must happen before ReloadData can match
            // against them.
            RefreshGrids();

            return;
        }
        #endregion
        #region Changes
        /// <summary>
        /// Only re-renders; the event's IgnorePunchesNotFromThisEvent value is left unchanged.
        /// </summary>
        private void ChangeIgnorePunchesNotThisEvent()
        {
            RefreshGrids();

            return;
        }
        /// <summary>
        /// Rebuilds both the card panels and the punch grid from the current entry event; it is
        /// also the success and failure callback of row actions.
        /// </summary>
        private void RefreshGrids()
        {
            EntryEvent entryEvent = this.DataTableCacheGet.EntryEvent;

            List<String>           titles      = new List<String>();
            List<PunchBaseToSiCard> allPunches = new List<PunchBaseToSiCard>();

            // Column 0 has a blank title and holds the punch description; columns 1..n hold times
            // for SiCards[0..n-1].
            titles.Add(String.Empty);
            
            for (int loop = 0; loop < entryEvent.SiCards.Length; loop++)
            {
                titles.Add(entryEvent.SiCards[loop].CardNumber.ToString());

                // Punches from every card are pooled and each is paired with its card, so Combine
                // can merge punches across cards into shared rows.
                foreach (DownloadPunch punch in PunchBase.PunchFilter.GetRawPunches(entryEvent.SiCards[loop].Downloads(true)))
                {
                    allPunches.Add(new PunchBaseToSiCard(punch, entryEvent.SiCards[loop]));
                }

                // Creates panels only as needed; for example three cards with one existing panel
                // adds two, and later refreshes reuse them.
                while (this.downloadsPanels.Count <= loop)
                {
                    this.downloadsPanels.Add(new DownloadDetailsPanel(this));
                }
                
                this.downloadsPanels[loop].SetSiCard(entryEvent.SiCards[loop]);
            }

            // Panels left over from an earlier, larger card count are emptied and hidden with
            // SetSiCard(null) rather than removed.
            for (int loop = entryEvent.SiCards.Length; loop < this.downloadsPanels.Count; loop++)
            {
                this.downloadsPanels[loop].SetSiCard(null);
            }

            // For example two cards give three columns: description, first card, second card.
            this.grid.Redimension(titles.Count);
            this.grid.SetTitles(titles.ToArray());

            {
                List<int> columnWidths = new List<int>();
                // Description column is 80 wide; each card column is 150 wide and right-aligned so
                // times line up.
                columnWidths.Add(80);

                for (int loop = 1; loop < titles.Count; loop++)
                {
                    this.grid.setColumnRightAlign(loop, true);
                    columnWidths.Add(150);
                }
                
                this.grid.setColumnWidths(columnWidths.ToArray());
            }

            {
                // Combine merges the pooled punches into rows, each row holding one or more
                // constituent punches and an overall status.
                CombinedPunch[] punches = CombinedPunch.Combine(entryEvent.Event, allPunches.ToArray(), true).Punches;
                if (this.ignorePunchesNotThisEvent.Value)
                {
                    // With the checkbox ticked, rows are further narrowed by FilterByEvent before
                    // display.
                    punches = CombinedPunch.FilterByEvent(entryEvent.Event, punches);
                }

                List<GridNoData.GridNoDataRow> gridRows = new List<GridNoData.GridNoDataRow>();

                foreach (CombinedPunch punch in punches)
                {
                    // One grid row's cells, sized to the column count; any cell never assigned
                    // stays null and shows empty.
                    String[] rows = new String[this.grid.getColumnCount()];

                    foreach (PunchBase punchBase in punch.Punches)
                    {
                        // Matches the punch to a card column by card number; the break stops at
                        // the first match, so a duplicate card number only fills the first column.
                        for (int loopCards = 0; loopCards < entryEvent.SiCards.Length; loopCards++)
                        {
                            if (punchBase.CardNumber == entryEvent.SiCards[loopCards].CardNumber)
                            {
                                // Built as station mode short form, then control code, then " (R)"
                                // for reserve, for example mode short plus " 31 (R)".
                                String returnString = "";

                                if (punchBase.PunchStationMode != null)
                                {
                                    returnString += StationModeConstants.GetStationModeShort(punchBase.PunchStationMode.Value);
                                }

                                if (punchBase.ControlCode != null)
                                {
                                    returnString += " " + punchBase.ControlCode.Value.ToString();
                                }

                                if (punchBase.Reserve)
                                {
                                    returnString += " (R)";
                                }

                                // Column 0 is overwritten by every matched constituent punch, so
                                // the last one in punch.Punches sets the description.
                                rows[0] = returnString;

                                if (punchBase.PunchDateTime != null)
                                {
                                    // Time goes in the matched card's column; a punch with no
                                    // PunchDateTime leaves that cell empty.
                                    rows[loopCards + 1] = punchBase.PunchDateTime.ToString();
                                }

                                break;
                            }
                        }
                    }

                    // Row colour comes from the combined punch's status, not from any single card.
                    gridRows.Add(new GridNoData.GridNoDataRow(rows, PunchDataHelper.StatusColour(punch.Status), null));
                }

                this.grid.SetData(gridRows.ToArray());
            }

            return;
        }
        #endregion
        #region Data Table Cache Set
        /// <summary>
        /// Cache setter that resolves a SiCardDownload id against the current entry event's cards
        /// rather than by loading a record directly.
        /// </summary>
        public class DataTableCacheSetSiCardDownload : DataTableCacheSetBaseSiTiming<DataTableCacheGetEntryEvent, SiCardDownload>
        {
            private DataTableCacheGetEntryEvent dataTableCacheGet;
            public DataTableCacheSetSiCardDownload(ViewDownloadsView view, SiCardDownload siCardDownload) : base(view, siCardDownload)
            {
                this.dataTableCacheGet = view.DataTableCacheGet;

                return;
            }
            /// <summary>
            /// Searches every card's Downloads(true) for the id; returns null when there is no
            /// entry event or no card holds a matching download.
            /// </summary>
            protected override DataTable DoRefresh(Guid id)
            {
                EntryEvent entryEvent = this.dataTableCacheGet.EntryEvent;

                if (entryEvent == null)
                {
                    return null;
                }

                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    foreach (SiCardDownload siCardDownload in siCard.Downloads(true))
                    {
                        if (siCardDownload.ID == id)
                        {
                            return siCardDownload;
                        }
                    }
                }

                return null;
            }
        }
        #endregion
        #region Reload
        /// <summary>
        /// Re-binds existing panels to the current cards without creating any; more cards than
        /// panels means the layout is stale and an error is thrown.
        /// </summary>
        private void ReloadData()
        {
            for (int loop = 0; loop < this.DataTableCacheGet.EntryEvent.SiCards.Length; loop++)
            {
                if (loop >= this.downloadsPanels.Count)
                {
                    throw new InvalidOperationException(SiCardsChangedError);
                }
                
                // ReloadSiCard checks the card is the same object the panel already shows and
                // throws otherwise.
                this.downloadsPanels[loop].ReloadSiCard(this.DataTableCacheGet.EntryEvent.SiCards[loop]);
            }

            for (int loop = this.DataTableCacheGet.EntryEvent.SiCards.Length; loop < this.downloadsPanels.Count; loop++)
            {
                // Cards removed since the last refresh leave their panels emptied and hidden.
                this.downloadsPanels[loop].SetSiCard(null);
            }

            return;
        }
        #endregion
        #region SiCard Download Details
        /// <summary>
        /// Download details for a download linked to a card, with an extra navigation entry for
        /// copying punches from another card's download.
        /// </summary>
        private class SiCardDownloadDetailsView : DownloadDetailsView<DataTableCacheGetSiCardDownload>
        {
            public SiCardDownloadDetailsView(SiTiming application, View parentView) : base(application, parentView)
            {
                // The copy view is registered as a navigation child of this details view, which it
                // reuses for its data cache.
                base.AddToNavigationPanel(new CopyOtherDownloadView(application, this));

                return;
            }
            /// <summary>
            /// True so data is shown again after the copy view saves new punches.
            /// </summary>
            protected override bool OpenViewFromChildReshowData
            {
                get
                {
                    return true;
                }
            }
            #region Copy Other Download
            /// <summary>
            /// Copies all punches of another card's single download into the current download,
            /// which must be an empty manual one.
            /// </summary>
            private class CopyOtherDownloadView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSiCardDownload>
            {
                private TextBoxCardNumber cardNumber;
                public CopyOtherDownloadView(SiTiming application, View parentView) : base(application, parentView, false)
                {
                    return;
                }
                protected override void DelayedBuild()
                {
                    this.cardNumber = new TextBoxCardNumber(this);
                    this.cardNumber.Label = "SI-Card Number";

                    Button copyDownload = new Button(this);
                    copyDownload.Text          = "Copy";
                    copyDownload.SetImage("Copy.gif");
                    copyDownload.ClickDelegate = CopyDownload;

                    return;
                }
                public override String GetName()
                {
                    return "Copy Other Download";
                }
                /// <summary>
                /// Shown only for a download still in NoData status that holds no punches, so
                /// copying never mixes with existing punches.
                /// </summary>
                protected override Boolean CanShowView()
                {
                    Boolean rc = base.CanShowView();
                    
                    if (this.DataTableCacheGet.SiCardDownload.Download.DownloadStatus != PunchDataStatus.NoData || this.DataTableCacheGet.SiCardDownload.Download.AllPunches.Length > 0)
                    {
                        rc = false;
                    }

                    return rc;
                }
                private void CopyDownload()
                {
                    if (ValidateView())
                    {
                        // Looks up downloads for the entered card number in the same event as the
                        // target download; exactly one must exist.
                        Download[] downloads = Download.GetForCard(this.DataTableCacheGet.SiCardDownload.Download.Event, this.cardNumber.Value.Value);

                        if (downloads.Length == 0)
                        {
                            // Zero or several matches stop with an error message and nothing is
                            // written.
                            this.Application.ShowError(this.cardNumber.Value.Value.ToString() + " does not have a download.");

                            return;
                        }

                        if (downloads.Length > 1)
                        {
                            this.Application.ShowError(this.cardNumber.Value.Value.ToString() + " has " + downloads.Length.ToString() + " downloads.");

                            return;
                        }

                        // Each copied punch keeps its data except card number, which becomes the
                        // target download's card, and status, which becomes NoData.
                        List<PunchData> newPunches = new List<PunchData>();
                        foreach (IPunchData punch in downloads[0].AllPunches)
                        {
                            PunchData newPunch = new PunchData();
                            PunchDataHelper.CopyPunch(punch, newPunch);
                            newPunch.CardNumber  = this.DataTableCacheGet.SiCardDownload.Download.CardNumber;
                            newPunch.PunchStatus = PunchDataStatus.NoData;

                            newPunches.Add(newPunch);
                        }

                        SaveNewPunches(newPunches.ToArray());
                    }

                    return;
                }
                /// <summary>
                /// Runs in one transaction: punches are attached to the target download, then the
                /// download with its punches and the card link are saved.
                /// </summary>
                private void SaveNewPunches(PunchData[] newPunches)
                {
                    RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
                    {
                        foreach (IPunchData newPunch in newPunches)
                        {
                            // Each DownloadPunch is constructed against the target download; the
                            // following SaveAndPunches call saves the download together with its
                            // punches.
                            new DownloadPunch(this.DataTableCacheGet.SiCardDownload.Download, newPunch);
                        }

                        this.DataTableCacheGet.SiCardDownload.Download.SaveAndPunches(transaction);
                        this.DataTableCacheGet.SiCardDownload.Save(transaction, false, false);

                        return;
                    });

                    return;
                }
            }
            #endregion
        }
        #endregion
        #region Download Details Panel
        /// <summary>
        /// Collapsible block for one card: a header button showing the card and download count
        /// toggles the visibility of its download rows.
        /// </summary>
        private class DownloadDetailsPanel : LayoutPanel
        {
            private ViewDownloadsView                   view;
            private SiCard                              siCard;
            /// <summary>
            /// Drives the border, the toggle image on the header and whether rows show their
            /// buttons; set true whenever a card is bound.
            /// </summary>
            private Boolean                             expanded;

            private Button                              cardNumber;

            /// <summary>
            /// Spacer label placed in the view's downloadsPanel, not in this panel, and hidden
            /// together with the header when no card is bound.
            /// </summary>
            private Label                               blankRow;

            /// <summary>
            /// Rows only grow; rows past the current data count are cleared with null and then
            /// hidden by Configure.
            /// </summary>
            private List<DownloadDetailsRow>            downloadRows = new List<DownloadDetailsRow>();

            public DownloadDetailsPanel(ViewDownloadsView view) : base(view.downloadsPanel, false)
            {
                this.view = view;

                this.cardNumber = new Button(this);
                this.cardNumber.ClickDelegate = ChangeCardNumber;

                this.blankRow   = new Label(view.downloadsPanel);

                return;
            }
            private void ChangeCardNumber()
            {
                this.expanded = !this.expanded;
                
                Configure();

                return;
            }
            /// <summary>
            /// Binds a card, or null to hide the panel; binding always re-expands it and rebuilds
            /// rows and header text.
            /// </summary>
            public void SetSiCard(SiCard siCard)
            {
                this.siCard = siCard;
                this.expanded = this.siCard != null;

                this.cardNumber.Visible = this.siCard != null;
                this.blankRow.Visible   = this.siCard != null;

                if (this.siCard == null)
                {
                    foreach (DownloadDetailsRow downloadRow in this.downloadRows)
                    {
                        downloadRow.SetDownload(null);
                    }
                }
                else
                {
                    // Rows are created on demand to match the data count and then filled in order,
                    // mirroring how the view reuses panels.
                    DownloadDetailsData[] data = DownloadDetailsData.GetData(this.siCard);

                    for (int loop = 0; loop < data.Length; loop++)
                    {
                        while (loop >= this.downloadRows.Count)
                        {
                            this.downloadRows.Add(new DownloadDetailsRow(this));
                        }
                        this.downloadRows[loop].SetDownload(data[loop]);
                    }
                    for (int loop = data.Length; loop < this.downloadRows.Count; loop++)
                    {
                        this.downloadRows[loop].SetDownload(null);
                    }

                    StringBuilder cardNumberText = new StringBuilder();
                    // Competitor text prefixes the header only when cards are allocated to a
                    // specific competitor and that text is non-empty.
                    if (this.siCard.EntryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
                    {
                        String competitorText = this.siCard.Competitor.CompetitorRepresentation(false);

                        if (!String.IsNullOrEmpty(competitorText))
                        {
                            cardNumberText.Append(competitorText);
                            cardNumberText.Append(": ");
                        }
                    }

                    cardNumberText.Append(this.siCard.CardNumber.ToString());
                    cardNumberText.Append(" (");
                    // Counts only downloads not in Deleted status; for example one ReadOut and one
                    // Deleted download gives "123456 (1 downloads)".
                    int count = 0;
                    foreach (SiCardDownload downloadXref in this.siCard.Downloads(true))
                    {
                        if (downloadXref.Download.DownloadStatus != PunchDataStatus.Deleted)
                        {
                            count++;
                        }
                    }
                    cardNumberText.Append(count.ToString());
                    cardNumberText.Append(" downloads)");

                    this.cardNumber.Text = cardNumberText.ToString();
                }

                Configure();

                return;
            }
            /// <summary>
            /// Reload path: the card must be the same object as before, and row count and contents
            /// must match, otherwise an error is thrown; header text and expansion are left as they
            /// were.
            /// </summary>
            public void ReloadSiCard(SiCard siCard)
            {
                if (this.siCard != siCard)
                {
                    throw new InvalidOperationException(ViewDownloadsView.SiCardsChangedError);
                }

                this.siCard = siCard;

                if (this.siCard != null)
                {
                    DownloadDetailsData[] data = DownloadDetailsData.GetData(siCard);

                    for (int loop = 0; loop < data.Length; loop++)
                    {
                        // No rows are created here; extra data means the download list grew and
                        // the panel must be rebuilt by RefreshGrids.
                        if (loop >= this.downloadRows.Count)
                        {
                            throw new InvalidOperationException(ViewDownloadsView.DownloadsChangedError);
                        }

                        this.downloadRows[loop].ReloadDownload(data[loop]);
                    }

                    for (int loop = data.Length; loop < this.downloadRows.Count; loop++)
                    {
                        this.downloadRows[loop].ReloadDownload(null);
                    }
                }

                return;
            }
            /// <summary>
            /// Applies the expanded state inside the view's RedrawSmoothly call so border, image
            /// and row visibility change together.
            /// </summary>
            private void Configure()
            {
                this.view.RedrawSmoothly(delegate()
                {
                    this.Border = this.expanded;

                    this.cardNumber.SetImage(this.expanded ? "ToggleUp.gif" : "ToggleDown.gif");

                    foreach (DownloadDetailsRow downloadRow in this.downloadRows)
                    {
                        downloadRow.Configure();
                    }

                    return;
                });

                return;
            }
            #region Data
            /// <summary>
            /// Snapshot for one row: Download null means an empty add slot; Download set with
            /// SiCardDownload null means an unidentified download.
            /// </summary>
            private class DownloadDetailsData
            {
                public static DownloadDetailsData[] GetData(SiCard siCard)
                {
                    List<DownloadDetailsData> data = new List<DownloadDetailsData>();

                    Boolean downloadsNonDeleted = false;
                    // Attached downloads come first, including ones returned by Downloads(true);
                    // tracks whether any of them is not Deleted.
                    foreach (SiCardDownload siCardDownload in siCard.Downloads(true))
                    {
                        data.Add(new DownloadDetailsData(siCardDownload.Download, siCardDownload));

                        if (siCardDownload.Download.DownloadStatus != PunchDataStatus.Deleted)
                        {
                            downloadsNonDeleted = true;
                        }
                    }

                    // Adds an empty add slot unless the event allows exactly one download and the
                    // card already has a non-deleted one; for example a card whose only download
                    // is Deleted still gets the slot.
                    if (siCard.EntryEvent.Event.NumberDownloads != NumberDownloads.One || !downloadsNonDeleted)
                    {
                        data.Add(new DownloadDetailsData(null, null));
                    }

                    // Unidentified downloads for the same card number in the event are appended
                    // last, each offered for claiming.
                    foreach (Download unidentifiedDownload in Download.GetUnidentified(siCard.EntryEvent.Event, siCard.CardNumber, false))
                    {
                        data.Add(new DownloadDetailsData(unidentifiedDownload, null));
                    }

                    return data.ToArray();
                }
                private DownloadDetailsData(Download download, SiCardDownload siCardDownload)
                {
                    this.Download     = download;
                    this.SiCardDownload = siCardDownload;

                    // Status is captured at creation so ReloadDownload can tell whether the
                    // download's status changed since the row was bound; the empty slot records
                    // NoData.
                    this.DownloadStatusOriginal = this.Download != null ? this.Download.DownloadStatus : PunchDataStatus.NoData;

                    return;
                }
                public Download Download
                {
                    get;
                    private set;
                }
                public SiCardDownload SiCardDownload
                {
                    get;
                    private set;
                }
                public PunchDataStatus DownloadStatusOriginal
                {
                    get;
                    private set;
                }
            }
            #endregion
            #region Download Details Row
            /// <summary>
            /// One line in a card panel: a View button and an action button whose text, image and
            /// extra label depend on the bound data.
            /// </summary>
            private class DownloadDetailsRow : LayoutPanel
            {
                private DownloadDetailsPanel            panel;

                private DownloadDetailsData             data;

                private Button                          viewDownload;

                private Button                          action;

                public DownloadDetailsRow(DownloadDetailsPanel panel) : base(panel, true)
                {
                    this.panel        = panel;
                    
                    this.viewDownload = new Button(this);
                    this.viewDownload.Text            = "View";
                    this.viewDownload.SetImage("Forward.gif");
                    this.viewDownload.ClickDelegate   = DownloadView;

                    this.action       = new Button(this);
                    this.action.ClickDelegate   = DownloadAction;

                    return;
                }
                /// <summary>
                /// With null data the buttons keep their last text but are hidden by Configure,
                /// since visibility requires data.
                /// </summary>
                public void SetDownload(DownloadDetailsData data)
                {
                    this.data = data;

                    if (data != null)
                    {
                        List<String> extraLabels = new List<String>();

                        if (this.data.Download == null)
                        {
                            // The empty slot carries only this label; downloads get status,
                            // download time, incomplete flag and helper messages, joined with ";
                            // ".
                            extraLabels.Add("Add Manual Download");
                        }
                        else
                        {
                            if (this.data.Download.DownloadStatus == PunchDataStatus.NoData)
                            {
                                extraLabels.Add("Manual Download");
                            }

                            // The download time is shown only when the RDO punch exists and has a
                            // calculated time of day.
                            DownloadPunch downloadPunch = this.data.Download.RDOPunch;
                            if (downloadPunch != null)
                            {
                                if (downloadPunch.CalculatedTimeOfDay != null)
                                {
                                    extraLabels.Add("Download: " + this.data.Download.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, downloadPunch.CalculatedTimeOfDay, false));
                                }
                            }

                            if (this.data.Download.Incomplete)
                            {
                                extraLabels.Add("Incomplete");
                            }

                            extraLabels.AddRange(DownloadDataHelper.DownloadMessages(this.data.Download.Event, this.data.Download));
                        }

                        this.action.ExtraLabel       = String.Join("; ", extraLabels.ToArray());
                        // The first argument is true only for unidentified downloads; the empty
                        // slot is coloured as NoData.
                        this.action.ExtraLabelColour = DownloadDataHelper.DownloadColour(this.data.Download != null && this.data.SiCardDownload == null, this.data.Download != null ? this.data.Download.DownloadStatus : PunchDataStatus.NoData);

                        // The empty slot has nothing to view, so its View button is disabled.
                        this.viewDownload.Enabled    = this.data.Download != null;

                        if (this.data.Download == null)
                        {
                            this.action.Text = "Add";
                            this.action.SetImage("Plus.gif");
                        }
                        else if (this.data.SiCardDownload == null)
                        {
                            this.action.Text = "Claim Unidentified";
                            this.action.SetImage("Reorder.gif");
                        }
                        else
                        {
                            // NoData and ReadOut both offer Delete, but DownloadAction handles
                            // them differently: NoData removes the download, ReadOut only marks it
                            // Deleted.
                            switch (this.data.Download.DownloadStatus)
                            {
                                case PunchDataStatus.Deleted:
                                    this.action.Text = "Restore";
                                    this.action.SetImage("Refresh.gif");
                                    break;

                                case PunchDataStatus.NoData:
                                    this.action.Text = "Delete";
                                    this.action.SetImage("Delete.gif");
                                    break;

                                case PunchDataStatus.ReadOut:
                                    this.action.Text = "Delete";
                                    this.action.SetImage("Delete.gif");
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    return;
                }
                /// <summary>
                /// Accepts new data only when it matches what is shown: same presence, same
                /// Download and SiCardDownload objects and same original status; any difference
                /// throws.
                /// </summary>
                public void ReloadDownload(DownloadDetailsData data)
                {
                    if ((this.data == null) != (data == null))
                    {
                        throw new InvalidOperationException(ViewDownloadsView.DownloadsChangedError);
                    }
                    if (this.data != null)
                    {
                        if (this.data.Download != data.Download)
                        {
                            throw new InvalidOperationException(ViewDownloadsView.DownloadsChangedError);
                        }
                        if (this.data.SiCardDownload != data.SiCardDownload)
                        {
                            throw new InvalidOperationException(ViewDownloadsView.DownloadsChangedError);
                        }
                        if (this.data.DownloadStatusOriginal != data.DownloadStatusOriginal)
                        {
                            throw new InvalidOperationException(ViewDownloadsView.DownloadsChangedError);
                        }
                    }

                    this.data = data;

                    return;
                }
                /// <summary>
                /// Constructs a cache setter for the chosen record against the view, then opens the
                /// matching details view: generic details for unidentified downloads, card download
                /// details for linked ones.
                /// </summary>
                private void DownloadView()
                {
                    if (this.data.SiCardDownload == null)
                    {
                        new DataTableCacheSetDownload<DataTableCacheGetEntryEvent>(this.panel.view, this.data.Download);

                        this.panel.view.Application.OpenView(this.panel.view.downloadDetailsView);
                    }
                    else
                    {
                        new ViewDownloadsView.DataTableCacheSetSiCardDownload(this.panel.view, this.data.SiCardDownload);

                        this.panel.view.Application.OpenView(this.panel.view.siCardDownloadDetailsView);
                    }

                    return;
                }
                /// <summary>
                /// Builds a confirmation question whose verb matches the button text, then runs the
                /// chosen change in a transaction.
                /// </summary>
                private void DownloadAction()
                {
                    String action = String.Empty;

                    if (this.data.Download == null)
                    {
                        action = "Add";
                    }
                    else if (this.data.SiCardDownload == null)
                    {
                        action = "Claim unidentified";
                    }
                    else
                    {
                        switch (this.data.Download.DownloadStatus)
                        {
                            case PunchDataStatus.Deleted:
                                action = "Restore";
                                break;

                            case PunchDataStatus.NoData:
                                action = "Delete";
                                break;

                            case PunchDataStatus.ReadOut:
                                action = "Delete";
                                break;

                            default:
                                break;
                        }
                    }

                    String text = action + " download?";

                    // Warns when claiming will replace the card's existing download because the
                    // event allows only one.
                    if (this.DropExistingDownload)
                    {
                        text += "\r\n\r\nThis will swap this download with the existing download for this SI-Card, not add both as only one download is permitted.";
                    }

                    this.panel.view.Application.ShowQuestion(text, delegate()
                    {
                        // On success the grid and panels are rebuilt; on failure the exception is
                        // logged and they are rebuilt anyway so the display matches stored data.
                        this.panel.view.RunTransaction
                        (
                            delegate(DataTransaction transaction)
                            {
                                if (this.data.Download == null)
                                {
                                    // Add creates an empty NoData download for this card number,
                                    // saves it with its punches and links it to the card.
                                    Download download = new Download(this.panel.siCard.EntryEvent.Event, new DownloadData(this.panel.siCard.CardNumber, PunchDataStatus.NoData, false));
                                    download.SaveAndPunches(transaction);

                                    SiCardDownload siCardDownload = new SiCardDownload(this.panel.siCard, download);
                                    siCardDownload.Save(transaction, false, false);

                                    // When card reuse is allowed, punches for the card are
                                    // searched again after linking.
                                    if (this.panel.siCard.EntryEvent.Event.AllowCardReuse)
                                    {
                                        this.panel.siCard.FindPunches(transaction);
                                    }
                                }
                                else if (this.data.SiCardDownload == null)
                                {
                                    if (this.DropExistingDownload)
                                    {
                                        // In one-download mode the card's first existing link is
                                        // deleted before the claimed download is linked in its
                                        // place.
                                        this.panel.siCard.Downloads(false)[0].Delete(transaction, false);
                                    }

                                    SiCardDownload siCardDownload = new SiCardDownload(this.panel.siCard, this.data.Download);
                                    siCardDownload.Save(transaction, false, false);

                                    if (this.panel.siCard.EntryEvent.Event.AllowCardReuse)
                                    {
                                        this.panel.siCard.FindPunches(transaction);
                                    }
                                }
                                else
                                {
                                    switch (this.data.Download.DownloadStatus)
                                    {
                                        case PunchDataStatus.Deleted:
                                            // Restore sets the download back to ReadOut and saves
                                            // both it and its link to the card.
                                            this.data.Download.DownloadStatus  = PunchDataStatus.ReadOut;

                                            this.data.Download.Save(transaction, false, false);
                                            this.data.SiCardDownload.Save(transaction, false, false);

                                            if (this.panel.siCard.EntryEvent.Event.AllowCardReuse)
                                            {
                                                this.data.SiCardDownload.SiCard.FindPunches(transaction);
                                            }
                                            break;

                                        case PunchDataStatus.NoData:
                                            // Deleting a NoData download removes the link,
                                            // re-finds the card's punches, then deletes the
                                            // download with its punches.
                                            this.data.SiCardDownload.Delete(transaction, false);
                                            
                                            this.data.SiCardDownload.SiCard.FindPunches(transaction);

                                            this.data.Download.DeleteAndPunches(transaction);
                                            break;

                                        case PunchDataStatus.ReadOut:
                                            // Deleting a ReadOut download only marks it Deleted
                                            // and keeps the link, so it can later be restored; the
                                            // card's downloads are then found again.
                                            this.data.Download.DownloadStatus = PunchDataStatus.Deleted;

                                            this.data.Download.Save(transaction, false, false);
                                            this.data.SiCardDownload.Save(transaction, false, false);
                                            
                                            this.data.SiCardDownload.SiCard.FindDownloads(transaction);
                                            break;

                                        default:
                                            // Any other status is refused inside the transaction,
                                            // so the failure callback logs it and refreshes.
                                            throw new ApplicationException("Unknown download status.");
                                    }
                                }
                                
                                return;
                            },
                            this.panel.view.RefreshGrids,
                            delegate(Exception e)
                            {
                                this.panel.view.Application.LogException(e);

                                this.panel.view.RefreshGrids();

                                return;
                            }
                        );

                        return;
                    });

                    return;
                }
                /// <summary>
                /// True only in one-download mode, for an unidentified download, when the card
                /// already has at least one download returned by Downloads(false).
                /// </summary>
                private Boolean DropExistingDownload
                {
                    get
                    {
                        return this.panel.siCard.EntryEvent.Event.NumberDownloads == NumberDownloads.One &&  this.data.Download != null && this.data.SiCardDownload == null && this.panel.siCard.Downloads(false).Length > 0;
                    }
                }
                /// <summary>
                /// Buttons show only when the row has data and its panel is expanded; called for
                /// every row from the panel's Configure.
                /// </summary>
                public void Configure()
                {
                    this.viewDownload.Visible = this.data != null && this.panel.expanded;
                    this.action.Visible       = this.data != null && this.panel.expanded;

                    return;
                }
            }
            #endregion
        }
        #endregion
    }
}
