/*
 * Builds a download view that adds a "Splits Printer" field to the base class's connection
 * controls and passes each saved download, together with the printer chosen there, to the derived
 * class's Print method. Any exception from printing is logged instead of being passed on, so a
 * failed print does not abort the save.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	#region CardDataDumpViewBase
	public abstract class CardDataDumpViewBase : DownloadViewBase<SiTiming>
	{
		public CardDataDumpViewBase(SiTiming application, View parentView)
			: base(application, parentView, true, false, false)
		{
		}

		protected override ConnectionControl[] CreateExtraConnectControls()
		{
			var list = new List<ConnectionControl>(base.CreateExtraConnectControls());
			// The printer field exists only after the base class asks for extra connect controls,
			// and SaveDownload reads its Value.
			splitsPrinter = new TextBoxBrowsePrinter(this, "SplitsPrinter");
			splitsPrinter.Label = "Splits Printer";
			list.Add(new ConnectionControl(splitsPrinter, 0, null));
			return list.ToArray();
		}

		protected override void SaveDownload(DownloadData downloadData)
		{
			try
			{
				Print(downloadData, splitsPrinter.Value);
			}
			catch (Exception ex)
			{
				Application.LogException(ex);
			}
		}

		protected abstract void Print(DownloadData downloadData, ConnectionString splitsPrinter);

		protected override StationConfigCourse[] GetAllowedStationConfig()
		{
			return GetAllowedDownloadConfig(false);
		}

		private TextBoxBrowsePrinter splitsPrinter;
	}
	#endregion
}
