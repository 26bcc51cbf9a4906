// 014 SiTiming: the harness the tests of this folder share. It runs SiTiming's own
// application (main form, toolbar, message loop: WinApplication.InitialiseApplication) on the tests' window
// thread (TestAssembly.cs), with its user files in a folder of the test's own,
// opens a new event database on the SQL Server stand-in (stubs/SqlServer -> PostgreSQL, role
// galdavio/galdavio as .ci/start-servers makes it), and opens a view the way the application does
// (WinApplication.DoOpenView) but without SiTiming.CheckViewForShowOrOpen: the licence check stays in
// force in the program, and the tests work behind it. The database holds no licence, so the rows whose
// save is licence-checked (the event, download punches) are written straight into the database (LicenceCheckedRows); every other row goes through the model as the program writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using Xunit;
using View = GaldaVio.WinBase.View;

namespace GaldaVioTests.SiTimingViews
{
    /// <summary>
    /// A view that only holds records in the view cache for the view under test, as the program's
    /// parent views do.
    /// </summary>
    public class Host<T> : View<SiTiming, SiTimingDatabase, T> where T : View.DataTableCacheGetBase
    {
        public Host(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
        }

        public override string GetName()
        {
            return "Test Host";
        }
    }

    public sealed class SiTimingViewHarness : IDisposable
    {
        private static readonly BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private readonly string databaseName = "SiTimingViews_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ConnectionString connectionString;

        private readonly Form mainForm;
        private readonly ManualResetEvent closed = new ManualResetEvent(false);
        private readonly string appData = Path.Combine(Path.GetTempPath(), "sitimingviews-" + Guid.NewGuid().ToString("N"));
        private readonly string oldAppData = Environment.GetEnvironmentVariable("APPDATA");
        private readonly string oldLocalAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
        private Exception runFailure;

        public SiTimingViewHarness()
        {
            connectionString = new ConnectionString("server=127.0.0.1,5432;database=" + databaseName + ";uid=galdavio;pwd=galdavio");
            // The program's user files (ini, exception log) go to a folder of this test's own.
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(appData, "local"));

            // The program runs on the tests' one window thread (TestAssembly.cs), as StartTests runs it.
            App = (SiTiming)Activator.CreateInstance(typeof(SiTiming), true);
            MethodInfo initialise = typeof(WinApplication).GetMethod("InitialiseApplication", Internal);
            GaldaVio.Tests.WindowThread.Post(() =>
            {
                try { initialise.Invoke(App, null); }
                catch (Exception e) { runFailure = e; }
                finally { closed.Set(); }
            });
            DateTime deadline = DateTime.Now.AddSeconds(60);
            // Until the start view has opened: it closes any database open by then.
            while (App.CurrentOpenView == null || App.CurrentOpenView.IsOpening)
            {
                if (DateTime.Now > deadline || closed.WaitOne(0)) throw new TimeoutException("SiTiming did not open its start view: " + runFailure);
                Thread.Sleep(100);
            }
            mainForm = (Form)typeof(WinApplication).GetField("mainForm", Internal).GetValue(App);

            // The start view's path: missing (4060), created, opened and brought up to date.
            Assert.True(Db.Open(connectionString).WasDbNotExistException);
            Assert.Null(Database.CreateDatabase(connectionString));
            Assert.True(Db.Open(connectionString).HasOpened);
            Run(Db.MakeDatabaseUpToDate);
        }

        public SiTiming App { get; private set; }

        /// <summary>
        /// Writes the active licence row directly, with a key that LicenceDetails refuses (nothing makes it valid), and
        /// reopens the database so the program loads it as on any open: for the jobs that read the licence's club and key.
        /// </summary>
        public Licence WriteLicence(string club, string key = "NOT-A-VALID-KEY")
        {
            LicenceCheckedRows.Insert(databaseName, "Licence", "ID", Guid.NewGuid(), "Club", club, "LicenceKey", key, "Active", (short)1);
            Db.Close();
            Assert.True(Db.Open(connectionString).HasOpened);
            Assert.False(Db.ActiveLicence.LicenceDetails.IsValidLicence);
            return Db.ActiveLicence;
        }


