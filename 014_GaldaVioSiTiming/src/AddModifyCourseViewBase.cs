/*
 * Provides the form shared by adding and modifying a course. It builds the input controls, fills
 * the results-method list with licensed options, and shows or hides the other controls according
 * to the chosen method. Subclasses supply the initial values (RefreshData), whether the stage
 * control may be used, and what counts as a duplicate name. A subclass Save calls UpdateCourse
 * inside its transaction, and AfterRecalc finishes by closing the view. Control visibility is the
 * shared state that ExtraValidation and UpdateCourse use to decide which fields they read.
 */
using GaldaVio.Base;
using GaldaVio.Base.Measurements;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.CourseConfig;
using static GaldaVio.SiTimingBase.ResultMethodHelper;

namespace GaldaVio.SiTiming
{
    public abstract class AddModifyCourseViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetEvent
    {
        protected TextBoxText name;
        protected DropDownList<ResultMethodExtraOptions> resultMethod;
        protected TextBoxDecimal distance;
        protected DropDownList<UnitOfMeasure?> distanceUOM;
        protected TextBoxDecimal climb;
        protected DropDownList<UnitOfMeasure?> climbUOM;
        protected CheckBox timeSortDNFByControlReached;
        protected DropDownList<PointsDrawResolution> pointsDrawResolution;
        protected CheckBox stagesResolveDrawsStagesReverseOrder;
        protected CheckBox stagesShowJourneyTime;
        protected XmlEditor<CourseSettings> complexScoringConfig;
        protected StageControl<T> stageControl;

        public AddModifyCourseViewBase(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // Created here with GetShowJourneyTime as a callback, so the stage control reads the
            // checkbox's current value whenever it asks. Its own controls are built at the end of
            // DelayedBuild.
            stageControl = new StageControl<T>(this, false, GetShowJourneyTime);
        }

        protected override void DelayedBuild()
        {
            name = new TextBoxText(this)
            {
                Label = "Name",
                Length = 30
            };

            // Every selection change re-runs ConfigureControls, so the dependent controls appear
            // or disappear straight away.
            resultMethod = new DropDownList<ResultMethodExtraOptions>(this)
            {
                Label = "Results Method",
                BlankMode = DropDownListBlankMode.AddBlankOption,
                ChangeDelegate = ChangeResultsMethod
            };

            // Distance and its unit are placed together in one LayoutPanel; climb uses the same
            // arrangement below.
            LayoutPanel distanceLP = new LayoutPanel(this, true);

            distance = new TextBoxDecimal(distanceLP)
            {
                Label = "Distance",
                Required = false,
            };

            distanceUOM = new DropDownList<UnitOfMeasure?>(distanceLP)
            {
                BlankMode = DropDownListBlankMode.PickFirstOnClear,
                Required = false
            };

            // Distance can only be given in kilometres or miles, and climb only in metres or feet.
            distanceUOM.SetDataDirect(new UnitOfMeasure?[] { UnitOfMeasure.Kilometres, UnitOfMeasure.Miles });

            LayoutPanel climbLP = new LayoutPanel(this, true);

            climb = new TextBoxDecimal(climbLP)
            {
                Label = "Climb",
                Required = false,
            };

            climbUOM = new DropDownList<UnitOfMeasure?>(climbLP)
            {
                BlankMode = DropDownListBlankMode.PickFirstOnClear,
                Required = false
            };

            climbUOM.SetDataDirect(new UnitOfMeasure?[] { UnitOfMeasure.Metres, UnitOfMeasure.Feet });

            timeSortDNFByControlReached = new CheckBox(this)
            {
                Text = "Sort DNF by control reached?"
            };

            pointsDrawResolution = new DropDownList<PointsDrawResolution>(this)
            {
                Label = "Draw Resolution",
                BlankMode = DropDownListBlankMode.PickFirstOnClear
            };
            // Every value of the PointsDrawResolution enum is offered.
            pointsDrawResolution.SetDataDirect((PointsDrawResolution[])Enum.GetValues(typeof(PointsDrawResolution)));

            stagesResolveDrawsStagesReverseOrder = new CheckBox(this)
            {
                Text = "Resolve Draws Stages Reverse Order?"
            };

            stagesShowJourneyTime = new CheckBox(this)
            {
                Text = "Show Journey Time?",
                ChangeDelegate = ChangeStagesShowJourneyTime
            };

            // Holds the raw XML for complex scoring and is given the named schema file.
            complexScoringConfig = new XmlEditor<CourseSettings>(this, "ComplexScoringConfig.xsd")
            {
                Text = "Complex Scoring Config"
            };

            stageControl.DelayedBuild();
        }

