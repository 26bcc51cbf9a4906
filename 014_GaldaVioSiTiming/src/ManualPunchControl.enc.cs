/*
 * Lets an operator type a bib number and look it up in the current event. Saving is offered only
 * when exactly one entry is found and that entry has an SI-card. The owning view supplies the
 * delegates that create a punch from a card number and, optionally, record the punches that were
 * added. Configure resets and disables the inputs, StartCollecting enables bib entry, and Search
 * enables Save and Cancel once a match is found.
 */
using System.Drawing;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;

namespace GaldaVio.SiTiming
{
	public partial class ManualPunchControl
	{
		public delegate SiTimingBase.NonDownloadPunch CreateNonDownloadPunchDelegate( int cardNumber );
		public delegate void AddToHistoryDelegate( SiTimingBase.SiCardNonDownloadPunch[] punchesAdded );

		// Function
		private View< SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent > view;
		/// <summary>
		/// Supplied by the owner; builds the punch to save for a given card number.
		/// </summary>
		private CreateNonDownloadPunchDelegate createNonDownloadPunch;
		/// <summary>
		/// Optional and may be null when the owner keeps no history.
		/// </summary>
		private AddToHistoryDelegate addToHistory;

		// Data
		private EntryEvent entryFound;

		// Controls
		private TextBoxText bibNumber;
		private Button search;
		private DataLabel searchResult;
		private Button savePunch;
		private Button cancel;

		public ManualPunchControl( View< SiTiming, SiTimingBase.SiTimingDatabase, DataTableCacheGetEvent > view, LayoutBase layoutBase, CreateNonDownloadPunchDelegate createNonDownloadPunch, AddToHistoryDelegate addToHistory = null )
		{
			this.view = view;
			this.createNonDownloadPunch = createNonDownloadPunch;
			this.addToHistory = addToHistory;

			// Initialize bibNumber
			bibNumber = new TextBoxText( layoutBase );
			// Bib entry is limited to 10 characters.
			bibNumber.Length = 10;
			bibNumber.Required = false;

			// Initialize search
			search = new Button( layoutBase );
			search.SetAction( WinAction.Search );

			// Initialize searchResult
			searchResult = new DataLabel( layoutBase );
			searchResult.SetFont( Label.FontType.Big );

			// Initialize sub layout
			LayoutPanel subLayout = new LayoutPanel( layoutBase, true );

			// Initialize savePunch
			savePunch = new Button( subLayout );
			savePunch.Text = "Save Punch";
			savePunch.SetImage( "Save.gif" );
			savePunch.ClickDelegate = SavePunch;

			// Initialize cancel
			cancel = new Button( subLayout );
			cancel.Text = "Cancel";
			cancel.ClickDelegate = Cancel;
		}

		private void SetVisible( bool visible )
		{
			bibNumber.Visible = visible;
			search.Visible = visible;
			searchResult.Visible = visible;
			savePunch.Visible = visible;
			cancel.Visible = visible;
		}

		public void Configure( bool visible = true )
		{
			// Clears any earlier match and disables every input, so nothing can be entered until
			// StartCollecting is called.
			entryFound = null;
			// The label text depends on the event's bib number type.
			bibNumber.Label = SiTimingBase.SiCard.BibNumberTypeLabel( view.DataTableCacheGet.Event, false );
			bibNumber.Enabled = false;
			search.Enabled = false;
			savePunch.Enabled = false;
			cancel.Enabled = false;
			SetVisible( visible );
		}

		public void StartCollecting()
		{
			bibNumber.Enabled = true;
			search.Enabled = true;
			SetVisible( true );
			bibNumber.SetFocus();
		}

		// User clicked on a button
		public void Search()
		{
			searchResult.Clear();
			entryFound = null;
			savePunch.Enabled = false;
			cancel.Enabled = false;
			// An empty bib leaves the result cleared and Save disabled.
			if( string.IsNullOrEmpty( bibNumber.Value ) )
				return;
			EntryEvent[] entries = EntryEvent.FindByBibNumber( view.DataTableCacheGet.Event, bibNumber.Value );
			// Refuses ambiguous bibs: several matching entries give an error instead of picking
			// one.
			if( entries.Length > 1 )
			{
				searchResult.SetText( "More than one entry found!", Color.Red );
				return;
			}
			if( entries.Length == 0 )
			{
				searchResult.SetText( "No entries found.", Color.Red );
				return;
			}
			// An entry without SI-cards is rejected, because the punch is created from a card
			// number.
			if( entries[ 0 ].SiCards.Length == 0)
			{
				searchResult.SetText( "Entry does not have any SI-Cards associated.", Color.Red );
				return;
			}
			searchResult.SetText( entries[ 0 ].RecordRepresentationLong, Color.Black );
			// entryFound is set only after every check has passed, and Save is enabled at the same
			// moment.
			entryFound = entries[ 0 ];
			savePunch.Enabled = true;
			cancel.Enabled = true;
			savePunch.SetFocus();
		}

		private void Cancel()
		{
			// Cancel keeps bib entry and Search enabled, so collecting goes on with a fresh bib.
			bibNumber.Clear();
			searchResult.Clear();
			entryFound = null;
			savePunch.Enabled = false;
			cancel.Enabled = false;
			bibNumber.SetFocus();
		}
	}
}
