/*
 * Edits the competitor settings of a combined event: membership types, whether gender and date of
 * birth are collected, competitor bib numbers, and how competitor and entry names are built and
 * shown. DelayedBuild creates the fixed controls once. OpenViewShowData copies the event's stored
 * config into them, growing the pools of membership rows and per-count entry name rows as needed.
 * Every name-related change goes through ConfigureNameStyle, which recomputes visibility, enabled
 * state and the preview text. SaveQuestions warns before destructive changes, and Save, inside one
 * transaction, clears competitor names and entry names that the new settings drop before writing
 * the new config to the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.NameStyleConfig;
using GaldaVio.WinBase;
using static GaldaVio.SiTimingBase.MembershipTypeHelper;
using static GaldaVio.SiTimingBase.NameStyleConfig.EntryNameStyleType;

namespace GaldaVio.SiTiming
{
    public class ModifyEventCompetitorSettingsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>,
        ISaveView
    {
        /// <summary>
        /// Sample name fed to the name style formatters, so the previews show a real-looking result
        /// of the chosen options.
        /// </summary>
        private static readonly ForenameSurname ExampleName = new ForenameSurname(
            "John",
            "Smith");

        /// <summary>
        /// Repeats the same sample instance numberCompetitors times, so an entry name preview joins
        /// that many names; for example 3 gives three references to the one sample, and 0 gives an
        /// empty array.
        /// </summary>
        private static ForenameSurname[] ExampleNames(int numberCompetitors)
        {
            var names = new ForenameSurname[numberCompetitors];
            for (var i = 0; i < numberCompetitors; i++)
            {
                names[i] = ExampleName;
            }

            return names;
        }

        private LayoutPanel membershipPanel;

        /// <summary>
        /// Pool of membership rows in display order. Rows are never removed, only deactivated, and
        /// each MembershipTypeControl adds itself to this list in its constructor.
        /// </summary>
        private List<MembershipTypeControl> membershipTypes;
        private CheckBox useGenderDOB;
        private BibNumberTypeControl<DataTableCacheGetCombinedEvent> bibNumberTypeControlCompetitor;
        private CheckBox useCompetitorNames;

        private Label competitorNameDisplay;

        /// <summary>
        /// Returns null from Value when the forename part is unticked; the surnameFirst, preview
        /// and validation logic all test for that null.
        /// </summary>
        private NamePartControl<CompetitorNameStyleForename> forename;

        private NamePartControl<CompetitorNameStyleSurname> surname;

        private CheckBox surnameFirst;

        private TextBoxText separator;
        private DataLabel competitorNameExample;
        private Label entryNameDisplay;

        /// <summary>
        /// When ticked, entry name style is chosen per competitor count through
        /// numberCompetitorsRows; when unticked, the single entryNameAnyNumberCompetitors row
        /// applies to every count.
        /// </summary>
        private CheckBox entryNameStyleVariesByNumberOfCompetitors;

        /// <summary>
        /// Row with a null competitor count; its style is saved as the only entry style when styles
        /// do not vary by count.
        /// </summary>
        private NumberCompetitorsRow entryNameAnyNumberCompetitors;

        private LayoutPanel numberCompetitorsRowsPanel;

        /// <summary>
        /// Per-count rows keyed by competitor count starting at 1. They are created lazily in
        /// OpenViewShowData up to the event's maximum and kept across openings, so the dictionary
        /// can hold counts above the current maximum.
        /// </summary>
        private Dictionary<int, NumberCompetitorsRow> numberCompetitorsRows;

        public ModifyEventCompetitorSettingsView(SiTiming application, View parentView) : base(application,
            parentView, false)
        {
        }

        /// <summary>
        /// Builds the controls that do not depend on the event data. Per-count rows are not made
        /// here because the maximum competitor count is only known when data is shown.
        /// </summary>
        protected override void DelayedBuild()
        {
            var competitorTypesPanel = new LayoutPanel(this, false)
            {
                Border = true
            };
            var competitorTypesLabel = new Label(competitorTypesPanel);
            competitorTypesLabel.SetFont(Label.FontType.Title);
            competitorTypesLabel.Text = "Membership Types";
            membershipPanel = new LayoutPanel(competitorTypesPanel, false);
            membershipTypes = new List<MembershipTypeControl>();
            var addMembershipTypeButton = new Button(competitorTypesPanel);
            addMembershipTypeButton.SetImage("Plus.gif");
            addMembershipTypeButton.Text = "Add Membership Type";
            // AddMembershipType reuses a deactivated row before creating a new one.
            addMembershipTypeButton.ClickDelegate = AddMembershipType;

            var competitorOptionsLabel = new Label(this);
            useGenderDOB = new CheckBox(this);
            useGenderDOB.Text = "Collect Gender/Date of Birth";

            var bibOptionsLabel = new Label(this);
            bibNumberTypeControlCompetitor =
                new BibNumberTypeControl<DataTableCacheGetCombinedEvent>(this, this) {LabelPart = "Competitor"};

            useCompetitorNames = new CheckBox(this);
            useCompetitorNames.Text = "Collect Competitor Names?";
            // Ticking or unticking reruns ConfigureNameStyle, which shows or hides all competitor
            // and entry name controls.
            useCompetitorNames.ChangeDelegate = ConfigureNameStyle;

            var nameStyleSpacer = new Label(this);
            var competitorNameStylePanel = new LayoutPanel(this, false)
            {
                Border = true
            };
            competitorNameDisplay = new Label(competitorNameStylePanel);
            competitorNameDisplay.SetFont(Label.FontType.Title);
            competitorNameDisplay.Text = "Competitor Name Display";
            forename = new NamePartControl<CompetitorNameStyleForename>(this,
                competitorNameStylePanel, "Forename");
            surname = new NamePartControl<CompetitorNameStyleSurname>(this, competitorNameStylePanel,
                "Surname");
            // Shares one horizontal panel among the surname-first option, the extra separator and
            // the live preview of the competitor name.
            var surnameFirstSeparatorPanel = new LayoutPanel(competitorNameStylePanel, true);
            surnameFirst = new CheckBox(surnameFirstSeparatorPanel);
            surnameFirst.Text = "Put the Surname first?";
            surnameFirst.ChangeDelegate = ConfigureNameStyle;
            separator = new TextBoxText(surnameFirstSeparatorPanel);
            separator.Label = "Extra Separator";
            separator.Required = false;
            // The preview is refreshed through the exit handler of the box.
            separator.ExitDelegate = tb => ConfigureNameStyle();
            competitorNameExample = new DataLabel(surnameFirstSeparatorPanel);
            SetExampleFont(competitorNameExample);

            var nameStyleSpacer2 = new Label(this);
            var entryNameStylePanel = new LayoutPanel(this, false)
            {
                Border = true
            };
            entryNameDisplay = new Label(entryNameStylePanel);
            entryNameDisplay.SetFont(Label.FontType.Title);
            entryNameDisplay.Text = "Entry Name Display";
            entryNameStyleVariesByNumberOfCompetitors = new CheckBox(entryNameStylePanel);
            entryNameStyleVariesByNumberOfCompetitors.Text = "Entry Name Varies by Number of Competitors";
            entryNameStyleVariesByNumberOfCompetitors.ChangeDelegate = ChangeEntryNameStyleVariesByNumberOfCompetitors;
            // A null count marks this as the row for any number of competitors; see IsSolosRow and
            // Configure in NumberCompetitorsRow.
            entryNameAnyNumberCompetitors = new NumberCompetitorsRow(this, entryNameStylePanel, null);
            numberCompetitorsRowsPanel = new LayoutPanel(entryNameStylePanel, false);
            numberCompetitorsRows = new Dictionary<int, NumberCompetitorsRow>();
        }

        public override string GetName()
        {
            return "Competitor Settings";
        }

        /// <summary>
        /// Refuses to open the view when the event allows 0 competitors; the per-count rows and the
        /// loops below all run from 1 or the minimum up to that maximum.
        /// </summary>
        protected override bool CanShowView()
        {
            var ok = base.CanShowView();
            if (DataTableCacheGet.CombinedEvent.MaxNumberCompetitors == 0)
            {
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Loads the event into the controls. Rows must exist and have their drop-down data before
        /// the name styles are written into them, and ConfigureNameStyle runs last so visibility
        /// matches the loaded values.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            var combinedEvent = DataTableCacheGet.CombinedEvent;

            // Drop-down data is rebuilt on each opening because the label of the first option
            // depends on whether the row is for solos.
            entryNameAnyNumberCompetitors.OpenViewShowData();
            // Keys are always added in order from 1, so Count < i means key i is missing. For
            // example, a first opening with a maximum of 2 creates rows 1 and 2, a later one with
            // 4 adds 3 and 4, and one with 3 reuses rows 1 to 3 while row 4 stays and is hidden by
            // ConfigureNameStyle.
            for (var i = 1; i <= combinedEvent.MaxNumberCompetitors; i++)
            {
                if (numberCompetitorsRows.Count < i)
                {
                    numberCompetitorsRows.Add(i, new NumberCompetitorsRow(this, numberCompetitorsRowsPanel, i));
                }

                numberCompetitorsRows[i].OpenViewShowData();
            }

            for (var i = 0; i < combinedEvent.MembershipTypes.Length; i++)
            {
                // The constructor appends the new control to membershipTypes, so index i exists
                // afterwards without assigning the result.
                if (i == membershipTypes.Count)
                {
                    new MembershipTypeControl(this);
                }

                membershipTypes[i].Active = true;
                membershipTypes[i].Value = combinedEvent.MembershipTypes[i];
            }

            // Spare pooled rows from an earlier, longer list are hidden rather than removed.
            for (var i = combinedEvent.MembershipTypes.Length; i < membershipTypes.Count; i++)
            {
                membershipTypes[i].Active = false;
            }

            useGenderDOB.Value = combinedEvent.UseGenderDOB;
            bibNumberTypeControlCompetitor.Visible = !combinedEvent.IsRelay;
            bibNumberTypeControlCompetitor.Value = combinedEvent.BibNumberTypeCompetitor;
            var nameStyleConfig = combinedEvent.NameStyleConfig;
            // No stored name config means names are not collected; the controls still receive
            // defaults (standard competitor style, one entry style built from competitor names
            // joined with "/") so that ticking the option starts from sensible values.
            if (nameStyleConfig == null || nameStyleConfig.UseCompetitorNames == null)
            {
                useCompetitorNames.Value = false;
                CompetitorNameStyleToUi(NameStyleType.CompetitorNameStyleStandard);
                EntryNameStyleToUi(new[]
                {
                    new EntryNameStyle {Type = FromCompetitorName, Separator = "/"}
                });
            }
            else
            {
                useCompetitorNames.Value = true;
                CompetitorNameStyleToUi(nameStyleConfig.UseCompetitorNames.CompetitorNameStyle);
                EntryNameStyleToUi(nameStyleConfig.UseCompetitorNames.EntryNameStyle);
            }

            ConfigureNameStyle();
        }

        /// <summary>
        /// The control is looked up before RedrawSmoothly, but any new control is only created
        /// inside it along with the activation.
        /// </summary>
        private void AddMembershipType()
        {
            MembershipTypeControl control = null;
            foreach (var membershipTypeControl in membershipTypes)
            {
                if (!membershipTypeControl.Active)
                {
                    control = membershipTypeControl;
                    break;
                }
            }

            RedrawSmoothly(() =>
            {
                if (control == null)
                {
                    control = new MembershipTypeControl(this);
                }

                control.Active = true;
            });
        }

        /// <summary>
        /// Switching to per-count styles seeds every row from the minimum to the maximum with the
        /// current any-count style, so the user starts from what was shown. The copied value has a
        /// null count, but the row setter ignores the count and the getter uses the row's own.
        /// Switching back copies nothing; the any-count row keeps its earlier value.
        /// </summary>
        private void ChangeEntryNameStyleVariesByNumberOfCompetitors()
        {
            if (entryNameStyleVariesByNumberOfCompetitors.Value)
            {
                var entryNameStyleAnyRow = entryNameAnyNumberCompetitors.Value;
                var combinedEvent = DataTableCacheGet.CombinedEvent;
                for (var i = combinedEvent.MinNumberCompetitors; i <= combinedEvent.MaxNumberCompetitors; i++)
                {
                    numberCompetitorsRows[i].Value = entryNameStyleAnyRow;
                }
            }

            RedrawSmoothly(ConfigureNameStyle);
        }

        /// <summary>
        /// Recomputes every name-related visibility and enabled state plus the previews from the
        /// current control values; it is the shared handler for checkboxes, separators and
        /// drop-downs across the view and its helper rows.
        /// </summary>
        private void ConfigureNameStyle()
        {
            var combinedEvent = DataTableCacheGet.CombinedEvent;

            competitorNameDisplay.Visible = useCompetitorNames.Value;
            forename.Configure(useCompetitorNames.Value);
            surname.Configure(useCompetitorNames.Value);
            surnameFirst.Visible = useCompetitorNames.Value;
            separator.Visible = useCompetitorNames.Value;
            // Surname-first and the extra separator only make sense when both name parts are
            // shown, so they are disabled otherwise.
            surnameFirst.Enabled = forename.Value != null && surname.Value != null;
            separator.Enabled = surnameFirst.Enabled;
            competitorNameExample.Visible = useCompetitorNames.Value;
            if (useCompetitorNames.Value)
            {
                competitorNameExample.Text =
                    NameStyleType.CompetitorNameForDisplay(CompetitorNameStyleFromUi(), ExampleName);
            }

            entryNameDisplay.Visible = useCompetitorNames.Value;
            // Per-count styles are offered only when the event allows more than one entry size,
            // for example a minimum of 1 and a maximum of 3.
            entryNameStyleVariesByNumberOfCompetitors.Visible = useCompetitorNames.Value &&
                                                                combinedEvent.MaxNumberCompetitors !=
                                                                combinedEvent.MinNumberCompetitors;
            entryNameAnyNumberCompetitors.Configure(useCompetitorNames.Value &&
                                                    !entryNameStyleVariesByNumberOfCompetitors.Value);
            competitorNameExample.Text =
                NameStyleType.CompetitorNameForDisplay(CompetitorNameStyleFromUi(), ExampleName);
            // Walks every pooled row, including ones above the current maximum, so rows outside
            // the minimum to maximum range get hidden.
            for (var i = 1; i <= numberCompetitorsRows.Count; i++)
            {
                numberCompetitorsRows[i].Configure(useCompetitorNames.Value &&
                                                   entryNameStyleVariesByNumberOfCompetitors.Value &&
                                                   i >= combinedEvent.MinNumberCompetitors &&
                                                   i <= combinedEvent.MaxNumberCompetitors);
            }
        }

        /// <summary>
        /// Stored separators carry a trailing space that CompetitorNameStyleFromUi appends. TrimEnd
        /// hides it in the box, so a stored ", " shows as "," and saves back as ", ".
        /// </summary>
        private void CompetitorNameStyleToUi(CompetitorNameStyle config)
        {
            forename.Value = config.Forename;
            surname.Value = config.Surname;
            surnameFirst.Value = config.SurnameFirst;
            separator.Value = config.Separator.TrimEnd();
        }

        /// <summary>
        /// The space after the separator is always added; with a null or empty box value the stored
        /// separator is a single space.
        /// </summary>
        private CompetitorNameStyle CompetitorNameStyleFromUi()
        {
            return new CompetitorNameStyle
            {
                Forename = forename.Value, Surname = surname.Value, SurnameFirst = surnameFirst.Value,
                Separator = separator.Value + " "
            };
        }

        /// <summary>
        /// One style with no count means a single style for all counts. Otherwise each count from
        /// the minimum to the maximum takes the style with its count, and counts without one get
        /// IndividualName. For example, a minimum of 2, a maximum of 4 and styles for 2 and 4 give
        /// row 3 IndividualName. The rows must already exist, which OpenViewShowData ensures.
        /// </summary>
        private void EntryNameStyleToUi(EntryNameStyle[] config)
        {
            if (config.Length == 1 && config[0].NumberCompetitors == null)
            {
                entryNameStyleVariesByNumberOfCompetitors.Value = false;
                entryNameAnyNumberCompetitors.Value = config[0];
            }
            else
            {
                entryNameStyleVariesByNumberOfCompetitors.Value = true;
                var combinedEvent = DataTableCacheGet.CombinedEvent;
                for (var i = combinedEvent.MinNumberCompetitors; i <= combinedEvent.MaxNumberCompetitors; i++)
                {
                    var found = false;
                    foreach (var nameStyle in config)
                    {
                        if (nameStyle.NumberCompetitors != null && nameStyle.NumberCompetitors.Value == i)
                        {
                            numberCompetitorsRows[i].Value = nameStyle;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        numberCompetitorsRows[i].Value =
                            new EntryNameStyle {Type = IndividualName};
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors EntryNameStyleToUi: either one style with a null count, or one style per count
        /// from the minimum to the maximum, each carrying its count from the row.
        /// </summary>
        private EntryNameStyle[] EntryNameStyleFromUi()
        {
            if (!entryNameStyleVariesByNumberOfCompetitors.Value)
            {
                return new[] {entryNameAnyNumberCompetitors.Value};
            }
            else
            {
                var combinedEvent = DataTableCacheGet.CombinedEvent;
                var ns = new List<EntryNameStyle>();
                for (var i = combinedEvent.MinNumberCompetitors; i <= combinedEvent.MaxNumberCompetitors; i++)
                {
                    ns.Add(numberCompetitorsRows[i].Value);
                }

                return ns.ToArray();
            }
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, so all invalid controls get
        /// their error marked in one pass.
        /// </summary>
        protected override bool ExtraValidation()
        {
            var ok = base.ExtraValidation();

            if (!MembershipTypeControl.ValidateControls(this))
            {
                ok = false;
            }

            if (!bibNumberTypeControlCompetitor.Validate(
                new Entry.BibNumberTypeValidatorCompetitor(DataTableCacheGet.CombinedEvent)))
            {
                ok = false;
            }

            // Collecting names with neither part shown would produce empty names.
            if (useCompetitorNames.Value && forename.Value == null && surname.Value == null)
            {
                useCompetitorNames.ValidationError =
                    "You have selected this but then not selected any part of forename or surname to display.";
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Each question needs confirmation before Save runs. The name questions use the same
        /// helpers as Save, so the warnings list exactly what Save will remove.
        /// </summary>
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                var questions = new List<MultipleQuestion>(base.SaveQuestions);
                if (bibNumberTypeControlCompetitor.Value != null &&
                    DataTableCacheGet.CombinedEvent.MaxNumberCompetitors == 1)
                {
                    // With a maximum of one competitor every entry is a solo, so the bib could
                    // belong to the entry instead.
                    questions.Add(new MultipleQuestion("You have chosen to use Competitor Bib Numbers, but " +
                                                       "there are only solo Entries on this event so you could use Entry Bib Numbers." +
                                                       "\r\n\r\n" + "Save anyway?", true));
                }

                if (RemoveCompetitorNames())
                {
                    questions.Add(new MultipleQuestion("This change will remove all Competitor Names." +
                                                       "\r\n\r\n" + "Continue? NO UNDO POSSSIBLE!",
                        true));
                }

                var removeEntryNames = RemoveEntryNames();
                if (removeEntryNames.Length > 0)
                {
                    // Counts are joined into the message; for example [2, 3] reads "entries with 2
                    // or 3 competitor(s)".
                    questions.Add(new MultipleQuestion(
                        "This change will remove Free Format Entry Names from entries with " +
                        string.Join(" or ", removeEntryNames) + " competitor(s)." +
                        "\r\n\r\n" + "Continue? NO UNDO POSSSIBLE!", true));
                }

                return questions.ToArray();
            }
        }

        /// <summary>
        /// All database changes share one transaction. The removal checks read the event's current
        /// name style, so they run before the event's name config is replaced further down.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(transaction =>
            {
                var combinedEvent = DataTableCacheGet.CombinedEvent;

                // Remove competitor names and entry names?
                if (RemoveCompetitorNames())
                {
                    foreach (var entry in Entry.GetAllEntriesOnCombinedEvent(combinedEvent))
                    {
                        foreach (var competitor in entry.Competitors)
                        {
                            competitor.ForenameSurname = null;
                            competitor.Save(transaction);
                        }
                    }
                }

                var removeEntryNames = new List<int>(RemoveEntryNames());
                if (removeEntryNames.Count > 0)
                {
                    foreach (var entry in Entry.GetAllEntriesOnCombinedEvent(combinedEvent))
                    {
                        // Entries are matched to the removed counts by the length of their
                        // competitor array.
                        if (removeEntryNames.Contains(entry.Competitors.Length))
                        {
                            entry.EntryName = null;
                            entry.Save(transaction);
                        }
                    }
                }

                // Save config
                var membershipTypes = new List<MembershipTypeConfig>();
                // Inactive rows and rows left on the blank option are dropped, so the saved list
                // only holds chosen types.
                foreach (var membershipType in this.membershipTypes)
                {
                    if (membershipType.Active && membershipType.Value != null)
                    {
                        membershipTypes.Add(membershipType.Value);
                    }
                }

                combinedEvent.MembershipTypes = membershipTypes.ToArray();
                combinedEvent.UseGenderDOB = useGenderDOB.Value;
                combinedEvent.BibNumberTypeCompetitor = bibNumberTypeControlCompetitor.Value;
                // When names are off, UseCompetitorNames stays null, which is the case
                // OpenViewShowData treats as names not collected.
                var nameStyleConfig = new NameStyleConfig();
                if (useCompetitorNames.Value)
                {
                    nameStyleConfig.UseCompetitorNames = new NameStyleConfigUseCompetitorNames();
                    nameStyleConfig.UseCompetitorNames.CompetitorNameStyle = CompetitorNameStyleFromUi();
                    nameStyleConfig.UseCompetitorNames.EntryNameStyle = EntryNameStyleFromUi();
                }

                combinedEvent.NameStyleConfig = nameStyleConfig;
                combinedEvent.Save(transaction);
            });
        }

        /// <summary>
        /// True only when the stored config collects competitor names and the form now turns that
        /// off.
        /// </summary>
        private bool RemoveCompetitorNames()
        {
            return DataTableCacheGet.CombinedEvent.NameStyleType.UseCompetitorNames && !useCompetitorNames.Value;
        }

        /// <summary>
        /// Lists each competitor count whose stored style uses free format entry names but whose
        /// new style builds the name from competitor names. For example, if the stored style uses
        /// entry names for 2 and 3 and the new single style is FromCompetitorName, the result is
        /// [2, 3]. With names off, nothing is listed.
        /// </summary>
        private int[] RemoveEntryNames()
        {
            var combinedEvent = DataTableCacheGet.CombinedEvent;

            var removeEntryNames = new List<int>();
            if (useCompetitorNames.Value)
            {
                for (var i = combinedEvent.MinNumberCompetitors; i <= combinedEvent.MaxNumberCompetitors; i++)
                {
                    if (combinedEvent.NameStyleType.UseEntryNames(i))
                    {
                        EntryNameStyle entryNameStyle;
                        if (!entryNameStyleVariesByNumberOfCompetitors.Value)
                        {
                            entryNameStyle = entryNameAnyNumberCompetitors.Value;
                        }
                        else
                        {
                            entryNameStyle = numberCompetitorsRows[i].Value;
                        }

                        if (entryNameStyle.Type == FromCompetitorName)
                        {
                            removeEntryNames.Add(i);
                        }
                    }
                }
            }

            return removeEntryNames.ToArray();
        }

        private static void SetExampleFont(DataLabel label)
        {
            label.SetFont(Label.FontType.Title, Color.Blue);
        }

        /// <summary>
        /// One membership type row: a drop-down of standard types plus a custom option, and a
        /// custom editor that is enabled only for the custom option.
        /// </summary>
        private class MembershipTypeControl : LayoutPanel
        {
            /// <summary>
            /// Active rows that choose the custom option must pass the custom editor's validation.
            /// Names of all active, chosen types must be distinct; the first repeat found marks its
            /// row and ends the loop.
            /// </summary>
            public static bool ValidateControls(ModifyEventCompetitorSettingsView view)
            {
                var ok = true;
                var names = new List<string>();
                foreach (var membershipTypeControl in view.membershipTypes)
                {
                    if (membershipTypeControl.Active)
                    {
                        if (membershipTypeControl.standardType.ValueSelected)
                        {
                            if (membershipTypeControl.standardType.Value == null &&
                                !membershipTypeControl.customType.Validate())
                            {
                                ok = false;
                            }
                        }

                        if (membershipTypeControl.Value != null)
                        {
                            if (names.Contains(membershipTypeControl.Value.Name))
                            {
                                membershipTypeControl.standardType.ValidationError =
                                    "Cannot have the same membership type twice.";
                                ok = false;
                                break;
                            }

                            names.Add(membershipTypeControl.Value.Name);
                        }
                    }
                }

                return ok;
            }

            private bool active;
            private DropDownList<Standard?> standardType;
            private MembershipTypeCustomControl customType;
            private Label blankRow;

            /// <summary>
            /// Registers itself before reading the count, so labels are 1-based: the first row is
            /// "Type1".
            /// </summary>
            public MembershipTypeControl(ModifyEventCompetitorSettingsView view) : base(view.membershipPanel, false)
            {
                view.membershipTypes.Add(this);
                var index = view.membershipTypes.Count;
                standardType = new DropDownList<Standard?>(this);
                standardType.BlankMode = DropDownListBlankMode.AddBlankOption;
                standardType.Label = "Type" + index;
                standardType.Required = false;
                standardType.ChangeDelegate = ChangeStandardType;
                // Lists every Standard value by its configured name, then a "<Custom Type>" option
                // whose value is null; the added blank option means nothing is chosen.
                var data = new List<DropDownList<Standard?>.DropDownListData>();
                foreach (Standard ct in Enum.GetValues(typeof(Standard)))
                {
                    var givenStandardType = GetStandardType(ct);
                    data.Add(new DropDownList<Standard?>.DropDownListData(givenStandardType.Name, ct));
                }

                data.Add(new DropDownList<Standard?>.DropDownListData("<Custom Type>", null));
                standardType.Data = data.ToArray();
                customType = new MembershipTypeCustomControl(this);
                blankRow = new Label(this);
            }

            public bool Active
            {
                get { return active; }
                set
                {
                    active = value;
                    Configure();
                }
            }

            /// <summary>
            /// Picking a standard type copies its config into the custom editor, shown but
            /// disabled; clearing empties it. Picking the custom option keeps the current contents,
            /// so a standard type can be used as the start of a custom one.
            /// </summary>
            private void ChangeStandardType()
            {
                if (!standardType.ValueSelected)
                {
                    customType.Value = null;
                }
                else if (standardType.Value != null)
                {
                    customType.Value = GetStandardType(standardType.Value.Value);
                }

                Configure();
            }

            private void Configure()
            {
                standardType.Visible = active;
                customType.Visible = active;
                customType.Enabled = active && standardType.ValueSelected && standardType.Value == null;
                customType.Required = active && standardType.ValueSelected && standardType.Value == null;
                blankRow.Visible = customType.Visible;
            }

            /// <summary>
            /// Null when the blank option is chosen, the standard config when a standard type is
            /// chosen, otherwise whatever the custom editor holds.
            /// </summary>
            public MembershipTypeConfig Value
            {
                get
                {
                    if (!standardType.ValueSelected)
                    {
                        return null;
                    }
                    else if (standardType.Value != null)
                    {
                        return GetStandardType(standardType.Value.Value);
                    }

                    return customType.Value;
                }
                // Selects the standard type whose config equals the value. If none matches, the
                // drop-down gets null, the value of the custom option, and the custom editor holds
                // the config.
                set
                {
                    Standard? standard = null;
                    foreach (Standard ct in Enum.GetValues(typeof(Standard)))
                    {
                        if (AreEqual(value, GetStandardType(ct)))
                        {
                            standard = ct;
                            break;
                        }
                    }

                    standardType.Value = standard;
                    customType.Value = value;
                    Configure();
                }
            }
        }

        /// <summary>
        /// One name part as three checkboxes: whether to show the part, capitals, and initial only.
        /// Every change calls back into the view's ConfigureNameStyle.
        /// </summary>
        private class NamePartControl<T> where T : ICompetitorNamePart
        {
            private CheckBox use;
            private CheckBox capsLock;
            private CheckBox initialOnly;

            public NamePartControl(ModifyEventCompetitorSettingsView view, LayoutBase layoutBase, string label)
            {
                var hPanel = new LayoutPanel(layoutBase, true);
                use = new CheckBox(hPanel);
                use.Text = label;
                use.ChangeDelegate = () => view.ConfigureNameStyle();
                capsLock = new CheckBox(hPanel);
                capsLock.Text = "Capitals?";
                capsLock.ChangeDelegate = () => view.ConfigureNameStyle();
                initialOnly = new CheckBox(hPanel);
                initialOnly.Text = "Just Initial?";
                initialOnly.ChangeDelegate = () => view.ConfigureNameStyle();
            }

            /// <summary>
            /// Capitals and initial only are enabled only while the part itself is ticked.
            /// </summary>
            public void Configure(bool visible)
            {
                use.Visible = visible;
                capsLock.Visible = visible;
                capsLock.Enabled = use.Value;
                initialOnly.Visible = visible;
                initialOnly.Enabled = use.Value;
            }

            /// <summary>
            /// Unticked gives default(T), null for reference types, which the view treats as the
            /// part being unused. Otherwise a new T is created through Activator, which needs a
            /// public parameterless constructor on T.
            /// </summary>
            public T Value
            {
                get
                {
                    if (!use.Value)
                    {
                        return default(T);
                    }

                    var namePart = Activator.CreateInstance<T>();
                    namePart.CapsLock = capsLock.Value;
                    namePart.InitialOnly = initialOnly.Value;
                    return namePart;
                }
                set
                {
                    if (value == null)
                    {
                        use.Value = false;
                        capsLock.Value = false;
                        initialOnly.Value = false;
                    }
                    else
                    {
                        use.Value = true;
                        capsLock.Value = value.CapsLock;
                        initialOnly.Value = value.InitialOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Entry name style editor for one competitor count, or for any count when
        /// numberCompetitors is null. Its preview calls the view's FromUi methods, so it reflects
        /// the whole form.
        /// </summary>
        private class NumberCompetitorsRow
        {
            private ModifyEventCompetitorSettingsView view;
            private int? numberCompetitors;

            private DropDownList<EntryNameStyleType> entryNameStyleType;

            private TextBoxText separator;
            private CheckBox showCompetitorNamesResults;
            private Label placeholder;

            private DataLabel example;

            public NumberCompetitorsRow(ModifyEventCompetitorSettingsView view, LayoutBase layoutBase,
                int? numberCompetitors)
            {
                this.view = view;
                this.numberCompetitors = numberCompetitors;
                var hPanel = new LayoutPanel(layoutBase, true);
                entryNameStyleType = new DropDownList<EntryNameStyleType>(hPanel);
                entryNameStyleType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                if (numberCompetitors != null)
                {
                    entryNameStyleType.Label = numberCompetitors.Value.ToString();
                }

                entryNameStyleType.ChangeDelegate = () => view.ConfigureNameStyle();
                separator = new TextBoxText(hPanel);
                separator.Label = @"Separator";
                separator.Required = false;
                separator.ExitDelegate = tb => view.ConfigureNameStyle();
                placeholder = new Label(hPanel);
                showCompetitorNamesResults = new CheckBox(hPanel);
                example = new DataLabel(hPanel);
                SetExampleFont(example);
            }

            /// <summary>
            /// The any-count row counts as solos when the event's maximum is 1.
            /// </summary>
            private bool IsSolosRow =>
                numberCompetitors != null ? numberCompetitors.Value == 1 : view.DataTableCacheGet.CombinedEvent.MaxNumberCompetitors == 1;

            public void OpenViewShowData()
            {
                // Offers exactly two styles. For solos the competitor-name option reads "Use
                // Competitor Name", since there is nothing to join.
                entryNameStyleType.Data = new DropDownList<EntryNameStyleType>.DropDownListData[]
                {
                    new DropDownList<EntryNameStyleType>.DropDownListData(
                        IsSolosRow
                            ? "Use Competitor Name"
                            : CommonFunctions.FormatEnumName(FromCompetitorName.ToString()), FromCompetitorName),
                    new DropDownList<EntryNameStyleType>.DropDownListData(IndividualName)
                };
            }

            /// <summary>
            /// A separator is offered only when joining two or more competitor names, and the
            /// results checkbox only for IndividualName. The placeholder fills the slot when
            /// neither shows.
            /// </summary>
            public void Configure(bool visible)
            {
                entryNameStyleType.Visible = visible;
                separator.Visible = visible && entryNameStyleType.Value == FromCompetitorName && !IsSolosRow;
                showCompetitorNamesResults.Visible = visible && entryNameStyleType.Value == IndividualName;
                showCompetitorNamesResults.Label = @"Show Competitor Name" + (!IsSolosRow ? "s" : string.Empty) + @" on Results?";
                placeholder.Visible = visible && !separator.Visible && !showCompetitorNamesResults.Visible;
                example.Visible = visible;
                if (!visible || entryNameStyleType.Value != FromCompetitorName)
                {
                    example.Clear();
                    return;
                }

                // Previews the view's current entry style with as many sample names as this row's
                // count, or the event maximum for the any-count row; for example row 3 joins three
                // sample names.
                example.Text = NameStyleType.EntryNameForDisplay(
                    view.EntryNameStyleFromUi(), view.CompetitorNameStyleFromUi(),
                    ExampleNames(numberCompetitors ?? view.DataTableCacheGet.CombinedEvent.MaxNumberCompetitors));
            }

            /// <summary>
            /// The getter fills only the field relevant to the chosen type; the setter copies all
            /// fields and ignores NumberCompetitors, because the row keeps its own count.
            /// </summary>
            public EntryNameStyle Value
            {
                get
                {
                    var value = new EntryNameStyle {NumberCompetitors = numberCompetitors, Type = entryNameStyleType.Value};
                    switch (entryNameStyleType.Value)
                    {
                        case FromCompetitorName: value.Separator = separator.Value; break;
                        case IndividualName: value.ShowCompetitorNamesResults = showCompetitorNamesResults.Value; break;
                    }

                    return value;
                }
                set
                {
                    entryNameStyleType.Value = value.Type;
                    separator.Value = value.Separator;
                    showCompetitorNamesResults.Value = value.ShowCompetitorNamesResults;
                }
            }
        }
    }

}