        /// <summary>
        /// Sealed, so subclasses hook in through RefreshData. Methods are refilled before
        /// RefreshData so that a loaded method is set against the current list, and
        /// ConfigureControls runs last so visibility reflects the loaded values.
        /// </summary>
        protected sealed override void OpenViewShowData()
        {
            base.OpenViewShowData();

            RefillResultsMethods();

            RefreshData();

            ConfigureControls();
        }

        private void ConfigureControls()
        {
            RedrawSmoothly(() =>
            {
                // Measurements are shown only when a method is selected and CanDoMeasurements
                // allows it; with no selection, every method-dependent control is hidden.
                bool resultMethodSelectedAndCanDoMeasurements = resultMethod.ValueSelected && CanDoMeasurements(resultMethod.Value.Method);
                distance.Visible = resultMethodSelectedAndCanDoMeasurements;
                distanceUOM.Visible = resultMethodSelectedAndCanDoMeasurements;
                climb.Visible = resultMethodSelectedAndCanDoMeasurements;
                climbUOM.Visible = resultMethodSelectedAndCanDoMeasurements;
                // Example: Time without stages shows the DNF sort box, Points shows draw
                // resolution, and any stage-based method shows the two stage checkboxes instead.
                timeSortDNFByControlReached.Visible = resultMethod.ValueSelected && resultMethod.Value.Method == ResultMethod.Time && !resultMethod.Value.UseStages;
                pointsDrawResolution.Visible = resultMethod.ValueSelected && resultMethod.Value.Method == ResultMethod.Points;
                stagesResolveDrawsStagesReverseOrder.Visible = resultMethod.ValueSelected && resultMethod.Value.UseStages;
                stagesShowJourneyTime.Visible = resultMethod.ValueSelected && resultMethod.Value.UseStages;
                complexScoringConfig.Visible = resultMethod.ValueSelected && resultMethod.Value.ComplexScoring;
                // Clearing the hidden editor means UpdateCourse stores null in
                // ComplexScoringConfigRaw whenever complex scoring is not chosen.
                if (!complexScoringConfig.Visible)
                {
                    complexScoringConfig.Value = null;
                }
                // Visibility requires a stage-based method and the subclass's permission;
                // Configure is called even when the control is hidden.
                stageControl.Visible = resultMethod.ValueSelected && resultMethod.Value.UseStages && CanUseStageControl();
                stageControl.Configure();
            });
        }

        private void RefillResultsMethods()
        {
            List<DropDownList<ResultMethodExtraOptions>.DropDownListData> resultMethodDataList = new List<DropDownList<ResultMethodExtraOptions>.DropDownListData>();

            // Options are first narrowed by whether the event is a relay, then any method the
            // database reports as unlicensed is dropped.
            foreach (ResultMethodExtraOptions resultMethodExtraOptions in ResultMethodExtraOptions.GetOptionsAvailable(DataTableCacheGet.Event.IsRelay))
            {
                if (Application.Database.ResultMethodIsLicensed(resultMethodExtraOptions))
                {
                    resultMethodDataList.Add(new DropDownList<ResultMethodExtraOptions>.DropDownListData(resultMethodExtraOptions));
                }
            }

            // The whole list is replaced each time the view opens.
            resultMethod.Data = resultMethodDataList.ToArray();
        }

        private void ChangeResultsMethod()
        {
            ConfigureControls();
        }

        private void ChangeStagesShowJourneyTime()
        {
            // Journey-time display affects only the stage control, so it is reconfigured only
            // while it is shown.
            if (stageControl.Visible)
            {
                stageControl.Configure();
            }
        }

        private bool GetShowJourneyTime()
        {
            return stagesShowJourneyTime.Value;
        }

