/*
 * Collects enduro (staged-course) results for a single-competitor event and either uploads them as
 * JSON over HTTP, on a timer or on demand, or writes them to a .json file. The abstract base view
 * builds the shared controls (membership type, interim results point, course checkboxes,
 * inter-club option), offers only courses that use stages, and validates the selection. Its
 * GetResults gathers the chosen courses and optional inter-club results into an
 * EnduroResultHelper. The loader view saves the service URL and token on the event before
 * exporting and skips an upload when nothing is new since the previous one. The file view writes
 * the same JSON to a chosen file after asking for confirmation.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Text;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;
using InterClubConfig = GaldaVio.SiTimingBase.InterClubConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Shared base for both enduro views: builds the selection controls, decides when the view may
    /// open, validates the choices and turns them into an EnduroResultHelper for the subclasses to
    /// send or save.
    /// </summary>
    public abstract class EnduroResultLoaderViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
    {
        /// <summary>
        /// Recomputed on each open and read by ExtraValidation and GetResults, so the inter-club
        /// checkbox value is ignored whenever the checkbox is hidden.
        /// </summary>
        private bool showInterClub = false;
        DataLabel resultsStatus;
        DropDownList<MembershipTypeConfig.MembershipTypeConfig> membershipType;
        CourseClassSelectionHelper <DataTableCacheGetEvent> courseClassSelectionHelper;
        InterimResultsControl interimResults;
        CheckBoxList<Course> courses;
        CheckBox interClub;
        public EnduroResultLoaderViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }
        /// <summary>
        /// The helper must exist before InterimResultsControl, which takes it in its constructor;
        /// the delegates are wired only once both objects exist.
        /// </summary>
        protected override void DelayedBuild()
        {
            resultsStatus = new DataLabel(this);
            resultsStatus.SetFont(WinBase.Label.FontType.Title);

            membershipType = new DropDownList <MembershipTypeConfig.MembershipTypeConfig>(this);
            // The blank option with Required off lets the user pick no membership type; whatever
            // Value holds is passed unchanged to EnduroResultHelper.
            membershipType.BlankMode = DropDownListBlankMode.AddBlankOption;
            membershipType.Required = false;
            membershipType.Label = "Membership Type";

            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            interimResults = new InterimResultsControl(this, courseClassSelectionHelper, true);
            // The helper asks CourseApplies, which combines the stage check with the interim
            // results control's own test.
            courseClassSelectionHelper.AppliesDelegate = new CourseClassSelectionHelper<DataTableCacheGetEvent>.CourseAppliesDelegate(CourseApplies);
            interimResults.ChangeResultsAtDelegate = new InterimResultsControl.ChangeInterimResultsDelegate(ChangeResultsAt);

            courses = new CheckBoxList<Course>(this, CheckBoxListStyle.Horizontal);
            courses.Label = "Courses";

            interClub = new CheckBox(this);
            interClub.Text = "Inter-Club Results";
        }
        protected override WinBase.View.Action[] Actions
        {
            get
            {
                List<WinBase.View.Action> actions = new List<WinBase.View.Action>(base.Actions);
                // Adds an action that shows the sample enduroresult.json file as the JSON schema.
                actions.Add(Application.ShowSampleFile("enduroresult.json", "JSON schema"));

                return actions.ToArray();
            }
        }
        bool CourseApplies(Course course)
        {
            // Must be course.UseStages.
            return CourseAllowed(course) && interimResults.CourseApplies(course);
        }
        public bool CourseAllowed(Course course)
        {
            return  course.UseStages;
        }
        /// <summary>
        /// The view opens only if the base allows it, the event uses competitor names and each
        /// entry allows exactly one competitor.
        /// </summary>
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            Event sEvent = this.DataTableCacheGet.Event;

            // Must be NameStyleType.UseCompetitorNames.
            if (!sEvent.CombinedEvent.NameStyleType.UseCompetitorNames)
                result = false;

            // MaxNumberCompetitors must be 1.
            if (sEvent.CombinedEvent.MaxNumberCompetitors != 1)
                result = false;

            return result;
        }
        /// <summary>
        /// Order matters: GetCourses and interimResults.Configure must run before RefreshCourses,
        /// which reads the helper's ApplicableCourses.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event sEvent = this.DataTableCacheGet.Event;

            Application.ShowResultsStatusMessage(sEvent, resultsStatus, false);
            RefreshMembershipTypes();

            courseClassSelectionHelper.GetCourses();

            interimResults.Configure(true);

            RefreshCourses();

            // Reset on every open. Inter-club is offered only when the event has a club type, raw
            // inter-club config, no config errors and at least one trophy whose classes are all
            // stage classes; on config errors the message is shown and the checkbox stays hidden.
            showInterClub = false;
            if (sEvent.CombinedEvent.ClubType != null && !string.IsNullOrEmpty(sEvent.InterClubConfigRaw))
            {
                InterClubCalculator calc = new InterClubCalculator(sEvent);
                if (calc.ConfigErrors.Length > 0)
                {
                    Application.ShowError(calc.ConfigErrorsMessage);
                }
                else
                {
                    foreach (InterClubConfig.InterClubTrophy trophy in sEvent.InterClubConfig.InterClubTrophy)
                    {
                        if (InterClubCalculator.ClassesAreAllStages(trophy.InterClubClass))
                        {
                            showInterClub = true;
                            break;
                        }
                    }
                }
            }
            interClub.Visible = showInterClub;
        }
        void RefreshMembershipTypes()
        {
            List<DropDownList<MembershipTypeConfig.MembershipTypeConfig>.DropDownListData> membershipTypes = new List<DropDownList<MembershipTypeConfig.MembershipTypeConfig>.DropDownListData>();
            foreach(MembershipTypeConfig.MembershipTypeConfig membershipType in this.DataTableCacheGet.Event.CombinedEvent.MembershipTypes)
            {
                membershipTypes.Add(new DropDownList<MembershipTypeConfig.MembershipTypeConfig>.DropDownListData(membershipType.Name, membershipType));
            }
            this.membershipType.Data = membershipTypes.ToArray();
            // With no membership types on the event, the dropdown is hidden.
            this.membershipType.Visible = membershipTypes.Count > 0;

            // Pre-select a  membership type if there is only one to choose.
            if (membershipTypes.Count == 1)
                this.membershipType.Value = membershipTypes[0].Data;
        }
        /// <summary>
        /// Rebuilds the course list while keeping only those earlier selections that still apply.
        /// For example, if A and B were ticked and B no longer applies after the interim point
        /// changes, only A stays ticked.
        /// </summary>
        private void RefreshCourses()
        {
            // Get current selected courses.
            List<Course> currentValue = new List<Course>(courses.Value);

            // Determine what results are still available.
            List<Course> newValue = new List<Course>();
            List <CheckBoxList<Course>.CheckBoxListData> data = new List<CheckBoxList<Course>.CheckBoxListData>();
            foreach (Course course in courseClassSelectionHelper.ApplicableCourses)
            {
                data.Add(new CheckBoxList<Course>.CheckBoxListData(course.Name, course, false));
                // Detemine if previously selected.
                if (currentValue.Contains(course))
                {
                    newValue.Add(course);
                }
            }

            // Update data.
            courses.Data = data.ToArray();
            courses.Value = newValue.ToArray();
        }
        /// <summary>
        /// Called by the interim results control when its point changes, because which courses
        /// apply depends on that point.
        /// </summary>
        void ChangeResultsAt()
        {
            RefreshCourses();
        }
        /// <summary>
        /// Fails when no course is ticked unless inter-club is shown and ticked. It also fails when
        /// inter-club is combined with an interim results point, because a non-null interim Value
        /// means the results are not final.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool result = base.ExtraValidation();
            if (courses.Value.Length == 0)
            {
                if (!showInterClub || !interClub.Value)
                {
                    courses.ValidationError = "Nothing selected.";
                    result = false;
                }
            }
            if (showInterClub && interClub.Value && interimResults.Value != null)
            {
                interClub.ValidationError = "Inter-Club results cannot be produced except with \"Final\" results.";
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Runs on a background worker in both views. The cache is refreshed first, and each course
        /// is looked up again by ID in the refreshed event rather than taken from the checkbox
        /// data, which may hold older objects.
        /// </summary>
        protected EnduroResultHelper GetResults()
        {
            DataTableCacheRefresh();

            Event sEvent = DataTableCacheGet.Event;
            EnduroResultHelper result = new EnduroResultHelper(sEvent, membershipType.Value);

            foreach (Course course in courses.Value)
            {
                result.AddCourseResults(Course.GetById(sEvent, course.ID), interimResults.Value);
            }

            if (showInterClub && interClub.Value)
            {
                result.AddInterClubResults(new InterClubCalculator(sEvent));
            }

            return result;
        }
        /// <summary>
        /// Used by the loader's StartStop to lock the selection while the timer runs.
        /// </summary>
        protected void EnableControls(bool enable)
        {
            this.membershipType.Enabled = enable;
            this.interimResults.Enabled = enable;
            this.courses.Enabled = enable;
            this.interClub.Enabled = enable;
        }

        // Implement ICourseTypeRestrictedView
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get
            {
                return DataTableCacheGet;
            }
        }
    }

    public partial class EnduroResultLoaderView : EnduroResultLoaderViewBase
    {
        /// <summary>
        /// The URL and token are stored on the event by SaveParameters; timeoutMins is the HTTP
        /// timeout in minutes.
        /// </summary>
        TextBoxText serviceURL, token;
        SpinBox timeoutMins;
        AutoRefreshController refreshController;
        LogWindow logWindow;

        /// <summary>
        /// Stays null until the first successful upload, so the first run always uploads; it is
        /// then compared with the next run's results.
        /// </summary>
        Guid[] resultIdsLastRun;
        public EnduroResultLoaderView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.serviceURL = new TextBoxText(this);
            this.serviceURL.Label = "Service URL";

            this.token = new TextBoxText(this);
            this.token.Label = "Token";

            this.timeoutMins = new SpinBox(this);
            this.timeoutMins.Text = "Timeout (mins)";
            this.timeoutMins.SetRange(2, 1, 60, 1);

            // StartStop is called when the timer starts or stops; Export is called on each timer
            // tick and for the Write Now button.
            this.refreshController = new AutoRefreshController(this, false, false);
            this.refreshController.RefreshName = "Write Now";
            this.refreshController.RefreshImage = "Write.gif";
            this.refreshController.SetRange(60, 2, 120, 2);
            this.refreshController.StartStop = new AutoRefreshController.StartStopDelegate(StartStop);
            this.refreshController.Refresh = new AutoRefreshController.RefreshDelegate(Export);

            this.logWindow = new LogWindow(this, true);
            this.logWindow.MaxMessagesToDisplay = 50;
        }
        public override string GetName()
        {
            return "Enduro Results Loader";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            Event sEvent = DataTableCacheGet.Event;

            this.serviceURL.Value = sEvent.EnduroResultLoaderServiceUrl;
            this.token.Value = sEvent.EnduroResultLoaderToken;

            // Leaves the inputs enabled on open without saving or exporting anything.
            StartStop(false);
        }

        protected override string CloseViewQuestion
        {
            get
            {
                if (refreshController.Running)
                    return "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?";
                return base.CloseViewQuestion;
            }
        }
        /// <summary>
        /// While running, every input is locked so the timed exports use the values saved here;
        /// starting also saves the URL and token.
        /// </summary>
        void StartStop(bool nowRunning)
        {
            EnableControls(!nowRunning);
            this.serviceURL.Enabled = !nowRunning;
            this.token.Enabled = !nowRunning;
            this.timeoutMins.Enabled = !nowRunning;

            if (nowRunning)
                StartExporting();
        }

        /// <summary>
        /// A manual write saves the URL and token first; a timed write does not, because StartStop
        /// saved them and the inputs are locked. Always returns true, and the controller is told
        /// the run has finished through AfterExport on both the success and failure paths.
        /// </summary>
        bool Export(bool fromTimer)
        {
            if(!fromTimer)
                StartExporting();

            string message = null;
            Application.BackgroundProcess("Loading",
                new WinApplication.WorkerDelegate(() =>
                {
                    EnduroResultHelper enduroResult = GetResults();
                    // Runs on both timer and manual writes, so pressing Write Now with unchanged
                    // results logs "No new results" rather than uploading again; the first run
                    // always uploads.
                    if (resultIdsLastRun != null && !enduroResult.GotNewResults(resultIdsLastRun))
                    {
                        message = "No new results";
                        return;
                    }
                    // Converts minutes to milliseconds for HttpWebRequest.Timeout; for example, 2
                    // minutes gives 2 × 60 × 1000 = 120000 ms.
                    message = Upload(enduroResult, serviceURL.Value, timeoutMins.Value * 60 * 1000, true, token.Value);
                    // Recorded only after Upload returns without throwing, so a failed upload
                    // keeps the older IDs and the next run tries again.
                    resultIdsLastRun = enduroResult.ResultIDs;
                }),
                new WinApplication.WorkerSuccessDelegate(() => { AfterExport(message); }),
                new WinApplication.WorkerFailedDelegate(e => { Application.LogExceptionNonVocal(e); AfterExport("Check Internet connection? " + Application.ExceptionMessage(e).Replace("\r\n", " ")); }));
            return true;
        }
        /// <summary>
        /// Runs on completion of either path and ends the controller's asynchronous refresh, so the
        /// next timed or manual write can start.
        /// </summary>
        void AfterExport(string message)
        {
            logWindow.LogMessage(message.ToString());
            refreshController.EndAsyncronousRefresh();
        }
        /// <summary>
        /// Keeps the entered service URL and token on the event before results are uploaded.
        /// </summary>
        void StartExporting()
        {
            RunTransactionShowError(SaveParameters, null);
        }

        /// <summary>
        /// Runs inside the transaction opened by RunTransactionShowError, which also reports any
        /// failure.
        /// </summary>
        void SaveParameters(DataTransaction transaction)
        {
            Event sEvent = DataTableCacheGet.Event;
            sEvent.SetEnduroResultLoaderParameters(serviceURL.Value, token.Value);
            sEvent.Save(transaction, false, false);
        }

        /// <summary>
        /// Sends the results as a POST, with an optional bearer token and gzip body encoding. It
        /// returns the status code followed by the response body on one line, such as "HTTP Status
        /// Code: OK " plus the body text.
        /// </summary>
        public static string Upload(EnduroResultHelper enduroResult, string serviceUrl, int timeout, bool gzip, string token = null)
        {
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(serviceUrl);
            Request.KeepAlive = false;
            Request.Timeout = timeout;
            if (!string.IsNullOrEmpty(token))
            {
                Request.Headers.Add("Authorization", "bearer " + token);
            }
            Request.Method = "POST";
            Request.ContentType = "application/json;charset=UTF-8";
            if (gzip)
                Request.Headers.Add("Content-Encoding", "gzip");

            using (System.IO.Stream requestStream = Request.GetRequestStream())
            {
                if (!gzip)
                {
                    enduroResult.WriteToStream(requestStream);
                }
                else
                {
                    // The gzip stream is disposed before the block ends, so its final compressed
                    // bytes are written into the request body.
                    using (System.IO.Compression.GZipStream gzipStream = new GZipStream(requestStream, CompressionMode.Compress))
                    {
                        enduroResult.WriteToStream(gzipStream);
                    }
                }
                requestStream.Flush();
            }

           StringBuilder responseFile = new StringBuilder();
            using (HttpWebResponse response = GaldaVio.Base.CommonFunctions.GetWebResponse(Request, null))
            {
                responseFile.Append("HTTP Status Code: ");
                responseFile.Append(response.StatusCode.ToString());
                responseFile.Append(" ");
                using (System.IO.Stream responseStream = response.GetResponseStream())
                {
                    System.IO.StreamReader reader = new System.IO.StreamReader(responseStream);
                    // Line breaks are replaced with spaces so the response fits one log entry.
                    responseFile.Append(reader.ReadToEnd().Replace("\r\n", " "));
                }
            }
            return responseFile.ToString();
        }
    } // EnduroResultLoaderView
    
    /// <summary>
    /// Writes the same JSON as the loader to a local file instead of posting it.
    /// </summary>
    public class EnduroResultExportFileView : EnduroResultLoaderViewBase, IWriteFileView
    {
        TextBoxBrowseFile json;
        public EnduroResultExportFileView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }
        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            json = new TextBoxBrowseFile(this, false);
            json.Label = "Filename";
            json.SetFileExtension(".json");

            Button writeFile = new Button(this);
            // The button is tied to the WriteFile action.
            writeFile.SetAction(WinAction.WriteFile);
        }
        public override string GetName()
        {
            return "Export Enduro JSON Results";
        }
        /// <summary>
        /// Validates the view, asks for confirmation, collects the results on a background worker
        /// and writes the file in the success callback. Write errors are logged rather than
        /// rethrown, and collection failures go to Application.LogException.
        /// </summary>
        public void WriteFile()
        {
            if (ValidateView())
            {
                Application.ShowQuestion("Export file?",
                    new WinApplication.YesOrNoDelegate(() =>
                        {
                            EnduroResultHelper enduroResult = null;
                            Application.BackgroundProcess("Collating results",
                                new WinApplication.WorkerDelegate(() => enduroResult = GetResults()),
                                new WinApplication.WorkerSuccessDelegate(() =>
                                {
                                    try
                                    {
                                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(json.Value))
                                        {
                                            // Writes to the writer's BaseStream, so the bytes come
                                            // straight from WriteToStream and do not pass through
                                            // the StreamWriter's encoding.
                                            enduroResult.WriteToStream(writer.BaseStream);
                                        }
                                        Application.ShowMessage("File written.");
                                    }
                                    catch (Exception e)
                                    {
                                        Application.LogException(e);
                                    }
                                }), Application.LogException
                            );
                        }
                    ),
                    null
                );
            }
        }
    } // EnduroResultExportFileView
} // GaldaVio.SiTiming
