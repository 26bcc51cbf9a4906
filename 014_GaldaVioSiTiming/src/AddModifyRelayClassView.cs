/*
 * Provides the form for adding a new relay class or editing an existing one, with a name, an
 * optional mass start time, a relay style and one panel of settings per leg. Leg panels are
 * created as needed and then reused: they are switched inactive instead of removed, so the leg
 * list can hold more panels than the class has legs. On every path shown, the active panels form
 * an unbroken run from the first one. Save turns the active panels into leg configs, writes the
 * class in one transaction and rebuilds team entries when the leg structure changed. It then asks
 * for the class results to be recalculated before clearing or closing the view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RelayClassConfig = GaldaVio.SiTimingBase.RelayClassConfig;

// ReSharper disable AccessToDisposedClosure

namespace GaldaVio.SiTiming
{
    public class AddModifyRelayClassView : View<SiTiming>, ISaveView
    {
        /// <summary>
        /// Number of legs shown when a new class is being added.
        /// </summary>
        private const int DefaultNumLegs = 3;

        /// <summary>
        /// Chooses the title, where the data is loaded from, and whether the view is cleared or
        /// closed after saving.
        /// </summary>
        private bool isModify;

        /*
         * Controls
         */
        private TextBoxText className;
        private TextBoxTime massStartTime;
        private DropDownList<RelayStyleType> relayStyle;

        private LayoutPanel legControlsPanel;
        /// <summary>
        /// Index i holds the panel for leg i + 1, because each LegControl appends itself in its
        /// constructor and takes its leg number from the list count.
        /// </summary>
        private List<LegControl> legControls;

        private Button addLeg;
        private Button removeLeg;

        /// <summary>
        /// The style is not stored on the class as such; on load it is inferred from the leg
        /// configs, and it decides which per-leg fields are shown and saved.
        /// </summary>
        private enum RelayStyleType
        {
            Conventional,
            LegsInParallel,
            MultipleLegsPerEntry
        }

        public AddModifyRelayClassView(SiTiming application, View parentView, bool isModify) :
            base(application, parentView, false)
        {
            this.isModify = isModify;
        }

        /// <summary>
        /// The leg list starts empty here; the leg panels are only created when data is shown.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.className = new TextBoxText(this);
            this.className.Label = "Name";
            this.className.Length = 30;

            this.massStartTime = new TextBoxTime(this);
            this.massStartTime.Label = "Mass Start Time";
            this.massStartTime.Required = false;

            this.relayStyle = new DropDownList<RelayStyleType>(this);
            this.relayStyle.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            this.relayStyle.Label = "Relay Style";
            // Changing the style re-runs Configure so every leg panel shows only the fields that
            // belong to that style.
            this.relayStyle.ChangeDelegate = this.ChangeRelayStyle;
            this.relayStyle.SetDataDirect((RelayStyleType[]) Enum.GetValues(typeof(RelayStyleType)));

            this.legControlsPanel = new LayoutPanel(this, false);
            this.legControls = new List<LegControl>();

            LayoutPanel buttonsPanel = new LayoutPanel(this, true);
            this.addLeg = new Button(buttonsPanel);
            this.addLeg.Text = "Add Leg";
            this.addLeg.SetImage("Plus.gif");
            this.addLeg.ClickDelegate = this.AddLeg;

            this.removeLeg = new Button(buttonsPanel);
            this.removeLeg.Text = "Remove Leg";
            this.removeLeg.SetImage("Minus.gif");
            this.removeLeg.ClickDelegate = this.RemoveLeg;
        }

        public override string GetName()
        {
            if (this.isModify)
            {
                return "Modify Relay Class";
            }

            return "Add Relay Class";
        }

        protected override Type OpenViewCheckDataNotDeletedType
        {
            get { return typeof(RelayClass); }
        }

        /// <summary>
        /// Load the view with the current data
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Uses the event's time-of-day display format, so the mass start time is entered in
            // the same format as the event's other times.
            this.massStartTime.TimeFormat =
                this.DataTableCacheGet<Event>().CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

            if (!this.isModify)
            {
                // default three legs
                for (int legNumber = 1; legNumber <= DefaultNumLegs; legNumber++)
                {
                    // Panels from an earlier opening are reused, and one is created only when too
                    // few exist. The constructor adds the new panel to legControls, so the created
                    // object need not be kept.
                    if (this.legControls.Count < legNumber)
                    {
                        new LegControl(this);
                    }

                    this.legControls[legNumber - 1].Active = true;
                }

                // Deactivates panels left over from an earlier use that had more legs.
                for (int i = DefaultNumLegs; i < this.legControls.Count; i++)
                {
                    this.legControls[i].Active = false;
                }
            }
            else
            {
                RelayClass relayClass = this.DataTableCacheGet<RelayClass>();
                this.className.Value = relayClass.Name;
                this.massStartTime.Value = relayClass.MassStartTime;
                // The style starts as Conventional and any leg can override it. Within one leg the
                // entry-number check runs last, and later legs overwrite earlier ones. For
                // example, leg 1 with Parallel 2 and leg 2 with EntryNumber 1 ends as
                // MultipleLegsPerEntry.
                this.relayStyle.Value = RelayStyleType.Conventional;

                for (int legNumber = 1; legNumber <= relayClass.NumLegs; legNumber++)
                {
                    if (this.legControls.Count < legNumber)
                    {
                        new LegControl(this);
                    }

                    RelayClassConfig.RelayLegConfig legConfig = relayClass.GetLegConfig(legNumber);
                    this.legControls[legNumber - 1].Active = true;
                    // The Value setter throws unless the config's LegNumber equals this panel's
                    // leg number.
                    this.legControls[legNumber - 1].Value = legConfig;

                    if (legConfig.Parallel > 1)
                    {
                        this.relayStyle.Value = RelayStyleType.LegsInParallel;
                    }

                    if (legConfig.EntryNumber != null)
                    {
                        this.relayStyle.Value = RelayStyleType.MultipleLegsPerEntry;
                    }
                }

                for (int i = relayClass.NumLegs; i < this.legControls.Count; i++)
                {
                    this.legControls[i].Active = false;
                }
            }

            // Runs once all values and the style are set, so field visibility and the Remove Leg
            // button match the loaded data.
            this.Configure();
        }

        private void ChangeRelayStyle()
        {
            this.Configure();
        }

        /// <summary>
        /// Refreshes every panel's fields and allows Remove Leg only while more than one leg is
        /// active, so at least one leg always remains.
        /// </summary>
        private void Configure()
        {
            int numLegsActive = 0;
            foreach (LegControl legControl in this.legControls)
            {
                legControl.Configure();
                if (legControl.Active)
                {
                    numLegsActive++;
                }
            }

            this.removeLeg.Enabled = numLegsActive > 1;
        }

        private void AddLeg()
        {
            // Reactivates the first inactive panel if there is one, which keeps the legs a leading
            // run. Only when every panel is active is a new one built, and it gets the next leg
            // number.
            bool foundInactiveLeg = false;
            foreach (LegControl legControl in this.legControls)
            {
                if (!legControl.Active)
                {
                    legControl.Active = true;
                    foundInactiveLeg = true;
                    break;
                }
            }

            if (!foundInactiveLeg)
            {
                LegControl newLegControl = new LegControl(this);
                newLegControl.Active = true;
            }

            this.Configure();
        }

        private void RemoveLeg()
        {
            // Walks back from the last panel but stops before index 0, so the last active leg is
            // deactivated and leg 1 is never removed.
            for (int i = this.legControls.Count; i > 1; i--)
            {
                if (this.legControls[i - 1].Active)
                {
                    this.legControls[i - 1].Active = false;
                    break;
                }
            }

            this.Configure();
        }

        /// <summary>
        /// Validate the form; called on Save
        /// </summary>
        /// <returns>true if valid</returns>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();

            // The entry-number check runs even when base validation has already failed, so every
            // error is marked in one pass.
            if (!LegControl.ValidateAllControls(this))
            {
                valid = false;
            }

            return valid;
        }

        public void Save()
        {
            // These flags and classForSave are captured by both delegates, so values set inside
            // the transaction are still readable when the recalculation runs afterwards.
            bool changeNumEntries = false;
            bool changeChangeover = false;
            bool changeStartTime = false;
            RelayClass classForSave = null;
            // The second delegate asks for a forced recalculation only when an existing class is
            // modified, its entry structure, changeover or start time changed, and the event has
            // already started. For a new class it still calls the check, but without forcing.
            this.Application.Database.RunTransaction(
                delegate(DataTransaction transaction)
                {
                    // Because the active panels form a leading run, index i of this list holds the
                    // config for leg i + 1, which the per-leg comparison below depends on.
                    List<RelayClassConfig.RelayLegConfig> legsConfig = new List<RelayClassConfig.RelayLegConfig>();
                    foreach (LegControl legControl in this.legControls)
                    {
                        if (legControl.Active)
                        {
                            legsConfig.Add(legControl.Value);
                        }
                    }

                    if (!this.isModify)
                    {
                        classForSave = new RelayClass(this.DataTableCacheGet<Event>());
                    }
                    else
                    {
                        classForSave = this.DataTableCacheGet<RelayClass>();
                        // This must be computed before MassStartTime is overwritten further down,
                        // or the old time would be lost.
                        changeStartTime = CommonFunctions.CompareTimes(classForSave.MassStartTime, this.massStartTime.Value, false) != 0;

                        // A different leg count always needs team entries to be rebuilt, so the
                        // per-leg comparison only runs when the counts match.
                        if (classForSave.NumLegs != legsConfig.Count)
                        {
                            changeNumEntries = true;
                        }
                        else
                        {
                            for (int legNumber = 1; legNumber <= classForSave.NumLegs; legNumber++)
                            {
                                // Changes to entry number or parallel count alter the entries
                                // teams need. A changeover change only alters results, so it sets
                                // a separate flag.
                                if (classForSave.GetLegConfig(legNumber).EntryNumber !=
                                    legsConfig[legNumber - 1].EntryNumber)
                                {
                                    changeNumEntries = true;
                                }

                                if (classForSave.GetLegConfig(legNumber).Parallel != legsConfig[legNumber-1].Parallel)
                                {
                                    changeNumEntries = true;
                                }

                                if (classForSave.GetLegConfig(legNumber).ChangeoverFirstFinisher !=
                                    legsConfig[legNumber - 1].ChangeoverFirstFinisher)
                                {
                                    changeChangeover = true;
                                }
                            }
                        }
                    }

                    classForSave.Name = this.className.Value;
                    classForSave.MassStartTime = this.massStartTime.Value;
                    classForSave.SetLegsConfig(legsConfig.ToArray());

                    classForSave.Save(transaction, false, false);

                    // Runs after the class is saved with its new leg configs, so each team adjusts
                    // its entries to the new configuration in the same transaction.
                    if (changeNumEntries)
                    {
                        foreach (RelayTeam relayTeam in RelayTeam.GetTeamsInClass(classForSave))
                        {
                            relayTeam.CreateOrRemoveEntriesForNumLegs(transaction);
                        }
                    }
                },
                delegate
                {
                    // force recalculating this class's results
                    Recalculator.RecalcCheckRelayClass(
                        this.Application, classForSave,
                        this.isModify && (changeNumEntries || changeChangeover || changeStartTime) &&
                        this.DataTableCacheGet<Event>().EventStarted,
                        delegate
                        {
                            // After adding, the form is cleared for the next class; after
                            // modifying, the view is closed.
                            if (!this.isModify)
                            {
                                this.ClearView();
                            }
                            else
                            {
                                this.Application.CloseView();
                            }
                        });
                },
                this.Application.LogException);
        }

        /// <summary>
        /// Row of controls for one leg; it registers itself in the owning view's leg list, and its
        /// leg number is fixed at construction.
        /// </summary>
        private class LegControl : LayoutPanel
        {
            private AddModifyRelayClassView view;
            private int legNumber;
            private bool active;

            private TextBoxBrowseColour colour;
            private SpinBox parallel;
            private CheckBox changeoverFirstFinisher;
            private SpinBox entryNumber;

            /// <summary>
            /// Only applies in the MultipleLegsPerEntry style. Entry numbers may repeat or go back,
            /// but each leg may go at most one above the highest entry number seen so far. For
            /// example, 1, 2, 4 marks the third leg "Expected 3 or lower.", while 1, 1, 2 is valid.
            /// A first leg set to 2 gets "Expected 1", without "or lower", because the maximum is
            /// still 0.
            /// </summary>
            public static bool ValidateAllControls(AddModifyRelayClassView view)
            {
                bool valid = true;

                int maxEntryNumber = 0;
                foreach (LegControl legControl in view.legControls)
                {
                    if (legControl.Active)
                    {
                        RelayStyleType relayStyle = view.relayStyle.Value;
                        if (relayStyle == RelayStyleType.MultipleLegsPerEntry &&
                            legControl.entryNumber.Value > maxEntryNumber)
                        {
                            if (legControl.entryNumber.Value > maxEntryNumber + 1)
                            {
                                string nextValue = "Expected " + (maxEntryNumber + 1);
                                if (maxEntryNumber > 0)
                                {
                                    nextValue += " or lower.";
                                }

                                legControl.entryNumber.ValidationError = nextValue;

                                valid = false;
                            }

                            maxEntryNumber = legControl.entryNumber.Value;
                        }
                    }
                }

                return valid;
            }

            public LegControl(AddModifyRelayClassView view) : base(view.legControlsPanel, true)
            {
                this.view = view;
                this.view.legControls.Add(this);
                this.legNumber = this.view.legControls.Count;

                this.colour = new TextBoxBrowseColour(this);
                this.colour.Label = "Leg " + this.legNumber + " Colour";
                this.colour.Required = false;

                this.parallel = new SpinBox(this);
                this.parallel.Text = "Number in Parallel";
                this.parallel.SetRange(1, 1, 10, 1);
                this.parallel.ChangeDelegate = this.ChangeParallel;
                this.changeoverFirstFinisher = new CheckBox(this);
                this.changeoverFirstFinisher.Text = "Changeover on First Finisher";

                this.entryNumber = new SpinBox(this);
                this.entryNumber.Text = "Entry Number";
                this.entryNumber.SetRange(1, 1, 30, 1);
            }

            public bool Active
            {
                get { return this.active; }
                set
                {
                    // Field values are not reset here, so a reactivated panel shows whatever it
                    // held before it was deactivated.
                    this.active = value;
                    this.Configure();
                }
            }

            private void ChangeParallel()
            {
                this.Configure();
            }

            /// <summary>
            /// Colour shows for any active leg. Parallel and changeover show only for
            /// LegsInParallel, and changeover is enabled only when more than one runs in parallel.
            /// Entry number shows only for MultipleLegsPerEntry.
            /// </summary>
            public void Configure()
            {
                this.colour.Visible = this.active;
                this.parallel.Visible = (this.active && this.view.relayStyle.Value == RelayStyleType.LegsInParallel);
                this.changeoverFirstFinisher.Visible = this.parallel.Visible;
                this.changeoverFirstFinisher.Enabled = this.parallel.Value > 1;
                this.entryNumber.Visible = (this.active && this.view.relayStyle.Value == RelayStyleType.MultipleLegsPerEntry);
            }

            /// <summary>
            /// Only the fields of the current style are copied; the others keep the RelayLegConfig
            /// defaults, so values in hidden fields are dropped on save.
            /// </summary>
            public RelayClassConfig.RelayLegConfig Value
            {
                get
                {
                    RelayClassConfig.RelayLegConfig legConfig = new RelayClassConfig.RelayLegConfig();
                    legConfig.LegNumber = this.legNumber;
                    if (this.colour.Value != null)
                    {
                        // Colour is optional and is stored as an ARGB integer only when one is
                        // chosen.
                        legConfig.Colour = this.colour.Value.Value.ToArgb();
                    }

                    switch (this.view.relayStyle.Value)
                    {
                        case RelayStyleType.LegsInParallel:
                            legConfig.Parallel = this.parallel.Value;
                            legConfig.ChangeoverFirstFinisher = this.changeoverFirstFinisher.Value;
                            break;
                        case RelayStyleType.MultipleLegsPerEntry:
                            legConfig.EntryNumber = this.entryNumber.Value;
                            break;
                    }

                    return legConfig;
                }
                set
                {
                    // Guards against loading one leg's config into another leg's panel.
                    if (value.LegNumber != this.legNumber)
                    {
                        throw new InvalidOperationException("Leg number does not match!");
                    }

                    if (value.Colour != null)
                    {
                        this.colour.Value = System.Drawing.Color.FromArgb(value.Colour.Value);
                    }
                    else
                    {
                        this.colour.Clear();
                    }

                    this.parallel.Value = value.Parallel;
                    this.changeoverFirstFinisher.Value = value.ChangeoverFirstFinisher;
                    // When the config has no entry number, the spin box keeps its previous value.
                    if (value.EntryNumber != null)
                    {
                        this.entryNumber.Value = (int)value.EntryNumber;
                    }

                    this.Configure();
                }
            }
        }
    }
}
