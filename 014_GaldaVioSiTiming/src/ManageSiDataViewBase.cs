using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// Base of the screens that list the SI data of the current event (station punches,
	/// downloads): records are searched by SI-Card number, status, unidentified (no card use of an
	/// entry) and the subclass's own filters, sorted in one of the subclass's orders, shown one per
	/// grid row, opened by drilling down, and the records shown can be deleted together.
	/// </summary>
	public abstract class ManageSiDataViewBase<T> : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView where T : DataTable
	{
		public enum SortOrder
		{
			Time,
			SiCard,
			StationMemoryOrder,
			DownloadStationCode,
			NumberControlPunches
		}

		/// <summary>
		/// Search settings handed in before the view opens (the workflow opens the view on the
		/// unidentified records only).
		/// </summary>
		public class SearchCriteria
		{
			public SearchCriteria(bool unidentifiedOnly)
			{
				UnidentifiedOnly = unidentifiedOnly;
			}

			public bool UnidentifiedOnly { get; private set; }
		}

		private int[] columnWidths;
		private string drillDownImage;
		private SortOrder[] sortOrders;
		private SearchCriteria searchCriteria;

		private TextBoxCardNumber cardNumber;
		private DropDownList<PunchDataStatus> status;
		private CheckBox unidentifiedOnly;
		private DropDownList<SortOrder> sortBy;
		private DataLabel legend;
		private Grid<T> grid;
		private LogWindowReportable logWindow;

		private T[] recordsShown = new T[0];

		protected abstract string SiCardOwnedDataNameSingular { get; }
		protected abstract string SiCardOwnedDataNamePlural { get; }
		protected abstract string[] GridTitles { get; }
		protected abstract int GetCardNumber(T record);
		protected abstract SiCard GetSiCard(T record);
		protected abstract PunchDataStatus GetStatus(T record);
		protected abstract CardBatteryLevel.BatteryStatus? GetBatteryStatus(T record);
		protected abstract T[] GetAll();
		protected abstract void DoRefreshDropDownLists(T[] allData);
		protected abstract bool IncludeRecord(T record);
		protected abstract string[] FillRow(int numColumns, T record);
		protected abstract int Compare(T x, T y, SortOrder sortOrder);
		protected abstract void DrillDown(T record);
		protected abstract void DoDeleteRecords(ProcessingResultWithCount result, T[] records);

		/// <summary>
		/// Added to the question asked before deleting all the records shown.
		/// </summary>
		protected virtual string ExtraDeleteAllQuestion
		{
			get { return string.Empty; }
		}

		public ManageSiDataViewBase(SiTiming application, View parentView, int[] columnWidths, string drillDownImage, SortOrder[] sortOrders)
			: base(application, parentView, false)
		{
			this.columnWidths = columnWidths;
			this.drillDownImage = drillDownImage;
			this.sortOrders = sortOrders;
		}

		public override string GetName()
		{
			return "Manage " + SiCardOwnedDataNamePlural;
		}

		/// <summary>
		/// The subclasses create their own filters first, then call this for the common ones.
		/// </summary>
		protected override void DelayedBuild()
		{
			cardNumber = new TextBoxCardNumber(this);
			cardNumber.Label = "SI-Card";
			cardNumber.Required = false;

			status = new DropDownList<PunchDataStatus>(this);
			status.BlankMode = DropDownListBlankMode.AddBlankOption;
			status.Label = "Status";
			status.Required = false;

			unidentifiedOnly = new CheckBox(this);
			unidentifiedOnly.Text = "Only unidentified " + SiCardOwnedDataNamePlural + "?";

			sortBy = new DropDownList<SortOrder>(this);
			sortBy.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			sortBy.Label = "Sort by";

			Button search = new Button(this);
			search.SetAction(WinAction.Search);

			legend = new DataLabel(this);

			grid = new Grid<T>(this, GridTitles.Length);
			grid.setColumnWidths(columnWidths);
			grid.SetTitles(GridTitles);
			grid.DrillDownDelegate = DrillDownRow;

			logWindow = new LogWindowReportable(this);
		}

		protected override View.Action[] Actions
		{
			get
			{
				List<View.Action> actions = new List<View.Action>(base.Actions);
				actions.Add(new View.Action("Delete All Shown", "DeleteAll.gif", DeleteAllShown));
				return actions.ToArray();
			}
		}

		public void SetSearchCriteria(SearchCriteria searchCriteria)
		{
			this.searchCriteria = searchCriteria;
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			DoRefreshDropDownLists(GetAll());
			status.SetDataDirect((PunchDataStatus[])Enum.GetValues(typeof(PunchDataStatus)));
			List<DropDownList<SortOrder>.DropDownListData> sortData = new List<DropDownList<SortOrder>.DropDownListData>();
			foreach (SortOrder sortOrder in sortOrders)
			{
				sortData.Add(new DropDownList<SortOrder>.DropDownListData(CommonFunctions.FormatEnumName(sortOrder.ToString()), sortOrder));
			}
			sortBy.Data = sortData.ToArray();
			logWindow.Clear();

			// Criteria handed in apply to this opening only.
			if (searchCriteria != null)
			{
				unidentifiedOnly.Value = searchCriteria.UnidentifiedOnly;
				searchCriteria = null;
			}
			Search();
		}

		protected override void OpenViewFromChildShowData()
		{
			base.OpenViewFromChildShowData();
			Search();
		}

		public void Search()
		{
			DataTableCacheRefresh();
			List<T> records = new List<T>();
			foreach (T record in GetAll())
			{
				if (cardNumber.Value != null && GetCardNumber(record) != cardNumber.Value.Value)
				{
					continue;
				}
				if (status.ValueSelected && GetStatus(record) != status.Value)
				{
					continue;
				}
				if (unidentifiedOnly.Value && GetSiCard(record) != null)
				{
					continue;
				}
				if (!IncludeRecord(record))
				{
					continue;
				}
				records.Add(record);
			}
			SortOrder order = sortBy.Value;
			records.Sort((x, y) => Compare(x, y, order));
			recordsShown = records.ToArray();

			legend.Clear();
			List<Grid<T>.GridRow> rows = new List<Grid<T>.GridRow>();
			foreach (T record in recordsShown)
			{
				Grid<T>.GridRow row = new Grid<T>.GridRow(FillRow(GridTitles.Length, record), record);
				row.DrillDownImage = drillDownImage;
				rows.Add(row);
			}
			grid.SetData(rows.ToArray());
		}

		private void DrillDownRow(T record)
		{
			DrillDown(record);
		}

		private void DeleteAllShown()
		{
			if (recordsShown.Length == 0)
			{
				Application.ShowError("No " + SiCardOwnedDataNamePlural + " shown.");
				return;
			}
			Application.ShowQuestion(CommonFunctions.FullDeleteQuestion("Delete all " + recordsShown.Length.ToString() + " " + SiCardOwnedDataNamePlural + " shown?" + ExtraDeleteAllQuestion), delegate
			{
				ProcessingResultWithCount result = NewDeleteResult("Delete " + SiCardOwnedDataNamePlural);
				DoDeleteRecords(result, recordsShown);
				logWindow.ShowReport(result);
				Search();
			});
		}

		/// <summary>
		/// Deletes one record; the report is shown when anything went wrong.
		/// </summary>
		protected void SingleDelete(T record)
		{
			ProcessingResultWithCount result = NewDeleteResult("Delete " + SiCardOwnedDataNameSingular);
			DoDeleteRecords(result, new T[] { record });
			if (result.AreErrors)
			{
				logWindow.ShowReport(result);
			}
		}

		private ProcessingResultWithCount NewDeleteResult(string name)
		{
			return new ProcessingResultWithCount(Application, name,
				ProcessingResultWithCount.CountType.Processed, ProcessingResultWithCount.CountType.Deleted,
				ProcessingResultWithCount.CountType.Failed, ProcessingResultWithCount.CountType.NotDeleted);
		}

		/// <summary>
		/// The entry the card use belongs to, as shown in the grid: name, then course/class.
		/// </summary>
		protected string SiCardDetailsToString(SiCard siCard)
		{
			string details = siCard.EntryEvent.Entry.NameForDisplay;
			if (siCard.EntryEvent.Class != null)
			{
				details += " (" + siCard.EntryEvent.Class.Name + ")";
			}
			return details;
		}

		protected void SetLegendText(string text)
		{
			legend.Text = text;
		}
	}
}
