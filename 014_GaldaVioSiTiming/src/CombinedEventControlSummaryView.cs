/*
 * Shows one grid row per event of the combined event, giving the lowest and highest code, the
 * count and the longest label of its Normal-mode stations, with running totals of station counts.
 * Clicking a row flips its flag in eventToSelected and rebuilds the whole grid, so Total Selected
 * sums only the flagged events. Each time the view opens, the selection map is rebuilt with every
 * event unselected.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using RalteRel = GaldaVio.SiTiming.SiTiming;
using RalteRelDatabase = GaldaVio.SiTimingBase.SiTimingDatabase;

namespace GaldaVio.SiTiming {
	public class CombinedEventControlSummaryView : View<RalteRel, RalteRelDatabase, DataTableCacheGetCombinedEvent>, ILicenceRestrictedView {
		class Columns : ColumnsBase {
			public Columns() : base( false ) {
				Event = new Column( this );
				CodeFrom = new Column( this );
				CodeTo = new Column( this );
				NumberStations = new Column( this );
				LongestLabel = new Column( this );
			}

			public Column Event { get; private set; }
			public Column CodeFrom { get; private set; }
			public Column CodeTo { get; private set; }
			public Column NumberStations { get; private set; }
			public Column LongestLabel { get; private set; }

			/// <summary>
			/// Titles are the property names passed through FormatEnumName.
			/// </summary>
			protected override string ColumnTitle( Column column ) {
				return CommonFunctions.FormatEnumName( base.ColumnTitle( column ) );
			}
		}

		private Columns columns;
		/// <summary>
		/// Keyed by event object; ToggleSelected and RefreshGrid index it directly, so every event
		/// listed by the cache must first have been added by OpenViewShowData.
		/// </summary>
		private Dictionary<Event, bool> eventToSelected;
		private DataLabel total;
		private DataLabel totalSelected;
		private Grid<Event> grid;

		public CombinedEventControlSummaryView( RalteRel application, View parentView ) : base( application, parentView, false ) {
		}

		protected override void DelayedBuild() {
			columns = new Columns();
			eventToSelected = new Dictionary<Event, bool>();
			total = new DataLabel( this );
			total.Label = "Total";
			totalSelected = new DataLabel( this );
			totalSelected.Label = "Total Selected";
			grid = new Grid<Event>( this, columns.NumberColumns );
			grid.DrillDownDelegate = ToggleSelected;
			grid.Titles = columns.Titles;
			int[] columnWidths = new int[ columns.NumberColumns ];
			Boolean[] rightAligns = new Boolean[ columns.NumberColumns ];
			for ( int iColumn = 0; iColumn < columns.NumberColumns; iColumn++ ) {
				columnWidths[ iColumn ] = ColumnWidth( iColumn );
				rightAligns[ iColumn ] = ColumnRightAlign( iColumn );
			}
			grid.setColumnWidths( columnWidths );
			grid.SetColumnRightAligns( rightAligns );
		}

		public override String GetName() {
			return "Control Summary";
		}

		public LicenceDetails.Products LicenceProductRequired() {
			return LicenceDetails.Products.CombinedEvent;
		}

		protected override void OpenViewShowData() {
			base.OpenViewShowData();
			eventToSelected.Clear();
			foreach ( Event eventObj in DataTableCacheGet.CombinedEvent.Events ) {
				eventToSelected.Add( eventObj, false );
			}
			RefreshGrid();
		}

		private void ToggleSelected( Event eventObj ) {
			eventToSelected[ eventObj ] = !eventToSelected[ eventObj ];
			RefreshGrid();
		}

		private void RefreshGrid() {
			List<Grid<Event>.GridRow> gridRows = new List<Grid<Event>.GridRow>();
			int numberStationsTotal = 0;
			int numberStationsTotalSelected = 0;
			foreach ( Event eventObj in DataTableCacheGet.CombinedEvent.Events ) {
				// codeFrom starts at 511 and codeTo at 0 so that the first Normal station sets
				// both; if there is none, codeFrom stays above codeTo and the range cells are left
				// blank.
				int codeFrom = 511;
				int codeTo = 0;
				int numberStations = 0;
				string longestLabel = String.Empty;
				ControlMasterStationsForProgramming controlsAndMasterStation = new ControlMasterStationsForProgramming( eventObj );
				// Station lists are rebuilt on every refresh, so an event with an error shows it
				// again each time any row is toggled, and its row is still built from whatever
				// stations came back.
				if ( !String.IsNullOrEmpty( controlsAndMasterStation.Error ) ) {
					Application.ShowError( controlsAndMasterStation.Error );
				}
				foreach ( ControlMasterStationsForProgramming.Station station in controlsAndMasterStation.Stations ) {
					StationMode mode = station.Mode;
					// Only Normal-mode stations count; for example, Normal codes 31, 45 and 40
					// give a range of 31 to 45 and a count of 3.
					if ( mode == StationMode.Normal ) {
						codeFrom = Math.Min( codeFrom, station.Code );
						codeTo = Math.Max( codeTo, station.Code );
						numberStations++;
						if ( station.Label.Length > longestLabel.Length ) {
							longestLabel = station.Label;
						}
					}
				}
				String[] fields = new String[ columns.NumberColumns ];
				fields[ columns.Event.Number ] = eventObj.Name;
				if ( codeFrom <= codeTo ) {//Means that there is at least one control defined.
					fields[ columns.CodeFrom.Number ] = codeFrom.ToString();
					fields[ columns.CodeTo.Number ] = codeTo.ToString();
				}
				fields[ columns.NumberStations.Number ]= numberStations.ToString();
				fields[ columns.LongestLabel.Number ]= longestLabel;
				Grid<Event>.GridRow gridRow = new Grid<Event>.GridRow( eventObj, fields );
				// The drill-down image shows whether the row is selected.
				gridRow.DrillDownImage = eventToSelected[ eventObj ] ? "True.gif" : "False.gif";
				gridRows.Add( gridRow );
				numberStationsTotal += numberStations;
				if ( eventToSelected[ eventObj ] ) {
					numberStationsTotalSelected += numberStations;
				}
			}
			grid.SetData( gridRows.ToArray() );
			total.Text = numberStationsTotal.ToString();
			totalSelected.Text = numberStationsTotalSelected.ToString();
		}

		/// <summary>
		/// Widths and alignments are looked up by column number; numeric columns are right-aligned,
		/// and a number matching no column gets width 0.
		/// </summary>
		private int ColumnWidth( int columnNo ) {
			if ( columnNo == columns.Event.Number ) return 200;
			if ( columnNo == columns.CodeFrom.Number ) return 60;
			if ( columnNo == columns.CodeTo.Number ) return 60;
			if ( columnNo == columns.NumberStations.Number ) return 80;
			if ( columnNo == columns.LongestLabel.Number ) return 200;
			return 0;
		}

		private bool ColumnRightAlign( int columnNo ) {
			if ( columnNo == columns.Event.Number ) return false;
			if ( columnNo == columns.CodeFrom.Number ) return true;
			if ( columnNo == columns.CodeTo.Number ) return true;
			if ( columnNo == columns.NumberStations.Number ) return true;
			if ( columnNo == columns.LongestLabel.Number ) return false;
			return false;
		}
	}
}
