/*
 * Downloads entries over HTTP and imports them into the current event, either on demand or on a
 * repeating timer. The user sets the service address, API key, event ID and report key; starting
 * the timer or importing by hand saves the event ID and report key onto the event first. Each
 * import runs in the background, passes the CSV body to the shared entries importer, and writes
 * its report or the server's error to the log. Only non-relay events with a single course per
 * entry can open this view.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.WinBase.View;
using System;
using System.IO;
using System.Net;

namespace GaldaVio.SiTiming {
    public class ImportFromSiEntriesView : View<SiTiming,SiTimingDatabase,DataTableCacheGetEvent> {
        private const string DefaultServiceUrl="https://www.sientries.co.uk/api/v1/sitiming/export_to_csv.php";
        /// <summary>
        /// Name of the settings entry that supplies the API key when the view opens.
        /// </summary>
        private const string ApiKeyIniName="SiEntriesApiKey";

        private ServiceUrlControl serviceUrl;
        private TextBoxText apiKey;
        private TextBoxInteger siEntriesEventId;
        private TextBoxText reportKey;
        private AutoRefreshController refreshController;
        private LogWindow logWindow;

        public ImportFromSiEntriesView(SiTiming application,View parentView) : base(application,parentView,false) {
        }
        protected override void DelayedBuild() {
            serviceUrl=new ServiceUrlControl(this,"SiEntriesServiceUrl",DefaultServiceUrl);
            apiKey=new TextBoxText(this);
            apiKey.Label="API Key";
            apiKey.Length=20;
            siEntriesEventId=new TextBoxInteger(this);
            siEntriesEventId.Label="SiEntries Event ID";
            reportKey=new TextBoxText(this);
            reportKey.Label="Report Key";
            reportKey.Length=12;
            // The refresh controller drives both the "Import Now" button and the timed imports,
            // calling StartStop and ImportEntries.
            refreshController=new AutoRefreshController(this,false,false);
            refreshController.RefreshName="Import Now";
            refreshController.RefreshImage="Read.gif";
            refreshController.SetRange(150,10,900,10);
            refreshController.StartQuestions=serviceUrl.StartQuestions;
            refreshController.StartStop=StartStop;
            refreshController.Refresh=ImportEntries;
            logWindow=new LogWindow(this,true);
        }

        public override string GetName() {
            return "Import from SiEntries";
        }
        protected override bool CanShowView() {
            bool ret=base.CanShowView();
            Event ev=DataTableCacheGet.Event;
            if (ev.IsRelay) ret=false;
            if (!ev.IsSingleEventAndSingleCoursePerEntry) ret=false;
            return ret;
        }
        /// <summary>
        /// Fields load from stored settings and from the event, so values saved earlier reappear
        /// when the view opens.
        /// </summary>
        protected override void OpenViewShowData() {
            base.OpenViewShowData();
            serviceUrl.ReadFromIni();
            apiKey.Value=Application.GetIniSetting(ApiKeyIniName);
            Event ev=DataTableCacheGet.Event;
            siEntriesEventId.Value=ev.SiEntriesEventId;
            reportKey.Value=ev.SiEntriesReportKey;
        }
        /// <summary>
        /// Inputs are disabled while the timer runs, so each timed import uses the values saved
        /// when it started.
        /// </summary>
        private void StartStop(bool nowRunning) {
            if (nowRunning) SaveValues();
            RedrawSmoothly(() => {
                serviceUrl.Enabled=!nowRunning;
                apiKey.Enabled=!nowRunning;
                siEntriesEventId.Enabled=!nowRunning;
                reportKey.Enabled=!nowRunning;
            });
        }
        /// <summary>
        /// A manual import saves the current inputs first; timed imports do not save again.
        /// </summary>
        private bool ImportEntries(bool fromTimer) {
            if (!fromTimer) SaveValues();
            Application.BackgroundProcess("Importing",() => {
                string url=serviceUrl.Value+"?ApiKey="+apiKey.Value+"&EventID="+siEntriesEventId.Value+"&ReportKey="+reportKey.Value+"&SiTimingVersion="+Application.Version.ToString();

                HttpWebRequest request=(HttpWebRequest)HttpWebRequest.Create(url);
                request.KeepAlive=true;
                // The timeout is in milliseconds, so 600000 allows ten minutes for a large export.
                request.Timeout=600000;
                request.Method="GET";
                using (HttpWebResponse response=CommonFunctions.GetWebResponse(request)) {
                    string invalidMessage="Invalid web response: "+ ((int)response.StatusCode).ToString()+" - "+response.StatusDescription;
                    switch (response.StatusCode) {
                        // Response bodies may be gzip-compressed, so the read goes through the
                        // helper that allows for it.
                        case HttpStatusCode.OK: using (Stream stream=CommonFunctions.ReadWebResponseAllowForGzip(response)) {
                            ProcessingResultWithCount procRes=ImportExportCSVEntries.ImportEntriesSiEntries(Application,DataTableCacheGet.Event,ImportExportCSVEntries.ColumnOrder.New,stream);
                            logWindow.LogMessage(procRes.Report());
                        } break;
                        // For 400 and 401 the server's own text is shown when there is any; an
                        // empty body falls back to the status code and description.
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Unauthorized:
                            using (Stream stream=response.GetResponseStream()) using (TextReader reader=new StreamReader(stream)) {
                                string content=reader.ReadToEnd();
                                if (!string.IsNullOrEmpty(content)) logWindow.LogMessage(content);
                                else logWindow.LogMessage(invalidMessage);
                            }
                            break;
                        default: logWindow.LogMessage(invalidMessage); break;
                    }
                }
            },() => {
                // Both the success and failure callbacks end the refresh, so the controller is
                // released whatever the outcome.
                refreshController.EndAsyncronousRefresh();
            },(Exception e) => {
                logWindow.LogMessage(Application.ExceptionMessage(e));
                Application.LogExceptionNonVocal(e);
                refreshController.EndAsyncronousRefresh();
            });
            return true;
        }
        /// <summary>
        /// Stores the event ID and report key on the event in a transaction; the API key is not
        /// written here.
        /// </summary>
        private void SaveValues() {
            RunTransaction((DataTransaction transaction) => {
                Event ev=DataTableCacheGet.Event;
                ev.SiEntriesEventId=siEntriesEventId.Value;
                ev.SiEntriesReportKey=reportKey.Value;
                ev.Save(transaction);
            },null,Application.LogException);
        }
    }
}
