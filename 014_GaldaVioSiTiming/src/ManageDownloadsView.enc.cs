/*
 * Lists the SI-card downloads of the current event in a grid, with two optional filters taken from
 * each download's RDO punch: the station configuration (Mode/Code) and the station serial number.
 * The base view calls these overrides. GetAll supplies the records. DoRefreshDropDownLists
 * rebuilds the filter choices from those records. IncludeRecord applies the filters, FillRow
 * builds each grid row, and Compare orders rows for each sort mode. Drilling down opens a details
 * view, whose nested class can restore a deleted download. Deletion runs one database transaction
 * per download, which first unlinks the card and then removes the download with its punches.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public partial class ManageDownloadsView : ManageSiDataViewBase< Download >
	{
		// Properties

		protected override string SiCardOwnedDataNameSingular { get { return "Download"; } }
		protected override string SiCardOwnedDataNamePlural { get { return "Downloads"; } }

		// Child Views
		private DownloadDetailsView<DataTableCacheGetDownload> downloadDetailsView;

		// Filters
		private DropDownList< StationConfigCourse > downloadStation;
		/// <summary>
		/// Holds serial numbers as plain ints, so whether a value is chosen is checked through
		/// ValueSelected rather than a null test.
		/// </summary>
		private DropDownList< int > downloadStationSerialNumber;

		// Startup

		protected override void DelayedBuild()
		{
			// Initialize downloadStation
			downloadStation = new DropDownList<StationConfigCourse>( this );
			// The blank option together with Required = false lets the user leave the filter
			// unset, which means no filtering on this field.
			downloadStation.BlankMode = DropDownListBlankMode.AddBlankOption;
			downloadStation.Label = "Download Mode/Code";
			downloadStation.Required = false;

			// Initialize downloadStationSerialNumber
			downloadStationSerialNumber = new DropDownList<int>( this );
			downloadStationSerialNumber.BlankMode = DropDownListBlankMode.AddBlankOption;
			downloadStationSerialNumber.Label = "Download Serial Number";
			downloadStationSerialNumber.Required = false;

			base.DelayedBuild();
		}

		protected override bool CanShowView()
		{
			bool canShow = base.CanShowView();
			// An event set up for zero downloads hides the view, even when the base check would
			// allow it.
			if( DataTableCacheGet.Event.NumberDownloads == NumberDownloads.Zero )
				canShow = false;
			return canShow;
		}

		// Methods

		protected override string[] GridTitles { get { return new string[] { "", "SI-Card", "Control Punches", "Download Time", "Mode/Code", "Serial Number", "Status", "SIAC", "Entry" }; } }

		protected override int GetCardNumber( Download record )
		{ return record.CardNumber; }

		protected override SiCard GetSiCard( Download record )
		{
			// The card is reached through the SiCardDownload link record, so a download with no
			// link gives no card and no Entry column text.
			SiCardDownload siCardDownload = SiCardDownload.GetForDownload( record );
			if( siCardDownload != null )
				return siCardDownload.SiCard;
			else
				return null;
		}

		protected override PunchDataStatus GetStatus( Download record )
		{ return record.DownloadStatus; }

		/// <summary>
		/// The battery status is judged against the event's date, not today's date.
		/// </summary>
		protected override CardBatteryLevel.BatteryStatus? GetBatteryStatus( Download record )
		{ return CardBatteryLevel.GetBatteryStatus( record, record.Event.Date ); }

		protected override Download[] GetAll()
		{ return Download.GetAllForEventFast( DataTableCacheGet.Event ); }

		/// <summary>
		/// Collects the distinct station configurations and serial numbers found on the RDO punches
		/// of all loaded downloads. Downloads without an RDO punch add nothing, so the filters only
		/// ever offer values that match at least one record.
		/// </summary>
		protected override void DoRefreshDropDownLists( Download[] allData )
		{
			// Assemble lists of possible values
			List< StationConfigCourse > downloadStations = new List<StationConfigCourse>();
			List< int > downloadStationSerialNumbers = new List<int>();
			foreach( Download item in allData )
			{
				DownloadPunch punchData = item.RDOPunch;
				if( punchData != null )
				{
					// Duplicates are skipped through List.Contains, so two configurations that
					// compare equal appear once in the list.
					if( punchData.StationConfig != null && !downloadStations.Contains( punchData.StationConfig ) )
						downloadStations.Add( punchData.StationConfig );
					if( punchData.SerialNumber != null )
						if( !downloadStationSerialNumbers.Contains( punchData.SerialNumber.Value ) )
							downloadStationSerialNumbers.Add( punchData.SerialNumber.Value );
				}
			}

			// Sort lists
			StationConfigCourse[] stations = downloadStations.ToArray();
			// Ordered by control code with nulls first, so codes 31, none and 12 are listed as
			// none, 12, 31.
			Array.Sort<StationConfigCourse>( stations, CompareDownloadStations );
			downloadStation.SetDataDirect( stations );
			int[] serialNumbers = downloadStationSerialNumbers.ToArray();
			Array.Sort<int>( serialNumbers );
			downloadStationSerialNumber.SetDataDirect( serialNumbers );
		}

		/// <summary>
		/// A record must pass every filter that is set (a logical AND). When any filter is set, a
		/// download without an RDO punch is excluded.
		/// </summary>
		protected override bool IncludeRecord( Download record )
		{
			bool include = true;
			DownloadPunch rdoPunch = record.RDOPunch;

			// Validate downloadStation
			if( downloadStation.Value != null )
			{
				// The record is dropped if it has no RDO punch, if that punch has no station
				// configuration, or if the configuration differs (by !=) from the one chosen.
				if( rdoPunch == null
					|| rdoPunch.StationConfig == null
					|| rdoPunch.StationConfig != downloadStation.Value )
					include = false;
			}

			// Validate downloadStationSerialNumber
			if( downloadStationSerialNumber.ValueSelected )
			{
				// A punch with no serial number never matches a chosen serial number.
				if( rdoPunch == null
					|| rdoPunch.SerialNumber == null
					|| rdoPunch.SerialNumber.Value != downloadStationSerialNumber.Value )
					include = false;
			}

			return include;
		}

		/// <summary>
		/// Fills columns in GridTitles order. Column 0 holds the drill-down text. Columns whose
		/// data is missing are left null.
		/// </summary>
		protected override string[] FillRow( int numColumns, Download record )
		{
			string[] row = new string[ numColumns ];
			row[ 0 ] = "Details";
			row[ 1 ] = record.CardNumber.ToString();
			row[ 2 ] = GetControlPunchCountForDownload( record ).ToString();
			if( record.Incomplete )
			{
				// Incomplete downloads get an asterisk after the punch count, and the legend
				// explains it.
				row[ 2 ] += "*";
				SetLegendText( "* = Incomplete Download" );
			}

			DownloadPunch rdoPunch = record.RDOPunch;
			// This should never be null
			if( rdoPunch != null )
			{
				// The time of day is shown in the event's display format. The column stays empty
				// when no time was calculated.
				if( rdoPunch.CalculatedTimeOfDay != null )
					row[ 3 ] = record.Event.FormatTimespanTimeOfDay( TimeFormatType.Display, rdoPunch.CalculatedTimeOfDay.Value );
				if( rdoPunch.StationConfig != null )
					row[ 4 ] = rdoPunch.StationConfig.ToString( true );
				if( rdoPunch.SerialNumber != null )
					row[ 5 ] = rdoPunch.SerialNumber.Value.ToString();
			}

			row[ 6 ] = CommonFunctions.FormatEnumName( record.DownloadStatus.ToString() );

			CardBatteryLevel.BatteryStatus? batteryLevelStatus = CardBatteryLevel.GetBatteryStatus( record, record.Event.Date );
			if( batteryLevelStatus != null )
				row[ 7 ] = CommonFunctions.FormatEnumName( batteryLevelStatus.Value.ToString() );

			SiCard siCard = GetSiCard( record );
			if( siCard != null )
				row[ 8 ] = SiCardDetailsToString( siCard );

			return row;
		}

		/// <summary>
		/// Counts only punches whose station mode is Control. For modes Start, Control, Control,
		/// Finish and null the count is 2.
		/// </summary>
		private int GetControlPunchCountForDownload( Download download )
		{
			int count = 0;
			foreach( DownloadPunch dp in download.AllPunchesAsPunch )
				if( dp.PunchStationMode != null && dp.PunchStationMode.Value == StationMode.Control )
					count += 1;
			return count;
		}

		/// <summary>
		/// A sort order not listed below leaves compare at 0, so those rows keep no defined
		/// relative order.
		/// </summary>
		protected override int Compare( Download x, Download y, SortOrder sortOrder )
		{
			int compare = 0;
			switch( sortOrder )
			{
				case SortOrder.Time:
					compare = Download.CompareByRDOPunch( x, y );
					break;
				case SortOrder.SiCard:
					compare = x.CardNumber.CompareTo( y.CardNumber );
					break;
				case SortOrder.DownloadStationCode:
					DownloadPunch rdoPunchX = x.RDOPunch;
					DownloadPunch rdoPunchY = y.RDOPunch;
					// Downloads with no RDO punch sort before those that have one. Equal station
					// codes fall back to ordering by time.
					if( rdoPunchX == null && rdoPunchY == null )
						compare = 0;
					else if( rdoPunchX == null && rdoPunchY != null )
						compare = -1;
					else if( rdoPunchX != null && rdoPunchY == null )
						compare = 1;
					else
						compare = CompareDownloadStations( rdoPunchX.StationConfig, rdoPunchY.StationConfig );
					if( compare == 0 )
						compare = Compare( x, y, SortOrder.Time );
					break;
				case SortOrder.NumberControlPunches:
					// Negated so that downloads with more control punches come first: for 7
					// against 5, CompareTo gives 1, and the negation gives -1.
					compare = -GetControlPunchCountForDownload( x ).CompareTo( GetControlPunchCountForDownload( y ) );
					break;
			}
			return compare;
		}

		/// <summary>
		/// Null configurations sort first, then configurations with a null control code, then the
		/// rest by numeric control code.
		/// </summary>
		private int CompareDownloadStations( StationConfigCourse x, StationConfigCourse y )
		{
			if( x == null && y == null )
				return 0;
			if( x != null && y == null )
				return 1;
			if( x == null && y != null )
				return -1;
			if( x.ControlCode == null && y.ControlCode == null )
				return 0;
			if( x.ControlCode == null && y.ControlCode != null )
				return -1;
			if( x.ControlCode != null && y.ControlCode == null )
				return 1;
			return x.ControlCode.Value.CompareTo( y.ControlCode.Value );
		}

		// Drill down

		protected override void DrillDown( Download record )
		{
			// The cache object is built from this view and the chosen download before the details
			// view is opened. The constructed object itself is not kept.
			new DataTableCacheSetDownload<DataTableCacheGetEvent>( this, record );
			Application.OpenView( downloadDetailsView );
		}

		private partial class ManageDownloadDetailsView : DownloadDetailsView< DataTableCacheGetDownload >, IDeleteView
		{
			/// <summary>
			/// Parent reference that Delete uses to send the deletion through the list view's
			/// SingleDelete.
			/// </summary>
			ManageDownloadsView manageDownloadsView;

			// Constructors

			public ManageDownloadDetailsView( SiTiming application, ManageDownloadsView parentView ):base( application, parentView )
			{ manageDownloadsView = parentView; }

			// Menu items

			protected override Action[] Actions
			{ get
				{
					// A Restore action is offered only while the shown download has Deleted
					// status.
					List< Action > actions = new List<Action>( base.Actions );
					if( DataTableCacheGet.Download.DownloadStatus == PunchDataStatus.Deleted )
						actions.Add( new Action( "Restore", "Refresh.gif", RestoreDownload ) );
					return actions.ToArray();
				}
			}

			public override MultipleQuestion[] DeleteQuestions
			{ get
				{
					// Adds a confirmation question for this download to any delete questions the
					// base class asks.
					return new List< MultipleQuestion >( base.DeleteQuestions )
					{
						new MultipleQuestion( CommonFunctions.FullDeleteQuestion( "Delete this download?" ) )
					}.ToArray();
				}
			}

			// Delete

			public void Delete()
			{
				// Deletes through the parent view, then closes this details view.
				manageDownloadsView.SingleDelete( DataTableCacheGet.Download );
				Application.CloseView();
			}

			// Restore

			private void RestoreDownload()
			{ Application.ShowQuestion( "Restore this deleted download?", RestoreDownloadConfirmed ); }

			/// <summary>
			/// Runs inside one transaction: the status is set back to Normal and saved, the card
			/// link is saved again, and the card's punches are found again. If any step fails,
			/// nothing is half restored.
			/// </summary>
			private void RestoreDownloadTransaction( DataTransaction transaction )
			{
				Download download = DataTableCacheGet.Download;
				download.DownloadStatus = PunchDataStatus.Normal;
				download.Save( transaction );
				SiCardDownload siCardDownload = SiCardDownload.GetForDownload( download );
				if( siCardDownload != null )
				{
					siCardDownload.Save( transaction );
					siCardDownload.SiCard.FindPunches( transaction );
				}
			}
		}

		// Delete

		protected override void DoDeleteRecords( ProcessingResultWithCount result, Download[] records )
		{
			// Each download gets its own transaction, so one failure does not undo the others, and
			// each result is counted separately.
			foreach( Download download in records )
			{
				Database.TransactionDataChangesDelegate dataChanges = delegate( DataTransaction transaction )
				{
					// The card link is deleted and the card's punches are recomputed before the
					// download and its punches are removed, all in the same transaction.
					SiCardDownload siCardDownload = SiCardDownload.GetForDownload( download );
					if( siCardDownload != null )
					{
						siCardDownload.Delete( transaction, false );
						siCardDownload.SiCard.FindPunches( transaction );
					}
					download.DeleteAndPunches( transaction );
				};
				Application.Database.RunTransaction( dataChanges, delegate
					{ result.AddProcessed( ProcessingResultWithCount.CountType.Deleted ); },
					delegate( Exception e )
					{
						// A failure counts as NotDeleted, stores the exception in the result and
						// writes it to the log.
						result.AddProcessed( ProcessingResultWithCount.CountType.NotDeleted );
						result.AddError( e );
						Application.LogExceptionNonVocal( e );
					} );
			}
		}
	}
}
