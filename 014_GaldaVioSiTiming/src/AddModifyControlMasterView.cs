/*
 * A form for adding or editing one control master of the cached event. DelayedBuild creates the
 * input controls and OpenViewShowData fills them, from the cached control master in modify mode.
 * ExtraValidation, SaveQuestions and DeleteQuestions then check the input and add confirmation
 * prompts before Save or Delete run in a database transaction. After a save commits, the cache is
 * refreshed and the event is recalculated, with or without times depending on what changed. The
 * Optional and Mandatory actions change the optional flag on every course control that uses this
 * control master.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming {
    public class AddModifyControlMasterView : View<SiTiming>, ISaveView, IDeleteView {
        /// <summary>
        /// Chooses between editing the cached ControlMaster and creating a new one; it drives the
        /// title, data loading, validation, the save target and the delete behaviour.
        /// </summary>
        private bool isModify;
        private ControlMasterBasicDetailsControl basicDetails;
        private CheckBox stopControl;
        private CheckBox suppressSplit;
        private CheckBox radioControl;
        private TextBoxTime punchWindow;
        private DropDownList<bool?> useMinTimes;
        private TextBoxText stationLabel;
        private TextBoxText threeLetterWord;
        private TextBoxInteger numberStations;
        private TextBoxText stationFittingNotes;
        private TextBoxTime beaconMiniMassStartWindow;
        /// <summary>
        /// x and y form one coordinate pair and share one layout panel; Save writes x as LonLat.X
        /// and y as LonLat.Y, or null unless both hold a value.
        /// </summary>
        private TextBoxDecimal x;
        private TextBoxDecimal y;

        public AddModifyControlMasterView(SiTiming application, View parentView, bool isModify) : base(application, parentView, false) {
            this.isModify = isModify;
        }

        protected override void DelayedBuild() {
            basicDetails = new ControlMasterBasicDetailsControl(this, null);
            stopControl = new CheckBox(this);
            stopControl.Text = "Stop Control?";
            suppressSplit = new CheckBox(this);
            suppressSplit.Text = "Suppress any non-course punches at this control from public view?";
            radioControl = new CheckBox(this);
            radioControl.Text = "Interim Results Control?";
            punchWindow = new TextBoxTime(this);
            punchWindow.Label = "Punch Window (override)";
            punchWindow.Required = false;
            useMinTimes = new DropDownList<bool?>(this);
            // The blank option gives a null value, which is stored as UseMinTimesOverride and so
            // leaves the override unset; the two real entries carry true and false.
            useMinTimes.BlankMode = DropDownListBlankMode.AddBlankOption;
            useMinTimes.Label = "Punch Time to Use (override)";
            useMinTimes.Required = false;
            useMinTimes.Data = new DropDownList<bool?>.DropDownListData[] { CreateUseMinTimeDropDownListData(true), CreateUseMinTimeDropDownListData(false) };
            beaconMiniMassStartWindow = new TextBoxTime(this);
            beaconMiniMassStartWindow.Label = "Beacon Mini-Mass Start";
            beaconMiniMassStartWindow.Required = false;
            stationLabel = new TextBoxText(this);
            stationLabel.Label = "Station Labelled";
            stationLabel.Length = 30;
            stationLabel.Required = false;
            threeLetterWord = new TextBoxText(this);
            threeLetterWord.Label = "Three Letter Word";
            threeLetterWord.Length = 3;
            threeLetterWord.Required = false;
            numberStations = new TextBoxInteger(this);
            numberStations.Label = "Number of Stations";
            // This box is not marked optional like its neighbours, and Save reads
            // numberStations.Value.Value, so it relies on this box holding a value.
            numberStations.ClearValue = 1;
            stationFittingNotes = new TextBoxText(this);
            stationFittingNotes.Label = "Station Fitting";
            stationFittingNotes.Length = 100;
            stationFittingNotes.Required = false;
            // The panel is created before x and y so that both boxes are placed inside it, under
            // the single "Lon/Lat" label on x.
            LayoutPanel panel4 = new LayoutPanel(this, true);
            x = new TextBoxDecimal(panel4);
            x.Label = "Lon/Lat";
            x.Required = false;
            y = new TextBoxDecimal(panel4);
            y.Required = false;
        }

        private DropDownList<bool?>.DropDownListData CreateUseMinTimeDropDownListData(bool useMin) {
            // The text comes from CombinedPunch.MinMaxText for the given flag, followed by " Punch
            // Time"; the flag itself is the value stored when the entry is picked.
            return new DropDownList<bool?>.DropDownListData(CombinedPunch.MinMaxText(useMin) + " Punch Time", useMin);
        }

        protected override Action[] Actions {
            get {
                // The base actions are kept first and the two optional/mandatory actions are added
                // after them on each read.
                List<Action> actions = new List<Action>(base.Actions);
                actions.Add(new Action("Optional", "Action.gif", Optional));
                actions.Add(new Action("Mandatory", "Action.gif", Mandatory));
                return actions.ToArray();
            }
        }

        public override string GetName() {
            return isModify ? "Modify Master Control" : "Add Master Control";
        }

        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            Event @event = DataTableCacheGet<Event>();
            // Configure and ClearStationRows run before any data is loaded, so station rows from
            // an earlier use of the view do not carry over into an add or a modify.
            basicDetails.Configure();
            basicDetails.ClearStationRows();
            punchWindow.TimeFormat = @event.CombinedEvent.TimeFormat(TimeFormatType.MinutesSeconds);
            beaconMiniMassStartWindow.TimeFormat = @event.CombinedEvent.TimeFormat(TimeFormatType.MinutesSeconds);
            // The coordinate boxes are shown only when the active licence includes the Karrier
            // product; validation and save still read them when hidden.
            x.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Karrier);
            y.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Karrier);
            if (isModify) {
                ControlMaster controlMaster = DataTableCacheGet<ControlMaster>();
                basicDetails.ShowControlMaster(controlMaster.PublishedCode, controlMaster.Description, controlMaster.ShortDescription, controlMaster.StationsConfig);
                stopControl.Value = controlMaster.StopControl;
                suppressSplit.Value = controlMaster.SuppressSplit;
                radioControl.Value = controlMaster.InterimResults;
                punchWindow.Value = controlMaster.PunchWindow;
                useMinTimes.Value = controlMaster.UseMinTimesOverride;
                stationLabel.Value = controlMaster.Label;
                threeLetterWord.Value = controlMaster.ThreeLetterWord;
                numberStations.Value = controlMaster.NumberStations;
                stationFittingNotes.Value = controlMaster.StationFittingNotes;
                beaconMiniMassStartWindow.Value = controlMaster.BeaconMiniMassStartWindow;
                // With no stored LonLat the coordinate boxes are not written at all.
                if (controlMaster.LonLat != null) {
                    x.ValueAsDouble = controlMaster.LonLat.X;
                    y.ValueAsDouble = controlMaster.LonLat.Y;
                }
            }
        }

        /// <summary>
        /// Returns false if any check fails, but runs every check so that all errors are shown
        /// together. For example, if another control master already uses code "31", entering "31"
        /// is rejected; in modify mode a match whose ID is the one being edited is allowed.
        /// </summary>
        protected override bool ExtraValidation() {
            bool valid = base.ExtraValidation();
            string publishedCodeError = null;
            if (!string.IsNullOrEmpty(basicDetails.PublishedCode)) {
                ControlMaster controlMasterByPublishedCode = DataTableCacheGet<Event>().GetControlMasterByPublishedCode(basicDetails.PublishedCode);
                if (controlMasterByPublishedCode != null) {
                    if (!isModify || DataTableCacheGet<ControlMaster>().ID != controlMasterByPublishedCode.ID) {
                        publishedCodeError = "This code already exists.";
                        valid = false;
                    }
                }
            }
            // The duplicate-code message, if any, is passed to basicDetails.Validate, which
            // reports it alongside its own field checks.
            if (basicDetails.Validate(publishedCodeError) == false) {
                valid = false;
            }
            // Exactly one coordinate filled in is an error, placed on y, but only if y has no
            // error already, so an earlier message on y is not replaced.
            if (x.ValueAsDouble.HasValue != y.ValueAsDouble.HasValue) {
                if (string.IsNullOrEmpty(y.ValidationError)) {
                    y.ValidationError = "You must enter both values or neither.";
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Prompts are added only in modify mode, by comparing the stored control master with the
        /// form. The first warns when the stored station config had a Course-mode station and the
        /// edited config has none; the second warns when the last stop control in the event is
        /// being cleared.
        /// </summary>
        public override MultipleQuestion[] SaveQuestions {
            get {
                List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
                questions.AddRange(basicDetails.SaveQuestions(false));
                if (isModify) {
                    ControlMaster controlMaster = DataTableCacheGet<ControlMaster>();
                    if (controlMaster.ContainsStationCourseMatch(new StationConfigCourse(StationMode.Course))) {
                        bool foundCourse = false;
                        foreach (ControlMasterConfig.Station stationSetting in basicDetails.StationsConfig) {
                            // A station with no mode set does not count as a course station.
                            if (stationSetting.StationMode.HasValue && stationSetting.StationMode.Value == StationMode.Course) {
                                foundCourse = true;
                                break;
                            }
                        }
                        if (foundCourse == false) {
                            questions.Add(new MultipleQuestion("This Control Master is no longer a control. Are you sure?", true, null, null));
                        }
                    }
                    if (controlMaster.StopControl && stopControl.Value == false) {
                        bool foundStopControl = false;
                        foreach (ControlMaster controlMaster2 in DataTableCacheGet<Event>().ControlMasters) {
                            // Objects are compared by reference, so the stored control master is
                            // excluded from its own search.
                            if (controlMaster2 != controlMaster && controlMaster2.StopControl) {
                                foundStopControl = true;
                                break;
                            }
                        }
                        if (!foundStopControl) {
                            questions.Add(new MultipleQuestion("You are changing the only Stop Control to not be a Stop Control. This will mean all participants will always be Active. Continue?", true, null, null));
                        }
                    }
                }
                return questions.ToArray();
            }
        }

        /// <summary>
        /// Runs the edit in a retried transaction, then refreshes the cache, then recalculates the
        /// event. recalcTimesRequired is captured by the delegates so the transaction can tell the
        /// completion step which kind of recalculation to run.
        /// </summary>
        public void Save() {
            bool recalcTimesRequired = false;
            Application.Database.RunTransactionWithRetries(delegate (DataTransaction transaction) {
                ControlMaster controlMaster;
                if (isModify) {
                    controlMaster = DataTableCacheGet<ControlMaster>();
                } else {
                    controlMaster = new ControlMaster(DataTableCacheGet<Event>(), false);
                }
                bool stopControlChange;
                // Both checks must run before UpdateControlMaster and the field assignments below,
                // because they compare the stored values with the form; after the copy there would
                // be no difference left to find.
                if (basicDetails.ControlMasterChanged(controlMaster) == ControlMasterBasicDetailsControl.ChangeType.RecalcWithTimes
                || CommonFunctions.CompareTimes(controlMaster.BeaconMiniMassStartWindow, beaconMiniMassStartWindow.Value, false) != 0) {
                    recalcTimesRequired = true;
                }
                basicDetails.UpdateControlMaster(controlMaster);
                // Taken before StopControl is overwritten on the next line; a new control master
                // never counts as a stop-control change.
                stopControlChange = isModify && controlMaster.StopControl != stopControl.Value;
                controlMaster.StopControl = stopControl.Value;
                controlMaster.BeaconMiniMassStartWindow = beaconMiniMassStartWindow.Value;
                controlMaster.SuppressSplit = suppressSplit.Value;
                controlMaster.InterimResults = radioControl.Value;
                controlMaster.PunchWindow = punchWindow.Value;
                controlMaster.UseMinTimesOverride = useMinTimes.Value;
                controlMaster.Label = stationLabel.Value;
                controlMaster.ThreeLetterWord = threeLetterWord.Value;
                controlMaster.NumberStations = numberStations.Value.Value;
                controlMaster.StationFittingNotes = stationFittingNotes.Value;
                // Validation allows both coordinates or neither, so the else branch clears any
                // stored LonLat when both boxes are empty.
                if (x.ValueAsDouble.HasValue && y.ValueAsDouble.HasValue) {
                    controlMaster.LonLat = new PointDouble(x.ValueAsDouble.Value, y.ValueAsDouble.Value);
                } else {
                    controlMaster.LonLat = null;
                }
                controlMaster.Save(transaction, false, false);
                if (stopControlChange) {
                    // Runs in the same transaction as the save, so the stop-control update commits
                    // or fails together with the control master.
                    EntryEvent.ChangeStopControl(transaction, DataTableCacheGet<Event>());
                }
            }, DataTableCacheRefresh, delegate {
                // The recalculation runs only after the commit and the DataTableCacheRefresh step;
                // when it finishes, modify mode closes the view and add mode clears the form for
                // the next entry.
                Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, delegate {
                    if (this.isModify) {
                        Application.CloseView();
                    } else {
                        ClearView();
                        basicDetails.ClearStationRows();
                    }
                }, recalcTimesRequired ? Recalculator.RecalcEventType.WithTimes : Recalculator.RecalcEventType.WithoutTimes, DataTableCacheGet<Event>());
            }, Application.LogException);
        }

        /// <summary>
        /// Adds prompts only in modify mode. One warns when the control master is the event's last
        /// stop control. The other warns when it holds the last RDO-mode station and the event's
        /// NumberDownloads is not Zero.
        /// </summary>
        public override MultipleQuestion[] DeleteQuestions {
            get {
                List<MultipleQuestion> questions = new List<MultipleQuestion>(base.DeleteQuestions);
                if (isModify) {
                    Event thisEvent = DataTableCacheGet<Event>();
                    ControlMaster controlMaster = DataTableCacheGet<ControlMaster>();
                    if (controlMaster.StopControl) {
                        bool foundStopControl = false;
                        foreach (ControlMaster controlMaster2 in thisEvent.ControlMasters) {
                            if (controlMaster2 != controlMaster && controlMaster2.StopControl) {
                                foundStopControl = true;
                                break;
                            }
                        }
                        if (!foundStopControl) {
                            questions.Add(new MultipleQuestion("This Control Master is the last Stop Control. Deleting this will mean all participants will always be Active. Continue?", true, null, null));
                        }
                    }
                    // One RDO match descriptor is reused both for this control master and for the
                    // search through the others.
                    StationConfigCourse stationCourseRdo = new StationConfigCourse(StationMode.RDO);
                    if (controlMaster.ContainsStationCourseMatch(stationCourseRdo) && thisEvent.NumberDownloads != NumberDownloads.Zero) {
                        bool foundRDO = false;
                        foreach (ControlMaster controlMaster2 in thisEvent.ControlMasters) {
                            if (controlMaster2 != controlMaster && controlMaster2.ContainsStationCourseMatch(stationCourseRdo)) {
                                foundRDO = true;
                                break;
                            }
                        }
                        if (!foundRDO) {
                            questions.Add(new MultipleQuestion("This Control Master is the last RDO. Deleting this will mean you cannot download SI-Cards. Continue?", true, null, null));
                        }
                    }
                }
                return questions.ToArray();
            }
        }

        /// <summary>
        /// In add mode nothing has been stored, so Delete only closes the view. In modify mode it
        /// refuses while any course uses the control master, and otherwise deletes it and then
        /// clears and closes the view once the transaction completes.
        /// </summary>
        public void Delete() {
            if (isModify) {
                if (Course.GetCoursesWithControl(DataTableCacheGet<ControlMaster>()).Length != 0) {
                    Application.ShowError("This Control Master is in use on one or more courses and therefore cannot be deleted.");
                } else {
                    Application.Database.RunTransaction(delegate (DataTransaction transaction) {
                        DataTableCacheGet<ControlMaster>().Delete(transaction, false);
                    }, delegate {
                        ClearView();
                        basicDetails.ClearStationRows();
                        Application.CloseView();
                    }, Application.LogException);
                }
            } else {
                Application.CloseView();
            }
        }

        private void Optional() {
            // The change runs only when the user confirms; declining does nothing.
            Application.ShowQuestion("For each course this control is used on this will make its visit optional. Continue?", delegate {
                SetOptional(true);
            }, null);
        }

        private void Mandatory() {
            Application.ShowQuestion("For each course this control is used on this will make its visit mandatory (i.e. not optional). Continue?", delegate {
                SetOptional(false);
            }, null);
        }

        /// <summary>
        /// Does nothing in add mode, since an unsaved control master is on no course. Every variant
        /// of every course in the event is walked, and each course control that refers to this
        /// control master by reference has its Optional flag set or cleared.
        /// </summary>
        private void SetOptional(bool optional) {
            if (isModify) {
                List<Course> coursesAffectedWithFinishers = new List<Course>();
                Application.Database.RunTransaction(delegate (DataTransaction transaction) {
                    ControlMaster controlMaster = DataTableCacheGet<ControlMaster>();
                    foreach (Course course in Course.GetCoursesForEvent(DataTableCacheGet<Event>())) {
                        bool changed = false;
                        foreach (CourseVariant variant in course.Variants) {
                            foreach (CourseControl courseControl in variant.Controls) {
                                if (courseControl.ControlMaster == controlMaster) {
                                    if (optional) {
                                        // The masked test treats a value equal to Mandatory as the
                                        // Optional bit being clear; OR then sets only that bit and
                                        // keeps the other ControlType flags.
                                        if ((courseControl.ControlType & ControlType.Optional) == ControlType.Mandatory) {
                                            courseControl.ControlType = courseControl.ControlType | ControlType.Optional;
                                            courseControl.Save(transaction, false, false);
                                            changed = true;
                                        }
                                    } else {
                                        // A masked value above Mandatory means the Optional bit is
                                        // set, so XOR clears just that bit; the guard stops XOR
                                        // from setting it instead.
                                        if ((courseControl.ControlType & ControlType.Optional) > ControlType.Mandatory) {
                                            courseControl.ControlType = courseControl.ControlType ^ ControlType.Optional;
                                            courseControl.Save(transaction, false, false);
                                            changed = true;
                                        }
                                    }
                                }
                            }
                        }
                        // Only courses that actually changed and already have result data are
                        // collected, so setting a flag that is already in place triggers no
                        // recalculation.
                        if (changed && EntryEvent.GotResultDataCourse(course)) {
                            coursesAffectedWithFinishers.Add(course);
                        }
                    }
                }, delegate {
                    // After the commit, a recalculation with times runs only if some changed
                    // course had results; nothing else is done once it finishes.
                    if (coursesAffectedWithFinishers.Count > 0) {
                        Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, delegate {
                        }, Recalculator.RecalcEventType.WithTimes, DataTableCacheGet<Event>());
                    }
                }, Application.LogException);
            }
        }
    }
}
