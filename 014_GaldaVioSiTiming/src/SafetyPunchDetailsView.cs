/*
 * Shows the details of one outstanding safety card and lets the user edit punch notes and delete
 * or restore its punches. SetSafetyCard must supply the card before the view opens. ShowData then
 * fills the read-only fields and the punch grid, and it recomputes the needDelete and needRestore
 * flags that drive DeleteEnabled and the Restore action. Drilling into a grid row sets a cache for
 * that punch and opens one of two nested note editors. Delete and Restore change punches in a
 * transaction, then ReloadDataAndDisplay finds the card again by card number among the outstanding
 * cards and either redraws or closes the view.
 */
namespace GaldaVio.SiTiming
{
    using GaldaVio.Base;
    using GaldaVio.Data;
    using static GaldaVio.Data.Database;
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;
    using System;
    using System.Collections.Generic;

    public class SafetyPunchDetailsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IDeleteView
    {
        /// <summary>
        /// Cache setter for a download punch that finds the punch again on each refresh: it looks
        /// up the stored download in the current event and then the punch by id. It returns null if
        /// there is no event or the download is gone. EditNote creates it and never keeps the
        /// object, so its effect comes only from construction.
        /// </summary>
        private class DataTableCacheSetDownloadPunch : DataTableCacheSetBaseSiTiming<DataTableCacheGetEvent, DownloadPunch>
        {
            private DataTableCacheGetEvent dataTableCacheGet;

            private Guid downloadId;

            public DataTableCacheSetDownloadPunch(SafetyPunchDetailsView view, DownloadPunch downloadPunch)
                : base(view, downloadPunch)
            {
                // The event cache and the download id are captured here, because DoRefresh
                // receives only the punch id.
                this.dataTableCacheGet = view.DataTableCacheGet;
                this.downloadId = downloadPunch.Download.ID;
            }

            protected override DataTable DoRefresh(Guid id)
            {
                Event result = this.dataTableCacheGet.Event;
                if (result == null)
                {
                    return null;
                }
                Download downloadById = Download.GetById(result, this.downloadId);
                if (downloadById == null)
                {
                    return null;
                }
                return downloadById.GetPunchById(id);
            }
        }

        /// <summary>
        /// Note editor for a single punch; T1 is the punch type and T2 the cache getter that
        /// supplies it. The outer view builds one instance for download punches and one for
        /// non-download punches and reuses both.
        /// </summary>
        private class EditSafetyPunchNoteView<T1, T2> : View<SiTiming, SiTimingDatabase, T2>, ISaveView where T1 : PunchBase where T2 : DataTableCacheGetPunchBase<T1>
        {
            private TextBoxText punchDetails;

            private TextBoxText notes;

            public EditSafetyPunchNoteView(SiTiming application, View parentView)
                : base(application, parentView, horizontalFlow: false)
            {
            }

            protected override void DelayedBuild()
            {
                this.punchDetails = new TextBoxText(this);
                this.punchDetails.Label = "Punch";
                // The punch summary is display only; only the notes field is editable.
                this.punchDetails.Enabled = false;
                this.notes = new TextBoxText(this);
                this.notes.Label = "Notes";
                // The 80-character limit matches the length of the outer view's notes field.
                this.notes.Length = 80;
                this.notes.Required = false;
            }

            public override string GetName()
            {
                return "Edit Punch Safety Note";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                T1 punch = base.DataTableCacheGet.Punch;
                // Builds the same legend text the outer view shows for the card's last punch.
                this.punchDetails.Value = SafetyPunchDetailsView.SafetyPunchLegend(punch, base.DataTableCacheGet.Event);
                this.notes.Value = punch.Notes;
            }

            public void Save()
            {
                this.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
                {
                    // The punch is read from the cache inside the transaction, and only its Notes
                    // value is changed before saving.
                    T1 punch = base.DataTableCacheGet.Punch;
                    punch.Notes = this.notes.Value;
                    punch.Save(transaction, false, false);
                });
            }
        }

        /// <summary>
        /// Both editors are created once in the constructor; EditNote picks one according to the
        /// punch's runtime type.
        /// </summary>
        private EditSafetyPunchNoteView<DownloadPunch, DataTableCacheGetDownloadPunch> editDownloadPunchNoteView;

        private EditSafetyPunchNoteView<NonDownloadPunch, DataTableCacheGetNonDownloadPunch> editNonDownloadPunchNoteView;

