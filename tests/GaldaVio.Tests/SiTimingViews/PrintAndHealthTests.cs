// 014 SiTiming: Print Start List on entries with allocated start times (behind the licence check),
// the files the program opens that ship with it (Install SQL Server's licence-terms text, Database Settings'
// software agreement), the password Install SQL Server keeps for Add Database Connection and Database Health's
// file sizes from the SQL Server stand-in. Uses Harness.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GaldaVio.Base;
using GaldaVio.SiTiming;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace GaldaVioTests.SiTimingViews
{
    [Collection("Database")]
    public class SiTimingViews_PrintAndHealthTests : IDisposable
    {
        private readonly SiTimingViewHarness h = new SiTimingViewHarness();

        public void Dispose()
        {
            h.Dispose();
        }

        /// <summary>The info and error messages the toolbar has shown, as its message history holds them.</summary>
        private List<string> Messages()
        {
            return h.Ui(() => new List<string>((List<string>)SiTimingViewHarness.Field(SiTimingViewHarness.Field(h.App, "toolbar"), "previousMessages")));
        }

        [Fact]
        public void PrintStartListPrintsEachEntryAtItsAllocatedStartTime()
        {
            Event eventObj = h.CreateEvent("Start Times", useAllocatedStartTimes: true);
            Class blue = h.AddCourse(eventObj, "Blue");
            h.AddCourseControl(Course.GetById(eventObj, blue.Course.ID).Variants[0], h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            EntryEvent ann = h.AddEntry(eventObj, blue, "Ann", "Lee", 1001);
            EntryEvent bob = h.AddEntry(eventObj, blue, "Bob", "Hay", 1002);
            h.Run(t =>
            {
                ann.AllocatedStartTime = new TimeSpan(10, 2, 0);
                ann.Save(t);
                bob.AllocatedStartTime = new TimeSpan(10, 0, 0);
                bob.Save(t);
            });
            eventObj = CombinedEvent.GetById(h.Db, eventObj.CombinedEvent.ID).Events[0];
            var view = h.Make(() => new PrintStartListView(h.App, h.EventHost(eventObj)));
            h.Open(view);
            // All courses ticked, as Select All ticks them.
            h.Ui(() => ((List<CheckBoxList<ICourseClass>>)SiTimingViewHarness.Field(SiTimingViewHarness.Field(view, "courseClasses"), "courseClasses"))[0].SetAllValues(true));

            string text;
            using (MemoryStream pdf = new MemoryStream())
            {
                PrintJobBase job = (PrintJobBase)h.Call(view, "Print", PrintJobParameters.CreateForPdfStream(h.App, pdf, false));
                job.Print();
                Assert.Empty(job.Errors);
                pdf.Position = 0;
                StringBuilder content = new StringBuilder();
                using (PdfDocument document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                {
                    foreach (PdfPage page in document.Pages)
                        for (int i = 0; i < page.Contents.Elements.Count; i++)
                            content.Append(Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
                }
                text = content.ToString();
            }

            // For the start official: in start time order, each start time with its entry.
            int bobAt = text.IndexOf("(Bob Hay)");
            int annAt = text.IndexOf("(Ann Lee)");
            Assert.True(bobAt >= 0 && annAt > bobAt, text);
            Assert.True(text.IndexOf("(10:00:00)") >= 0 && text.IndexOf("(10:00:00)") < bobAt, text);
            Assert.True(text.IndexOf("(10:02:00)") > bobAt && text.IndexOf("(10:02:00)") < annAt, text);
        }

        /// <summary>
        /// Splits Print by SI-Card with its certificate option ticked prints a certificate for a final
        /// result only, not while an interim result (at a radio control) is chosen. The event's layout
        /// holds no items, so each certificate the station tries to print leaves the layout error in the log.
        /// </summary>
        [Fact]
        public void SplitsPrintPrintsACertificateForAFinalResultOnly()
        {
            Event eventObj = h.CreateEvent("Certificates");
            Class blue = h.AddCourse(eventObj, "Blue");
            CourseVariant variant = Course.GetById(eventObj, blue.Course.ID).Variants[0];
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 1, StationMode.Start), 0);
            ControlMaster radio = h.AddControlMaster(eventObj, 31);
            h.Run(t =>
            {
                radio.InterimResults = true;
                radio.Save(t);
            });
            h.AddCourseControl(variant, radio, 1);
            h.AddCourseControl(variant, h.AddControlMaster(eventObj, 2, StationMode.Finish), 1000);
            EntryEvent ann = h.AddEntry(eventObj, Class.GetById(eventObj, blue.ID), "Ann", "Lee", 1001);
            h.AddReadout(ann, SiTimingViewHarness.Punch(1001, 1, StationMode.Start, 10, 0), SiTimingViewHarness.Punch(1001, 31, StationMode.Control, 10, 5),
                SiTimingViewHarness.Punch(1001, 2, StationMode.Finish, 10, 20));
            ann = EntryEvent.GetById(eventObj, ann.ID);
            eventObj.CertificateLayoutRaw = "<CertificateLayout />";
            var view = h.Make(() => new SplitsPrintSerialView(h.App, h.EventHost(eventObj), false));
            h.Open(view);
            var control = (SplitsPrintAndDisplayControl)SiTimingViewHarness.Field(view, "splitsPrintAndDisplayControl");
            var interim = (InterimResultsControl)SiTimingViewHarness.Field(control, "interimResults");
            h.Ui(() =>
            {
                ((CheckBoxList<SplitsPrintOptions>)SiTimingViewHarness.Field(control, "splitsPrintOptions")).ValueFlags = SplitsPrintOptions.PrintCertificate;
                ((TextBoxBrowsePrinter)SiTimingViewHarness.Field(control, "certificatePrinter")).Value = new ConnectionString("PrintType=PDF");
            });
            var data = new SplitsPrintAndDisplayControl.ProcessedData(1001, ann.SiCards[0]);

            Assert.Contains("Cannot retrieve certificate layout", h.LogWrittenBy(() => h.Ui(() => control.PostFinishedMessages(data))));

            var atRadio = Array.Find(((DropDownList<InterimResultSettings>)SiTimingViewHarness.Field(interim, "resultsAt")).Data, item => item.Data != null).Data;
            h.Ui(() => interim.Value = atRadio);
            Assert.False(control.InterimResultIsFinal);
            Assert.DoesNotContain("Cannot retrieve certificate layout", h.LogWrittenBy(() => h.Ui(() => control.PostFinishedMessages(data))));
        }

        [Fact]
        public void InstallSqlServerShowsItsLicenceTermsAndTheSoftwareAgreementShipsBesideTheProgram()
        {
            var view = h.Make(() => new InstallSQLServerView<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>(h.App, new Host<DataTableCacheGetNoDatabase>(h.App, null)));
            // A view the program opens without a database or licence: opened as the start view's link opens it.
            h.Ui(() => h.App.OpenView(view));

            Assert.Same(view, h.App.CurrentOpenView);
            string terms = h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, "eula")).Value);
            Assert.Contains("SQL Server", terms);
            Assert.Contains("licence terms", terms);

            // Install keeps the password it is given for Add Database Connection, not as plain text
            // in the ini file (the download then fails: there is no download server here).
            h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(view, "password")).Value = "Timing-2024");
            h.Call(view, "StartInstall");
            h.WaitForBackground();
            Assert.DoesNotContain("Timing-2024", File.ReadAllText((string)SiTimingViewHarness.Field(h.App, "iniFile")));
            var add = h.Make(() => new AddModifyDatabaseConnectionView<SiTiming, SiTimingDatabase, DataTableCacheGetNoDatabase>(h.App, null));
            h.Ui(() => h.App.OpenView(add));
            Assert.Equal("Timing-2024", h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(add, "password")).Value));

            // View Software Agreement opens Licence.rtf from the program's folder.
            string agreement = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licence.rtf");
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiTiming.exe")));
            Assert.StartsWith("{\\rtf1", File.ReadAllText(agreement));
        }

        [Fact]
        public void DatabaseHealthShowsTheDataAndLogFileSizes()
        {
            var view = h.Make(() => new DatabaseConfigurationView(h.App, h.SingletonHost()));
            h.Ui(() => h.App.OpenView(view));

            Assert.Same(view, h.App.CurrentOpenView);
            Assert.DoesNotContain(Messages(), message => message.Contains("ERROR"));
            var rows = (System.Collections.IDictionary)SiTimingViewHarness.Field(view, "sqlServerFileRows");
            foreach (bool isLog in new[] { false, true })
            {
                object row = rows[isLog];
                Assert.Equal(isLog ? "Log" : "Data", h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(row, "type")).Value));
                double size = double.Parse(h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(row, "size")).Value));
                double used = double.Parse(h.Ui(() => ((TextBoxText)SiTimingViewHarness.Field(row, "used")).Value));
                Assert.True(size > 0 && used >= 0 && used < size, (isLog ? "log " : "data ") + used + " of " + size + " MB");
            }
            // The health the settings show agrees.
            Assert.False(h.Db.DatabaseInformation.NearlyFull);
        }
    }
}
