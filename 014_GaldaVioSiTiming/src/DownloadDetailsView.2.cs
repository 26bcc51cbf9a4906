/*
 * Shows one card download from the view's data cache: a summary line, a grid of its punches and,
 * when the active licence includes complex scoring, the download serialised as XML. RefreshData
 * rebuilds all of these from the cached download each time the view opens. A Print Splits action
 * prints a card data dump to the printer named in the "SplitsPrinter" ini setting or to one the
 * user selects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Base.SiData;

namespace GaldaVio.SiTiming
{
	public class DownloadDetailsView : View<SiTiming>
	{
		private DataLabel downloadDescr;
		private GridNoData punches;
		private XmlEditor<XDownloadData> serialised;
		
		public DownloadDetailsView(SiTiming application, View parentView)
				: base(application, parentView, false)
		{
		}

		protected override View.Action[] Actions
		{
			get
			{
				List<View.Action> actions = new List<View.Action>();
				actions.AddRange(base.Actions);
				actions.Add(new View.Action("Print Splits", "Print.gif", new View.ActionDelegate(this.PrintSplits)));
				return actions.ToArray();
			}
		}

		protected override void DelayedBuild()
		{
			this.downloadDescr = new DataLabel(this);
			// Four columns, one for each value filled per punch: control, punch time, calculated
			// time of day and visit order.
			this.punches = new GridNoData(this, 4);
			this.punches.setColumnWidths(80, 150, 100, 50);
			this.serialised = new XmlEditor<XDownloadData>(this, "SiData.xsd");
			this.serialised.Text = "Serialised Data";
			// Read-only display; OpenViewShowData decides on each open whether the licence allows
			// it to be seen.
			this.serialised.Enabled = false;
		}
		
		public override string GetName()
		{
			return "Download Details";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			
			this.serialised.Visible = this.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.ComplexScoring);
			
			RefreshData();
		}

		protected void RefreshData()
		{
			Download download = this.DataTableCacheGet<Download>();

			List<string> messages = new List<string>();
			messages.Add(download.CardNumber.ToString());
			messages.Add("Status: " + CommonFunctions.FormatEnumName(download.DownloadStatus.ToString()));
			if (download.Incomplete)
			{
				messages.Add("[Incomplete]");
			}
			messages.AddRange(DownloadDataHelper.DownloadMessages(download.Event, download));
			// Parts are joined with three spaces: card number, "Status: ...", "[Incomplete]" when
			// set, then the download messages.
			downloadDescr.Text = String.Join("   ", messages.ToArray());

			List<GridNoData.GridNoDataRow> rows = new List<GridNoData.GridNoDataRow>();
			foreach (DownloadPunch punch in download.AllPunchesAsPunch)
			{
				string[] columns = new string[punches.getColumnCount()];
				String cnt = "";
				if (punch.PunchStationMode != null)
				{
					// Column 0 joins the short station mode, the control code and "(R)" for
					// reserve punches; with no mode, code 31 and a reserve punch give " 31 (R)".
					cnt = cnt + StationModeConstants.GetStationModeShort(punch.PunchStationMode.Value);
				}
				if (punch.ControlCode != null)
				{
					cnt = cnt + " " + punch.ControlCode.Value;
				}
				if (punch.Reserve)
				{
					cnt += " (R)";
				}
				columns[0] = cnt;
				// With no punch time, column 1 stays null.
				if (punch.PunchDateTime != null)
				{
					columns[1] = punch.PunchDateTime.ToString();
				}
				columns[2] = download.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, punch.CalculatedTimeOfDay, false);
				// Visit order is shown as "first.second": VisitedOrder 3 with VisitedOrder2 1
				// gives "3.1", and only VisitedOrder2 1 gives ".1".
				String ord = String.Empty;
				if (punch.VisitedOrder != null)
				{
					ord = ord + punch.VisitedOrder.Value;
				}
				if (punch.VisitedOrder2 != null)
				{
					ord = ord + "." + punch.VisitedOrder2.Value;
				}
				columns[3] = ord;
				Color colour = PunchDataHelper.StatusColour(punch.PunchStatus);
				// For a BadCheckCalc download, every row takes the download status colour instead
				// of its punch's own colour.
				if (download.DownloadStatus == PunchDataStatus.BadCheckCalc)
				{
					colour = PunchDataHelper.StatusColour(download.DownloadStatus);
				}
				rows.Add(new GridNoData.GridNoDataRow(columns, colour, null));
			}
			punches.SetData(rows.ToArray());
			
			this.serialised.Value = XDownloadData.SerialiseDownload(download);
		}
		
		/// <summary>
		/// With no saved splits printer the user selects one. Otherwise the user is asked whether
		/// to use the saved one, and answering no also falls through to selecting one.
		/// </summary>
		private void PrintSplits()
		{
			if (String.IsNullOrEmpty(Application.GetIniSetting("SplitsPrinter")))
			{
				PrintSplits(null);
			}
			else
			{
				ConnectionString printer = new ConnectionString(Application.GetIniSetting("SplitsPrinter"));
				Application.ShowQuestion("Print splits to " + PrinterConnectionStringConstants.ToString(printer) + "?",
						delegate()
						{
							PrintSplits(printer);
						},
						delegate()
						{
							PrintSplits((ConnectionString)null);
						});
			}
		}
		
		private void PrintSplits(ConnectionString printer)
		{
			if (printer == null)
			{
				printer = Application.SelectPrinter("Splits Print", null);
			}
			// If SelectPrinter returns null, nothing is printed.
			if (printer != null)
			{
				try
				{
					Download download = this.DataTableCacheGet<Download>();
					PrintJobBase printJob = new PrintCardDataDump(
							this.Application,
							printer,
							download.Event,
							download);
					printJob.Print();
					this.Application.ShowMessage("Splits printed.");
				}
				catch (Exception ex)
				{
					// If printing throws, the exception is logged and the success message is
					// skipped.
					Application.LogException(ex);
				}
			}
		}
	}
}
