/*
 * Manages the per-entry panels of a relay team form. Each master panel stands for one entry number
 * of the team and owns a list of sub-panels, one for each leg/parallel slot that the relay class
 * assigns to that entry. ConfigureLegControls activates as many master panels as the class needs,
 * creating more through a delegate, and deactivates the rest. Show, Validate, SaveQuestions,
 * PreSave and Save each skip inactive master panels and pass the call on to every sub-panel, while
 * subclasses supply the concrete fields through abstract members. Sub-panels check entered SI card
 * numbers through SiCardUsesHelper and for duplicates across the team, and PreSave reassigns cards
 * that the helper reports could be reassigned.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
    public abstract class RelayEntryMasterControlBase<T> : LayoutPanel
        where T : DataTableCacheGetEvent
    {
        private readonly View<SiTiming, SiTimingDatabase, T> view;

        /// <summary>
        /// Identifies which entry master of the team this panel edits; it is used both to fetch
        /// that entry master and to ask the relay class for its slots.
        /// </summary>
        private readonly int entryNumber;

        /// <summary>
        /// False when no relay class is selected or the class needs fewer entry masters than this
        /// panel's position; inactive panels are skipped when showing, validating and saving.
        /// </summary>
        private bool active;

        private Label title;

        private Label blankLine;

        /// <summary>
        /// Sub-panels add themselves to this list in their own constructor. Surplus sub-panels are
        /// kept but deactivated so they can be reused when a larger class is chosen.
        /// </summary>
        private List<RelayEntryEventControlBase> entryEventControls;

        /// <summary>
        /// An implementation has to construct a sub-panel with this panel as its parent, because
        /// that constructor appends it to entryEventControls; SetActive relies on this and ignores
        /// the return value.
        /// </summary>
        protected abstract RelayEntryEventControlBase CreateEntryEventControl();

        protected abstract void Configure(bool active);

        protected abstract void ShowEntryMaster(RelayTeam relayTeam, Entry entryMaster);

        protected abstract bool ExtraValidate(Entry existingEntryMaster);

        protected abstract MultipleQuestion[] ExtraSaveQuestions(Entry existingEntryMaster);

        protected abstract void UpdateEntryMaster(DataTransaction transaction, Entry entryMaster);

        /// <summary>
        /// Example: with 3 existing panels and a class needing 4 entry masters, panels 0 to 2 are
        /// activated and one new panel is created through the delegate and activated. With 2
        /// needed, panels 0 and 1 are activated and panel 2 is deactivated. A null class
        /// deactivates all panels. The array is not extended here, so a created panel is held only
        /// through whatever the delegate does with it.
        /// </summary>
        public static void ConfigureLegControls(RelayEntryMasterControlBase<T>[] allEntryMasterControls, RelayClass relayClass, CreateEntryMasterControlDelegate createEntryMasterControl)
        {
            if (relayClass == null)
            {
                foreach (RelayEntryMasterControlBase<T> relayEntryMasterControl in allEntryMasterControls)
                {
                    relayEntryMasterControl.SetActive(false, null);
                }
            }
            else
            {
                for (int i = 0; i < relayClass.NumEntryMasters; i++)
                {
                    if (i < allEntryMasterControls.Length)
                    {
                        allEntryMasterControls[i].SetActive(true, relayClass);
                    }
                    else
                    {
                        createEntryMasterControl().SetActive(true, relayClass);
                    }
                }
                // This loop runs only when there are more panels than the class needs, and it
                // deactivates the extra ones.
                for (int i = relayClass.NumEntryMasters; i < allEntryMasterControls.Length; i++)
                {
                    allEntryMasterControls[i].SetActive(false, null);
                }
            }
        }

        /// <summary>
        /// The title label sits inside this bordered panel, while the blank line label is created
        /// on the view itself, outside the panel; SetActive shows or hides both.
        /// </summary>
        public RelayEntryMasterControlBase(View<SiTiming, SiTimingDatabase, T> view, int entryNumber) : base(view, false)
        {
            this.view = view;
            this.entryNumber = entryNumber;
            //
            Border = true;
            //
            title = new Label(this);
            title.SetFont(Label.FontType.Title);
            //
            blankLine = new Label(view);
            //
            this.entryEventControls = new List<RelayEntryEventControlBase>();
        }

        /// <summary>
        /// The sub-panels are set up first and Configure runs last, so the subclass sees the final
        /// active state and slot assignment.
        /// </summary>
        private void SetActive(bool active, RelayClass relayClass)
        {
            this.active = active;
            //
            title.Visible = active;
            blankLine.Visible = active;
            //
            if (!active)
            {
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    relayEntryEventControl.SetActive(false, null, null);
                }
            }
            else
            {
                // The title reads "Entry n" when the class allows several legs per entry or when
                // this entry does not have exactly one slot. Otherwise it reads "Leg" followed by
                // the legend of the single slot, because the entry then stands for just that leg.
                RelayClass.LegAndParallelNumber[] legAndParallelNumbers = relayClass.LegAndParallelNumbersForEntryMaster(entryNumber);
                //
                if (relayClass.MaxLegsPerEntryMaster > 1 || legAndParallelNumbers.Length != 1)
                {
                    title.Text = "Entry " + entryNumber;
                }
                else
                {
                    title.Text = "Leg " + legAndParallelNumbers[0].Legend(relayClass);
                }
                //
                for (int i = 0; i < legAndParallelNumbers.Length; i++)
                {
                    // Sub-panels are created only as needed. When the index reaches the list
                    // count, a new one is created and appends itself, so entryEventControls[i]
                    // exists on the next line. For example, 1 existing sub-panel and 3 slots
                    // creates two more.
                    if (i == entryEventControls.Count)
                    {
                        CreateEntryEventControl();
                    }
                    entryEventControls[i].SetActive(true, relayClass, legAndParallelNumbers[i]);
                }
                // Surplus sub-panels get a null slot, which makes them skip show, validate and
                // save.
                for (int i = legAndParallelNumbers.Length; i < entryEventControls.Count; i++)
                {
                    entryEventControls[i].SetActive(false, null, null);
                }
            }
            //
            Configure(active);
        }

        /// <summary>
        /// The subclass shows the team's entry master for this entry number first, and then each
        /// sub-panel shows its own entry event.
        /// </summary>
        public void ShowEntryMaster(RelayTeam relayTeam)
        {
            if (active)
            {
                this.ShowEntryMaster(relayTeam, relayTeam.GetEntryMaster(this.entryNumber));
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    relayEntryEventControl.ShowEntryEvent(relayTeam);
                }
            }
        }

        /// <summary>
        /// Returns null when a new team is being added, so the extra checks and questions can tell
        /// a new team from an existing one.
        /// </summary>
        private Entry GetExistingEntryMaster(RelayTeam existingRelayTeam)
        {
            if (existingRelayTeam == null)
            {
                return null;
            }
            else
            {
                return existingRelayTeam.GetEntryMaster(this.entryNumber);
            }
        }

        /// <summary>
        /// Every sub-panel and ExtraValidate run even after a failure, so every invalid field gets
        /// its error set in a single pass.
        /// </summary>
        public bool Validate(RelayEntryMasterControlBase<T>[] allEntryMasterControls, RelayTeam existingRelayTeam)
        {
            bool valid = true;
            //
            if (this.active)
            {
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    if (!relayEntryEventControl.Validate(allEntryMasterControls, existingRelayTeam))
                    {
                        valid = false;
                    }
                }
                if (!ExtraValidate(GetExistingEntryMaster(existingRelayTeam)))
                {
                    valid = false;
                }
            }
            //
            return valid;
        }

        /// <summary>
        /// Questions from the sub-panels come first, followed by the subclass's extra questions.
        /// </summary>
        public MultipleQuestion[] SaveQuestions(RelayTeam existingRelayTeam)
        {
            List<MultipleQuestion> questions = new List<MultipleQuestion>();
            //
            if (this.active)
            {
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    questions.AddRange(relayEntryEventControl.SaveQuestions(existingRelayTeam));
                }
                questions.AddRange(ExtraSaveQuestions(GetExistingEntryMaster(existingRelayTeam)));
            }
            //
            return questions.ToArray();
        }

        /// <summary>
        /// Only the sub-panels have pre-save work; the entry master itself has no pre-save step.
        /// </summary>
        public void PreSave(DataTransaction transaction, RelayTeam existingRelayTeam)
        {
            if (this.active)
            {
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    relayEntryEventControl.PreSave(transaction, existingRelayTeam);
                }
            }
        }

        /// <summary>
        /// The entry master for this entry number is updated before each sub-panel updates its
        /// entry event in the same transaction.
        /// </summary>
        public void Save(DataTransaction transaction, RelayTeam relayTeam)
        {
            if (this.active)
            {
                this.UpdateEntryMaster(transaction, relayTeam.GetEntryMaster(this.entryNumber));
                foreach (RelayEntryEventControlBase relayEntryEventControl in entryEventControls)
                {
                    relayEntryEventControl.Save(transaction, relayTeam);
                }
            }
        }

        protected abstract class RelayEntryEventControlBase : LayoutPanel
        {
            private RelayEntryMasterControlBase<T> entryMasterControl;

            /// <summary>
            /// The position of this sub-panel within its master panel, counted from 1 because it is
            /// read after the add. It is passed to SiCardUsesHelper when there is no existing team.
            /// </summary>
            private int entryOrder;

            private RelayClass.LegAndParallelNumber legAndParallelNumber;

            private Label title;

            /// <summary>
            /// Card numbers of the shown entry's cards that have a returned time. The list is
            /// rebuilt on each show and used to leave those cards out of the duplicate and
            /// reassignment checks.
            /// </summary>
            private List<int> siCardsReturned = new List<int>();

            public RelayEntryEventControlBase(RelayEntryMasterControlBase<T> entryMasterControl) : base(entryMasterControl, false)
            {
                this.entryMasterControl = entryMasterControl;
                //
                this.entryMasterControl.entryEventControls.Add(this);
                entryOrder = this.entryMasterControl.entryEventControls.Count;
                //
                title = new Label(this);
                title.SetFont(Label.FontType.Title);
            }

            protected abstract void Configure(bool active);

            /// <summary>
            /// A null slot marks the sub-panel as inactive; every later method tests
            /// legAndParallelNumber for null instead of keeping a separate flag.
            /// </summary>
            public void SetActive(bool active, RelayClass relayClass, RelayClass.LegAndParallelNumber legAndParallelNumber)
            {
                this.legAndParallelNumber = legAndParallelNumber;
                //
                title.Visible = active && relayClass.MaxLegsPerEntryMaster > 1;
                if (active)
                {
                    this.title.Text = "Leg " + legAndParallelNumber.Legend(relayClass);
                }
                //
                this.Configure(active);
            }

            public void ShowEntryEvent(RelayTeam relayTeam)
            {
                // The returned-card list is cleared first, so an inactive sub-panel keeps no cards
                // from an earlier team.
                this.siCardsReturned.Clear();
                //
                if (legAndParallelNumber != null)
                {
                    EntryEvent entryEvent = relayTeam.GetEntryEvent(this.legAndParallelNumber);
                    //
                    ShowEntryEvent(entryEvent);
                    //
                    foreach (SiCard siCard in entryEvent.SiCards)
                    {
                        if (siCard.ReturnedTime != null)
                        {
                            siCardsReturned.Add(siCard.CardNumber);
                        }
                    }
                }
            }

            protected abstract void ShowEntryEvent(EntryEvent entryEvent);

            protected abstract TextBoxCardNumber[] CardNumberControlsInUse { get; }

            private bool IncludeCardNumberControlInDuplicateChecks(TextBoxCardNumber tbcn)
            {
                // A box counts only when it is enabled, holds a number and that number is not one
                // of this entry's returned cards.
                return tbcn.Enabled && tbcn.Value != null && !siCardsReturned.Contains(tbcn.Value.Value);
            }

            /// <summary>
            /// For a new team, the helper gets no entry event, only the event, this sub-panel's
            /// entryOrder and the card number. For an existing team, it gets the team's entry event
            /// for this slot and the card number. The two flags are passed as they stand.
            /// </summary>
            private SiCardUsesHelper GetSiCardUsesHelper(RelayTeam existingRelayTeam, int cardNumber)
            {
                if (existingRelayTeam == null)
                {
                    return
                        new SiCardUsesHelper(
                            null,
                            entryMasterControl.view.DataTableCacheGet.Event,
                            entryOrder,
                            cardNumber);
                }
                else
                {
                    return
                        new SiCardUsesHelper(
                            existingRelayTeam.GetEntryEvent(legAndParallelNumber),
                            cardNumber,
                            false,
                            true);
                }
            }

            /// <summary>
            /// Each counted card is first checked by SiCardUsesHelper, and the team-wide duplicate
            /// scan runs only when that check reports no error.
            /// </summary>
            public bool Validate(RelayEntryMasterControlBase<T>[] allEntryMasterControls, RelayTeam existingRelayTeam)
            {
                bool valid = true;
                //
                if (legAndParallelNumber != null)
                {
                    foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
                    {
                        if (IncludeCardNumberControlInDuplicateChecks(tbcn))
                        {
                            SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(existingRelayTeam, tbcn.Value.Value);
                            if (!string.IsNullOrEmpty(siCardUsesHelper.Error))
                            {
                                tbcn.ValidationError = siCardUsesHelper.Error;
                                valid = false;
                            }
                            else
                            {
                                foreach (RelayEntryMasterControlBase<T> entryMasterControl  in allEntryMasterControls)
                                {
                                    foreach (RelayEntryEventControlBase relayEntryEventControl in entryMasterControl.entryEventControls)
                                    {
                                        foreach (TextBoxCardNumber tbcn2 in relayEntryEventControl.CardNumberControlsInUse)
                                        {
                                            if (relayEntryEventControl.IncludeCardNumberControlInDuplicateChecks(tbcn2))
                                            {
                                                // Compares against boxes under other master panels
                                                // and within this same sub-panel, but skips sibling
                                                // sub-panels of the same master. Example: if this
                                                // box and a box in a sibling sub-panel under the
                                                // same master both hold 123, no duplicate is
                                                // reported here; if the second box sat under another
                                                // master, it would be.
                                                if (entryMasterControl != this.entryMasterControl || relayEntryEventControl == this)
                                                {
                                                    // A box is never compared with itself.
                                                    if (tbcn2 != tbcn)
                                                    {
                                                        // The nullable ints compare by value, and both are
                                                        // non-null because they passed the inclusion check.
                                                        if (tbcn2.Value == tbcn.Value)
                                                        {
                                                            tbcn.ValidationError = "SI-Card exists twice on this team.";
                                                            valid = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return valid;
            }

            /// <summary>
            /// Produces one question for each counted box whose card the helper says could be
            /// reassigned.
            /// </summary>
            public MultipleQuestion[] SaveQuestions(RelayTeam existingRelayTeam)
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>();
                //
                if (legAndParallelNumber != null)
                {
                    foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
                    {
                        if (IncludeCardNumberControlInDuplicateChecks(tbcn))
                        {
                            SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(existingRelayTeam, tbcn.Value.Value);
                            if (siCardUsesHelper.GotSiCardCouldBeReassigned)
                            {
                                questions.Add(
                                    new MultipleQuestion(
                                        siCardUsesHelper.ReassignSiCardQuestion,
                                        true,
                                        null,
                                        null));
                            }
                        }
                    }
                }
                //
                return questions.ToArray();
            }

            /// <summary>
            /// Uses the same filter and helper as SaveQuestions, so the reassignments made here
            /// match the questions that were asked.
            /// </summary>
            public void PreSave(DataTransaction transaction, RelayTeam existingRelayTeam)
            {
                if (legAndParallelNumber != null)
                {
                    foreach (TextBoxCardNumber tbcn in CardNumberControlsInUse)
                    {
                        if (this.IncludeCardNumberControlInDuplicateChecks(tbcn))
                        {
                            SiCardUsesHelper siCardUsesHelper = GetSiCardUsesHelper(existingRelayTeam, tbcn.Value.Value);
                            if (siCardUsesHelper.GotSiCardCouldBeReassigned)
                            {
                                siCardUsesHelper.ReassignSiCards(transaction);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Walks every entry event of the team except those belonging to the same entry and
            /// skips entries whose cards should be protected. For the rest, it deletes any card
            /// with this number and reassigns its downloads and punches. Example: with card 500 on
            /// legs 1 and 3, a call for leg 1's entry removes it from leg 3 unless leg 3's cards
            /// are protected.
            /// </summary>
            protected static void RemoveCardNumberFromOtherEntriesInTeam(DataTransaction transaction, EntryEvent entryEvent, int cardNumber)
            {
                foreach (EntryEvent teamEntryEvent in entryEvent.RelayTeam.AllEntryEvents)
                {
                    if (teamEntryEvent.Entry != entryEvent.Entry)
                    {
                        if (!teamEntryEvent.SiCardsShouldBeProtected)
                        {
                            foreach (SiCard teamSiCard in teamEntryEvent.SiCards)
                            {
                                if (teamSiCard.CardNumber == cardNumber)
                                {
                                    teamSiCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
                                }
                            }
                        }
                    }
                }
            }

            protected abstract void UpdateEntryEvent(DataTransaction transaction, EntryEvent entryEvent);

            /// <summary>
            /// An inactive sub-panel writes nothing; an active one hands the team's entry event for
            /// its slot to the subclass.
            /// </summary>
            public void Save(DataTransaction transaction, RelayTeam relayTeam)
            {
                if (legAndParallelNumber != null)
                {
                    this.UpdateEntryEvent(transaction, relayTeam.GetEntryEvent(legAndParallelNumber));
                }
            }
        }

        /// <summary>
        /// ConfigureLegControls calls this delegate when the relay class needs more master panels
        /// than exist.
        /// </summary>
        public delegate RelayEntryMasterControlBase<T> CreateEntryMasterControlDelegate();
    }
}
