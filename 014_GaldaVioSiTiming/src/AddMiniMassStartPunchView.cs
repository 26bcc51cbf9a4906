/*
 * A form for entering one card number and saving it as a manual punch at the current mini-mass
 * start's mass start time. The punch uses master station mode and is stored as a non-download
 * punch tied to that mini-mass start. If a matching SI card is found, a record linking the card to
 * the punch is saved in the same transaction. The view can be shown only when the event's
 * start-time precedence includes mini-mass start.
 */
using GaldaVio.Base;
using GaldaVio.SiReader;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiReaderSerial;

namespace GaldaVio.SiTiming
{
	public class AddMiniMassStartPunchView : View<SiTiming>, ISaveView
	{
		private TextBoxCardNumber cardNumber;

		public AddMiniMassStartPunchView(SiTiming application, View parentView)
			: base(application, parentView)
		{
		}

		protected override void DelayedBuild()
		{
			cardNumber = new TextBoxCardNumber(this);
			cardNumber.Label = "Card Number";
		}

		public override string GetName()
		{
			return "Add Mini-Mass Start Punch";
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			// Hides the view unless the event uses mini-mass start times, whatever the base class
			// allows.
			if (!DataTableCacheGet<Event>().StartTimePrecedence.ContainsPrecedence(TimePrecedence.MiniMassStart))
				canShowView = false;
			return canShowView;
		}


		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			ClearView();
		}

		private void SaveMiniMassStartPunch(DataTransaction transaction)
		{
			MiniMassStart mms = DataTableCacheGet<MiniMassStart>();
			
			// The time is parsed as a manual entry from the mass start time, in the context of the
			// mini-mass start's event.
			PunchData punchData = new PunchData(cardNumber.Value, PunchDateTime.ParseManualEntry(mms.MassStartTime, mms.Event), StationMode.Master);
			punchData.PunchStatus = PunchDataStatus.Manual;
			
			NonDownloadPunch punch = new NonDownloadPunch(mms, punchData);
			punch.Save(transaction, false, false);

			SiCard card = SiCardNonDownloadPunch.SiCardShouldBe(punch);
			// A null card means no SI card record applies, so only the punch itself is saved.
			if (card != null)
				new SiCardNonDownloadPunch(card, punch).Save(transaction, false, false);
		}
	}
}
