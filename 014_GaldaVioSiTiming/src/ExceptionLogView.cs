/*
 * Shows the rows of a CSV exception log in a grid, filtered by their age in days, and lets the
 * user open one entry and send it as a report to a web service. The outer view reloads the file
 * whenever it opens, the file path changes or the day filter changes. Column 0 of each CSV row
 * holds an XML-format timestamp and column 1 holds the exception text. Drilling down passes the
 * chosen row to one nested item view, which is created once in the constructor and must be given
 * its row before it is opened.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
namespace GaldaVio.SiTiming
{
    public class ExceptionLogView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView
    {
        /// <summary>
        /// Built once and reused; each drill-down replaces its row before opening it.
        /// </summary>
        private ExceptionLogItemView exceptionView;

        private TextBoxBrowseFile logFile;
        /// <summary>
        /// The value is a maximum age in days: a row is shown only when its calendar-day age is
        /// strictly less than it.
        /// </summary>
        private DropDownList<int> daysToShow;

        private Grid<CSV.Row> grid;

        public ExceptionLogView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            exceptionView = new ExceptionLogItemView(application, this);
        }

        protected override void DelayedBuild()
        {
            logFile = new TextBoxBrowseFile(this, true);
            logFile.Label = "Log File";
            logFile.SetFileExtension(".csv");
            logFile.ChangeDelegate = ChangeLogFile;

            daysToShow = new DropDownList<int>(this);
            daysToShow.Label = "Show";
            daysToShow.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            daysToShow.ChangeDelegate = ChangeDaysToShow;
            List<DropDownList<int>.DropDownListData> data = new List<DropDownList<int>.DropDownListData>();
            data.Add(new DropDownList<int>.DropDownListData("Today", 1));
            data.Add(new DropDownList<int>.DropDownListData("Last week", 7));
            data.Add(new DropDownList<int>.DropDownListData("Last fortnight", 14));
            // No computed day difference reaches int.MaxValue, so this option lets every row
            // through the filter.
            data.Add(new DropDownList<int>.DropDownListData("All", int.MaxValue));
            daysToShow.Data = data.ToArray();

            grid = new Grid<CSV.Row>(this, 2);
            grid.setColumnWidths(150, 500);
            grid.DrillDownDelegate = ShowException;
        }

        public override string GetName()
        {
            return "View Exception Log";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Each time the view opens, the file box is reset to the application's current log
            // file before the grid loads.
            logFile.Value = Application.LogFile;
            RefreshGrid();
        }

        private void ChangeLogFile()
        {
            RefreshGrid();
        }

        private void ChangeDaysToShow()
        {
            RefreshGrid();
        }

        /// <summary>
        /// Rebuilds the whole grid from the file on every call; an empty path gives an empty grid.
        /// </summary>
        private void RefreshGrid()
        {
            List<Grid<CSV.Row>.GridRow> gridRows = new List<Grid<CSV.Row>.GridRow>();
            if(!String.IsNullOrEmpty(logFile.Value))
            {
                try
                {
                    CSV csv = CSV.Read(logFile.Value, 2, false);
                    foreach(CSV.Row row in csv.Rows)
                    {
                        DateTime time = row.Contents[0].DateTimeFromXmlString();
                        // Only the dates are compared, so an entry from 23:59 yesterday gives 1.
                        // With "Today" (1) only age 0 passes, and "Last week" (7) covers today and
                        // the six days before it. A row dated in the future gives a negative age
                        // and always passes.
                        double days = (DateTime.Today - time.Date).TotalDays;
                        if (days < daysToShow.Value)
                        {
                            // The row object is kept as the grid item so that drill-down can reach
                            // its raw columns. The display shows the smart date with an HH:MM:SS
                            // time, then the exception text.
                            gridRows.Add(new Grid<CSV.Row>.GridRow(row, new Date(time).ToSmartString() + " " + TimeFunctions.TimeSpanToTime(time.TimeOfDay, "HH:MM:SS", false), row.Contents[1]));
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A read or parse failure is passed to LogException, and the rows collected
                    // before the failure are still shown.
                    Application.LogException(ex);
                }
            }
            Grid<CSV.Row>.GridRow[] rows = gridRows.ToArray();
            // Reversed so the last line in the file appears at the top of the grid.
            Array.Reverse(rows);
            grid.SetData(rows);
        }

        private void ShowException(CSV.Row row)
        {
            // This must come before OpenView, because the item view's OpenViewShowData reads
            // row.Contents.
            exceptionView.Row = row;
            Application.OpenView(exceptionView);
        }
        
        // A View which shows a single logged exception and can report it
        private class ExceptionLogItemView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, INoLicenceRequiredView
        {
            /// <summary>
            /// Set through the write-only Row property; it must be non-null before the view is
            /// opened.
            /// </summary>
            private CSV.Row row;

            private TextBoxText messageBox;
            private Button send;

            public ExceptionLogItemView(SiTiming application, View parentView)
                : base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                messageBox = new TextBoxText(this);
                messageBox.Length = Int32.MaxValue;
                messageBox.Height = 500;
                // Disabled so the logged text is displayed but cannot be edited.
                messageBox.Enabled = false;

                send = new Button(this);
                send.Text = "Send Report";
                send.ClickDelegate = SendException;
            }

            public override string GetName()
            {
                return "View Exception";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();

                messageBox.Value = row.Contents[1];
                // Sending needs both a valid licence and an admin URL, because SendException reads
                // the licence's club and key and builds its endpoint from AdminBaseUrl.
                send.Enabled = GetLicenceDetails() != null && !String.IsNullOrEmpty(Application.AdminBaseUrl);
            }

            private void SendException()
            {
                try
                {
                    // The service name is appended directly, with no separator added.
                    string url = Application.AdminBaseUrl + "adminmessage.service";

                    NameValueCollection data = new NameValueCollection();
                    LicenceDetails licenceDetails = GetLicenceDetails();
                    data.Add("club", licenceDetails.Club);
                    data.Add("key", licenceDetails.Key);
                    data.Add("messagetype", AdminMessageType.ExceptionReport.ToString());
                    // The timestamp is sent exactly as stored in the CSV, without being parsed
                    // again.
                    data.Add("datetime", row.Contents[0]);

                    // The licence and message fields go in the form data. The delegate writes the
                    // exception text as the request body and returns its content type.
                    WebServiceResult result = WebServiceResult.CallGaldaVioWebService(url, 1, data, null, delegate(System.IO.Stream requestStream)
                        {
                            // Disposing the StreamWriter flushes the text and closes
                            // requestStream.
                            using (System.IO.TextWriter writer = new System.IO.StreamWriter(requestStream))
                            {
                                writer.Write(row.Contents[1]);
                            }
                            return "text/plain";
                        }
                    );

                    if (result.Success)
                    {
                        Application.ShowMessage("Exception reported.");
                    }
                    else
                    {
                        // Each message from the service goes on its own line below a heading.
                        Application.ShowError("The following errors occurred:\r\n\r\n" + String.Join(Environment.NewLine, result.Messages));
                    }
                }
                catch(Exception ex)
                {
                    // Failures such as a network error are passed to LogException instead of being
                    // shown as a message.
                    Application.LogException(ex);
                }
            }

            /// <summary>
            /// Returns null when there is no active licence or the licence is not valid; callers
            /// check for null before using it.
            /// </summary>
            private LicenceDetails GetLicenceDetails()
            {
                if (Application.Database.ActiveLicence != null && Application.Database.ActiveLicence.LicenceDetails.IsValidLicence)
                {
                    return Application.Database.ActiveLicence.LicenceDetails;
                }
                return null;
            }

            public CSV.Row Row
            {
                set
                {
                    row = value;
                }
            }
        }
    }
}