        private SafetyCard safetyCard;

        /// <summary>
        /// Recomputed by ShowData; when true, DeleteEnabled lets the base view offer Delete.
        /// </summary>
        private bool needDelete;

        /// <summary>
        /// Recomputed by ShowData; when true, Actions adds the Restore button.
        /// </summary>
        private bool needRestore;

        private TextBoxText punchDetails;

        private TextBoxText detailsSource;

        private TextBoxStatus bibNumber;

        private TextBoxText name;

        private TextBoxText category;

        private TextBoxText club;

        private TextBoxText country;

        private TextBoxText courseClass;

        private TextBoxText notes;

        private Grid<PunchBase> history;

        public override MultipleQuestion[] DeleteQuestions
        {
            get
            {
                // The extra question is appended after the base questions; answering No to it
                // stops the delete.
                List<MultipleQuestion> list = new List<MultipleQuestion>(base.DeleteQuestions);
                list.Add(new MultipleQuestion("Delete all safety punches shown?", noAnswerStops: true));
                return list.ToArray();
            }
        }

        public override bool DeleteEnabled => this.needDelete;

        private static string SafetyPunchLegend(PunchBase punch, Event eventObj)
        {
            // Builds a string of the form card number, then time of day (approximate if no exact
            // value), then control legend, separated by " - ".
            string text = punch.CardNumber + " - " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Display, punch.CalculatedTimeOfDayApproxIfNull) + " - " + SafetyCard.ControlLegend(punch, eventObj);
            // The status name is appended in parentheses only when the status isn't the enum's
            // zero value.
            if (punch.PunchStatus != 0)
            {
                text = text + " (" + punch.PunchStatus.ToString() + ")";
            }
            return text;
        }

        public SafetyPunchDetailsView(SiTiming application, View parentView)
            : base(application, parentView, horizontalFlow: false)
        {
            this.editDownloadPunchNoteView = new EditSafetyPunchNoteView<DownloadPunch, DataTableCacheGetDownloadPunch>(application, this);
            this.editNonDownloadPunchNoteView = new EditSafetyPunchNoteView<NonDownloadPunch, DataTableCacheGetNonDownloadPunch>(application, this);
        }

        protected override void DelayedBuild()
        {
            // Registers a step that reloads the card and throws if it is no longer outstanding, so
            // a stale card fails the transaction.
            base.AddTransactionReloadData(ReloadDataTransaction);
            this.punchDetails = new TextBoxText(this);
            this.punchDetails.Label = "Punch";
            this.punchDetails.Enabled = false;
            this.detailsSource = new TextBoxText(this);
            this.detailsSource.Label = "Details Source";
            this.detailsSource.Enabled = false;
            // The label and visibility of the bib field depend on the event and are set in
            // OpenViewShowData.
            this.bibNumber = new TextBoxStatus(this);
            this.name = new TextBoxText(this);
            this.name.Label = "Name";
            this.name.Enabled = false;
            // Category and club get their labels from the combined event's types when the view
            // opens, and they stay hidden if that type is null.
            this.category = new TextBoxText(this);
            this.category.Enabled = false;
            this.club = new TextBoxText(this);
            this.club.Enabled = false;
            this.country = new TextBoxText(this);
            this.country.Label = "Country";
            this.country.Enabled = false;
            this.courseClass = new TextBoxText(this);
            this.courseClass.Label = "Course/Class";
            this.courseClass.Enabled = false;
            this.notes = new TextBoxText(this);
            this.notes.Label = "Entry Safety Notes";
            this.notes.Length = 80;
            this.notes.Enabled = false;
            Label label = new Label(this);
            label.Text = "All Safety Punches:";
            // Each row carries its PunchBase, so a drill-down hands that punch to EditNote.
            this.history = new Grid<PunchBase>(this, 4);
            this.history.DrillDownDelegate = EditNote;
            this.history.setColumnWidths(new int[4] { 100, 150, 150, 300 });
            this.history.SetTitles(new string[4] { "Time", "Raw", "Control", "Notes" });
        }

        protected override Action[] Actions
        {
            get
            {
                List<Action> list = new List<Action>(base.Actions);
                if (this.needRestore)
                {
                    list.Add(new Action("Restore", "Refresh.gif", Restore));
                }
                return list.ToArray();
            }
        }

        public override string GetName()
        {
            return "Safety Punch Details";
        }

        /// <summary>
        /// Runs each time the view opens: field visibility and labels follow the current event's
        /// settings, and then the data is drawn.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event result = base.DataTableCacheGet.Event;
            this.bibNumber.Visible = result.BibNumberApplies(forPublic: false);
            this.bibNumber.Label = SiCard.BibNumberTypeLabel(result, forPublic: false);
            this.category.Visible = result.CombinedEvent.CategoryType != null;
            if (result.CombinedEvent.CategoryType != null)
            {
                this.category.Label = result.CombinedEvent.CategoryType.Label;
            }
            this.club.Visible = result.CombinedEvent.ClubType != null;
            if (result.CombinedEvent.ClubType != null)
            {
                this.club.Label = result.CombinedEvent.ClubType.Label;
            }
            this.country.Visible = result.CombinedEvent.UseCountry;
            ShowData();
        }

        /// <summary>
        /// On return from a note editor the view is cleared and redrawn from the same card object,
        /// without a reload, so an edited note shows in the grid.
        /// </summary>
        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();
            base.ClearView();
            ShowData();
        }

        /// <summary>
        /// Replaces the field with the matching card from a fresh outstanding list, or with null if
        /// none matches. For example, if card 12345 has left the list, the field becomes null. The
        /// current field is dereferenced inside the loop, so it must be non-null whenever any
        /// outstanding card exists.
        /// </summary>
        private void ReloadData()
        {
            SafetyCard safetyCard = null;
            SafetyCard[] outstandingCards = SafetyCard.GetOutstandingCards(base.DataTableCacheGet.Event, false);
            foreach (SafetyCard safetyCard2 in outstandingCards)
            {
                if (safetyCard2.CardNumber == this.safetyCard.CardNumber)
                {
                    safetyCard = safetyCard2;
                    break;
                }
            }
            this.safetyCard = safetyCard;
        }

        private void ReloadDataTransaction()
        {
            ReloadData();
            if (this.safetyCard == null)
            {
                throw new InvalidOperationException("This SI-Card is no longer outstanding!");
            }
        }

        /// <summary>
        /// Called after Delete or Restore commits: the view closes if the card is gone and
        /// otherwise redraws with the reloaded card.
        /// </summary>
        private void ReloadDataAndDisplay()
        {
            ReloadData();
            if (this.safetyCard == null)
            {
                base.Application.CloseView();
            }
            else
            {
                base.ClearView();
                ShowData();
            }
        }

        /// <summary>
        /// Requires safetyCard to be non-null, because every field is read from it.
        /// </summary>
        private void ShowData()
        {
            Event result = base.DataTableCacheGet.Event;
            this.punchDetails.Value = SafetyPunchLegend(this.safetyCard.LastPunch, result);
            this.detailsSource.Value = this.safetyCard.Source;
            base.Application.TextBoxStatusDisplayBibNumber(this.bibNumber, this.safetyCard.BibNumberForDisplay(forPublic: false));
            this.name.Value = this.safetyCard.NameForDisplay;
            this.category.Value = this.safetyCard.Category;
            this.club.Value = this.safetyCard.Club;
            this.country.Value = this.safetyCard.Country;
            this.courseClass.Value = Class.CourseClassFormat(this.safetyCard.Class);
            this.notes.Visible = !this.safetyCard.Unidentified;
            this.notes.Value = this.safetyCard.SafetyComment;
            // The flags are reset, then set in the loop only for unidentified cards. A Deleted
            // punch enables Restore and any other status enables Delete. An unidentified card with
            // one Deleted and one Valid punch enables both.
            this.needDelete = false;
            this.needRestore = false;
            List<Grid<PunchBase>.GridRow> list = new List<Grid<PunchBase>.GridRow>();
            foreach (PunchBase allOutstandingPunch in this.safetyCard.AllOutstandingPunches)
            {
                PunchDataStatus punchDataStatus = SafetyCard.PunchStatus(allOutstandingPunch);
                string[] strings = new string[this.history.getColumnCount()];
                strings[0] = allOutstandingPunch.CalculatedTimeOfDaySafety(TimeFormatType.Display);
                // The Raw column is left empty when the punch has no PunchDateTime.
                if (allOutstandingPunch.PunchDateTime != null)
                {
                    strings[1] = allOutstandingPunch.PunchDateTime.ToString();
                }
                strings[2] = SafetyCard.ControlLegend(allOutstandingPunch, result);
                strings[3] = allOutstandingPunch.Notes;
                // The row colour comes from the punch's status, and the punch itself is attached
                // for drill-down.
                list.Add(new Grid<PunchBase>.GridRow(strings, PunchDataHelper.StatusColour(punchDataStatus), null, allOutstandingPunch));
                if (this.safetyCard.Unidentified)
                {
                    if (punchDataStatus == PunchDataStatus.Deleted)
                    {
                        this.needRestore = true;
                    }
                    else
                    {
                        this.needDelete = true;
                    }
                }
            }
            this.history.SetData(list.ToArray());
            // Refreshes the toolbar so that Actions and DeleteEnabled reflect the recomputed
            // flags.
            base.Application.RefreshNavigationPanelAndToolbar();
        }

        /// <summary>
        /// A DownloadPunch gets the download-based cache and editor. Any other punch is cast with
        /// "as" to NonDownloadPunch, so a punch of neither type reaches the cache setter as null.
        /// </summary>
        private void EditNote(PunchBase punch)
        {
            DownloadPunch downloadPunch = punch as DownloadPunch;
            if (downloadPunch != null)
            {
                new DataTableCacheSetDownloadPunch(this, downloadPunch);
                base.Application.OpenView(this.editDownloadPunchNoteView);
                return;
            }
            new DataTableCacheSetNonDownloadPunch(this, punch as NonDownloadPunch);
            base.Application.OpenView(this.editNonDownloadPunchNoteView);
        }

        private void Restore()
        {
            // Restore runs only after the user confirms; the null argument passes nothing for the
            // other answer.
            base.Application.ShowQuestion("Restore all safety punches shown?", delegate
            {
                RunTransactionShowError(delegate(DataTransaction transaction)
                {
                    foreach (PunchBase allOutstandingPunch in safetyCard.AllOutstandingPunches)
                    {
                        DownloadPunch downloadPunch = allOutstandingPunch as DownloadPunch;
                        // Only Deleted punches are changed, and punches in any other status are
                        // left as they are.
                        switch (SafetyCard.PunchStatus(allOutstandingPunch))
                        {
                            case PunchDataStatus.Deleted:
                                if (downloadPunch == null)
                                {
                                    allOutstandingPunch.PunchStatus = PunchDataStatus.Valid;
                                    allOutstandingPunch.Save(transaction);
                                }
                                else
                                {
                                    downloadPunch.Download.DownloadStatus = PunchDataStatus.Valid;
                                    downloadPunch.Download.Save(transaction);
                                }
                                break;
                        }
                    }
                }, ReloadDataAndDisplay);
            }, null);
        }

        public void Delete()
        {
            RunTransactionShowError(delegate(DataTransaction transaction)
            {
                // Punches are handled by status. Valid ones are marked Deleted and kept, so
                // Restore can undo that. Cancelled ones are removed outright. Punches in any other
                // status are skipped.
                foreach (PunchBase allOutstandingPunch in safetyCard.AllOutstandingPunches)
                {
                    DownloadPunch downloadPunch = allOutstandingPunch as DownloadPunch;
                    switch (SafetyCard.PunchStatus(allOutstandingPunch))
                    {
                        case PunchDataStatus.Valid:
                            if (downloadPunch == null)
                            {
                                allOutstandingPunch.PunchStatus = PunchDataStatus.Deleted;
                                allOutstandingPunch.Save(transaction);
                            }
                            else
                            {
                                downloadPunch.Download.DownloadStatus = PunchDataStatus.Deleted;
                                downloadPunch.Download.Save(transaction);
                            }
                            break;
                        case PunchDataStatus.Cancelled:
                            if (downloadPunch == null)
                            {
                                allOutstandingPunch.Delete(transaction);
                            }
                            else
                            {
                                // A Cancelled download punch removes its entire download along
                                // with its punches.
                                downloadPunch.Download.DeleteAndPunches(transaction);
                            }
                            break;
                    }
                }
            }, ReloadDataAndDisplay);
        }

        /// <summary>
        /// Must be called before the view opens, because ShowData and ReloadData read this field.
        /// </summary>
        public void SetSafetyCard(SafetyCard safetyCard)
        {
            this.safetyCard = safetyCard;
        }
    }
}
