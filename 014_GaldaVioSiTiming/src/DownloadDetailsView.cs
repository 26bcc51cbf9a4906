/*
 * Detail view of one download taken from the cache. It shows a one-line description, a grid of the
 * download's punches and, when the licence includes XML exports, a read-only serialised copy.
 * OpenViewShowData sets that visibility and fills everything through RefreshData. A Print Splits
 * action prints the same download to a printer taken from the SplitsPrinter ini setting or picked
 * by the user.
 */
using GaldaVio.Base;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    /// <summary>Download Details View</summary>
    public class DownloadDetailsView<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetEvent, IDataTableCacheGetDownload
    {
        private DataLabel downloadDescr;
        private GridNoData punches;
        private TextBoxText serialised;

        /// <summary>Download Details View</summary>
        public DownloadDetailsView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {}

        /// <summary>Get a list of all available actions</summary>
        protected override Action[] Actions
        {
            get
            {
                return new List<Action>(base.Actions)
                {
                    new Action("Print Splits", "Print.gif", PrintSplits)
                }.ToArray();
            }
        }

        /// <summary>Called to build the view, but after the constructor.</summary>
        protected override void DelayedBuild()
        {
            downloadDescr = new DataLabel(this);

            // Four columns: code, punch date/time, calculated time of day and visited order; these
            // widths and the row arrays built in RefreshData must keep the same count.
            punches = new GridNoData(this, 4);
            punches.setColumnWidths(new int[] { 80, 150, 100, 50 });

            serialised = new TextBoxText(this);
            serialised.Height = 250;
            // Disabled so the serialised text is shown but not edited.
            serialised.Enabled = false;
        }

        /// <summary>Get the view's name</summary>
        public override string GetName()
        {
            return "Download Details";
        }

        /// <summary>Open the view, showing data</summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            serialised.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.XmlExports);
            RefreshData();
        }

        /// <summary>Refresh the data being shown</summary>
        protected void RefreshData()
        {
            Download download = DataTableCacheGet.Download;

            List<string> downloadDetails = new List<string>();
            downloadDetails.Add(download.CardNumber.ToString());
            downloadDetails.Add("Status: " + download.DownloadStatus.ToString().FormatEnumName());
            if (download.Incomplete)
            {
                downloadDetails.Add("[Incomplete]");
            }
            downloadDetails.AddRange(DownloadDataHelper.DownloadMessages(download.Event, download));
            // Parts are joined with three spaces, e.g. an incomplete download of card 123456 gives
            // "123456   Status: ...   [Incomplete]", followed by any download messages.
            downloadDescr.Text = String.Join("   ", downloadDetails.ToArray());

            List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
            foreach (DownloadPunch punchView in download.AllPunchesAsPunch)
            {
                string[] punchStr = new string[punches.getColumnCount()];

                // The code column joins the short station mode, a space and the control code, then
                // " (R)" for a reserve punch; with no mode and control 31 it reads " 31".
                string code = "";
                if (punchView.PunchStationMode != null)
                {
                    code += StationModeConstants.GetStationModeShort(punchView.PunchStationMode.Value);
                }
                if (punchView.ControlCode != null)
                {
                    code += " " + punchView.ControlCode;
                }
                if (punchView.Reserve)
                {
                    code += " (R)";
                }
                punchStr[0] = code;
                // With no punch date/time this cell stays null.
                if (punchView.PunchDateTime != null)
                {
                    punchStr[1] = punchView.PunchDateTime.ToString();
                }
                punchStr[2] = download.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, punchView.CalculatedTimeOfDay, false);

                // Order is VisitedOrder, then "." and VisitedOrder2 when present: 3 and 2 give
                // "3.2", and 3 alone gives "3".
                string order = String.Empty;
                if (punchView.VisitedOrder != null)
                {
                    order += punchView.VisitedOrder;
                }
                if (punchView.VisitedOrder2 != null)
                {
                    order += "." + punchView.VisitedOrder2;
                }
                punchStr[3] = order;

                Color statusColour = punchView.PunchStatus.StatusColour();

                // When the whole download is TooBig, every row takes the download's status colour
                // instead of its own punch colour.
                if (download.DownloadStatus == PunchDataStatus.TooBig)
                {
                    statusColour = download.DownloadStatus.StatusColour();
                }

                rows.Add(new GridNoData.GridNoDataRow(punchStr, statusColour, null));
            }
            punches.SetData(rows.ToArray());

            // The serialised value is set even when the box is hidden by the licence.
            serialised.Value = XDownloadData.SerialiseDownload(download);
        }

        /// <summary>Print the splits</summary>
        private void PrintSplits()
        {
            // With no SplitsPrinter setting the user picks a printer; otherwise they are asked
            // whether to use the configured one, where one answer prints to it and the other
            // passes null so a printer is picked instead.
            if (String.IsNullOrEmpty(Application.GetIniSetting("SplitsPrinter")))
            {
                // just print it
                PrintSplits(null);
            }
            else
            {
                // check which we want to use
                ConnectionString printer = new ConnectionString(Application.GetIniSetting("SplitsPrinter"));
                Application.ShowQuestion("Print splits to " + PrinterConnectionStringConstants.ToString(printer) + "?", () => PrintSplits(printer), () => PrintSplits(null));
            }
        }

        /// <summary>Print the splits to a chosen printer</summary>
        private void PrintSplits(ConnectionString printer)
        {
            if (printer == null)
            {
                // Null here, from either path, means ask the user; if the selection also returns
                // null, nothing is printed.
                printer = Application.SelectPrinter("Splits Print", null);
            }

            if (printer != null)
            {
                try
                {
                    Download download = DataTableCacheGet.Download;
                    PrintCardDataDump printCardDataDump = new PrintCardDataDump(Application, printer, download.Event, download);
                    printCardDataDump.Print();
                    Application.ShowMessage("Splits printed.");
                }
                catch (Exception ex)
                {
                    // A failed print is logged, and the success message is not shown.
                    Application.LogException(ex);
                }
            }
        }
    }
}