        protected override bool ExtraValidation()
        {
            // Each check below can mark a field and clear valid without stopping, so the user sees
            // every error at once.
            bool valid = base.ExtraValidation();

            // An empty name skips the duplicate lookup.
            if (!string.IsNullOrEmpty(name.Value))
            {
                Course duplicateByName = Course.GetByName(DataTableCacheGet.Event, name.Value);

                // A course found by name at this event is an error only if the subclass agrees;
                // Modify excludes the course being edited.
                if (duplicateByName != null && IsDuplicateCourse(duplicateByName))
                {
                    name.ValidationError = "This course already exists at this event.";
                    valid = false;
                }
            }

            // Only when the fields are shown: a number without a unit is rejected, while a unit
            // without a number passes and is ignored on save.
            if (distanceUOM.Visible)
            {
                if (distance.Value != null)
                {
                    if (distanceUOM.Value == null)
                    {
                        distanceUOM.ValidationError = "Please enter both parts of the distance.";
                        valid = false;
                    }
                }
            }

            if (climbUOM.Visible)
            {
                if (climb.Value != null)
                {
                    if (climbUOM.Value == null)
                    {
                        climbUOM.ValidationError = "Please enter both parts of the climb.";
                        valid = false;
                    }
                }
            }

            // Stage rows are validated only when the stage control is in use.
            if (stageControl.Visible && !stageControl.ExtraValidation())
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Copies the form onto the course, then saves it with its variants through the given
        /// transaction, so everything commits or fails together.
        /// </summary>
        protected void UpdateCourse(DataTransaction transaction, Course course)
        {
            course.Name = name.Value;

            course.ResultMethodExtraOptions = resultMethod.Value;

            // update measurements

            Measurement distanceValue = null;

            // A hidden or empty field leaves the measurement null. For example, switching to a
            // method without measurements clears any stored distance and climb.
            if (distance.Visible)
            {
                if (distance.Value != null)
                {
                    // The unit is passed as selected; validation has already required a unit
                    // whenever a number is given.
                    distanceValue = MeasurementsHelper.CreateMeasurement(distance.Value.Value, distanceUOM.Value);
                }
            }

            Measurement climbValue = null;

            if (climb.Visible)
            {
                if (climb.Value != null)
                {
                    climbValue = MeasurementsHelper.CreateMeasurement(climb.Value.Value, climbUOM.Value);
                }
            }

            course.SetMeasurements(distanceValue, climbValue);

            // update options

            if (resultMethod.Value.UseStages)
            {
                course.StageOptions.ResolveDrawsStagesReverseOrder = stagesResolveDrawsStagesReverseOrder.Value;
                course.StageOptions.ShowJourneyTime = stagesShowJourneyTime.Value;
            }
            else
            {
                switch (resultMethod.Value.Method)
                {
                    case ResultMethod.Time:
                        course.TimeOptions.SortDNFByControlReached = timeSortDNFByControlReached.Value;
                        break;

                    case ResultMethod.Points:
                        course.PointsOptions.DrawResolution = pointsDrawResolution.Value;
                        break;
                }
            }

            // update complex scoring

            course.ComplexScoringConfigRaw = complexScoringConfig.Value;

            // update stages

            if (stageControl.Visible)
            {
                // Stage rows are written before SaveAndVariants runs, inside the same transaction.
                stageControl.UpdateCourse(transaction, course);
            }

            // save

            course.SaveAndVariants(transaction);
        }

        /// <summary>
        /// Runs after the recalculation. Stage warnings are read only if the stage control was
        /// used; the view closes in every case.
        /// </summary>
        protected void AfterRecalc()
        {
            if (stageControl.Visible)
            {
                string[] warnings = stageControl.SaveWarnings;

                if (warnings.Length > 0)
                {
                    Application.ShowMessage("The following warnings have been generated:\r\n\r\n" + string.Join("\r\n", warnings));
                }
            }

            Application.CloseView();
        }

        /// <summary>
        /// Loads the initial values into the controls. It is called after the results-method list
        /// is filled and before visibility is configured.
        /// </summary>
        protected abstract void RefreshData();

        /// <summary>
        /// Tells ConfigureControls whether the stage control may be shown when a stage-based method
        /// is selected.
        /// </summary>
        protected abstract bool CanUseStageControl();

        /// <summary>
        /// Decides whether a same-named course found at the event counts as a conflict.
        /// </summary>
        protected abstract bool IsDuplicateCourse(Course duplicateFound);
    }
}
