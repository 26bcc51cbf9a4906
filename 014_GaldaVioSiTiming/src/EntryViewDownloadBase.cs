/*
 * Shared base for entry views opened from a card download. It adds its own course drop-down, a
 * download status label and labels for course statistics and disqualification reasons, and
 * recomputes a result preview whenever the course or class changes. Subclasses supply
 * EntryEventForCalculatedResult, and when it returns null no preview is shown. A course and class
 * given through SetCourseAndClassMatched before the view opens are applied on open, and an
 * optional aborter adds its own controls.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Abstract view to create or modify an Entry using download.
    /// </summary>
    public abstract class EntryViewDownloadBase<T> : EntryViewBase<T> where T : DataTableCacheGetDownload
    {
        /// <summary>
        /// Optional; when null no interim settings are used, and Time courses then show the match
        /// percent.
        /// </summary>
        private DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate;
        /// <summary>
        /// Created only when an aborter is passed to the constructor; every use checks it for null.
        /// </summary>
        private AborterControl aborterControl;
        /// <summary>
        /// Set by SetCourseAndClassMatched and applied in OpenViewShowData only when not null.
        /// </summary>
        private Course courseMatched;
        /// <summary>
        /// This is set to a class from course/class matching when you use a Autodownload relay fan'f'ail leg.
        /// </summary>
        protected Class classToSet;
        /// <summary>
        /// The ordinary Course drop down (but cannot use entryEvent.Course cos it does not exist yet.)
        /// </summary>
        protected DropDownList<Course> course;
        /// <summary>
        /// Download status label
        /// </summary>
        protected DataLabel downloadStatus;
        /// <summary>
        /// Holds the match percent, score or laps text for the chosen course.
        /// </summary>
        private DataLabel _objCourseStats;
        /// <summary>
        /// Red title text listing the disqualification reasons from all splits.
        /// </summary>
        private DataLabel _objDisqReason;

        /// <summary>
        /// Gets the EntryEvent for calculating the result. Null if this cannot be done yet.
        /// </summary>
        protected abstract IEntryEventForCalculatedResult EntryEventForCalculatedResult { get; }

        /// <summary>
        /// Initialises a new instance of the EntryViewDownloadBase class.
        /// </summary>
        public EntryViewDownloadBase(SiTiming application, View parentView, DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate, IAborter aborter)
            : base(application, parentView)
        {
            this.getInterimResultSettingsDelegate = getInterimResultSettingsDelegate;
            if (aborter != null)
            {
                this.aborterControl = new AborterControl(aborter);
            }
        }

        /// <summary>
        /// </summary>
        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            // Card controls are disabled and the skip control is shown in every download view.
            cardSingle.Enabled = false;
            cardsMultiple.Enabled = false;
            skip.Visible = true;
        }

        /// <summary>
        /// </summary>
        protected override bool BuildCourseDropDown()
        {
            // The base result is ignored; a separate course drop-down is built with a blank
            // option, is not required, and uses ChangeCourse as its change handler, and true is
            // returned.
            base.BuildCourseDropDown();
            course = new DropDownList<Course>(this);
            course.Label = "Course";
            course.BlankMode = DropDownListBlankMode.AddBlankOption;
            course.GetData = GetCourseData;
            course.Required = false;
            // need to use ChangeCourse for this drop down - messy
            course.ChangeDelegate = ChangeCourse;

            return true;
        }

        /// <summary>
        /// </summary>
        protected override void BuildExtraControls(LayoutPanel buttonsRow)
        {
            base.BuildExtraControls(buttonsRow);
            if (aborterControl != null)
            {
                aborterControl.BuildExtraControls(buttonsRow);
            }
            downloadStatus = new DataLabel(this);
            downloadStatus.SetFont(Label.FontType.Title);
            _objCourseStats = new DataLabel(this);
            _objDisqReason = new DataLabel(this);
            _objDisqReason.SetFont(Label.FontType.Title, System.Drawing.Color.Red);
        }

        /// <summary>
        /// </summary>
        public override string GetName()
        {
            return "Download Details";
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // need to order this control stuff do carefully
            course.RefreshData();
            // The class list is shown when there are no classes at all or at least one true class;
            // a list made up only of classes that are not true classes hides it.
            classObj.Visible = (courseClassSelectionHelper.AllClasses.Length == 0 || Class.AreAnyTrueClasses(courseClassSelectionHelper.AllClasses));
            // need this check hard cos with ClassMatching for a graph relay you get a course - we don't want to set a course
            if (courseMatched != null)
            {
                // The course list is refreshed before its value is set, the class list is rebuilt
                // for that course before the class is set, and the forced-valid setting is
                // configured after both.
                course.Value = courseMatched;
                RefreshClassList();
                if (classToSet != null)
                {
                    classObj.Value = classToSet;
                }
                ConfigureForceValidResult();
            }
            // Runs whether or not a match was set, so the labels reflect the current course or
            // class.
            DisplayCalculatedResultThisCourse();

            if (aborterControl != null)
            {
                aborterControl.OpenViewShowData();
            }
        }

        /// <summary>
        /// One option per course, in AllCourses order, labelled with the course name; the blank
        /// option comes from the drop-down's BlankMode.
        /// </summary>
        private DropDownList<Course>.DropDownListData[] GetCourseData()
        {
            List<DropDownList<Course>.DropDownListData> datas = new List<DropDownList<Course>.DropDownListData>();
            foreach (Course course in courseClassSelectionHelper.AllCourses)
            {
                datas.Add(new DropDownList<Course>.DropDownListData(course.Name, course));
            }
            return datas.ToArray();
        }

        /// <summary>
        /// The preview picks up the new course straight away, because a course chosen in the
        /// drop-down takes priority over the class's course.
        /// </summary>
        private void ChangeCourse()
        {
            DisplayCalculatedResultThisCourse();
            RefreshClassList();
            ConfigureForceValidResult();
        }

        /// <summary>
        /// </summary>
        protected override void ChangeClass()
        {
            // Recomputed because, with a blank course, the preview falls back to the class's
            // course.
            base.ChangeClass();
            DisplayCalculatedResultThisCourse();
        }

        /// <summary>
        /// </summary>
        protected override Course GetCourseSelected()
        {
            // Null when the blank option is chosen.
            return this.course.Value;
        }

        /// <summary>
        /// </summary>
        protected void DisplayCalculatedResultThisCourse()
        {
            // Both labels are cleared first, so they stay empty when no course is found or no
            // entry event is available.
            _objCourseStats.Text = string.Empty;
            _objDisqReason.Text = string.Empty;

            Course course = null;
            // The drop-down exists only once BuildCourseDropDown has run; before that, or when it
            // is blank, the chosen class's course is used instead.
            if (this.course != null)
            {
                course = this.course.Value;
            }
            if (course == null && classObj.Value != null)
            {
                course = classObj.Value.Course;
            }

            if (course != null)
            {
                IEntryEventForCalculatedResult entryEvent = EntryEventForCalculatedResult;
                if (entryEvent != null)
                {
                    var result = SiTimingBase.CalculatedResult.CalculateResult(entryEvent, course);

                    InterimResultSettings interimResultSettings = null;
                    if (getInterimResultSettingsDelegate != null)
                    {
                        interimResultSettings = getInterimResultSettingsDelegate();
                    }
                    StoredResultAt storedResult = StoredResultHelper.GetResultAt(entryEvent, result.StoredResult, interimResultSettings);

                    // Time shows the match percent, for example "Course Match = 87%", only when
                    // there are no interim settings; Points and Laps show the formatted score or
                    // laps from the stored result; any other method leaves the label empty.
                    switch (course.ResultMethod)
                    {
                        case ResultMethod.Time:
                            if (interimResultSettings == null)
                            {
                                _objCourseStats.Text = "Course Match = " + result.MatchPercent.ToString() + "%";
                            }
                            break;
                        case ResultMethod.Points:
                            _objCourseStats.Text = "Score = " + course.FormatPoints(storedResult.FinalScore, true);
                            break;
                        case ResultMethod.Laps:
                            _objCourseStats.Text = "Laps = " + course.FormatLaps(storedResult.LapsScore);
                            break;
                        default:
                            break;
                    }

                    // Reasons from all splits are gathered in split order and joined with single
                    // spaces.
                    List<CalculatedResult.DisqReason> disqReasons = new List<CalculatedResult.DisqReason>();
                    foreach (CalculatedResult.SplitPublic resultSplit in result.Splits)
                    {
                        disqReasons.AddRange(resultSplit.DisqReasons);
                    }
                    _objDisqReason.Text = CommonFunctions.GenericJoin(" ", disqReasons.ToArray(), delegate(CalculatedResult.DisqReason disqReason)
                    {
                        return disqReason.ReasonString;
                    });
                }
            }
        }

        /// <summary>
        /// Set course/class matching for Autodownload relay fan'f'ail leg.
        /// </summary>
        public void SetCourseAndClassMatched(Course courseMatched, Class classToSet)
        {
            // Only stores the values; they take effect the next time OpenViewShowData runs, so
            // this has to be called before the view opens.
            this.courseMatched = courseMatched;
            this.classToSet = classToSet;
        }
    }
}
