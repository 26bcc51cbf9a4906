/*
 * Finds entries by bib number or name, lists them as selectable rows, and marks a chosen entry as
 * registered by storing a manual value in the event's custom field named "Registered". The view
 * holds one piece of state, registrationInProgress: while it is null the name box and Search
 * button are enabled, and once an entry is selected its details, notes and custom fields are shown
 * with Register and Cancel buttons. SetRegistrationInProgress moves between these two states and
 * hides the result rows each time. Register saves the value inside a transaction and then returns
 * to searching. CanShowView hides the view for relay events and when the event has no "Registered"
 * custom field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using CustomFieldsConfig = GaldaVio.SiTimingBase.CustomFieldsConfig;
using ManualValue = GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTiming
{
    public partial class ManualRegistrationView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ILicenceRestrictedView, ISearchView
    {
        /// <summary>
        /// The event must define a custom field with this name for the view to show. Any non-empty
        /// value counts as registered, and this is the value written.
        /// </summary>
        private const string CUSTOM_FIELD_REGISTERED_NAME = "Registered";
        private const string CUSTOM_FIELD_REGISTERED_VALUE = "Yes";

        /// <summary>
        /// The entry chosen for registration, or null while the user is searching;
        /// RegistrationIsInProgress and SaveRegistration both read it.
        /// </summary>
        private Entry registrationInProgress;

        /// <summary>
        /// Built in OpenViewShowData because it needs the current event's combined event; Search
        /// uses it to order name matches.
        /// </summary>
        private Entry.EntrySorter entryNameSorter;

        private TextBoxText userInput;
        private Button search;

        private DataLabel registrationInProgressLabel;
        private DataLabel registrationInProgressRegistrationNotes;
        private LayoutPanel registrationInProgressCustomFieldsPanel;
        /// <summary>
        /// One label per custom field, created on demand and reused for later entries; labels
        /// beyond the current entry's field count are hidden.
        /// </summary>
        private List<DataLabel> registrationInProgressCustomFields;

        private LayoutPanel resultPanel;
        /// <summary>
        /// Pool of result rows reused between searches; a new row is added only when a search
        /// returns more entries than rows already exist.
        /// </summary>
        private List<CustomControl<ResultRow>> resultRows;

        private Button register;
        private Button cancel;

        /// <summary>
        /// Returns null when the combined event has no custom field with the registered name;
        /// CanShowView uses that null to hide the view.
        /// </summary>
        private static CustomFieldsConfig.CustomFieldEvent CustomFieldRegistered(CombinedEvent combinedEvent)
        {
            return Array.Find(combinedEvent.CustomFields, findCustomField => findCustomField.CustomFieldName == CUSTOM_FIELD_REGISTERED_NAME);
        }

        /// <summary>
        /// Registered means the entry's manual value for that field reads as a non-empty string,
        /// whatever the text is.
        /// </summary>
        private static bool Registered(Entry entry)
        {
            return !string.IsNullOrEmpty(entry.GetManualValueAsString(CustomFieldRegistered(entry.CombinedEvent)));
        }

        /// <summary>
        /// Builds one line joined with "; " from only the parts that apply and have a value: bib
        /// label and number, the listing name, each competitor's gender and date of birth,
        /// category, club, country, then the course name and, where printed, the class name for
        /// each entry event. For example, an entry with only a name and a club gives "name; club".
        /// </summary>
        private static string EntryDetailsForDisplay(Entry entry, Event eventObj)
        {
            var output = new List<string>();

            if (entry.CombinedEvent.BibNumberApplies(false))
            {
                var number = entry.BibNumberForDisplay(false).Number;
                if (!string.IsNullOrEmpty(number))
                {
                    output.Add(Entry.BibNumberTypeLabel(entry.CombinedEvent, false) + ": " + number);
                }
            }

            output.Add(entry.CombinedEvent.NameStyleType.EntryNameForListing(entry));

            if (entry.CombinedEvent.UseGenderDOB)
            {
                foreach (var competitor in entry.Competitors)
                {
                    if (competitor.Gender != null)
                    {
                        output.Add(CommonFunctions.FormatEnumName(competitor.Gender.Value.ToString()));
                    }
                    if (competitor.DateOfBirth != null)
                    {
                        output.Add(competitor.DateOfBirth.Value.ToShortString());
                    }
                }
            }

            if (entry.CombinedEvent.CategoryType != null)
            {
                if (!string.IsNullOrEmpty(entry.Category))
                {
                    output.Add(entry.Category);
                }
            }

            if (entry.CombinedEvent.ClubType != null)
            {
                if (!string.IsNullOrEmpty(entry.Club))
                {
                    output.Add(entry.Club);
                }
            }

            if (entry.CombinedEvent.UseCountry)
            {
                if (!string.IsNullOrEmpty(entry.Country))
                {
                    output.Add(entry.Country);
                }
            }

            foreach (var entryEvent in EntryEvent.GetForEntryMaster(entry, eventObj))
            {
                if (entryEvent.Class != null)
                {
                    output.Add(entryEvent.Class.Course.Name);
                    if (entryEvent.Class.ShouldPrintClassName)
                    {
                        output.Add(entryEvent.Class.Name);
                    }
                }
            }

            return string.Join("; ", output.ToArray());
        }

        /// <summary>
        /// Null when bib numbers do not apply; ResultRow then collapses its colour circle, and the
        /// in-progress label gets no status colour.
        /// </summary>
        private static Color? BibColour(Entry entry)
        {
            if (entry.CombinedEvent.BibNumberApplies(false))
            {
                return entry.BibNumberForDisplay(false).Colour;
            }
            return null;
        }

        /// <summary>
        /// Initializes an instance of the ManualRegistrationView class.
        /// </summary>
        /// <param name="application">A reference to the application object.</param>
        /// <param name="parentView">The view that shows this view, or null if this view is at the top level.</param>
        public ManualRegistrationView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// Loads the user interface components after the constructor.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void DelayedBuild()
        {
            userInput = new TextBoxText(this);
            userInput.Length = Math.Max(50, 10);

            search = new Button(this);
            search.SetAction(WinAction.Search);

            registrationInProgressLabel = new DataLabel(this);
            registrationInProgressLabel.SetFont(Label.FontType.Title, Color.Black);

            registrationInProgressRegistrationNotes = new DataLabel(this);
            registrationInProgressRegistrationNotes.SetFont(Label.FontType.Title, SiTimingConstants.RegistrationNotesColour);

            registrationInProgressCustomFieldsPanel = new LayoutPanel(this, false);
            registrationInProgressCustomFields = new List<DataLabel>();

            resultPanel = new LayoutPanel(this, false);
            resultRows = new List<CustomControl<ResultRow>>();

            var buttonPanel = new LayoutPanel(this, true);

            register = new Button(buttonPanel);
            register.Text = "Register";
            register.ClickDelegate = Register;

            cancel = new Button(buttonPanel);
            cancel.Text = "Cancel";
            cancel.ClickDelegate = Cancel;
        }

        /// <summary>
        /// Gets the name of the view.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>The name of the view.</returns>
        public override string GetName()
        {
            return "Manual Registration";
        }

        /// <summary>
        /// Gets the SiTiming Software product that the view is for.
        /// </summary>
        /// <returns>The required product.</returns>
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.MANUAL_REGISTRATION;
        }

        /// <summary>
        /// Checks if the view should be shown to the user.
        /// For a more detailed description see the base class.
        /// </summary>
        /// <returns>True if the the view should be shown.</returns>
        protected override bool CanShowView()
        {
            // Starts from the base result and can only turn it to false, so either check below is
            // enough to hide the view.
            var result = base.CanShowView();

            if (DataTableCacheGet.Event.IsRelay)
            {
                result = false;
            }

            if (CustomFieldRegistered(DataTableCacheGet.Event.CombinedEvent) == null)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The tasks required to show the view when opening it.
        /// For a more detailed description see the base class.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Orders by last name, then first name; used only when a search falls back to matching
            // by name.
            entryNameSorter = new Entry.EntrySorter(DataTableCacheGet.Event.CombinedEvent, new Entry.SortOrder[]
            {
                Entry.SortOrder.LAST_NAME_FIRST_NAME,
            });

            userInput.Label = "Name";
            // When bib numbers apply, the prompt names the event's bib label so the user knows
            // either kind of input is accepted.
            if (DataTableCacheGet.Event.CombinedEvent.BibNumberApplies(false))
            {
                userInput.Label = Entry.BibNumberTypeLabel(DataTableCacheGet.Event.CombinedEvent, false) + " or Name";
            }

            // Opening the view always starts in the search state with an empty, focused input.
            SetRegistrationInProgress(null);
        }

        public void Search()
        {
            // Search does nothing while an entry is selected, since the input is then disabled.
            if (!RegistrationIsInProgress)
            {
                if (ValidateView())
                {
                    var combinedEvent = DataTableCacheGet.Event.CombinedEvent;

                    var entries = new Entry[] { };
                    var secondarySortByName = false;

                    // Bib numbers are tried first when they apply; only if that finds nothing does
                    // the search fall back to names, and only then are results ordered by name.
                    if (combinedEvent.BibNumberApplies(false))
                    {
                        entries = Entry.FindByBibNumber(combinedEvent, userInput.Value);
                    }

                    if (entries.Length == 0)
                    {
                        secondarySortByName = true;
                        entries = Entry.GetByName(combinedEvent, userInput.Value);
                    }

                    // Old rows are hidden before the empty check, so a search with no match leaves
                    // no stale results on screen.
                    for (var row = 0; row < resultRows.Count; row++)
                    {
                        resultRows[row].Visible = false;
                    }

                    if (entries.Length == 0)
                    {
                        Application.ShowMessage("No entry found.");
                        return;
                    }

                    // Unregistered entries come first because false compares below true. Ties are
                    // ordered by name or by bib number, matching how they were found. For example,
                    // a registered entry with bib 1 and an unregistered one with bib 5 sort as 5,
                    // then 1.
                    Array.Sort(entries, (x, y) =>
                    {
                        var result = Registered(x).CompareTo(Registered(y));

                        if (result == 0)
                        {
                            if (secondarySortByName)
                            {
                                result = entryNameSorter.Compare(x, y);
                            }
                            else
                            {
                                result = BibNumberTable.CompareBibNumbers(x.BibNumberForDisplay(false), y.BibNumberForDisplay(false), false);
                            }
                        }

                        return result;
                    });

                    for (var row = 0; row < entries.Length; row++)
                    {
                        // Rows are filled in order, so row equals Count exactly when the pool has
                        // run out, and one new row is added.
                        if (row == resultRows.Count)
                        {
                            var resultRow = new CustomControl<ResultRow>(resultPanel, new ResultRow(this), false);
                            resultRow.ClearDelegate = () => { resultRow.Visible = false; };
                            resultRows.Add(resultRow);
                        }
                        resultRows[row].InnerControl.ShowEntry(entries[row]);
                        resultRows[row].Visible = true;

                    }
                    // Entries are non-empty here, so row 0 exists and was just made visible.
                    resultRows[0].SetFocus();
                }
            }
        }

        private bool RegistrationIsInProgress
        {
            get
            {
                return registrationInProgress != null;
            }
        }

        private void Register()
        {
            // SaveRegistration is passed as the work done in the transaction and RegistrationSaved
            // as the follow-up step.
            RunTransactionShowError(SaveRegistration, RegistrationSaved);
        }

        private void Cancel()
        {
            SetRegistrationInProgress(null);
        }

        private void SetRegistrationInProgress(Entry entry)
        {
            // The field is set first because Register and SaveRegistration rely on it matching
            // what the buttons show.
            registrationInProgress = entry;

            userInput.Enabled = entry == null;
            search.Enabled = entry == null;

            register.Visible = entry != null;
            // Register stays visible for an entry that is already registered but cannot be
            // pressed, so the same value is not saved twice.
            register.Enabled = entry != null && !Registered(entry);
            cancel.Visible = entry != null;

            // Selecting an entry or cancelling both hide the result list; a new search shows it
            // again.
            foreach (var resultRow in resultRows)
            {
                resultRow.Visible = false;
            }

            if (entry == null)
            {
                userInput.Clear();
                userInput.SetFocus();

                registrationInProgressLabel.Clear();
                registrationInProgressLabel.Visible = false;

                registrationInProgressRegistrationNotes.Clear();
                registrationInProgressRegistrationNotes.Visible = false;

                foreach (var registrationInProgressCustomField in registrationInProgressCustomFields)
                {
                    registrationInProgressCustomField.Clear();
                    registrationInProgressCustomField.Visible = false;
                }
            }
            else
            {
                registrationInProgressLabel.Text = EntryDetailsForDisplay(entry, DataTableCacheGet.Event);
                registrationInProgressLabel.StatusColour = BibColour(entry);
                registrationInProgressLabel.Visible = true;

                registrationInProgressRegistrationNotes.Text = entry.RegistrationNotes;
                registrationInProgressRegistrationNotes.Visible = true;

                // Labels are matched to fields by index, so label i always shows custom field i of
                // this entry's combined event as "name: value".
                for (var i = 0; i < entry.CombinedEvent.CustomFields.Length; i++)
                {
                    if (registrationInProgressCustomFields.Count == i)
                    {
                        var label = new DataLabel(registrationInProgressCustomFieldsPanel);
                        label.SetFont(Label.FontType.Title, Color.Black);
                        registrationInProgressCustomFields.Add(label);
                    }

                    registrationInProgressCustomFields[i].Text = entry.CombinedEvent.CustomFields[i].CustomFieldName + ": " + entry.GetManualValueAsString(entry.CombinedEvent.CustomFields[i]);
                    registrationInProgressCustomFields[i].Visible = true;
                }

                // Hides labels left over from an earlier entry whose event had more custom fields.
                for (var i = entry.CombinedEvent.CustomFields.Length; i < registrationInProgressCustomFields.Count; i++)
                {
                    registrationInProgressCustomFields[i].Clear();
                    registrationInProgressCustomFields[i].Visible = false;
                }

                // For an entry already registered, the error is shown and focus goes to Cancel,
                // since Register is disabled.
                if (!Registered(entry))
                {
                    register.SetFocus();
                }
                else
                {
                    Application.ShowError("This entry is already registered.");
                    cancel.SetFocus();
                }
            }
        }

        private void SaveRegistration(DataTransaction transaction)
        {
            // Writes a string manual value of "Yes" under the registered field's name and saves
            // the entry within the given transaction. Register is only visible while
            // registrationInProgress is set, so it is not null here.
            var manualValue = new ManualValue.ManualValueString();
            manualValue.Name = ManualValuePrototype.CustomFieldName(CUSTOM_FIELD_REGISTERED_NAME);
            manualValue.Value = CUSTOM_FIELD_REGISTERED_VALUE;
            registrationInProgress.AddManualValue(manualValue);
            registrationInProgress.Save(transaction, false, false);
        }

        private void RegistrationSaved()
        {
            // The name is read before SetRegistrationInProgress(null) clears the field; swapping
            // these lines would read a null entry.
            Application.ShowMessage(registrationInProgress.NameForDisplay + " registered.");
            SetRegistrationInProgress(null);
        }

        /// <summary>
        /// A WinForms row with a fixed pixel layout: the Select button on the left, then an
        /// optional colour circle, with entry details on the top line and registration notes on the
        /// line below. It calls back into the owning view when Select is clicked.
        /// </summary>
        private class ResultRow : System.Windows.Forms.UserControl
        {
            private System.Windows.Forms.Button select;
            private System.Windows.Forms.Panel canvas;
            private System.Windows.Forms.Label entryDetails;
            private System.Windows.Forms.Label registrationNotes;

            private ManualRegistrationView view;
            private Entry entry;

            private Color? statusColour;

            public ResultRow(ManualRegistrationView view)
            {
                this.view = view;

                // 61 pixels fits the 48-pixel button and the two 24-pixel text lines that start at
                // 3 and 27.
                this.Height = 61;

                select = new System.Windows.Forms.Button();
                select.Font = Fonts.Default;
                select.Text = "Select";
                select.Location = new System.Drawing.Point(3, 3);
                select.Height = 48;
                select.Width = 75;
                select.Click += select_Click;
                this.Controls.Add(select);

                canvas = new System.Windows.Forms.Panel();
                canvas.Top = 3;
                canvas.Left = 81;
                canvas.Paint += canvas_Paint;
                this.Controls.Add(canvas);

                entryDetails = new System.Windows.Forms.Label();
                entryDetails.Font = Fonts.BigLabel;
                entryDetails.AutoSize = true;
                entryDetails.Top = 3;
                entryDetails.Left = 81;
                entryDetails.Height = 24;
                this.Controls.Add(entryDetails);

                registrationNotes = new System.Windows.Forms.Label();
                registrationNotes.Font = Fonts.BigLabel;
                registrationNotes.AutoSize = true;
                registrationNotes.Top = 27;
                registrationNotes.Left = 81;
                registrationNotes.Height = 24;
                this.Controls.Add(registrationNotes);
            }

            public void ShowEntry(Entry entry)
            {
                this.entry = entry;

                statusColour = BibColour(this.entry);

                // Without a bib colour, the canvas shrinks to nothing and the text starts at 81.
                // With a colour, the canvas becomes 28 by 28 and the text moves to 111, which
                // clears the circle (81 plus 28) with 2 pixels to spare.
                if (statusColour == null)
                {
                    canvas.Size = new System.Drawing.Size(0, 0);
                    entryDetails.Left = 81;
                }
                else
                {
                    canvas.Size = new System.Drawing.Size(28, 28);
                    entryDetails.Left = 111;
                }

                // A single ampersand in a WinForms label is taken as a mnemonic marker and hidden,
                // so it is doubled to show literally.
                entryDetails.Text = EntryDetailsForDisplay(this.entry, view.DataTableCacheGet.Event).Replace("&", "&&");
                // Green marks entries still to be registered; black marks those already
                // registered.
                entryDetails.ForeColor = !Registered(entry) ? Color.Green : Color.Black;

                registrationNotes.Text = entry.RegistrationNotes.Replace("&", "&&");
                registrationNotes.ForeColor = SiTimingConstants.RegistrationNotesColour;

                select.Enabled = true;
            }

            private void select_Click(object sender, EventArgs e)
            {
                // Hands the row's entry back to the view, which switches to the selected state and
                // hides every row, this one included.
                view.SetRegistrationInProgress(entry);
            }

            private void canvas_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
            {
                // The circle's diameter is the canvas height, 28 when a colour is set; with no
                // colour the canvas is empty and nothing is drawn.
                if (statusColour != null)
                {
                    WinApplication.DrawStatusCircle(e.Graphics, new System.Drawing.Point(0, 0), canvas.Height, (Color)statusColour);
                }
            }
        }
    }
}
