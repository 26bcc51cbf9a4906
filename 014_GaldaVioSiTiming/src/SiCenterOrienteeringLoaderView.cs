/*
 * Uploads IOF XML 3.0 data for the current event to a remote REST service. The data is either a
 * results list exported from the event, or a course data file the user picks. The base class owns
 * the service URL, token and event ID controls: it fills them from the ini file and the event on
 * opening, and writes them back through RememberValues before an upload. UploadFile posts
 * gzip-compressed XML to the event's end point. If the service answers 202 with a numeric task ID,
 * UploadFile polls the task once a second until it ends, passing every message to a
 * caller-supplied delegate. The results views upload on a timer in a background process and log to
 * a window, while the course view uploads once and shows the collected messages afterwards.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    public abstract class SiCenterOrienteeringLoaderViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ICourseTypeRestrictedView
    {
        /// <summary>
        /// JSON body returned when a task is polled; the lowercase property names are the JSON
        /// keys, because DataMember without a Name uses the member name.
        /// </summary>
        [DataContract]
        class TaskStatusResponse
        {
            [DataMember]
            public int id { get; set; }
            [DataMember]
            public String status { get; set; }
            [DataMember]
            public String message { get; set; }
        }
        /// <summary>
        /// Status strings are matched to these names with the case-sensitive Enum.TryParse, so the
        /// spelling must match the service exactly; queued and in_progress keep the polling loop
        /// going.
        /// </summary>
        private enum TaskStatus
        {
            queued,
            in_progress,
            completed,
            failed,
            aborted
        }
        /// <summary>
        /// Receives each progress or failure message from UploadFile, with isError saying whether
        /// it reports a failure.
        /// </summary>
        protected delegate void ReportUploadMessageDelegate(String message, Boolean isError);
        /// <summary>
        /// Milliseconds to wait before each task poll, including the first one.
        /// </summary>
        private const int SleepTime = 1000;
        private const String SiCenterIniToken = "SiCenterToken";
        /// <summary>
        /// Created once in DelayedBuild and reused for every poll, so UploadFile must not run
        /// before the view is built.
        /// </summary>
        private DataContractJsonSerializer responseSerialiser;
        private ServiceUrlControl serviceUrl;
        private TextBoxText token;
        private TextBoxInteger eventId;

        public SiCenterOrienteeringLoaderViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // Built here with the other controls, because UploadFile depends on it being set.
            this.responseSerialiser = new DataContractJsonSerializer(typeof(TaskStatusResponse));

            // The first argument is the ini key the URL is read from and written to; the second is
            // used when nothing is stored.
            this.serviceUrl = new ServiceUrlControl(this, "SiCenterOrienteeringServiceUrl", "https://center-origin.example/api/rest/v1");

            this.token = new TextBoxText(this);
            this.token.Label = "Token";
            this.eventId = new TextBoxInteger(this);
            this.eventId.Label = "Center Event ID";
        }
        /// <summary>
        /// Staged courses are always excluded; subclasses can only narrow this further.
        /// </summary>
        public virtual Boolean CourseAllowed(Course course)
        {
            return !course.UseStages;
        }

        /// <summary>
        /// The view stays hidden whenever IOF XML import/export cannot be shown for the combined
        /// event, whatever the base view allows.
        /// </summary>
        protected override Boolean CanShowView()
        {
            Boolean any = base.CanShowView();

            if (!IofXmlImportExport.CanShowIofXmlView(this.DataTableCacheGet.Event.CombinedEvent))
                any = false;

            return any;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Runs on every opening, so the controls always show the last saved URL, token and
            // event ID rather than unsaved edits.
            this.serviceUrl.ReadFromIni();
            this.token.Value = this.Application.GetIniSetting(SiCenterIniToken);
            this.eventId.Value = this.DataTableCacheGet.Event.Config.SiCenterEventId;
        }

        /// <summary>
        /// Locks or unlocks the three connection settings together; the results views lock them
        /// while the timer is running.
        /// </summary>
        protected void EnableControls(Boolean enabled)
        {
            this.serviceUrl.Enabled = enabled;
            this.token.Enabled = enabled;
            this.eventId.Enabled = enabled;
        }

        /// <summary>
        /// Precondition: the event ID box must hold a value, because eventId.Value.Value throws on
        /// null. For example, with event ID 42 and end point "results", the URL becomes the service
        /// URL plus "/events/42/results", and CreateFullUrl then adds the parameters.
        /// </summary>
        protected void UploadFile(String endPoint, XmlDocument xmlDocument, KeyValuePair<string, string>[] parameters,
            ReportUploadMessageDelegate reportUploadMessage)
        {
            int? id = null;

            String url = this.serviceUrl.Value + "/events/" + this.eventId.Value.Value.ToString() + "/" + endPoint;

            url = CommonFunctions.CreateFullUrl(url, parameters);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.KeepAlive = false;

            // The token is sent as a bearer credential on both the upload and every poll.
            request.Headers.Add("Authorization", "bearer " + this.token.Value);

            request.Method = "POST";
            request.ContentType = "application/xml;charset=UTF-8";

            // These two headers describe the body, and they must agree with the GZipStream below,
            // which writes XML saved as compressed bytes.
            request.Headers.Add("X-Content-Format", "iofxml30");
            request.Headers.Add("Content-Encoding", "gzip");

            using (Stream requestStream = request.GetRequestStream())
            {
                // The inner using closes the gzip stream before the response is requested, so the
                // whole compressed body has been written first.
                using (GZipStream gzipStream = new GZipStream(requestStream, CompressionMode.Compress))
                {
                    xmlDocument.Save(gzipStream);
                }
                requestStream.Flush();
            }

            using (HttpWebResponse response = CommonFunctions.GetWebResponse(request, null))
            {
                // Only 202 Accepted starts task tracking. Any other status is reported as an error
                // made of the status name and the response body, and id stays null, so no polling
                // follows.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Accepted:
                        // A missing or non-numeric task ID is reported as an error and leaves id
                        // null, so the upload counts as done with no status checks.
                        String taskId = response.Headers.Get("X-Async-Task-Id");
                        int id2;
                        if (String.IsNullOrEmpty(taskId))
                            reportUploadMessage("No task ID returned!", true);
                        else if (!Int32.TryParse(taskId, out id2))
                            reportUploadMessage("Task ID not numeric!", true);
                        else
                        {
                            id = id2;
                            reportUploadMessage("File accepted.", false);
                        }
                        break;
                    default:
                        StringBuilder sb = new StringBuilder();

                        sb.Append("HTTP Status Code: ");
                        sb.Append(response.StatusCode.ToString());
                        sb.Append(" ");

                        using (Stream responseStream = response.GetResponseStream())
                        {
                            StreamReader streamReader = new StreamReader(responseStream);

                            // CRLF pairs are turned into spaces so the body fits into a single log
                            // message.
                            sb.Append(streamReader.ReadToEnd().Replace("\r\n", " "));
                        }
                        reportUploadMessage(sb.ToString(), true);
                        break;
                }
            }

            // Polling runs only when a numeric task ID was received, and repeats until finished is
            // set.
            if (id != null)
            {
                Boolean finished = false;
                do
                {
                    // The sleep comes first, so even the first status check happens at least one
                    // second after the upload was accepted.
                    Thread.Sleep(SleepTime);
                    String url2 = this.serviceUrl.Value + "/tasks/" + id.Value.ToString();

                    HttpWebRequest request2 = (HttpWebRequest)WebRequest.Create(url2);

                    request2.KeepAlive = false;

                    request2.Headers.Add("Authorization", "bearer " + this.token.Value);

                    request2.Method = "GET";

                    using (HttpWebResponse response = CommonFunctions.GetWebResponse(request2, HttpStatusCode.OK))
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            var result = this.responseSerialiser.ReadObject(responseStream) as TaskStatusResponse;
                            TaskStatus taskStatus;
                            // An unknown status ends the loop at once; otherwise an unexpected
                            // value would be polled for ever.
                            if (!Enum.TryParse<TaskStatus>(result.status, out taskStatus))
                            {
                                reportUploadMessage("Unknown task status: " + result.status, true);
                                finished = true;
                            }
                            else
                            {
                                // For example, status "completed" with no message gives "Results
                                // upload completed.", and status "failed" with message "bad data"
                                // gives "Results upload failed - bad data".
                                StringBuilder sb = new StringBuilder();
                                sb.Append("Results upload ");
                                sb.Append(result.status);
                                if (String.IsNullOrEmpty(result.message))
                                    sb.Append(".");
                                else
                                {
                                    sb.Append(" - ");
                                    sb.Append(result.message);
                                }
                                // Only completed is reported with isError false. Only completed,
                                // failed and aborted set finished, so queued and in_progress lead
                                // to another sleep and poll.
                                Boolean isError = true;
                                switch(taskStatus)
                                {
                                    case TaskStatus.completed:
                                        finished = true;
                                        isError = false;
                                        break;
                                    case TaskStatus.failed:
                                    case TaskStatus.aborted:
                                        finished = true;
                                        break;
                                }
                                reportUploadMessage(sb.ToString(), isError);
                            }
                        }
                    }
                }
                while (!finished);
            }
        }

        /// <summary>
        /// Explicit implementation so ICourseTypeRestrictedView callers get the event data cache.
        /// </summary>
        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }

        /// <summary>
        /// Keeps what was entered for the next opening: the service URL and token in the ini
        /// file, the event ID on the event.
        /// </summary>
        protected void RememberValues()
        {
            this.serviceUrl.WriteToIni();
            this.Application.WriteIniSetting(SiCenterIniToken, this.token.Value);
            // The event ID is saved inside a database transaction through SaveEventId, and
            // RunTransactionShowError shows any error that occurs.
            this.RunTransactionShowError(this.SaveEventId, null);
        }

        /// <summary>
        /// Stores the entered event ID (it may be null) in the event config, then saves the event
        /// within the given transaction.
        /// </summary>
        private void SaveEventId(Data.DataTransaction transaction)
        {
            Event evt = this.DataTableCacheGet.Event;
            evt.Config.SiCenterEventId = this.eventId.Value;
            evt.Save(transaction, false, false);
        }
    }

    /// <summary>
    /// Uploads result lists for courses of a single result method, either by hand or on a repeating
    /// timer; subclasses choose the method and the query parameters.
    /// </summary>
    public abstract class SiCenterOrienteeringLoaderViewBaseResults : SiCenterOrienteeringLoaderViewBase, ICourseTypeRestrictedView
    {
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private CourseClassMultiSelectControl coursesClasses;
        private AutoRefreshController write;
        private LogWindow logWindow;

        /// <summary>
        /// Used for both the course filter and the view name.
        /// </summary>
        protected abstract ResultMethod ResultMethod { get; }
        /// <summary>
        /// Builds the query parameters for the results end point from the courses and classes
        /// chosen for the export.
        /// </summary>
        protected abstract KeyValuePair<String, String>[] Parameters(ICourseClass[] selectedCourseClasses);

        public SiCenterOrienteeringLoaderViewBaseResults(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            this.courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(this);
            // The selection list offers only courses that pass CourseAllowed, that is unstaged
            // courses with the matching result method.
            this.courseClassSelectionHelper.AppliesDelegate = this.CourseAllowed;
            this.coursesClasses = new CourseClassMultiSelectControl(this, this.courseClassSelectionHelper, true);

            this.write = new AutoRefreshController(this, true, false);
            this.write.RefreshName = "Write Now";
            this.write.RefreshImage = "Write.gif";
            this.write.SetRange(15, 1, 60, 1);
            // The timer and the Write Now button both call WriteFile; starting or stopping the
            // timer calls StartStopTimer.
            this.write.Refresh = this.WriteFile;
            this.write.StartStop = this.StartStopTimer;

            this.logWindow = new LogWindow(this, true);
            // Only the latest 50 upload and error messages stay visible.
            this.logWindow.MaxMessagesToDisplay = 50;
        }

        public override String GetName()
        {
            return "Orienteering Results Loader " + CommonFunctions.FormatEnumName(this.ResultMethod.ToString());
        }

        /// <summary>
        /// Adds the result-method match to the base rule against staged courses.
        /// </summary>
        public override Boolean CourseAllowed(Course course)
        {
            Boolean any = base.CourseAllowed(course);

            if (course.ResultMethod != this.ResultMethod)
                any = false;

            return any;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            this.courseClassSelectionHelper.GetCourses();
            this.coursesClasses.Configure();

            // Unlocks the controls on every opening, so they never stay disabled from a timer run
            // that has ended.
            this.StartStopTimer(false);
        }

        /// <summary>
        /// Asks for confirmation before leaving only while the timer is running, because leaving
        /// stops it.
        /// </summary>
        protected override String CloseViewQuestion
        {
            get
            {
                if (this.write.Running)
                {
                    return "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?";
                }
                return base.CloseViewQuestion;
            }
        }

        /// <summary>
        /// Starting saves the current settings and then locks them, so every timed upload uses the
        /// same values; stopping unlocks them.
        /// </summary>
        private void StartStopTimer(Boolean running)
        {
            if (running)
                this.RememberValues();
            this.EnableControls(!running);
        }

        /// <summary>
        /// A manual run saves the settings first, while timed runs use the values saved when the
        /// timer started. The method returns true at once while the work runs in the background,
        /// and every exit path calls EndAsyncronousRefresh so the controller knows the run has
        /// finished.
        /// </summary>
        private Boolean WriteFile(Boolean fromTimer)
        {
            this.Application.ClearMessages();

            if (!fromTimer) this.RememberValues();

            this.Application.BackgroundProcess("Exporting", () =>
            {
                try
                {
                    // Exports results for the selected courses and classes only, in IOF XML 3.0,
                    // with an empty membership type list.
                    XmlDocument xmlDocument = IofXmlImportExport.ExportResultList(this.Application,
                        this.DataTableCacheGet.Event,
                        IofXmlImportExport.Version.ThreePointZero,
                        new MembershipTypeConfig.MembershipTypeConfig[] { },
                        CompetitiveFlags.Results, this.coursesClasses.Value, null, false, false, false, false).Xml;

                    // The same selection drives both the export and the query parameters.
                    this.UploadFile("results", xmlDocument, this.Parameters(this.coursesClasses.Value), this.ReportUploadMessage);

                    this.write.EndAsyncronousRefresh();
                }
                catch (Exception ex)
                {
                    this.Application.LogExceptionNonVocal(ex);
                    this.logWindow.LogMessage(this.Application.ExceptionMessage(ex));
                    this.write.EndAsyncronousRefresh();
                }
            }, null,
            (Exception e) =>
            {
                this.Application.LogException(e);
                this.write.EndAsyncronousRefresh();
            });

            return true;
        }

        /// <summary>
        /// Error and non-error messages go to the log window the same way.
        /// </summary>
        private void ReportUploadMessage(String message, Boolean isError)
        {
            this.logWindow.LogMessage(message);
        }

        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }
    }

    /// <summary>
    /// Time-based results view; it sends no extra query parameters.
    /// </summary>
    public class SiCenterOrienteeringLoaderViewResultsTime : SiCenterOrienteeringLoaderViewBaseResults, ICourseTypeRestrictedView
    {
        public SiCenterOrienteeringLoaderViewResultsTime(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override ResultMethod ResultMethod
        {
            get
            {
                return ResultMethod.Time;
            }
        }

        protected override KeyValuePair<String, String>[] Parameters(ICourseClass[] selectedCourseClasses)
        {
            return new KeyValuePair<string, string>[] { };
        }

        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }
    }

    /// <summary>
    /// Points-based results view; its parameters depend on how the selected courses break draws.
    /// </summary>
    public class SiCenterOrienteeringLoaderViewResultsPoints : SiCenterOrienteeringLoaderViewBaseResults, ICourseTypeRestrictedView
    {
        public SiCenterOrienteeringLoaderViewResultsPoints(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override ResultMethod ResultMethod
        {
            get
            {
                return ResultMethod.Points;
            }
        }

        /// <summary>
        /// Example: if any selected course breaks draws by time, this gives
        /// raceType=scoreO and displayMetrics=score,time; otherwise just displayMetrics=score.
        /// </summary>
        protected override KeyValuePair<String, String>[] Parameters(ICourseClass[] selectedCourseClasses)
        {
            // raceType=scoreO is added on every call, whatever is selected.
            List<KeyValuePair<String, String>> pairs = new List<KeyValuePair<string, string>>();

            pairs.Add(new KeyValuePair<string, string>("raceType", "scoreO"));

            List<String> metrics = new List<string>();
            metrics.Add("score");

            // For example, if two courses are selected and only the second breaks draws by time,
            // metrics becomes score,time; if none does, metrics stays score. The break keeps time
            // from being added twice.
            foreach (ICourseClass cc in selectedCourseClasses)
            {
                if (cc.CourseDetails.PointsOptions.DrawResolution == SiTimingBase.CourseConfig.PointsDrawResolution.Time)
                {
                    metrics.Add("time");
                    break;
                }
            }


            pairs.Add(new KeyValuePair<string, string>("displayMetrics", String.Join(",", metrics.ToArray())));

            return pairs.ToArray();
        }

        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }
    }

    /// <summary>
    /// Uploads a user-chosen IOF XML 3.0 course file once to the courses end point, with no query
    /// parameters.
    /// </summary>
    public class SiCenterOrienteeringLoaderViewCourses : SiCenterOrienteeringLoaderViewBase, ICourseTypeRestrictedView, IWriteFileView
    {
        private TextBoxBrowseFile filename;

        public SiCenterOrienteeringLoaderViewCourses(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();

            // File picker limited to the .xml extension.
            this.filename = new TextBoxBrowseFile(this, true);

            this.filename.SetFileExtension(new string[] { ".xml" });
            this.filename.Label = "IOF XML 3.0 Course Data";

            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);


        }

        public override String GetName()
        {
            return "Orienteering Course Loader";
        }

        /// <summary>
        /// Uploads the chosen IOF XML 3.0 course data file to the service's courses end point.
        /// </summary>
        public void WriteFile()
        {
            // Nothing is saved or uploaded unless the view validates. The settings are saved on
            // the calling thread before the background work starts.
            if (!this.ValidateView())
            {
                return;
            }
            this.Application.ClearMessages();
            this.RememberValues();

            XmlDocument xmlDocument = new XmlDocument();
            // Messages are collected during the upload and shown together in the completion
            // callback, joined one per line.
            List<string> messages = new List<string>();
            this.Application.BackgroundProcess("Uploading", () =>
            {
                // The file is read inside the background process, so a load failure is passed to
                // LogException instead of uploading.
                xmlDocument.Load(this.filename.Value);
                this.UploadFile("courses", xmlDocument, new KeyValuePair<string, string>[0], (message, isError) => messages.Add(message));
            }, () =>
            {
                this.Application.ShowMessage(String.Join("\r\n", messages.ToArray()));
            }, this.Application.LogException);
        }

        DataTableCacheGetEvent ICourseTypeRestrictedView.DataTableCacheGet
        {
            get { return this.DataTableCacheGet; }
        }
    }
}
