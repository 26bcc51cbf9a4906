/*
 * Writes an Excel sheet of results, in a fixed ten-column layout, for the course classes the user
 * selects. The class list is filled from the event's courses when the view opens, and
 * CourseAllowed limits it to courses that use stages. WriteFile asks for confirmation, builds
 * every row in a background process and saves the file, then shows a message or logs the
 * exception. The view is offered only when the combined event has the EwsSingle special results
 * format. A cell stays empty when its data is missing or switched off in the event settings.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming {
    /// <summary>
    /// Exports results into a file for EWS
    /// </summary>
    public class ExportEWSQualifierView : View<SiTiming>, IWriteFileView, ICourseTypeRestrictedView {

        /// <summary>
        /// Name of the entry custom field read as the email. A competitor's email social media
        /// entry overrides it.
        /// </summary>
        private const string EmailCustomFieldName = "EmailAddress";

        private TextBoxBrowseFile file;
        private CourseClassSelectionHelper courseClassSelectionHelper;
        private CourseClassMultiSelectControl courseClasses;

        public ExportEWSQualifierView(SiTiming application, View parentView) : base(application, parentView) {
        }

        protected override void DelayedBuild() {
            file = new TextBoxBrowseFile(this);
            file.Label = "File";
            file.SetFileExtension(".xlsx");


            // The helper is shared with the control: OpenViewShowData loads courses into it, then
            // Configure rebuilds the control from it.
            courseClassSelectionHelper = new CourseClassSelectionHelper();
            courseClasses = new CourseClassMultiSelectControl(this, courseClassSelectionHelper);

            Button buttonSave = new Button(this);
            buttonSave.SetAction(WinAction.WriteFile);
        }

        public override string GetName() {
            return "EWS Qualifier/Continental";
        }

        public bool CourseAllowed(Course course) {
            return course.UseStages;
        }

        protected override bool CanShowView() {
            bool canShow = base.CanShowView();

            // Hidden unless the combined event has the EwsSingle results format set, on top of the
            // base rules.
            if (!DataTableCacheGet<CombinedEvent>().GetSpecialResultsFormat(SpecialResultsFormats.EwsSingle)) { canShow = false; }

            return canShow;
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();

            // Courses are reloaded on every open, so the choices match the event as it is now.
            courseClassSelectionHelper.GetCourses(DataTableCacheGet<Event>());
            courseClasses.Configure();
        }

        public void WriteFile() {
           

            // Nothing happens if validation fails. Otherwise the user must confirm before the
            // export starts in the background.
            if (ValidateView()) {
                Application.ShowQuestion("Export " + GetName() + "?", () => {
                    Application.BackgroundProcess("Exporting", () => {
                        // Ten columns. The header order fixes the cell indices 0 to 9 that each
                        // row fills below.
                        CSVPlus csv = new CSVPlus("Sheet1", 10);
                        csv.AddLine("First Name", "Surname", "Category", "Position", "Overall Time", "Date of birth", "Gender", "Nationality", "Email address", "EWS Membership Number");

                        foreach (ICourseClass courseClass in courseClasses.Value) {
                            foreach (EntryEvent table in EntryEvent.GetResults(courseClass)) {
                                // Cells start as null and stay empty unless a condition below
                                // fills them. There is one slot per header column.
                                CSVPlus.Cell[] cells = new CSVPlus.Cell[csv.ColumnCount];
                                cells[2] = new CSVPlus.Cell(courseClass.Name);

                                // A position is written only when one exists and it has a result.
                                if (table.Position != null && table.Position.GotResult) {
                                    cells[3] = new CSVPlus.Cell(table.Position.PositionOrdinal);
                                }

                                // A disqualification writes its reason into the time column
                                // instead of a time. With neither a disqualification nor a total
                                // time, the cell stays empty.
                                if (table.Result.Disq) {
                                    cells[4] = new CSVPlus.Cell(table.Result.DisqReason);
                                } else if (table.Result.TotalTime != null) {
                                    // The bracketed minutes in this Excel format count elapsed
                                    // minutes, so times do not wrap at an hour. For example, 1 h 5
                                    // min 3.2 s shows as 65:03.20.
                                    cells[4] = new CSVPlus.Cell(table.Result.TotalTime.Value, false, false, "[MM]:SS.00");
                                }

                                if (courseClass.Event.CombinedEvent.UseCountry) {
                                    cells[7] = new CSVPlus.Cell(table.Entry.Country);
                                }

                                // Filled first from the entry's custom field, so the column has a
                                // value even without social media. The loop further down may
                                // overwrite it.
                                cells[8] = new CSVPlus.Cell(table.Entry.GetManualValueAsString(TimeFormatType.None, ManualValueHelper.CustomFieldName(EmailCustomFieldName)));

                                // Entries with no competitors get only the category, position,
                                // time, country and custom-field email.
                                if (table.Entry.Competitors.Length > 0) {
                                    if (courseClass.Event.CombinedEvent.NameStyleType.UseCompetitorNames) {
                                        // Names come from the first competitor only, and only when
                                        // the event's name style uses competitor names.
                                        cells[0] = new CSVPlus.Cell(table.Entry.Competitors[0].ForenameSurname.Forename);
                                        cells[1] = new CSVPlus.Cell(table.Entry.Competitors[0].ForenameSurname.Surname);
                                    }

                                    if (courseClass.Event.CombinedEvent.UseGenderDOB) {
                                        if (table.Entry.Competitors[0].DateOfBirth.HasValue) {
                                            cells[5] = new CSVPlus.Cell(table.Entry.Competitors[0].DateOfBirth.Value, false, false, "yyyy-MM-dd");
                                        }

                                        if (table.Entry.Competitors[0].Gender.HasValue) {

                                            // Only Male and Female are written. Any other gender
                                            // value leaves the cell empty.
                                            switch (table.Entry.Competitors[0].Gender.Value) {
                                                case Gender.Male:
                                                    cells[6] = new CSVPlus.Cell("Male");
                                                    break;
                                                case Gender.Female:
                                                    cells[6] = new CSVPlus.Cell("Female");
                                                    break;
                                            }
                                        }
                                    }

                                    // The first social media field typed as Email replaces the
                                    // custom-field email. Fields with no type are skipped.
                                    foreach (SocialMedia.SocialMediaField sm in table.Entry.Competitors[0].SocialMedia) {
                                        if (sm.TypeAsType != null) {
                                            if (sm.TypeAsType.Value == SocialMediaTypeEnum.Email) {
                                                cells[8] = new CSVPlus.Cell(sm.AccountId);
                                                break;
                                            }
                                        }
                                    }

                                    // Uses the first EWS membership type of the combined event.
                                    // With none, the membership column stays empty.
                                    foreach (MembershipType mt in courseClass.Event.CombinedEvent.MembershipTypes) {
                                        if (mt.MembershipTypeValue == MembershipType.MembershipTypeEnum.EWS) {
                                            cells[9] = new CSVPlus.Cell(table.Entry.Competitors[0].GetMembershipNumber(mt));
                                            break;
                                        }
                                    }
                                }

                                csv.AddLine(cells);
                            }
                        }

                        // The file is written only after all rows for every selected class are
                        // built.
                        CSVPlus.SaveExcelFile(file.Value, new CSVPlus[] { csv });

                    }, () => {
                        Application.ShowMessage("File created.");
                    }, Application.LogException);
                });
            }
        }
    }
}
