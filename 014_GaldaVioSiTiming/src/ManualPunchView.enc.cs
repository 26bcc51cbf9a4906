/*
 * Provides the view for adding manual punches by bib number. The operator picks a control, and
 * Start then locks that choice and hands over to the base class's collecting flow. Each punch is
 * created for the card number given, stamped with the computer's current time of day, and uses the
 * control code and mode of the control's first station. The punch is marked Manual.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class ManualPunchView : ManualPunchViewBase
	{
		// Controls
		private DropDownList< ControlMaster > controlMaster;
		private Button startCollecting;

		// Constructors

		public ManualPunchView( SiTiming application, View parentView ):base( application, parentView )
		{ }

		// Startup

		protected override void DelayedBuild()
		{
			Label warning = new Label( this );
			warning.SetFont( Label.FontType.Title, System.Drawing.Color.Red );
			warning.Text = "ENSURE COMPUTER TIME IS CORRECT!";

			// Controls
			controlMaster = new DropDownList< ControlMaster >( this );
			controlMaster.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			controlMaster.Label = "Control";
			
			// Initialize startCollecting
			startCollecting = new Button( this );
			startCollecting.Text = "Start";
			startCollecting.ClickDelegate = StartCollecting;

			base.DelayedBuild();
		}

		public override string GetName()
		{
			return "Add Punches by Bib Number";
		}

		protected override string CloseViewQuestion
		{ get
			{
				// A disabled Start button means collecting is under way, so closing the view asks
				// whether to stop.
				if( startCollecting.Enabled == false )
					return "Stop collecting data?";
				else
					return base.CloseViewQuestion;
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			Event evt = DataTableCacheGet.Event;

			// Get data for controls
			List< DropDownList< ControlMaster >.DropDownListData > controlMasterList = new List<DropDownList<ControlMaster>.DropDownListData>();
			// Each control of the event is listed under its long name from the event's control
			// naming model.
			foreach( ControlMaster cm in evt.ControlMasters )
				controlMasterList.Add( new DropDownList<ControlMaster>.DropDownListData( evt.ControlNamingModel.ControlMasterNameLong( cm ), cm ) );

			// Bind data to controls
			controlMaster.Data = controlMasterList.ToArray();

			// Set enabled
			controlMaster.Enabled = true;
			startCollecting.Enabled = true;
		}

		// Validation

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			// A chosen control without stations is rejected, because CreateNonDownloadPunch reads
			// Stations[0]. An error already set on the list is kept and not overwritten.
			if( controlMaster.ValueSelected && controlMaster.Value.Stations.Length == 0 )
			{
				valid = false;
				if( string.IsNullOrEmpty( controlMaster.ValidationError ) )
					controlMaster.ValidationError = "This control has no station information.";
			}
			return valid;
		}

		// User clicked on a button

		protected override void StartCollecting()
		{
			// Only after validation passes are the control choice and the Start button locked,
			// before the base class starts collecting.
			if( ValidateView() )
			{
				controlMaster.Enabled = false;
				startCollecting.Enabled = false;
				base.StartCollecting();
			}
		}

		// Abstract implementations

		protected override NonDownloadPunch CreateNonDownloadPunch( int cardNumber )
		{
			Event evt = DataTableCacheGet.Event;
			// The punch time is the computer's current time of day, parsed as a manual entry for
			// the event. Code and mode come from the first station of the chosen control.
			PunchData punchData = new PunchData( cardNumber, PunchDateTime.ParseManualEntry( evt.TimeNowTimeOfDay( false ), evt ), controlMaster.Value.Stations[ 0 ].ControlCode, controlMaster.Value.Stations[ 0 ].StationMode );
			punchData.PunchStatus = PunchDataStatus.Manual;
			return new NonDownloadPunch( evt, punchData );
		}
	}
}
