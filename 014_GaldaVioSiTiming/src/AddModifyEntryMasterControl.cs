/*
 * Provides the entry-level part of an add/modify entry form: entry fields (bib, name, category,
 * handicap, club, country, envelope, eligibility, manual values) plus one or more competitor
 * sub-panels, all driven by the current combined event held in the view's data cache. When the
 * event allows at most one competitor, a single fixed panel is used; otherwise panels are added,
 * removed and renumbered as the user edits. The host calls Configure first, then RefreshData to
 * load an entry or blank it, then Validate, SaveQuestions and Save in that order. Competitor edits
 * are reported back through ChangeCompetitorsDelegate, and ReloadData checks after a transaction
 * reload that the manual value layout still matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Constants = GaldaVio.Constants;
using Data = GaldaVio.Data;
using BibNumberTypeConfig = GaldaVio.SiTimingBase.BibNumberTypeConfig;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Generic over the data cache type so it can share the view's combined event; nearly every
    /// decision reads view.DataTableCacheGet.CombinedEvent afresh rather than caching it.
    /// </summary>
    public class AddModifyEntryMasterControl<T> where T : DataTableCacheGetCombinedEvent
    {
        /// <summary>
        /// Receives one representation string per active competitor, in display order, and the
        /// number the removed competitor had before renumbering, or null when the change was not a
        /// removal.
        /// </summary>
        public delegate void ChangeCompetitorsDelegate(string[] competitorRepresentations, int? previousCompetitorNoRemoved);

        private readonly View<SiTiming, SiTimingDatabase, T> view;
        /// <summary>
        /// May be null; ChangeCompetitors then does nothing.
        /// </summary>
        private readonly ChangeCompetitorsDelegate changeCompetitorsDelegate;
        /// <summary>
        /// Set by Configure; when false the bib, category and manual value getters return null or
        /// an empty list so no values are required.
        /// </summary>
        private bool active;
        private readonly BibNumberControl<T> bibNumber;
        private readonly CompetitorControlSingle competitorControlSingle;
        private readonly TextBoxText entryName;
        private readonly CategoryControl<T> categoryControl;
        private readonly TextBoxInteger handicap;
        private readonly ClubControl<T> clubControl;
        private readonly TextBoxText country;
        private readonly TextBoxInteger envelopeNumber;
        /// <summary>
        /// Checkbox values are eligibility field numbers, not positions.
        /// </summary>
        private readonly CheckBoxList<int> eligibility;
        private readonly LayoutPanel manualValuePanel;
        /// <summary>
        /// Grown on demand and never shrunk; slots past the current prototype count keep a null
        /// Prototype and are skipped by Validate, RefreshData and Save.
        /// </summary>
        private readonly List<ModifyManualValueControl<T>> manualValues;
        private readonly LayoutPanel competitorControlsMultiplePanel;
        /// <summary>
        /// Controls are never removed from this list; a removed competitor's control is only made
        /// inactive, so index i lines up with entryMaster.Competitors[i] when saving.
        /// </summary>
        private readonly List<CompetitorControlMultiple> competitorControlsMultiple;
        private readonly Button calculateCategory;
        private readonly Button addCompetitor;
        /// <summary>
        /// Both flags are set on every RefreshData call and gate the add button and each panel's
        /// remove button.
        /// </summary>
        private bool cantAddCompetitor;
        private bool cantRemoveCompetitor;

        /// <summary>
        /// Common face of the single and multiple competitor panels, used by callers that fill a
        /// competitor from card archive data.
        /// </summary>
        public interface ICompetitorControl
        {
            void DisplayArchive(ICardArchive cardArchive);
            /// <summary>
            /// memTypePtr is a position in the combined event's MembershipTypes array, not a type
            /// id.
            /// </summary>
            string GetMembershipNumber(int memTypePtr);
            ForenameSurname Name { get; }
        }

        public AddModifyEntryMasterControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase,
            ChangeCompetitorsDelegate changeCompetitorsDelegate)
        {
            this.view = view;
            this.changeCompetitorsDelegate = changeCompetitorsDelegate;
            // Registers ReloadData so that every transaction reload re-checks the manual value
            // controls against the event.
            view.AddTransactionReloadData(ReloadData);
            // The bib control asks for its config through GetEntryMasterBibNumberTypeConfig, which
            // returns null while the form is inactive.
            this.bibNumber = new BibNumberControl<T>(view, layoutBase, GetEntryMasterBibNumberTypeConfig);
            this.competitorControlSingle = new CompetitorControlSingle(this, layoutBase);
            this.entryName = new TextBoxText(layoutBase) { Label = "Entry Name" };
            // GetCategoryType follows the same rule and yields null when inactive.
            this.categoryControl = new CategoryControl<T>(view, layoutBase, GetCategoryType);
            this.handicap = new TextBoxInteger(layoutBase) { Label = "Handicap", Required = false };
            this.clubControl = new ClubControl<T>(this.view, layoutBase);
            this.country = new TextBoxText(layoutBase) { Required = false, Length = 3, CapsLock = true, Label = "Country Code" };
            this.envelopeNumber = new TextBoxInteger(layoutBase) { Label = "Envelope Number", Required = false };
            // Eligibility boxes are rebuilt from GetEligibilityData each time RefreshData is
            // called on this list in Configure.
            this.eligibility = new CheckBoxList<int>(layoutBase, CheckBoxListStyle.Vertical) { Label = "Eligibility", GetData = GetEligibilityData };
            this.manualValuePanel = new LayoutPanel(layoutBase, false);
            this.manualValues = new List<ModifyManualValueControl<T>>();
            this.competitorControlsMultiplePanel = new LayoutPanel(layoutBase, false);
            this.competitorControlsMultiple = new List<CompetitorControlMultiple>();
            LayoutPanel bottomRow = new LayoutPanel(layoutBase, true);
            this.calculateCategory = new Button(bottomRow);
            this.calculateCategory.ClickDelegate = CalculateCategory;
            this.addCompetitor = new Button(bottomRow);
            this.addCompetitor.SetImage("Plus.gif");
            this.addCompetitor.Text = "Add Competitor";
            this.addCompetitor.ClickDelegate = AddCompetitor;
        }

        /// <summary>
        /// New controls go at the end of the list, which keeps index-based pairing with stored
        /// competitors intact.
        /// </summary>
        private void AddCompetitorControlMultiple()
        {
            this.competitorControlsMultiple.Add(new CompetitorControlMultiple(this));
        }

        /// <summary>
        /// Ignored when the host passed cantRemoveCompetitor; the button is also disabled in that
        /// case by the panel's Active setter.
        /// </summary>
        private void RemoveCompetitor(CompetitorControlMultiple controlToRemove)
        {
            if (!this.cantRemoveCompetitor)
            {
                // Captured before renumbering; e.g. with active panels 1, 2, 3 and panel 2
                // removed, the remaining panels become 1 and 2 and the delegate receives 2.
                int previousCompetitorNoRemoved = controlToRemove.CompetitorNo;
                // The control stays in the list, keeping its ExistingCompetitor flag, so Save can
                // later delete the stored competitor at that index.
                controlToRemove.Active = false;
                int competitorNo = 1;
                foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                {
                    if (cont.Active)
                    {
                        cont.SetCompetitorNo(competitorNo++);
                    }
                }
                this.ConfigureControlsBasedOnNumberCompetitors();
                this.ChangeCompetitors(previousCompetitorNoRemoved);
            }
        }

        /// <summary>
        /// Counts panels currently shown, not stored competitors; in single mode the answer is
        /// always 1 whatever the panel state.
        /// </summary>
        public int NumberCompetitors
        {
            get
            {
                if (this.CompetitorControlUseSingle)
                {
                    return 1;
                }
                int num = 0;
                foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                {
                    if (cont.Active)
                    {
                        num++;
                    }
                }
                return num;
            }
        }

        /// <summary>
        /// Rebuilds the full list of representations on every call; representations are computed
        /// from the live name and bib values of each panel.
        /// </summary>
        private void ChangeCompetitors(int? previousCompetitorNoRemoved = null)
        {
            if (this.changeCompetitorsDelegate != null)
            {
                string[] competitorRepresentations;
                if (this.CompetitorControlUseSingle)
                {
                    competitorRepresentations = new string[] { this.competitorControlSingle.CompetitorRepresentation };
                }
                else
                {
                    List<string> comps = new List<string>();
                    foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                    {
                        if (cont.Active)
                        {
                            comps.Add(cont.CompetitorRepresentation);
                        }
                    }
                    competitorRepresentations = comps.ToArray();
                }
                this.changeCompetitorsDelegate(competitorRepresentations, previousCompetitorNoRemoved);
            }
        }

        private void AddCompetitor()
        {
            // The cap comes from the event; ConfigureControlsBasedOnNumberCompetitors also
            // disables the button at the cap.
            if (this.NumberCompetitors < this.view.DataTableCacheGet.CombinedEvent.MaxNumberCompetitors)
            {
                this.view.RedrawSmoothly(delegate
                {
                    // Finds the first fresh inactive control after the last active or
                    // stored-competitor control. E.g. [A active, B removed but existing, C fresh,
                    // D fresh]: A and B reset the candidate to null, C becomes it, D is ignored. A
                    // removed existing control is never reused because Save must still find it at
                    // its index to delete that competitor.
                    CompetitorControlMultiple inactive = null;
                    foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                    {
                        if (cont.Active || cont.ExistingCompetitor) // If 2nd condition, treat as though active, since will become active
                        {
                            inactive = null;
                        }
                        if (inactive == null && !cont.Active && !cont.ExistingCompetitor)
                        {
                            inactive = cont; // Could have multiple inactive if removed in here. If existing competitor, don't dispose
                        }
                    }
                    // No usable slot remains, so a new control is appended at the end of the list.
                    if (inactive == null)
                    {
                        this.AddCompetitorControlMultiple();
                        inactive = this.competitorControlsMultiple[this.competitorControlsMultiple.Count - 1];
                    }
                    inactive.Active = true;
                    // NumberCompetitors already includes the newly activated control, and the
                    // chosen slot lies after every active one, so its number equals the new count;
                    // in the example above C becomes 2.
                    inactive.SetCompetitorNo(this.NumberCompetitors);
                    this.ConfigureControlsBasedOnNumberCompetitors();
                    this.ChangeCompetitors();
                });
            }
        }

        public string GetCategory()
        {
            return this.categoryControl.Value;
        }

        /// <summary>
        /// Single mode gives one item; multiple mode gives one per active panel in list order,
        /// matching competitor numbering.
        /// </summary>
        public GenderDateOfBirth[] GetGenderDateOfBirths()
        {
            List<GenderDateOfBirth> gdobs = new List<GenderDateOfBirth>();
            if (this.CompetitorControlUseSingle)
            {
                gdobs.Add(this.competitorControlSingle.GenderDateOfBirth);
            }
            else
            {
                foreach (CompetitorControlMultiple comp in this.competitorControlsMultiple)
                {
                    if (comp.Active)
                    {
                        gdobs.Add(comp.GenderDateOfBirth);
                    }
                }
            }
            return gdobs.ToArray();
        }

        /// <summary>
        /// One unchecked box per configured eligibility field, labelled with the field name and
        /// keyed by its number.
        /// </summary>
        private CheckBoxList<int>.CheckBoxListData[] GetEligibilityData()
        {
            List<CheckBoxList<int>.CheckBoxListData> ret = new List<CheckBoxList<int>.CheckBoxListData>();
            foreach (EligibilityConfig.EligibilityField field in this.view.DataTableCacheGet.CombinedEvent.Eligibility)
            {
                ret.Add(new CheckBoxList<int>.CheckBoxListData(field.Name, field.Number, false));
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Derives the category from each active competitor's gender and date of birth, measured at
        /// the event's DateForAge. The button is only shown when the event has a category type and
        /// uses gender/DOB.
        /// </summary>
        private void CalculateCategory()
        {
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            this.categoryControl.Value = ce.CategoryType.CategoryFromGenderDateOfBirths(ce.DateForAge, this.GetGenderDateOfBirths());
        }

        /// <summary>
        /// Called after any change in competitor count. The add button needs to be visible (set by
        /// Configure), below the event maximum and not blocked by the host.
        /// </summary>
        private void ConfigureControlsBasedOnNumberCompetitors()
        {
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            this.addCompetitor.Enabled = this.addCompetitor.Visible && this.NumberCompetitors < ce.MaxNumberCompetitors && !this.cantAddCompetitor;
            // The name style decides from the competitor count whether an entry name is shown; it
            // is required only when shown and the event is not a relay.
            this.entryName.Visible = ce.NameStyleType.UseEntryNames(this.NumberCompetitors);
            this.entryName.Required = this.entryName.Visible && !ce.IsRelay;
        }

        /// <summary>
        /// Decided purely by the event's maximum, so an event with max 1 never uses the multiple
        /// panels even if some were created earlier.
        /// </summary>
        private bool CompetitorControlUseSingle
        {
            get { return this.view.DataTableCacheGet.CombinedEvent.MaxNumberCompetitors == 1; }
        }

        /// <summary>
        /// compNo is a zero-based index among active panels only; inactive ones are skipped without
        /// counting. Returns null when fewer active panels exist. In single mode the single panel
        /// is returned for any index.
        /// </summary>
        public ICompetitorControl GetActiveCompetitorControlForCompetitorNo(int compNo)
        {
            if (this.CompetitorControlUseSingle)
            {
                return this.competitorControlSingle;
            }
            int i = 0;
            foreach (CompetitorControlMultiple c in this.competitorControlsMultiple)
            {
                if (c.Active)
                {
                    if (i == compNo)
                    {
                        return c;
                    }
                    i++;
                }
            }
            return null;
        }

        /// <summary>
        /// Configure
        /// </summary>
        /// <param name="active">Pass true to run normally, false to configure such that no values required</param>
        public void Configure(bool active = true)
        {
            // Assigned first because the bib, category and manual value getters read this flag
            // while the controls below are configured.
            this.active = active;
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            this.bibNumber.Configure();
            // All competitor panels are deactivated here; RefreshData is what activates the right
            // ones afterwards.
            this.competitorControlSingle.Active = false;
            foreach (CompetitorControlMultiple comp in this.competitorControlsMultiple)
            {
                comp.Active = false;
            }
            this.entryName.Visible = false;
            this.entryName.Required = false;
            // Each visibility also requires active, so an inactive form shows none of these
            // optional fields.
            this.calculateCategory.Visible = active && ce.CategoryType != null && ce.UseGenderDOB;
            this.addCompetitor.Visible = active && ce.MaxNumberCompetitors > 1;
            this.categoryControl.Configure();
            if (ce.CategoryType != null)
            {
                this.calculateCategory.Text = "Calculate " + ce.CategoryType.Label;
            }
            this.handicap.Visible = active && ce.AnyGotHandicapTypeConfig;
            this.clubControl.Configure(active && !ce.IsRelay);
            this.country.Visible = active && ce.UseCountry && !ce.IsRelay;
            this.envelopeNumber.Visible = active && ce.AnyUseAllocatedStartTimes;
            this.eligibility.Visible = active && ce.Eligibility.Length > 0;
            this.eligibility.RefreshData();
            {   // Manual Values
                ManualValuePrototype[] manualValuePrototypes = this.GetManualValuePrototypes();
                for (int i = 0; i < manualValuePrototypes.Length; i++)
                {
                    if (this.manualValues.Count == i)
                    {
                        this.manualValues.Add(new ModifyManualValueControl<T>(this.view, this.manualValuePanel, true, false));
                    }
                    this.manualValues[i].Prototype = manualValuePrototypes[i];
                }
                for (int i = manualValuePrototypes.Length; i < this.manualValues.Count; i++)
                {
                    this.manualValues[i].Prototype = null;
                }
            }
        }

        /// <summary>
        /// Returns an empty array while inactive, which makes Configure blank every manual value
        /// control.
        /// </summary>
        private ManualValuePrototype[] GetManualValuePrototypes()
        {
            if (this.active)
            {
                return ManualValuePrototype.GetManualValuePrototypes(this.view.DataTableCacheGet.CombinedEvent);
            }
            return new ManualValuePrototype[0];
        }

        /// <summary>
        /// Runs after a transaction reload. The prototype list must match the controls exactly, by
        /// reference and count, with all surplus controls still null; any difference throws
        /// InvalidOperationException instead of silently rebuilding controls that may hold user
        /// input.
        /// </summary>
        private void ReloadData()
        {
            ManualValuePrototype[] manualValuePrototypes = this.GetManualValuePrototypes();
            for (int i = 0; i < manualValuePrototypes.Length; i++)
            {
                if (this.manualValues.Count == i)
                {
                    throw new InvalidOperationException("Additional Values available have changed.");
                }
                if (this.manualValues[i].Prototype != manualValuePrototypes[i])
                {
                    throw new InvalidOperationException("Additional Values available have changed.");
                }
                // Same reference as already checked, so this reassignment leaves the mapping
                // unchanged.
                this.manualValues[i].Prototype = manualValuePrototypes[i];
            }
            for (int i = manualValuePrototypes.Length; i < this.manualValues.Count; i++)
            {
                if (this.manualValues[i].Prototype != null)
                {
                    throw new InvalidOperationException("Additional Values available have changed.");
                }
            }
        }

        private BibNumberTypeConfig.BibNumberTypeConfig GetEntryMasterBibNumberTypeConfig()
        {
            if (!this.active)
            {
                return null;
            }
            return this.view.DataTableCacheGet.CombinedEvent.BibNumberTypeEntry;
        }

        private CategoryType GetCategoryType()
        {
            if (!this.active)
            {
                return null;
            }
            return this.view.DataTableCacheGet.CombinedEvent.CategoryType;
        }

        /// <summary>
        /// Sets the add/remove blocks, then either blanks the competitor panels for a new entry
        /// (entryMaster null) or loads all fields from the given entry. Only the competitor panels
        /// are reset in the null case.
        /// </summary>
        public void RefreshData(Entry entryMaster, bool cantAddCompetitor, bool cantRemoveCompetitor)
        {
            this.cantAddCompetitor = cantAddCompetitor;
            this.cantRemoveCompetitor = cantRemoveCompetitor;
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            if (entryMaster == null)
            {
                if (this.CompetitorControlUseSingle)
                {
                    this.competitorControlSingle.Active = true;
                    this.competitorControlSingle.SetCompetitor(null);
                }
                else
                {
                    // A new entry starts with the event's minimum number of panels, numbered from
                    // 1, growing the list if needed.
                    for (int i = 0; i < ce.MinNumberCompetitors; i++)
                    {
                        if (this.competitorControlsMultiple.Count == i)
                        {
                            this.AddCompetitorControlMultiple();
                        }
                        this.competitorControlsMultiple[i].Active = true;
                        this.competitorControlsMultiple[i].SetCompetitorNo(i + 1);
                        this.competitorControlsMultiple[i].SetCompetitor(null);
                    }
                    // SetCompetitor(null) also clears ExistingCompetitor, so these slots become
                    // reusable by AddCompetitor.
                    for (int i = ce.MinNumberCompetitors; i < this.competitorControlsMultiple.Count; i++)
                    {
                        this.competitorControlsMultiple[i].Active = false;
                        this.competitorControlsMultiple[i].SetCompetitor(null);
                    }
                }
            }
            else
            {
                this.bibNumber.Value = entryMaster.BibNumberAndColour;
                this.entryName.Value = entryMaster.EntryName;
                this.categoryControl.Value = entryMaster.Category;
                this.handicap.Value = entryMaster.Handicap;
                this.clubControl.Value = entryMaster.Club;
                this.country.Value = entryMaster.Country;
                this.envelopeNumber.Value = entryMaster.EnvelopeNumber;
                // Collects the numbers of every configured field the entry is eligible for, the
                // form the checkbox list expects.
                List<int> newEligibility = new List<int>();
                foreach (EligibilityConfig.EligibilityField field in ce.Eligibility)
                {
                    if (entryMaster.GetEligibility(field))
                    {
                        newEligibility.Add(field.Number);
                    }
                }
                this.eligibility.Value = newEligibility.ToArray();
                // Each control with a prototype takes the first stored manual value whose name
                // equals the prototype's name; controls with no match, or no prototype, stay null.
                foreach (ModifyManualValueControl<T> cont in this.manualValues)
                {
                    cont.ManualValue = null;
                    if (cont.Prototype != null)
                    {
                        foreach (ManualValue.IManualValue manVal in entryMaster.ManualValues)
                        {
                            if (manVal.Name == cont.Prototype.Name)
                            {
                                cont.ManualValue = manVal;
                                break;
                            }
                        }
                    }
                }
                if (this.CompetitorControlUseSingle)
                {
                    this.competitorControlSingle.Active = true;
                    // Assumes the stored entry has at least one competitor when the event is
                    // single-competitor.
                    this.competitorControlSingle.SetCompetitor(entryMaster.Competitors[0]);
                }
                else
                {
                    // Panel i is paired with stored competitor i and numbered i + 1; SetCompetitor
                    // marks it as existing so it is not recycled if later removed.
                    for (int i = 0; i < entryMaster.Competitors.Length; i++)
                    {
                        if (this.competitorControlsMultiple.Count == i)
                        {
                            this.AddCompetitorControlMultiple();
                        }
                        this.competitorControlsMultiple[i].Active = true;
                        this.competitorControlsMultiple[i].SetCompetitorNo(i + 1);
                        this.competitorControlsMultiple[i].SetCompetitor(entryMaster.Competitors[i]);
                    }
                    for (int i = entryMaster.Competitors.Length; i < this.competitorControlsMultiple.Count; i++)
                    {
                        this.competitorControlsMultiple[i].Active = false;
                        this.competitorControlsMultiple[i].SetCompetitor(null);
                    }
                }
            }
            // Done for both branches so the add button and entry name reflect the final competitor
            // count.
            this.ConfigureControlsBasedOnNumberCompetitors();
        }

        /// <summary>
        /// Fills from one archive record: category and club are overwritten with whatever the
        /// archive gives, country only when the event uses countries, and the first active
        /// competitor gets the personal details.
        /// </summary>
        public void SetArchiveData(ICardArchive cardArchive)
        {
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            this.categoryControl.Value = cardArchive.GetCategory(ce.DateForAge, ce.CategoryType);
            this.clubControl.Value = cardArchive.GetClub(ce.MembershipTypes, ce.ClubType);
            if (ce.UseCountry)
            {
                this.country.Value = cardArchive.Country;
            }
            ICompetitorControl icc = this.GetActiveCompetitorControlForCompetitorNo(0);
            if (icc != null)
            {
                icc.DisplayArchive(cardArchive);
            }
            // CompetitorRepresentation will change
        }

        /// <summary>
        /// Merges several archive records, of which any may be null, giving each field only when a
        /// usable value is found.
        /// </summary>
        public void DisplayArchive(CardArchive[] cardArchives)
        {
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            if (ce.ClubType != null)
            {
                bool found = false;
                // Membership types are tried in the event's order, and for each the archives in
                // array order; the first non-empty club that passes ClubTypeConfigHelper
                // validation wins, so an earlier membership type takes priority over an earlier
                // archive.
                foreach (MembershipTypeConfig.MembershipTypeConfig memType in ce.MembershipTypes)
                {
                    foreach (CardArchive cardArchive in cardArchives)
                    {
                        if (cardArchive != null)
                        {
                            string value = cardArchive.GetClub(memType);
                            if (!String.IsNullOrEmpty(value) && ClubTypeConfigHelper.ValidateClub(ce.ClubType, value))
                            {
                                this.clubControl.Value = value;
                                found = true;
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
            }
            if (ce.UseCountry)
            {
                // First non-empty country among the records wins.
                foreach (CardArchive cardArchive in cardArchives)
                {
                    if (cardArchive != null && !String.IsNullOrEmpty(cardArchive.Country))
                    {
                        this.country.Value = cardArchive.Country;
                        break;
                    }
                }
            }
            if (ce.CategoryType != null)
            {
                // Calculate Category
                List<GenderDateOfBirth> list = new List<GenderDateOfBirth>();
                foreach (CardArchive archive in cardArchives)
                {
                    if (archive != null)
                    {
                        list.Add(new GenderDateOfBirth(archive.Gender, archive.DateOfBirth));
                    }
                }
                // A category is only computed when at least one record is present and only applied
                // when the result is non-empty, so an existing category is not blanked.
                if (list.Count > 0)
                {
                    string category = ce.CategoryType.CategoryFromGenderDateOfBirths(ce.DateForAge, list.ToArray());
                    if (!String.IsNullOrEmpty(category))
                    {
                        this.categoryControl.Value = category;
                    }
                }
            }
        }

        /// <summary>
        /// Every check runs even after one fails, so each control can show its own error at once;
        /// the result is true only if all pass.
        /// </summary>
        public bool Validate(Entry existingEntryMaster)
        {
            bool ret = true;
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            if (!this.bibNumber.Validate(new Entry.BibNumberTypeValidatorEntry(ce), existingEntryMaster))
            {
                ret = false;
            }
            if (!this.categoryControl.Validate())
            {
                ret = false;
            }
            foreach (ModifyManualValueControl<T> cont in this.manualValues)
            {
                // Controls without a prototype are hidden and not validated.
                if (cont.Prototype != null && !cont.Validate())
                {
                    ret = false;
                }
            }
            if (this.CompetitorControlUseSingle)
            {
                // Number controls validated in Entry
                if (!this.competitorControlSingle.Validate())
                {
                    ret = false;
                }
            }
            else
            {
                // Checks the count of active panels against the event's range; both errors go on
                // the add button.
                if (this.NumberCompetitors < ce.MinNumberCompetitors)
                {
                    this.addCompetitor.ValidationError = "Minimum number of competitors is " + ce.MinNumberCompetitors + ".";
                    ret = false;
                }
                if (this.NumberCompetitors > ce.MaxNumberCompetitors)
                {
                    this.addCompetitor.ValidationError = "Maximum number of competitors is " + ce.MaxNumberCompetitors + ".";
                    ret = false;
                }
                foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                {
                    // Inactive panels hold removed or unused competitors and are skipped.
                    if (cont.Active && !cont.Validate())
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Gathers confirmation questions the user must accept before saving; it reads only
        /// controls and stored data and changes nothing.
        /// </summary>
        public MultipleQuestion[] SaveQuestions(Entry existingEntryMaster)
        {
            List<MultipleQuestion> ret = new List<MultipleQuestion>();
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            if (ce.NameStyleType.UseEntryNames(this.NumberCompetitors))
            {
                ret.AddRange(WinApplication.ProperCaseQuestion(this.entryName));
            }
            ret.AddRange(this.categoryControl.SaveQuestions);
            ret.AddRange(this.clubControl.SaveQuestions);
            if (ce.UseCountry && String.IsNullOrEmpty(this.country.Value))
            {
                // Country is optional but a blank one still prompts when the event uses countries.
                ret.Add(new MultipleQuestion("Country has been left blank. Continue?", true, null, null));
            }
            if (this.CompetitorControlUseSingle)
            {
                ret.AddRange(this.competitorControlSingle.SaveQuestions);
            }
            else
            {
                foreach (CompetitorControlMultiple cont in this.competitorControlsMultiple)
                {
                    if (cont.Active)
                    {
                        ret.AddRange(cont.SaveQuestions);
                    }
                }
            }
            // Only relevant when modifying an entry whose cards belong to particular competitors,
            // in multiple mode; it asks once if any competitor being removed holds a card.
            if (existingEntryMaster != null && ce.CardAllocation.SpecificCompetitor && !this.CompetitorControlUseSingle)
            {
                // Check if need to remove / reassign any cards
                bool anyToRemove = false;
                // Stored competitor compNo is paired with panel compNo, the same index pairing
                // Save relies on.
                for (int compNo = 0; compNo < existingEntryMaster.Competitors.Length; compNo++)
                {
                    if (!this.competitorControlsMultiple[compNo].Active)
                    {
                        // This competitor is being removed
                        foreach (Event @event in ce.Events)
                        {
                            // If all its EntryEvents don't have any other cards of this type for another entrant, the SiCard will get deleted
                            foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(existingEntryMaster, @event))
                            {
                                foreach (SiCard siCard in entryEvent.SiCards)
                                {
                                    // Compared by reference with the stored competitor object; the
                                    // breaks below stop all loops at the first hit.
                                    if (siCard.Competitor == existingEntryMaster.Competitors[compNo])
                                    {
                                        anyToRemove = true;
                                        break;
                                    }
                                }
                                if (anyToRemove)
                                {
                                    break;
                                }
                            }
                            if (anyToRemove)
                            {
                                break;
                            }
                        }
                    }
                    if (anyToRemove)
                    {
                        break;
                    }
                }
                if (anyToRemove)
                {
                    ret.Add(new MultipleQuestion("One or more competitors being removed will result in an SI-Card being deleted or reassigned. Continue?", true, null, null));
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Writes the form into the entry, saves it, then creates, updates or deletes competitors.
        /// Validate and SaveQuestions are expected to have been passed first.
        /// </summary>
        public void Save(Data.DataTransaction transaction, Entry entryMaster)
        {
            CombinedEvent ce = this.view.DataTableCacheGet.CombinedEvent;
            entryMaster.BibNumberAndColour = this.bibNumber.Value;
            if (ce.NameStyleType.UseEntryNames(this.NumberCompetitors))
            {
                entryMaster.EntryName = this.entryName.Value;
            }
            else
            {   // Hide name
                // Names not used for this competitor count, so any earlier entry name is cleared
                // rather than kept.
                entryMaster.EntryName = null;
            }
            entryMaster.Category = this.categoryControl.Value;
            entryMaster.Handicap = this.handicap.Value;
            entryMaster.Club = this.clubControl.Value;
            entryMaster.Country = this.country.Value;
            entryMaster.EnvelopeNumber = this.envelopeNumber.Value;
            List<int> newEligibility = new List<int>(this.eligibility.Value);
            // Every configured field is written, both true and false, so unticked boxes clear
            // earlier eligibility.
            foreach (EligibilityConfig.EligibilityField field in ce.Eligibility)
            {
                entryMaster.SetEligibility(field, newEligibility.Contains(field.Number));
            }
            // All stored manual values are removed and then re-added from the controls, so a
            // control left empty drops that value.
            foreach (ManualValue.IManualValue manVal in entryMaster.ManualValues)
            {
                entryMaster.RemoveManualValue(manVal);
            }
            foreach (ModifyManualValueControl<T> cont in this.manualValues)
            {
                if (cont.Prototype != null)
                {
                    ManualValue.IManualValue newManVal = cont.ManualValue;
                    if (newManVal != null)
                    {
                        entryMaster.AddManualValue(newManVal);
                    }
                }
            }
            // The entry itself is saved before any competitor is created, updated or deleted.
            entryMaster.Save(transaction, false, false);
            if (this.CompetitorControlUseSingle)
            {
                if (entryMaster.Competitors.Length == 0)
                {
                    // The new object is not kept here; the next line reads it back as
                    // entryMaster.Competitors[0].
                    new Competitor(entryMaster, 1);
                }
                this.competitorControlSingle.Save(transaction, entryMaster.Competitors[0]);
            }
            else
            {
                Competitor[] comps = entryMaster.Competitors;
                // Walks every panel, including inactive ones, pairing panel i with stored
                // competitor i. E.g. stored [c1, c2, c3] with panel 1 removed: c1 and c3 are
                // saved, c2 is deleted, and a fourth added panel has no stored competitor and
                // creates one.
                for (int i = 0; i < this.competitorControlsMultiple.Count; i++)
                {
                    CompetitorControlMultiple cont = this.competitorControlsMultiple[i];
                    Competitor comp = null;
                    if (i < comps.Length)
                    {
                        comp = comps[i];
                    }
                    if (comp != null && !cont.Active)
                    {
                        // With per-competitor card allocation, the removed competitor's cards are
                        // deleted or reassigned across all events first, then the competitor
                        // itself is deleted.
                        if (ce.CardAllocation.SpecificCompetitor)
                        {
                            foreach (Event @event in ce.Events)
                            {
                                foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(entryMaster, @event))
                                {
                                    foreach (SiCard siCard in entryEvent.SiCards)
                                    {
                                        if (siCard.Competitor == comp)
                                        {
                                            siCard.DeleteAndReassignDownloadsAndPunches(transaction, false);
                                        }
                                    }
                                }
                            }
                        }
                        comp.Delete(transaction, false);
                    }
                    if (cont.Active)
                    {
                        if (comp == null)
                        {
                            // A new competitor takes the panel's current number, not its list
                            // index plus one.
                            comp = new Competitor(entryMaster, cont.CompetitorNo);
                        }
                        cont.Save(transaction, comp);
                    }
                }
            }
        }

        /// <summary>
        /// One competitor's panel: bib, one membership number box per event membership type, name,
        /// gender and date of birth. Every edit notifies the owner through ChangeCompetitors so the
        /// host sees fresh representations.
        /// </summary>
        private abstract class CompetitorControlBase : LayoutPanel, ICompetitorControl
        {
            protected readonly AddModifyEntryMasterControl<T> addModifyEntryMasterControl;
            private Competitor competitor;
            private BibNumberControl<T> bibNumber;
            private LayoutPanel membershipNumbersPanel;
            private List<TextBoxText> membershipNumbers;
            private ForenameSurnameControl name;
            private DropDownList<Gender?> gender;
            private TextBoxDate dateOfBirth;
            /// <summary>
            /// Read by GetCompetitorBibNumberTypeConfig so an inactive panel's bib control gets no
            /// config.
            /// </summary>
            private bool active;

            public abstract int CompetitorNo { get; }

            public CompetitorControlBase(AddModifyEntryMasterControl<T> addModifyEntryMasterControl, LayoutBase layoutBase)
                : base(layoutBase, false)
            {
                this.addModifyEntryMasterControl = addModifyEntryMasterControl;
            }

            /// <summary>
            /// Called by each subclass constructor, after any controls the subclass places first,
            /// such as the remove button.
            /// </summary>
            protected void CreateControls()
            {
                this.bibNumber = new BibNumberControl<T>(this.addModifyEntryMasterControl.view, this, GetCompetitorBibNumberTypeConfig);
                this.bibNumber.ExitDelegate = ExitBib;
                this.membershipNumbersPanel = new LayoutPanel(this, false);
                this.membershipNumbers = new List<TextBoxText>();
                this.name = new ForenameSurnameControl(this);
                this.name.ExitDelegate = ExitName;
                LayoutPanel genderDOBPanel = new LayoutPanel(this, true);
                this.gender = new DropDownList<Gender?>(genderDOBPanel) { Label = "Gender/Date of Birth", Required = false, BlankMode = DropDownListBlankMode.AddBlankOption, ChangeDelegate = ChangeGender };
                this.gender.Data = this.addModifyEntryMasterControl.view.Application.GetStandardGenderData();
                this.dateOfBirth = new TextBoxDate(genderDOBPanel) { Required = false, ExitDelegate = ExitDateOfBirth };
            }

            private void ExitBib(TextBox textBox)
            {
                this.addModifyEntryMasterControl.ChangeCompetitors();
            }

            private void ExitName(TextBox textBox)
            {
                this.addModifyEntryMasterControl.ChangeCompetitors();
            }

            private void ChangeGender()
            {
                this.addModifyEntryMasterControl.ChangeCompetitors();
            }

            private void ExitDateOfBirth(TextBox textBox)
            {
                this.addModifyEntryMasterControl.ChangeCompetitors();
            }

            /// <summary>
            /// Setting this rebuilds visibility from the current event. Membership boxes are
            /// created lazily, one per membership type and indexed by its position; surplus boxes
            /// are hidden and disabled. Deactivation hides and disables every box and drops its
            /// Required flag.
            /// </summary>
            public virtual bool Active
            {
                get { return this.active; }
                set
                {
                    // Assigned before bibNumber.Configure because the bib getter reads this field.
                    this.active = value;
                    CombinedEvent ce = this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent;
                    this.name.Visible = value && ce.NameStyleType.UseCompetitorNames;
                    // Name is required only when shown and the event is not a relay, the same rule
                    // as the entry name.
                    this.name.Required = this.name.Visible && !ce.IsRelay;
                    this.gender.Visible = value && ce.UseGenderDOB;
                    this.dateOfBirth.Visible = this.gender.Visible;
                    this.bibNumber.Configure();
                    if (!this.active)
                    {
                        foreach (TextBoxText textBox in this.membershipNumbers)
                        {
                            textBox.Visible = false;
                            textBox.Enabled = false;
                            textBox.Required = false;
                        }
                    }
                    else
                    {
                        for (int memTypePtr = 0; memTypePtr < ce.MembershipTypes.Length; memTypePtr++)
                        {
                            if (this.membershipNumbers.Count == memTypePtr)
                            {
                                TextBoxText membershipNo = new TextBoxText(this.membershipNumbersPanel) { Required = false, CapsLock = true, Length = 15 };
                                this.membershipNumbers.Add(membershipNo);
                            }
                            this.membershipNumbers[memTypePtr].Label = MembershipTypeHelper.MembershipNumberName(ce.MembershipTypes[memTypePtr]);
                            this.membershipNumbers[memTypePtr].Visible = true;
                            this.membershipNumbers[memTypePtr].Enabled = true;
                        }
                        for (int memTypePtr = ce.MembershipTypes.Length; memTypePtr < this.membershipNumbers.Count; memTypePtr++)
                        {
                            this.membershipNumbers[memTypePtr].Visible = false;
                            this.membershipNumbers[memTypePtr].Enabled = false;
                        }
                    }
                }
            }

            private BibNumberTypeConfig.BibNumberTypeConfig GetCompetitorBibNumberTypeConfig()
            {
                if (!this.active)
                {
                    return null;
                }
                return this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent.BibNumberTypeCompetitor;
            }

            /// <summary>
            /// Null clears every field to blank and no bib. Otherwise membership boxes are filled
            /// by type position, so Active must have been set true first to create enough boxes, as
            /// RefreshData does.
            /// </summary>
            public virtual void SetCompetitor(Competitor competitor)
            {
                this.competitor = competitor;
                if (competitor == null)
                {
                    this.bibNumber.Value = BibNumberAndColour.NoBib;
                    foreach (TextBoxText textBox in this.membershipNumbers)
                    {
                        textBox.Value = null;
                    }
                    this.name.Value = null;
                    this.gender.Value = null;
                    this.dateOfBirth.Value = null;
                }
                else
                {
                    this.bibNumber.Value = competitor.BibNumberAndColour;
                    for (int memTypePtr = 0; memTypePtr < competitor.Entry.CombinedEvent.MembershipTypes.Length; memTypePtr++)
                    {
                        this.membershipNumbers[memTypePtr].Value = competitor.GetMembershipNumber(competitor.Entry.CombinedEvent.MembershipTypes[memTypePtr]);
                    }
                    this.name.Value = competitor.ForenameSurname;
                    this.gender.Value = competitor.Gender;
                    this.dateOfBirth.Value = competitor.DateOfBirth;
                }
            }

            /// <summary>
            /// Only non-empty archive values overwrite, so data already typed is kept when the
            /// archive lacks it. A name change refreshes representations immediately; gender and
            /// date of birth do not.
            /// </summary>
            public void DisplayArchive(ICardArchive cardArchive)
            {
                CombinedEvent ce = this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent;
                for (int memTypePtr = 0; memTypePtr < ce.MembershipTypes.Length; memTypePtr++)
                {
                    string memNo = cardArchive.GetMembershipNumber(ce.MembershipTypes[memTypePtr]);
                    if (!String.IsNullOrEmpty(memNo))
                    {
                        this.membershipNumbers[memTypePtr].Value = memNo;
                    }
                }
                if (!ForenameSurname.IsNullOrEmpty(cardArchive.ForenameSurname))
                {
                    this.name.Value = cardArchive.ForenameSurname;
                    this.addModifyEntryMasterControl.ChangeCompetitors();
                }
                if (cardArchive.Gender != null)
                {
                    this.gender.Value = cardArchive.Gender;
                }
                if (cardArchive.DateOfBirth != null)
                {
                    this.dateOfBirth.Value = cardArchive.DateOfBirth;
                }
            }

            /// <summary>
            /// Built from the live name and bib values and this panel's number, so it changes as
            /// the user types and after renumbering.
            /// </summary>
            public string CompetitorRepresentation
            {
                get
                {
                    return Competitor.CompetitorRepresentation(this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent, this.name.Value, this.bibNumber.Value, this.CompetitorNo, false);
                }
            }

            /// <summary>
            /// Returns the raw box value, possibly empty; the box must exist for that position.
            /// </summary>
            public string GetMembershipNumber(int memTypePtr)
            {
                return this.membershipNumbers[memTypePtr].Value;
            }

            public ForenameSurname Name
            {
                get { return this.name.Value; }
            }

            /// <summary>
            /// Built from current control values each time, possibly with null parts when left
            /// blank.
            /// </summary>
            public GenderDateOfBirth GenderDateOfBirth
            {
                get { return new GenderDateOfBirth(this.gender.Value, this.dateOfBirth.Value); }
            }

            /// <summary>
            /// Name questions only when the event uses competitor names; a blank membership number
            /// marked ShouldHave prompts, one question per such type.
            /// </summary>
            public MultipleQuestion[] SaveQuestions
            {
                get
                {
                    List<MultipleQuestion> ret = new List<MultipleQuestion>();
                    CombinedEvent ce = this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent;
                    if (ce.NameStyleType.UseCompetitorNames)
                    {
                        ret.AddRange(this.name.SaveQuestions);
                    }
                    for (int memTypePtr = 0; memTypePtr < ce.MembershipTypes.Length; memTypePtr++)
                    {
                        if (ce.MembershipTypes[memTypePtr].MembershipNumberRequired == RequiredField.ShouldHave && String.IsNullOrEmpty(this.membershipNumbers[memTypePtr].Value))
                        {
                            ret.Add(new MultipleQuestion(MembershipTypeHelper.MembershipNumberName(ce.MembershipTypes[memTypePtr]) + " has been left blank. Continue?", true, null, null));
                        }
                    }
                    return ret.ToArray();
                }
            }

            /// <summary>
            /// All checks run so each field can show its error. The stored competitor, null for a
            /// new one, is passed to the bib check along with a competitor-level validator.
            /// </summary>
            public bool Validate()
            {
                bool ret = true;
                CombinedEvent ce = this.addModifyEntryMasterControl.view.DataTableCacheGet.CombinedEvent;
                if (!this.name.Validate())
                {
                    ret = false;
                }
                if (!this.bibNumber.Validate(new Entry.BibNumberTypeValidatorCompetitor(ce), this.competitor))
                {
                    ret = false;
                }
                for (int memTypePtr = 0; memTypePtr < ce.MembershipTypes.Length; memTypePtr++)
                {
                    if (!MembershipTypeHelper.Validate(ce.MembershipTypes[memTypePtr], this.membershipNumbers[memTypePtr].Value))
                    {
                        // A failed check puts the message on that membership box itself.
                        this.membershipNumbers[memTypePtr].ValidationError = MembershipTypeHelper.MembershipNumberName(ce.MembershipTypes[memTypePtr]) + " is invalid. Enter a valid " + MembershipTypeHelper.MembershipNumberName(ce.MembershipTypes[memTypePtr]) + " or leave blank.";
                        ret = false;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Writes the panel into the given competitor and saves it; membership numbers are set
            /// for every event type by position.
            /// </summary>
            public void Save(Data.DataTransaction transaction, Competitor competitor)
            {
                competitor.BibNumberAndColour = this.bibNumber.Value;
                for (int memTypePtr = 0; memTypePtr < competitor.Entry.CombinedEvent.MembershipTypes.Length; memTypePtr++)
                {
                    competitor.SetMembershipNumber(competitor.Entry.CombinedEvent.MembershipTypes[memTypePtr], this.membershipNumbers[memTypePtr].Value);
                }
                competitor.ForenameSurname = this.name.Value;
                // When the event does not use gender/DOB these are cleared, so hidden stale values
                // are not kept.
                if (competitor.Entry.CombinedEvent.UseGenderDOB)
                {
                    competitor.Gender = this.gender.Value;
                    competitor.DateOfBirth = this.dateOfBirth.Value;
                }
                else
                {
                    competitor.Gender = null;
                    competitor.DateOfBirth = null;
                }
                competitor.Save(transaction, false, false);
            }
        }

        /// <summary>
        /// Used when the event allows one competitor; its number is always 1 and it has no remove
        /// button.
        /// </summary>
        private class CompetitorControlSingle : CompetitorControlBase
        {
            public CompetitorControlSingle(AddModifyEntryMasterControl<T> addModifyEntryMasterControl, LayoutBase layoutBase)
                : base(addModifyEntryMasterControl, layoutBase)
            {
                this.CreateControls();
            }

            public override int CompetitorNo
            {
                get { return 1; }
            }
        }

        /// <summary>
        /// One panel per competitor in multi-competitor events, with its own remove button and
        /// number. Inactive panels stay in the list so Save can still pair them with stored
        /// competitors.
        /// </summary>
        private class CompetitorControlMultiple : CompetitorControlBase
        {
            private readonly Button removeCompetitor;
            private readonly Label blankLine;
            private int competitorNo;
            /// <summary>
            /// True when the panel was last filled from a stored competitor; AddCompetitor never
            /// reuses such a panel even once it is inactive.
            /// </summary>
            private bool existingCompetitor;

            public CompetitorControlMultiple(AddModifyEntryMasterControl<T> addModifyEntryMasterControl)
                : base(addModifyEntryMasterControl, addModifyEntryMasterControl.competitorControlsMultiplePanel)
            {
                this.Border = true;
                this.removeCompetitor = new Button(this);
                this.removeCompetitor.SetImage("Minus.gif");
                this.removeCompetitor.Text = "Remove Competitor";
                this.removeCompetitor.ClickDelegate = Remove;
                this.CreateControls();
                // A spacer label added to the shared panel after this control, shown and hidden
                // with it.
                this.blankLine = new Label(addModifyEntryMasterControl.competitorControlsMultiplePanel);
            }

            private void Remove()
            {
                this.addModifyEntryMasterControl.RemoveCompetitor(this);
            }

            /// <summary>
            /// Only the setter is overridden; the getter is the base one. The remove button shows
            /// with the panel but is disabled while the host blocks removal.
            /// </summary>
            public override bool Active
            {
                set
                {
                    base.Active = value;
                    this.removeCompetitor.Visible = value;
                    this.removeCompetitor.Enabled = this.removeCompetitor.Visible && !this.addModifyEntryMasterControl.cantRemoveCompetitor;
                    this.blankLine.Visible = value;
                }
            }

            public override void SetCompetitor(Competitor competitor)
            {
                base.SetCompetitor(competitor);
                // Cleared by SetCompetitor(null), which makes the slot reusable by AddCompetitor
                // again.
                this.existingCompetitor = competitor != null;
            }

            public override int CompetitorNo
            {
                get { return this.competitorNo; }
            }

            /// <summary>
            /// Changes only the number and the remove button label; the caller must keep numbers
            /// consecutive, as RemoveCompetitor and AddCompetitor do.
            /// </summary>
            public void SetCompetitorNo(int value)
            {
                this.competitorNo = value;
                this.removeCompetitor.Label = "Competitor " + this.competitorNo;
            }

            public bool ExistingCompetitor
            {
                get { return this.existingCompetitor; }
                set { this.existingCompetitor = value; }
            }
        }
    }
}