        public SiTimingDatabase Db
        {
            get { return App.Database; }
        }

        public void Dispose()
        {
            try
            {
                // As the user answering Yes to the exit question, so a view asking one (a running
                // feed) does not keep the window open.
                Ui(() =>
                {
                    typeof(WinApplication).GetField("justSaidYesToExitQuestion", Internal).SetValue(App, true);
                    System.Windows.Forms.Application.Exit();
                });
            }
            catch (Exception)
            {
                // the loop may already have ended
            }
            closed.WaitOne(20000);
            if (Db.IsOpen) Db.Close();
            try { Database.DropDatabase(connectionString); } catch (Exception) { }
            Environment.SetEnvironmentVariable("APPDATA", oldAppData);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocalAppData);
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        /// <summary>Runs on the application's own thread, as its views expect.</summary>
        public T Ui<T>(Func<T> func)
        {
            T result = default(T);
            Exception failure = null;
            mainForm.Invoke((MethodInvoker)delegate
            {
                try { result = func(); }
                catch (Exception e) { failure = e; }
            });
            // Thrown again here as it was thrown there, so a test can assert on it.
            if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            return result;
        }

        public void Ui(Action action)
        {
            Ui(() => { action(); return 0; });
        }

        /// <summary>One transaction; a failure fails the test.</summary>
        public void Run(Database.TransactionDataChangesDelegate changes)
        {
            Exception failure = null;
            Db.RunTransaction(changes, null, e => failure = e);
            if (failure != null) throw new InvalidOperationException("Fixture transaction: " + failure.Message, failure);
        }

        #region fixture data

