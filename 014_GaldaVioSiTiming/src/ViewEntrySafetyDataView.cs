/*
 * Shows the non-download (safety) punches of every SI card in the current entry event as a grid
 * with one time column per card, alongside their XML serialisation. Each time the view's data is
 * shown, punches from all cards are collected, sorted by time order and turned into rows. The same
 * punches feed a read-only XML editor. Drilling into a row builds a nested cache setter for that
 * punch and then opens the shared edit view.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base.SiData;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public class ViewEntrySafetyDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>
	{
		class DataTableCacheSetSiCardNonDownloadPunch : DataTableCacheSetBaseSiTiming<DataTableCacheGetEntryEvent, SiCardNonDownloadPunch>
		{
			private DataTableCacheGetEntryEvent dataTableCacheGet;

			public DataTableCacheSetSiCardNonDownloadPunch(ViewEntrySafetyDataView view, SiCardNonDownloadPunch siCardNonDownloadPunch)
				: base(view, siCardNonDownloadPunch)
			{
				dataTableCacheGet = view.DataTableCacheGet;
			}

			/// <summary>
			/// Finds the punch with the given ID by searching every card's non-download punches,
			/// fetched with the same true flag as the grid uses. Returns null when there is no
			/// entry event or no punch matches.
			/// </summary>
			protected override DataTable DoRefresh(Guid id)
			{
				EntryEvent entryEvent = dataTableCacheGet.EntryEvent;
				if (entryEvent == null)
					return null;

				foreach (var siCard in entryEvent.SiCards)
					foreach (var siCardNonDownloadPunch in siCard.PunchesNonDownload(true))
						if (siCardNonDownloadPunch.ID == id)
							return siCardNonDownloadPunch;

				return null;
			}
		}

		private ModifySafetyPunchView editView;
		private Grid<SiCardNonDownloadPunch> grid;
		private XmlEditor<XSiData> serialised;

		public ViewEntrySafetyDataView(SiTiming application, WinBase.View parentView)
			: base(application, parentView, false)
		{
			AddToNavigationPanel(new AddSafetyPunchView(application, this));
			editView = new ModifySafetyPunchView(application, this);
		}

		protected override void DelayedBuild()
		{
			// Created with one column here. It is resized on every show once the card count is
			// known.
			grid = new Grid<SiCardNonDownloadPunch>(this, 1);
			grid.DrillDownDelegate = EditPunch;

			serialised = new XmlEditor<XSiData>(this, "SiData.xsd");
			serialised.Text = "Serialised Data";
			serialised.Enabled = false;
		}

		public override string GetName()
		{
			// Any setting other than No gives the non-download title.
			if (DataTableCacheGet.EntryEvent.Event.UseNonDownloadData != UseNonDownloadData.No)
				return "View Non-Download Punches";
			return "View Safety Punches";
		}

		protected override bool OpenViewFromChildReshowData
		{
			get
			{
				return true;
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			var entryEvent = DataTableCacheGet.EntryEvent;

			var cardNumbers = new List<int>();
			var punchesNonDownload = new List<SiCardNonDownloadPunch>();

			foreach (var siCard in entryEvent.SiCards)
			{
				cardNumbers.Add(siCard.CardNumber);
				punchesNonDownload.AddRange(siCard.PunchesNonDownload(true));
			}

			var punchesNonDownloadArray = punchesNonDownload.ToArray();

			// Sorting the merged array means punches from different cards interleave by time
			// rather than being grouped per card.
			Array.Sort(punchesNonDownloadArray, (x, y) => PunchBase.CompareTimeOrder(x.NonDownloadPunch, y.NonDownloadPunch));

			// Three fixed columns (station, code, description), one per card, then Raw and Notes.
			// With two cards that is 7 columns: cards in 3 and 4, Raw in 5, Notes in 6.
			grid.Redimension(5 + cardNumbers.Count);

			var titles = new string[grid.getColumnCount()];
			var columnWidths = new int[grid.getColumnCount()];

			titles[0] = "Station";
			columnWidths[0] = 120;
			titles[1] = "Code";
			columnWidths[1] = 80;
			titles[2] = "Description";
			columnWidths[2] = 200;

			for (int i = 0; i < cardNumbers.Count; i++)
			{
				titles[3 + i] = cardNumbers[i].ToString();
				columnWidths[3 + i] = 100;
			}

			titles[grid.getColumnCount() - 2] = "Raw";
			columnWidths[grid.getColumnCount() - 2] = 150;
			titles[grid.getColumnCount() - 1] = "Notes";
			columnWidths[grid.getColumnCount() - 1] = 200;

			grid.SetTitles(titles);
			grid.setColumnWidths(columnWidths);
			// Description stays hidden unless the naming model uses descriptions; values[2] is
			// only filled in that same case.
			grid.setColumnHide(2, !entryEvent.Event.ControlNamingModel.UseDescription);

			var rows = new List<Grid<SiCardNonDownloadPunch>.GridRow>();

			var xSiData = new List<NonDownloadPunch>();

			foreach (var punch in punchesNonDownloadArray)
			{
				var values = new string[grid.getColumnCount()];

				var stationConfigCourse = PunchDataHelper.GetStationConfigCourse(punch.NonDownloadPunch);
				if (stationConfigCourse != null)
				{
					values[0] = stationConfigCourse.ToString();
					var controlMaster = entryEvent.Event.GetControlMasterForStation(stationConfigCourse);
					if (controlMaster != null)
					{
						values[1] = controlMaster.PublishedCode;
						if (entryEvent.Event.ControlNamingModel.UseDescription)
							values[2] = controlMaster.Description;
					}
				}

				// A punch's time goes only into the column(s) whose card number matches its own.
				// Every other card column in the row stays null.
				for (int i = 0; i < cardNumbers.Count; i++)
				{
					if (cardNumbers[i] != punch.NonDownloadPunch.CardNumber)
						continue;
					values[3 + i] = punch.NonDownloadPunch
						.CalculatedTimeOfDaySafety(TimeFormatType.Display, false);
				}

				// Raw is left empty when the punch has no date time.
				if (punch.NonDownloadPunch.PunchDateTime != null)
					values[values.Length - 2] = punch.NonDownloadPunch.PunchDateTime.ToString();
				values[values.Length - 1] = punch.NonDownloadPunch.Notes;

				rows.Add(new Grid<SiCardNonDownloadPunch>.GridRow(values,
					PunchDataHelper.StatusColour(punch.NonDownloadPunch.PunchStatus), null, punch));
				xSiData.Add(punch.NonDownloadPunch);
			}

			grid.SetData(rows.ToArray());

			// Always serialised, even when the licence check below hides the editor.
			serialised.Value = XDownloadData.SerialisePunches(xSiData.ToArray());
			serialised.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Report);
		}

		private void EditPunch(SiCardNonDownloadPunch punch)
		{
			// The setter is built for the chosen punch before the edit view opens; the instance is
			// not kept here.
			new DataTableCacheSetSiCardNonDownloadPunch(this, punch);
			Application.OpenView(editView);
		}
	}
}
