/*
 * Shows a list of the cards punched at a check station read over a serial port, with each card's
 * entry details beside it. When the port opens, PortOpened sets the reader to wait for auto-sent
 * punches. Each call to CheckForData takes at most one punch, saves it in a transaction and then
 * appends the saved record to an in-memory history. DisplayPunches rebuilds the whole grid from
 * that history, newest first, after each save and on every text size change. The history is
 * emptied each time the view opens.
 */
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldaVio.SiTiming
{
	public class PunchEntryCheckListView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		/// <summary>
		/// Base column widths at text size 8, in grid order. DisplayPunches scales each by
		/// textSize/8, so at size 12 the 180 name column becomes 270. The array length also fixes
		/// the grid's column count.
		/// </summary>
		private static readonly int[] ColumnWidths = new int[]{ 60, // Card No
			60, // BIB
			180, // Name
			120, // Class
			100, // Club
			50, // Country
			60, // Category
			300 }; // Registration Notes

		/// <summary>
		/// Limit on distinct cards shown in the grid. Older punches drop off the display but stay
		/// in punchHistory.
		/// </summary>
		private const int NumberToDisplay = 50;

		/// <summary>
		/// Every punch saved since the view last opened, in arrival order.
		/// </summary>
		private List<NonDownloadPunchSave> punchHistory;
		/// <summary>
		/// Its chosen master narrows the station configs that CheckMasterCorrect accepts, through
		/// GetAllowedStationConfig.
		/// </summary>
		private ControlMasterHardwareSelector checkControlMaster;

		// render
		private SpinBox textSize;
		private GridNoData grid;

		public PunchEntryCheckListView( SiTiming application, View parentView ) : base( application, parentView, false, false, true, null, null )
		{
		}

		protected override void DelayedBuild()
		{
			base.DelayedBuild();

			punchHistory = new List<NonDownloadPunchSave>();
			textSize = new SpinBox(this);
			textSize.SetRange(8,6,20,1);
			textSize.Text = "Text Size";
			// Any text size change re-renders the grid so that font, row height and column widths
			// follow the new value.
			textSize.ChangeDelegate = ChangeTextSize;
			// The column count comes from ColumnWidths, so titles, widths and row cells must all
			// keep that same order.
			grid = new GridNoData(this,ColumnWidths.Length);
		}

		protected override SerialPortConnectionControl[] CreateExtraConnectControls()
		{
			List<SerialPortConnectionControl> newControls = new List<SerialPortConnectionControl>( base.CreateExtraConnectControls() );
			checkControlMaster = new ControlMasterHardwareSelector( this );
			checkControlMaster.Label = "Check Control Master";
			newControls.Add( checkControlMaster.ToConnectionControl() );
			return newControls.ToArray();
		}

		public override string GetName()
		{
			return "Punch Entry Check (List)";
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event e = DataTableCacheGet.Event;
			// Only stations in Check mode are offered for selection.
			checkControlMaster.Configure( this, new StationMode[]{ StationMode.Check }, null, true, false );
			textSize.Clear();

			// Club and category titles start empty and are filled only when the event defines
			// those types. The same conditions hide those columns below.
			string[] gridTitles = new string[]{ "SI-Card",SiCard.BibNumberTypeLabel(e,true),"Name","Course/Class",string.Empty,"Country",string.Empty,"Registration Notes" };
			if( e.CombinedEvent.ClubType != null ) gridTitles[4] = e.CombinedEvent.ClubType.Label;
			if( e.CombinedEvent.CategoryType != null ) gridTitles[6] = e.CombinedEvent.CategoryType.Label;
			grid.SetTitles( gridTitles );
			grid.setColumnHide( 1, !e.BibNumberApplies(true) );
			grid.setColumnHide( 3, e.IsRelay );
			grid.setColumnHide( 4, e.CombinedEvent.ClubType==null );
			grid.setColumnHide( 5, !e.CombinedEvent.UseCountry );
			grid.setColumnHide( 6, e.CombinedEvent.CategoryType==null );

			// Cleared so that punches from an earlier opening of the view are not listed again.
			punchHistory.Clear();
			DisplayPunches();
		}

		protected override HardwareIncorrect CheckMasterCorrect( ConfigBase masterConfig )
		{
			if( masterConfig is StationConfigBase ) return HardwareIncorrect.AutoSendCheck( (StationConfigBase)masterConfig, GetAllowedStationConfig() );
			return HardwareIncorrect.AutoSendCheck( masterConfig );
		}

		protected override bool TimeCheckAccurate
		{
			get { return true; }
		}

		protected override void PortOpened( ConfigBase masterConfig )
		{
			Reader.WaitForAutosend( SiacStatusPunches.AutoSend );
		}

		protected override void CheckForData()
		{
			PunchData punchData = Reader.GetNextPunch();
			if( punchData!= null )
			{
				// Refreshed before the save and the redisplay, since both read
				// DataTableCacheGet.Event.
				DataTableCacheRefresh();

				NonDownloadPunchSave nonDownloadPunch = null;
				// The first delegate saves the punch inside the transaction. The second then
				// records the saved punch and redraws, so the history only holds punches that went
				// through the save.
				RunTransactionShowError
				(
					delegate( DataTransaction transaction )
					{
						nonDownloadPunch = NonDownloadPunchSave.Save( transaction, DataTableCacheGet.Event, punchData );
					},
					delegate()
					{
						punchHistory.Add( nonDownloadPunch );
						DisplayPunches();
					}
				);
			}
		}

		private void ChangeTextSize()
		{
			DisplayPunches();
		}

		private void DisplayPunches()
		{
			Event e = DataTableCacheGet.Event;
			List<GridNoData.GridNoDataRow> newGridRows = new List<GridNoData.GridNoDataRow>();
			// Reversed copy so the most recent punch is handled first.
			NonDownloadPunchSave[] nonDownloadPunchArray = punchHistory.ToArray();
			Array.Reverse(nonDownloadPunchArray);
			// Despite its name, this list holds every card number already shown. Each card
			// therefore appears once, at its latest punch: punches from cards 5, 7, 5 give rows
			// for 5 then 7.
			List<int> cardsNotFoundErr = new List<int>();
			foreach( NonDownloadPunchSave nonDownloadPunch in nonDownloadPunchArray )
			{
				if( !cardsNotFoundErr.Contains(nonDownloadPunch.NonDownloadPunch.CardNumber) )
				{
					GridCell[] newRow = new GridCell[grid.getColumnCount()];
					newRow[0] = new GridCell(nonDownloadPunch.NonDownloadPunch.CardNumber.ToString());
					// A null link means the punch matched no entry, and the row shows a red "No
					// entry for" message instead.
					if( nonDownloadPunch.SiCardNonDownloadPunch != null )
					{
						newRow[1] = GridCell.Empty;
						if( e.BibNumberApplies(true) ) newRow[1] = Application.GridCellDisplayBibNumber( nonDownloadPunch.SiCardNonDownloadPunch.SiCard.BibNumberForDisplay(true) );
						// The competitor's name is used only when cards go to specific competitors
						// and the event uses competitor names. Otherwise the entry's name is used.
						if( e.CombinedEvent.CardAllocation.SpecificCompetitor && e.CombinedEvent.NameStyleType.UseCompetitorNames ) newRow[2] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.Competitor.NameForDisplay);
						else newRow[2] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.NameForDisplay);
						if( e.IsRelay ) newRow[3] = GridCell.Empty;
						else
						{
							// Course name, plus "/" and the class name when the class asks for it,
							// e.g. "Blue/M21". Left empty when the entry has no class.
							string classDetails = string.Empty;
							if( nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Class != null )
							{
								classDetails += nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Class.Course.Name;
								if( nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Class.ShouldPrintClassName ) classDetails += "/" + nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Class.Name;
							}
							newRow[3] = new GridCell(classDetails);
						}
						newRow[4] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Club);
						newRow[5] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Country);
						newRow[6] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.Category);
						newRow[7] = new GridCell(nonDownloadPunch.SiCardNonDownloadPunch.SiCard.EntryEvent.Entry.RegistrationNotes, SiTimingConstants.RegistrationNotesColour);
					}
					else
					{
						newRow[1] = GridCell.Empty;
						newRow[2] = new GridCell("No entry for "+nonDownloadPunch.NonDownloadPunch.CardNumber.ToString(), System.Drawing.Color.Red);
						newRow[3] = GridCell.Empty;
						newRow[4] = GridCell.Empty;
						newRow[5] = GridCell.Empty;
						newRow[6] = GridCell.Empty;
						newRow[7] = GridCell.Empty;
					}

					newGridRows.Add( new GridNoData.GridNoDataRow(newRow) );
					cardsNotFoundErr.Add(nonDownloadPunch.NonDownloadPunch.CardNumber);
				}
				// Tested after every punch, including skipped duplicates, so the loop stops as
				// soon as 50 rows exist.
				if( newGridRows.Count >= NumberToDisplay ) break;
			}
			grid.setLabelFontSize( textSize.Value );
			grid.SetRowHeightForTextSize( textSize.Value );
			int[] columnWidths = new int[grid.getColumnCount()];
			// Integer arithmetic: 60 * 11 / 8 gives 82.
			for( int columnNo=0; columnNo<columnWidths.Length; columnNo++ ) columnWidths[columnNo] = PunchEntryCheckListView.ColumnWidths[columnNo] * textSize.Value / 8;
			grid.setColumnWidths( columnWidths );
			grid.SetData( newGridRows.ToArray() );
		}

		private StationConfigCourse[] GetAllowedStationConfig()
		{
			// With no master chosen, a plain Check-mode station config is the only one allowed.
			if( checkControlMaster.Value == null ) return new StationConfigCourse[]{ new StationConfigCourse( StationMode.Check ) };
			return checkControlMaster.Value.StationsFilterAllowed( new StationMode[]{ StationMode.Check } );
		}
	}
}
