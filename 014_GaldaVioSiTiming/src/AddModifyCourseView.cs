/*
 * Provides a form view that either adds a new course to the cached event or edits the cached
 * course, depending on the isModify flag. DelayedBuild creates the controls. OpenViewShowData then
 * fills the result-method list with licensed options, loads any existing values, and sets which
 * controls are visible. Choosing a different result method reruns that visibility logic.
 * ExtraValidation checks that the name is unique and that each visible measurement has a unit.
 * Save writes the course, its variants, its class and its stages in one transaction, then
 * recalculates results and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.SiTimingBase.CourseConfig;

namespace GaldaVio.SiTiming
{
    public class AddModifyCourseView : View<SiTiming>, ISaveView
    {
        /// <summary>
        /// True when editing the course from the data cache, false when creating a new one. It is
        /// fixed at construction and read by naming, loading, validation and saving.
        /// </summary>
        private bool isModify;

        private TextBoxText name;
        private DropDownList<ResultMethodExtraOptions> resultMethod;
        private TextBoxDecimal distance;
        private DropDownList<Base.Measurements.UnitOfMeasure?> distanceUOM;
        private TextBoxDecimal climb;
        private DropDownList<Base.Measurements.UnitOfMeasure?> climbUOM;
        private DropDownList<PointsDrawResolution> pointsDrawResolution;
        /// <summary>
        /// Holds complex scoring settings edited as XML against ComplexScoringConfig.xsd. It is
        /// cleared whenever the selected result method does not use complex scoring.
        /// </summary>
        private XmlEditor<SiTimingBase.ComplexScoringConfig.CourseSettings> complexScoringConfig;
        private StageControl stageControl;

        public AddModifyCourseView(SiTiming application, View parentView, bool isModify)
            : base(application, parentView, false)
        {
            this.isModify = isModify;
            // The stage control is created here, but its own controls are built only when
            // DelayedBuild calls stageControl.DelayedBuild.
            this.stageControl = new StageControl(this, false);
        }
        protected override void DelayedBuild()
        {
            name = new TextBoxText(this);
            name.Label = "Name";
            name.Length = 30;
            resultMethod = new DropDownList<ResultMethodExtraOptions>(this);
            resultMethod.Label = "Results Method";
            // The blank option lets the view start with no method selected, and with nothing
            // selected ConfigureControls hides every method-dependent control.
            resultMethod.BlankMode = DropDownListBlankMode.AddBlankOption;
            // Each selection change reruns ConfigureControls, so visibility always follows the
            // current method.
            resultMethod.ChangeDelegate = this.ChangeResultsMethod;

            LayoutPanel distancePanel = new LayoutPanel(this, true);
            distance = new TextBoxDecimal(distancePanel);
            distance.Label = "Distance";
            distance.Required = false;
            distanceUOM = new DropDownList<Base.Measurements.UnitOfMeasure?>(distancePanel);
            distanceUOM.BlankMode = DropDownListBlankMode.AddBlankOption;
            distanceUOM.Required = false;
            // Distance can only be given in kilometres or miles, and climb only in metres or feet.
            distanceUOM.SetDataDirect(new Base.Measurements.UnitOfMeasure?[] { Base.Measurements.UnitOfMeasure.Kilometres, Base.Measurements.UnitOfMeasure.Miles });

            LayoutPanel climbPanel = new LayoutPanel(this, true);
            climb = new TextBoxDecimal(climbPanel);
            climb.Label = "Climb";
            climb.Required = false;
            climbUOM = new DropDownList<Base.Measurements.UnitOfMeasure?>(climbPanel);
            climbUOM.BlankMode = DropDownListBlankMode.AddBlankOption;
            climbUOM.Required = false;
            climbUOM.SetDataDirect(new Base.Measurements.UnitOfMeasure?[] { Base.Measurements.UnitOfMeasure.Metres, Base.Measurements.UnitOfMeasure.Feet });

            pointsDrawResolution = new DropDownList<PointsDrawResolution>(this);
            pointsDrawResolution.Label = "Draw Resolution";
            pointsDrawResolution.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            // Every value of the PointsDrawResolution enum is offered.
            pointsDrawResolution.SetDataDirect((PointsDrawResolution[])Enum.GetValues(typeof(PointsDrawResolution)));

            complexScoringConfig = new XmlEditor<SiTimingBase.ComplexScoringConfig.CourseSettings>(this, "ComplexScoringConfig.xsd");
            complexScoringConfig.Text = "Complex Scoring Config";
            stageControl.DelayedBuild();
        }
        public override string GetName()
        {
            if (isModify)
            {
                return "Modify Course";
            }
            else
            {
                return "Add Course";
            }
        }
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The order matters: the method list must be filled before RefreshData sets its value,
            // and ConfigureControls must run after the load so visibility matches the loaded
            // method.
            RefillResultsMethods();
            RefreshData();
            ConfigureControls();
        }
        private void ConfigureControls()
        {
            RedrawSmoothly(delegate()
            {
                //hide the variable input for distances if they are not used
                Boolean UsesDistances = this.resultMethod.ValueSelected && (GaldaVio.SiTimingBase.ResultMethodHelper.CanDoMeasurements(this.resultMethod.Value.Method));
                this.distance.Visible = UsesDistances;
                this.distanceUOM.Visible = UsesDistances;

                this.climb.Visible = UsesDistances;
                this.climbUOM.Visible = UsesDistances;


                this.pointsDrawResolution.Visible = this.resultMethod.ValueSelected && this.resultMethod.Value.Method == ResultMethod.Points;
                this.complexScoringConfig.Visible = this.resultMethod.ValueSelected && this.resultMethod.Value.ComplexScoring;
                if (!this.complexScoringConfig.Visible)
                {
                    // Clearing the value here means Save writes null to ComplexScoringConfigRaw
                    // for methods without complex scoring.
                    this.complexScoringConfig.Value = null;
                }

                //enable stages only if they are used and the add/modify allows it
                this.stageControl.Visible = this.resultMethod.ValueSelected && this.resultMethod.Value.UseStages && StageControl.CanUseStageControl(this.isModify ? base.DataTableCacheGet<Course>() : null);
                // Configure is called even when the stage control has just been hidden.
                this.stageControl.Configure();
            });
        }
        private void RefillResultsMethods()
        {
            List<DropDownList<ResultMethodExtraOptions>.DropDownListData> options = new List<DropDownList<ResultMethodExtraOptions>.DropDownListData>();

            // The options offered depend on whether the event is a relay, and options the database
            // reports as unlicensed are dropped.
            foreach (ResultMethodExtraOptions resultOptions in ResultMethodExtraOptions.GetOptionsAvailable(DataTableCacheGet<Event>().IsRelay))
            {
                
                if (base.Application.Database.ResultMethodIsLicensed(resultOptions))
                {
                    options.Add(new DropDownList<ResultMethodExtraOptions>.DropDownListData(resultOptions));
                }
            }

            // The list data is replaced whole each time the view opens.
            this.resultMethod.Data = options.ToArray();

        }

        private void ChangeResultsMethod()
        {
            this.ConfigureControls();
        }
        private void RefreshData()
        {
            if (!this.isModify)
            {
                // For a new course, only the stage control is initialised, with no course; every
                // other field keeps its default.
                this.stageControl.ShowData(null);
                return;
            }

            Course data = base.DataTableCacheGet<Course>();
            this.name.Value = data.Name;
            this.resultMethod.Value = data.ResultMethodExtraOptions;
            // Distance and climb are loaded only when stored, otherwise both the value and unit
            // inputs stay blank.
            if (data.Distance != null)
            {
                this.distance.Value = data.Distance.Value;
                this.distanceUOM.Value = data.Distance.Units;
            }
            if (data.Climb != null)
            {
                this.climb.Value = data.Climb.Value;
                this.climbUOM.Value = data.Climb.Units;
            }
            this.pointsDrawResolution.Value = data.PointsDrawResolution;
            this.complexScoringConfig.Value = data.ComplexScoringConfigRaw;
            // Stage data is shown only when the course passes CanUseStageControl.
            if (StageControl.CanUseStageControl(data))
            {
                this.stageControl.ShowData(data);
            }
        }
        protected override bool ExtraValidation()
        {
            // Checks keep running after a failure, so every failing field gets its own error
            // message at once.
            bool result = base.ExtraValidation();
            if (!String.IsNullOrEmpty(this.name.Value))
            {
                Course existing = Course.GetByName(base.DataTableCacheGet<Event>(), this.name.Value);
                if (existing != null)
                {
                    // A matching name is accepted only when editing and the match is the course
                    // being edited. For example, saving course "A" as "A" passes, but renaming it
                    // to an existing "B" fails.
                    if (this.isModify == false || base.DataTableCacheGet<Course>() != existing)
                    {
                        this.name.ValidationError = "This course already exists at this event.";
                        result = false;
                    }
                }
            }

            if (this.distanceUOM.Visible)
            {
                // Only a value without a unit is rejected; a unit without a value passes, and Save
                // then stores no measurement.
                if (this.distance.Value.HasValue)
                {
                    if (this.distanceUOM.Value.HasValue == false)
                    {
                        this.distanceUOM.ValidationError = "Please enter both parts of the distance.";
                        result = false;
                    }
                }
            }   
            if (this.climbUOM.Visible)
            {
                if (this.climb.Value.HasValue)
                {
                    if (this.climbUOM.Value.HasValue == false)
                    {
                        this.climbUOM.ValidationError = "Please enter both parts of the climb.";
                        result = false;
                    }
                }
            }

            // Stage rules are checked only when the stage control is visible.
            if (this.stageControl.Visible && this.stageControl.ExtraValidation() == false)
            {
                result = false;
            }
            return result;
        }

        #region Save

        public void Save()
        {
            // Passes three things to RunTransactionWithRetries: the write body,
            // DataTableCacheRefresh, and a follow-up callback that recalculates. Exceptions go to
            // Application.LogException.
            Application.Database.RunTransactionWithRetries(delegate(DataTransaction transaction)
                {
                    Course record;
                    string oldName;
                    if (this.isModify == false)
                    {
                        record = new Course(base.DataTableCacheGet<Event>());
                        oldName = null;
                        // A new course gets one CourseVariant attached before its fields are set,
                        // and SaveAndVariants later saves it.
                        new CourseVariant(record, false);
                    }
                    else
                    {
                        record = base.DataTableCacheGet<Course>();
                        oldName = record.Name;
                    }
                    record.Name = this.name.Value;
                    record.ResultMethodExtraOptions = this.resultMethod.Value;

                    // A measurement is built only from a visible input that has a value; otherwise
                    // null is passed, which replaces any stored distance or climb. Reading the
                    // unit's Value relies on ExtraValidation having required a unit whenever a
                    // value is given.
                    Base.Measurements.Measurement distance = null;
                    if (this.distance.Visible)
                    {
                        if (this.distance.Value.HasValue)
                        {
                            distance = Base.MeasurementsHelper.CreateMeasurement(this.distance.Value.Value, this.distanceUOM.Value.Value);
                        }
                    }
                    Base.Measurements.Measurement climb = null;
                    if (this.climb.Visible)
                    {
                        if (this.climb.Value.HasValue)
                        {
                            climb = Base.MeasurementsHelper.CreateMeasurement(this.climb.Value.Value, this.climbUOM.Value.Value);
                        }
                    }
                    record.SetMeasurements(distance, climb);

                    // Both values are written whether or not their controls are visible; complex
                    // config is null whenever it is hidden.
                    record.PointsDrawResolution = this.pointsDrawResolution.Value;
                    record.ComplexScoringConfigRaw = this.complexScoringConfig.Value;

                    if (this.stageControl.Visible)
                    {
                        this.stageControl.UpdateCourse(transaction, record);
                    }

                    // The course and its variants are saved before any class is created or renamed
                    // in the same transaction.
                    record.SaveAndVariants(transaction);
                    if (isModify == false)
                    {
                        // A new course gets a default class built from it.
                        GaldaVio.SiTimingBase.Class.CreateDefaultClass(record).Save(transaction, false, false);
                    }
                    else
                    {
                        if (record.Name != oldName)
                        {
                            GaldaVio.SiTimingBase.Class[] classes = GaldaVio.SiTimingBase.Class.GetClassesForCourse(record);
                            // After a rename, the class follows only if the course has exactly one
                            // class, still named after the old course. For example, course "Red"
                            // with the single class "Red" renamed to "Blue" gives class "Blue";
                            // two classes, or one named "Red Men", stay as they are.
                            if (classes.Length == 1 && classes[0].Name == oldName)
                            {
                                // Only standard class - rename
                                classes[0].Name = record.Name;
                                classes[0].Save(transaction, false, false);
                            }
                        }
                    }
                },
                    this.DataTableCacheRefresh,
                    () =>
                    {
                        // A new course skips recalculation. An edit with stages recalculates the
                        // whole event, results only. Any other edit recalculates just this course.
                        // Every path ends in AfterRecalc.
                        if (this.isModify == false)
                        {
                            this.AfterRecalc();
                        }
                        else if (this.stageControl.Visible)
                        {
                            Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted,
                                this.AfterRecalc,
                                Recalculator.RecalcEventType.ResultsOnly,
                                DataTableCacheGet<Event>());
                        }
                        else
                        {
                            Recalculator.RecalcCourse(Application, DataTableCacheGet<Course>().GotResultDataCourse(),
                                this.AfterRecalc,
                                DataTableCacheGet<Course>());
                        }
                    }, Application.LogException);

        }

        private void AfterRecalc()
        {


            // Any warnings the stage control gathered during the save are shown before the view
            // closes.
            if (this.stageControl.Visible)
            {
                String[] warnings = this.stageControl.SaveWarnings;
                if (warnings.Length > 0)
                {
                    this.Application.ShowMessage("The following warnings have been generated:\r\n\r\n" + String.Join("\r\n", warnings));
                }
            }

            this.Application.CloseView();
        }
        #endregion
    }
}
