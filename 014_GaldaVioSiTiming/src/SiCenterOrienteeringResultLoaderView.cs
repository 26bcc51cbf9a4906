/*
 * Exports an IOF XML 3.0 result list for the selected courses and sends it gzipped in an HTTP POST
 * to a results service. It then polls the returned task once a second until the task reaches an
 * end state, writing each step to the log window. AutoRefreshController runs WriteFile either on
 * its timer or from Write Now. Its StartStop callback saves the service URL, token and event ID,
 * then locks those fields while the timer runs. The URL and token are kept as ini settings, and
 * the event ID is kept in the event's config.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Threading;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
  public class SiCenterOrienteeringResultLoaderView : View<SiTiming>, ICourseTypeRestrictedView
  {
    /// <summary>
    /// Milliseconds to wait before each task-status poll, since Thread.Sleep takes milliseconds.
    /// </summary>
    private const int SleepTime = 1000;
    private const string SiCenterIniToken = "SiCenterToken";

    /// <summary>
    /// Property names are lower case because DataMember without a Name uses the property name as
    /// the JSON key.
    /// </summary>
    [DataContract]
    private class TaskStatusResponse
    {
      [DataMember]
      public int id { get; set; }

      [DataMember]
      public string status { get; set; }

      [DataMember]
      public string message { get; set; }
    }
    /// <summary>
    /// Enum.TryParse without ignoreCase is case-sensitive, so these member names must match the
    /// status strings exactly, such as "in_progress".
    /// </summary>
    private enum TaskStatus
    {
      queued, in_progress, completed, failed, aborted
    }
    private DataContractJsonSerializer responseSerialiser;

    // Controls
    private CourseClassSelectionHelper courseClassSelectionHelper;
    private ServiceUrlControl serviceUrl;
    private TextBoxText token;
    private TextBoxInteger eventId;
    private CourseClassMultiSelectControl coursesClasses;
    private AutoRefreshController write;
    private LogWindow logWindow;

    public SiCenterOrienteeringResultLoaderView(SiTiming application, View parentView) :
      base(application, parentView, false)
    {
    }

    protected override void DelayedBuild()
    {
      // Serialiser
      responseSerialiser = new DataContractJsonSerializer(typeof(TaskStatusResponse));

      // Controls
      courseClassSelectionHelper = new CourseClassSelectionHelper();
      // Limits the course choice to courses that pass CourseAllowed.
      courseClassSelectionHelper.AppliesDelegate = CourseAllowed;

      serviceUrl = new ServiceUrlControl(this, "SiCenterOrienteeringServiceUrl", "https://center.example/api/rest/v1");

      token = new TextBoxText(this);
      token.Label = "Token";

      eventId = new TextBoxInteger(this);
      eventId.Label = "Center Event ID";

      coursesClasses = new CourseClassMultiSelectControl(this, courseClassSelectionHelper);

      write = new AutoRefreshController(this, true, false);   //  No automatic save
      write.RefreshName = "Write Now";
      write.RefreshImage = "Write.gif";
      write.SetRange(15, 1, 60, 1);
      // Both callbacks are wired here: a manual or timed write calls WriteFile, and starting or
      // stopping the timer calls StartStopTimer.
      write.Refresh = WriteFile;
      write.StartStop = StartStopTimer;

      logWindow = new LogWindow(this, true);
      logWindow.MaxMessagesToDisplay = 50;
    }

    public override string GetName()
    {
      return "Orienteering Results Loader";
    }

    /// <summary>
    /// For example, a single-stage mass-start course returns true, a staged course returns false
    /// whatever its result method, and any other result method returns false.
    /// </summary>
    public bool CourseAllowed(Course course)
    {
      // Require a course with a result method of Mass Start, and forbid multi-stage courses
      if (course.UseStages)
        return false;
      if (course.ResultMethod == ResultMethod.MassStart)
        return true;

      return false;
    }

    protected override bool CanShowView()
    {
      bool canShow = base.CanShowView();
      // The view is also hidden when the IOF XML view cannot be shown for the combined event.
      if (!IofXmlImportExport.CanShowIofXmlView(DataTableCacheGet<CombinedEvent>()))
        canShow = false;

      return canShow;
    }

    protected override void OpenViewShowData()
    {
      base.OpenViewShowData();

      Event ev = DataTableCacheGet<Event>();
      courseClassSelectionHelper.GetCourses(ev);

      // Get controls from config
      serviceUrl.ReadFromIni();
      token.Value = Application.GetIniSetting(SiCenterIniToken);
      eventId.Value = ev.Config.SiCenterEventId;
      coursesClasses.Configure();

      // Starts in the stopped state: the fields are enabled and nothing is saved.
      StartStopTimer(false);
    }

    protected override string CloseViewQuestion
    {
      get
      {
        if (write.Running)
          return "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?";

        return base.CloseViewQuestion;
      }
    }

    private void StartStopTimer(bool running)
    {
      // Values are saved only when the timer starts, so every timed write uses what was saved
      // then.
      if (running)
        RememberValues();

      ConfigureControls(running);
    }

    /// <summary>
    /// Only the connection fields are locked; the course selection stays editable while the timer
    /// runs.
    /// </summary>
    private void ConfigureControls(bool running)
    {
      serviceUrl.Enabled = !running;
      token.Enabled = !running;
      eventId.Enabled = !running;
    }

    private void RememberValues()
    {
      // Remember values
      serviceUrl.WriteToIni();
      Application.WriteIniSetting(SiCenterIniToken, token.Value);

      Database db = (Database)Application.Database;
      db.RunTransaction(delegate(DataTransaction transaction)
      {
        Event savedEvent = DataTableCacheGet<Event>();
        savedEvent.Config.SiCenterEventId = eventId.Value;
        savedEvent.Save(transaction, false, false);
      },
      null, Application.LogException);
    }

    private bool WriteFile(bool fromTimer)
    {
      Application.ClearMessages();

      // A manual write has not gone through StartStopTimer(true), so the current values are saved
      // here first.
      if (!fromTimer)
        RememberValues();

      // export on worker thread
      XmlDocument objXML = null;
      Application.BackgroundProcess("Exporting", delegate
      {
        Event ev = DataTableCacheGet<Event>();
        objXML = IofXmlImportExport.ExportResultList(Application, ev, IofXmlImportExport.Version.V3_0, new MembershipType[] { }, CompetitiveFlags.CompetitiveOnly, coursesClasses.Value, null, false, false, false, false).Xml;

        // An exception from the export above is outside this try, so it reaches the delegate
        // passed as BackgroundProcess's last argument.
        try
        {
          int? uploadId = null;

          // Create POST http request to upload data - local scope to release streams quickly when done
          {
            // For example, a base URL plus event 123 gives ".../events/123/results".
            string url = serviceUrl.Value + "/events/" + eventId.Value.Value.ToString() + "/results";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.KeepAlive = false;
            req.Headers.Add("Authorization", "bearer " + token.Value);
            req.Method = "POST";
            req.ContentType = "application/xml;charset=UTF-8";
            req.Headers.Add("X-Content-Format", "iofxml30");
            req.Headers.Add("Content-Encoding", "gzip");

            using (Stream requestStream = req.GetRequestStream())
            {
              // The GZipStream is disposed before Flush, so the gzip footer is written into the
              // request body before that stream closes.
              using (GZipStream gzipStream = new GZipStream(requestStream, CompressionMode.Compress))
              {
                // Write the file data directly to the HTTP request stream
                objXML.Save(gzipStream);
              }
              requestStream.Flush();
            }

            using (HttpWebResponse webResponse = CommonFunctions.GetWebResponse(req, null))
            {
              HttpStatusCode status = webResponse.StatusCode;
              // Only 202 Accepted counts as success; any other status is logged together with the
              // response body.
              if (status == HttpStatusCode.Accepted)
              {
                // OK - extract task ID
                int taskId;
                string taskIdValue = webResponse.Headers.Get("X-Async-Task-Id");
                // When the task-ID header is missing or not numeric, uploadId stays null and no
                // polling is done.
                if (String.IsNullOrEmpty(taskIdValue))
                  logWindow.LogMessage("No task ID returned!");
                else if (!int.TryParse(taskIdValue, out taskId))
                  logWindow.LogMessage("Task ID not numeric!");
                else
                {
                  uploadId = new Nullable<int>(taskId);
                  logWindow.LogMessage("File accepted");
                }
              }
              else
              {
                // Not OK
                StringBuilder sb = new StringBuilder();
                sb.Append("HTTP Status Code: ");
                sb.Append(status.ToString());
                sb.Append(" ");

                using (Stream responseStream = webResponse.GetResponseStream())
                {
                  StreamReader responseReader = new StreamReader(responseStream);
                  // Line breaks are replaced with spaces so the server's reply fits on a single
                  // log line.
                  sb.Append(responseReader.ReadToEnd().Replace("\r\n", " "));
                }

                logWindow.LogMessage(sb.ToString());
              }
            }
          }

          // Poll for results if we have a task
          if (uploadId.HasValue)
          {
            // The loop sleeps before each request, so the first status check comes one second
            // after the upload.
            bool complete = false;
            do
            {
              // Sleep for a second
              Thread.Sleep(SleepTime);

              // Poll for completed task
              string url = serviceUrl.Value + "/tasks/" + uploadId.Value.ToString();
              HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
              req.KeepAlive = false;
              req.Headers.Add("Authorization", "bearer " + token.Value);
              req.Method = "GET";

              using (HttpWebResponse webResponse = CommonFunctions.GetWebResponse(req, HttpStatusCode.OK))
              using (Stream responseStream = webResponse.GetResponseStream())
              {
                TaskStatusResponse response = responseSerialiser.ReadObject(responseStream) as TaskStatusResponse;
                TaskStatus status;
                // An unrecognised status ends polling, because without this no end state could
                // ever be reached.
                if (!Enum.TryParse(response.status, out status))
                {
                  logWindow.LogMessage("Unknown task status: " + response.status);
                  complete = true;
                }
                else
                {
                  StringBuilder sb = new StringBuilder();
                  sb.Append("Results upload ");
                  sb.Append(response.status);
                  if (!String.IsNullOrEmpty(response.message))
                  {
                    sb.Append(" - ");
                    sb.Append(response.message);
                  }

                  logWindow.LogMessage(sb.ToString());

                  // Keep looping until either completed, failed or aborted
                  switch (status)
                  {
                    // These are the end states; queued and in_progress keep the loop running.
                    case TaskStatus.completed:
                    case TaskStatus.failed:
                    case TaskStatus.aborted:
                      complete = true;
                      break;

                    // Otherwise continue looping
                    default:
                      break;
                  }
                }
              }
            } while (!complete);
          }

          // Each path through this delegate, including the catch below, ends the controller's
          // asynchronous refresh.
          write.EndAsyncronousRefresh();
        }
        catch (Exception e)
        {
          // Upload errors are logged without a dialog and shown in the log window.
          Application.LogExceptionNonVocal(e);
          logWindow.LogMessage(Application.ExceptionMessage(e));
          write.EndAsyncronousRefresh();
        }
      },
      null,
      delegate(Exception e)
      {
        // Exception during export
        Application.LogException(e);
        write.EndAsyncronousRefresh();
      });

      // Returns at once; the export and upload carry on in the background process.
      return true;
    }
  }
}
