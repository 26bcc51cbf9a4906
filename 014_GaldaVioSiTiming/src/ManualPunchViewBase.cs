/*
 * Base screen for entering manual punches against an event and reviewing them. A
 * ManualPunchControl collects input and is given CreateNonDownloadPunch to build punches from card
 * numbers. It reports the resulting punches back through AddToHistory. The view keeps those
 * punches in an in-memory list, reset on each open, and shows them newest first in a five-column
 * grid. The grid's delete button removes a punch from the database and then from the list. The
 * view opens only for events where bib numbers apply.
 */
#pragma warning disable 1573
namespace GaldaVio.SiTiming {
    using GaldaVio.SiTimingBase;
    using GaldaVio.Base;
    using GaldaVio.Data;
    using GaldaVio.WinBase;
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    public abstract class ManualPunchViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView {

        private ManualPunchControl manualPunchControl;
        private Grid<SiCardNonDownloadPunch> historyGrid;
        /// <summary>
        /// Punches recorded since this view was last opened, oldest first; the list is cleared on
        /// open, so stored punches from earlier visits are not listed.
        /// </summary>
        private List<SiCardNonDownloadPunch> history = new List<SiCardNonDownloadPunch>();

        public ManualPunchViewBase(SiTiming application, View parentView)
        : base(application, parentView, false) {
        }

        protected override void DelayedBuild() {
            this.manualPunchControl = new ManualPunchControl(this, this, this.CreateNonDownloadPunch, this.AddToHistory);
            this.historyGrid = new Grid<SiCardNonDownloadPunch>(this, 5);
            // The widths follow the column order bib, time, name, club and country used in
            // DisplayHistory.
            this.historyGrid.setColumnWidths(new int[] { 60, 130, 150, 150, 50 });
            this.historyGrid.DrillDownImage = "Delete.gif";
            this.historyGrid.DrillDownDelegate = this.DeletePunch;
        }

        /// <summary>
        /// Subclasses decide what kind of punch to build for a card number; ManualPunchControl
        /// receives this method as its factory.
        /// </summary>
        protected abstract NonDownloadPunch CreateNonDownloadPunch(int cardNumber);

        protected override bool CanShowView() {
            bool result = base.CanShowView();
            if(!this.DataTableCacheGet.Event.BibNumberApplies(false)) {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            Event eventChosen = this.DataTableCacheGet.Event;
            this.history.Clear();
            this.manualPunchControl.Configure(true);
            // Stays empty when there is no club type, and that column is hidden as well.
            string clubColumnTitle = string.Empty;
            if(eventChosen.CombinedEvent.ClubType != null) {
                clubColumnTitle = eventChosen.CombinedEvent.ClubType.Label;
            }
            this.historyGrid.SetTitles(new string[] { SiCard.BibNumberTypeLabel(eventChosen, false), "Time", "Name", clubColumnTitle, "Country" });
            // Indexes 3 and 4 are the club and country cells filled in DisplayHistory.
            this.historyGrid.setColumnHide(3, eventChosen.CombinedEvent.ClubType == null);
            this.historyGrid.setColumnHide(4, !eventChosen.CombinedEvent.UseCountry);
        }

        protected virtual void StartCollecting() {
            this.manualPunchControl.StartCollecting();
        }

        public void Search() {
            this.manualPunchControl.Search();
        }

        /// <summary>
        /// Callback from the punch control: appends the new punches, then redraws the whole grid.
        /// </summary>
        private void AddToHistory(SiCardNonDownloadPunch[] punchesAdded) {
            this.history.AddRange(punchesAdded);
            this.DisplayHistory();
        }

        /// <summary>
        /// Rebuilds every row from a reversed copy, so the list stays oldest first while the grid
        /// shows newest first. For example, punches added as A, B, then C appear as C, B, A.
        /// </summary>
        private void DisplayHistory() {
            SiCardNonDownloadPunch[] historyData = this.history.ToArray();
            Array.Reverse(historyData);
            List<Grid<SiCardNonDownloadPunch>.GridRow> gridRows = new List<Grid<SiCardNonDownloadPunch>.GridRow>();
            foreach(SiCardNonDownloadPunch punch in historyData) {
                GridCell[] cells = new GridCell[this.historyGrid.getColumnCount()];
                cells[0] = this.Application.GridCellDisplayBibNumber(punch.SiCard.BibNumberForDisplay(false));
                cells[1] = new GridCell(punch.NonDownloadPunch.PunchDateTime.ToString());
                cells[2] = new GridCell(punch.SiCard.EntryEvent.Entry.NameForDisplay);
                cells[3] = new GridCell(punch.SiCard.EntryEvent.Club);
                cells[4] = new GridCell(punch.SiCard.EntryEvent.Country);
                gridRows.Add(new Grid<SiCardNonDownloadPunch>.GridRow(punch, cells));
            }
            this.historyGrid.SetData(gridRows.ToArray());
        }

        /// <summary>
        /// Asks for confirmation, then deletes both the card's punch link and its NonDownloadPunch
        /// in one transaction. The list and grid change only in the follow-up delegate, after the
        /// transaction has run.
        /// </summary>
        private void DeletePunch(SiCardNonDownloadPunch punch) {
            this.Application.ShowQuestion("Delete this manual punch?", delegate() {
                this.RunTransactionShowError(delegate(DataTransaction transaction) {
                    punch.Delete(transaction, false);
                    punch.NonDownloadPunch.Delete(transaction, false);
                }, delegate() {
                    this.history.Remove(punch);
                    this.DisplayHistory();
                });
            }, null);
        }
    }
}