        /// <summary>SQL written straight into the stand-in database through the stand-in's own connection.</summary>
        public void Sql(string sql)
        {
            Type type = typeof(Database).Assembly.GetType("System.Data.SqlClient.SqlConnection", true);
            using (DbConnection connection = (DbConnection)Activator.CreateInstance(type, connectionString.ToString()))
            {
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A single event, set up as the event wizard's running template sets its combined event:
        /// one competitor per entry, named competitors, one SI-Card per competitor.
        /// </summary>
        public Event CreateEvent(string name, bool isRelay = false, bool useAllocatedStartTimes = false, Action<CombinedEvent> configure = null)
        {
            CombinedEvent combinedEvent = null;
            Run(t =>
            {
                combinedEvent = new CombinedEvent(Db);
                combinedEvent.IsSingleEvent = true;
                combinedEvent.Name = name;
                var nameStyle = new GaldaVio.SiTimingBase.NameStyleConfig.NameStyleConfig();
                nameStyle.UseCompetitorNames = new GaldaVio.SiTimingBase.NameStyleConfig.NameStyleConfigUseCompetitorNames();
                nameStyle.UseCompetitorNames.CompetitorNameStyle = NameStyleType.CompetitorNameStyleStandard;
                nameStyle.UseCompetitorNames.EntryNameStyle = new[] { new GaldaVio.SiTimingBase.NameStyleConfig.EntryNameStyle { Type = GaldaVio.SiTimingBase.NameStyleConfig.EntryNameStyleType.AutomaticallyGenerateFromCompetitorNames, Separator = "/" } };
                combinedEvent.NameStyleConfig = nameStyle;
                combinedEvent.SetTimeFormats("HH:MM:SS", "HH:MM:SS");
                combinedEvent.MaxNumberCompetitors = 1;
                combinedEvent.CardAllocation = Array.Find(CardAllocation.GetApplicable(1), allocation => allocation.SpecificCompetitor && allocation.OneOnly);
                if (configure != null) configure(combinedEvent);
                combinedEvent.Save(t);
            });

            // Saving an event asks for a licence (CheckDateForSave), so its row is written directly: one
            // download per card, all card types, punches of the day, as the event templates leave a new event.
            LicenceCheckedRows.InsertEvent(databaseName, combinedEvent.ID, name, DateTime.Today, MaxDuration.Hour12, isRelay, useAllocatedStartTimes);
            return CombinedEvent.GetById(Db, combinedEvent.ID).Events[0];
        }

        /// <summary>A course with its one variant and its default class, as Add Course makes them.</summary>
        public Class AddCourse(Event eventObj, string name, ResultMethod resultMethod = ResultMethod.Time)
        {
            Class classObj = null;
            Run(t =>
            {
                Course course = new Course(eventObj);
                new CourseVariant(course, false);
                course.Name = name;
                course.ResultMethodExtraOptions = new ResultMethodExtraOptions(resultMethod, false, false);
                course.SaveAndVariants(t);
                classObj = Class.CreateDefaultClass(course);
                classObj.Save(t, false, false);
            });
            return Class.GetById(eventObj, classObj.ID);
        }

        /// <summary>A control master with one control station of this code.</summary>
        public ControlMaster AddControlMaster(Event eventObj, int code, StationMode mode = StationMode.Control)
        {
            ControlMaster controlMaster = null;
            Run(t =>
            {
                controlMaster = new ControlMaster(eventObj, false);
                controlMaster.PublishedCode = code.ToString();
                controlMaster.Description = "Control " + code;
                controlMaster.StationsConfig = new[] { new GaldaVio.SiTimingBase.ControlMasterConfig.Station { StationMode = mode, ElectronicCode = code } };
                controlMaster.Save(t);
            });
            return controlMaster;
        }

        /// <summary>
        /// The read-out station (code 10): a stop control, so a card read out there counts as
        /// returned, as the event's default download control master does.
        /// </summary>
        public ControlMaster AddDownloadControl(Event eventObj)
        {
            ControlMaster download = AddControlMaster(eventObj, 10, StationMode.RDO);
            Run(t =>
            {
                download.StopControl = true;
                download.Save(t);
            });
            return download;
        }

        public CourseControl AddCourseControl(CourseVariant variant, ControlMaster controlMaster, int number)
        {
            CourseControl courseControl = null;
            Run(t =>
            {
                courseControl = new CourseControl(variant, false);
                courseControl.ControlMaster = controlMaster;
                courseControl.Number = number;
                courseControl.ControlType = GaldaVio.SiTimingBase.ControlType.None;
                courseControl.Save(t);
            });
            return courseControl;
        }

        /// <summary>One named competitor in the class, with an SI-Card when a number is given.</summary>
        public EntryEvent AddEntry(Event eventObj, Class classObj, string forename, string surname, int? cardNumber = null)
        {
            EntryEvent entryEvent = null;
            Run(t =>
            {
                Entry entry = new Entry(eventObj.CombinedEvent);
                entry.Save(t);
                Competitor competitor = new Competitor(entry, 1);
                competitor.ForenameSurname = new ForenameSurname(forename, surname);
                competitor.Save(t);
                entryEvent = new EntryEvent(entry, new EntryEventKey(eventObj, 1));
                entryEvent.Class = classObj;
                entryEvent.Save(t);
                if (cardNumber != null)
                {
                    // One card per specific competitor, as the entry views give it.
                    SiCard siCard = new SiCard(entryEvent, cardNumber.Value);
                    siCard.Competitor = competitor;
                    siCard.Save(t);
                }
            });
            return EntryEvent.GetById(eventObj, entryEvent.ID);
        }

        /// <summary>A station punch of today, as a card's memory holds it.</summary>
        public static PunchData Punch(int cardNumber, int code, StationMode mode, int hours, int minutes)
        {
            PunchData punch = new PunchData(cardNumber, new PunchDateTime(new TimeSpan(hours, minutes, 0), DateTime.Today), code, mode);
            punch.PunchStatus = PunchDataStatus.Electronic;
            return punch;
        }

        /// <summary>
        /// A read-out of the entry's first card holding these punches, claimed by that card, as the download
        /// job stores one: the download through the model, its punches (their save is licence-checked) written
        /// directly with the values their save writes, then the card's link on the download loaded back.
        /// </summary>
        public void AddReadout(EntryEvent entryEvent, params PunchData[] punches)
        {
            SiCard siCard = entryEvent.SiCards[0];
            DownloadData data = new DownloadData(siCard.CardNumber, PunchDataStatus.Electronic);
            foreach (PunchData punch in punches) data.AddPunch(punch);
            Download read = new Download(entryEvent.Event, data);
            Run(t => read.Save(t));
            LicenceCheckedRows.InsertPunches(databaseName, read);
            Download download = Download.GetById(entryEvent.Event, read.ID);
            Run(t => new SiCardDownload(siCard, download).Save(t));
        }

        #endregion

        #region views

        /// <summary>The singleton record above the views that need no event (the card archive import, Database Health).</summary>
        public Host<DataTableCacheGetSingleton> SingletonHost()
        {
            return Ui(() =>
            {
                var noDatabase = new Host<DataTableCacheGetNoDatabase>(App, null);
                new DataTableCacheSetSingleton(noDatabase, Singleton.GetSingleton(Db));
                return new Host<DataTableCacheGetSingleton>(App, noDatabase);
            });
        }

        /// <summary>The record chain above an event's views: singleton, combined event, event.</summary>
        public Host<DataTableCacheGetEvent> EventHost(Event eventObj)
        {
            Host<DataTableCacheGetSingleton> singleton = SingletonHost();
            return Ui(() =>
            {
                new DataTableCacheSetCombinedEvent(singleton, eventObj.CombinedEvent);
                var combinedEvent = new Host<DataTableCacheGetCombinedEvent>(App, singleton);
                new DataTableCacheSetEvent<DataTableCacheGetCombinedEvent>(combinedEvent, eventObj);
                return new Host<DataTableCacheGetEvent>(App, combinedEvent);
            });
        }

        /// <summary>An entry's views sit under the event with the entry and its entry event chosen.</summary>
        public Host<DataTableCacheGetEvent> EntryHost(EntryEvent entryEvent)
        {
            Host<DataTableCacheGetEvent> host = EventHost(entryEvent.Event);
            Ui(() => DataTableCacheSetEntryAndEntryEvent<DataTableCacheGetEvent>.SetEntryAndEntryEvent(host, entryEvent));
            return host;
        }

        /// <summary>A course variant's views sit under the event with the course and variant chosen.</summary>
        public Host<DataTableCacheGetCourse> CourseVariantHost(CourseVariant variant)
        {
            Host<DataTableCacheGetEvent> eventHost = EventHost(variant.Course.Event);
            return Ui(() =>
            {
                new DataTableCacheSetCourse(eventHost, variant.Course);
                var courseHost = new Host<DataTableCacheGetCourse>(App, eventHost);
                new DataTableCacheSetCourseVariant(courseHost, variant);
                return courseHost;
            });
        }

        /// <summary>Made on the UI thread, as the application makes its views.</summary>
        public TView Make<TView>(Func<TView> create) where TView : View
        {
            return Ui(create);
        }

        /// <summary>
        /// Builds and opens the view as WinApplication.OpenView does once its checks pass, closing the
        /// view open before it. The program itself refuses the view: the database holds no licence.
        /// </summary>
        public void Open(View view)
        {
            Ui(() =>
            {
                Assert.False(App.CheckViewForShowOrOpen(view, false));
                if (App.CurrentOpenView != null)
                {
                    typeof(WinApplication).GetMethod("DoCloseView", Internal).Invoke(App, new object[] { App.CurrentOpenView });
                }
                typeof(WinApplication).GetMethod("DoOpenView", Internal).Invoke(App, new object[] { view, false });
            });
        }

        /// <summary>
        /// What the application writes to its exception log while the action runs (the log file is
        /// the user's, shared by every run).
        /// </summary>
        public string LogWrittenBy(Action action)
        {
            long before = File.Exists(App.LogFile) ? new FileInfo(App.LogFile).Length : 0;
            action();
            using (FileStream log = new FileStream(App.LogFile, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(log))
            {
                log.Seek(before, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Waits until a view's background job shows the expected text (read on the UI thread, e.g. its log window),
        /// and returns what it shows; fails when it does not within the time.
        /// </summary>
        public string WaitForText(Func<string> shown, string expected, int timeoutMs = 30000)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            string text = Ui(shown) ?? string.Empty;
            while (!text.Contains(expected))
            {
                if (DateTime.Now > deadline) Assert.Fail("\"" + expected + "\" not shown; shown: " + text);
                Thread.Sleep(100);
                text = Ui(shown) ?? string.Empty;
            }
            return text;
        }

        /// <summary>Every control below the parent, at any depth.</summary>
        public static IEnumerable<System.Windows.Forms.Control> AllControls(System.Windows.Forms.Control parent)
        {
            foreach (System.Windows.Forms.Control control in parent.Controls)
            {
                yield return control;
                foreach (System.Windows.Forms.Control inner in AllControls(control)) yield return inner;
            }
        }

        /// <summary>The full text of a button (GetText), which the buttons shorten to fit.</summary>
        public static string FullText(System.Windows.Forms.Button button)
        {
            MethodInfo getText = button.GetType().GetMethod("GetText", Type.EmptyTypes);
            return (getText == null ? button.Text : (string)getText.Invoke(button, null)).Trim();
        }

        /// <summary>A private field of the view (its controls), read on the UI thread.</summary>
        public static object Field(object owner, string name)
        {
            Type type = owner.GetType();
            while (type != null)
            {
                FieldInfo field = type.GetField(name, Internal | BindingFlags.DeclaredOnly);
                if (field != null) return field.GetValue(owner);
                type = type.BaseType;
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls a non-public method of the view on the UI thread.</summary>
        public object Call(object owner, string name, params object[] args)
        {
            return Ui(() =>
            {
                Type type = owner.GetType();
                while (type != null)
                {
                    foreach (MethodInfo method in type.GetMethods(Internal | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name == name && method.GetParameters().Length == args.Length)
                        {
                            try
                            {
                                return method.Invoke(owner, args);
                            }
                            catch (TargetInvocationException e)
                            {
                                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                                throw;
                            }
                        }
                    }
                    type = type.BaseType;
                }
                throw new MissingMethodException(owner.GetType().Name, name);
            });
        }

        /// <summary>
        /// Waits until the application's background process (BackgroundProcess) has ended and its completion has run on
        /// the application's thread.
        /// </summary>
        public void WaitForBackground(int seconds = 60)
        {
            FieldInfo worker = typeof(WinApplication).GetField("backgroundWorker", Internal);
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (Ui(() => worker.GetValue(App) != null))
            {
                if (DateTime.Now > deadline) throw new TimeoutException("The background process did not end.");
                Thread.Sleep(100);
            }
        }

        /// <summary>As the user answering Yes to the question the toolbar shows.</summary>
        public void AnswerYes()
        {
            Ui(() =>
            {
                object toolbar = Field(App, "toolbar");
                toolbar.GetType().GetMethod("Yes", Internal).Invoke(toolbar, null);
            });
        }

        /// <summary>The info and error messages the toolbar has shown, oldest first.</summary>
        public List<string> Messages()
        {
            return Ui(() => new List<string>((List<string>)Field(Field(App, "toolbar"), "previousMessages")));
        }

        /// <summary>The cells of a grid control as shown, row by row.</summary>
        public List<string[]> GridRows(GridNoData grid)
        {
            return Ui(() =>
            {
                GridControl gridControl = (GridControl)Field(grid, "gridControl");
                List<string[]> rows = new List<string[]>();
                foreach (DataGridViewRow row in gridControl.InnerControl.Rows)
                {
                    // Rows beyond the data shown are kept hidden for reuse.
                    if (!row.Visible) continue;
                    List<string> cells = new List<string>();
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        cells.Add(cell.Value == null ? string.Empty : cell.Value.ToString());
                    }
                    rows.Add(cells.ToArray());
                }
                return rows;
            });
        }

        #endregion
    }
}
