/*
 * Deletes the current mini-mass start, or every mini-mass start of the event, depending on the
 * constructor flag. Punches are always deleted. Each mini-mass start record is also deleted only
 * when the user ticks that box. The work runs after a confirmation question, as a background
 * process wrapping one database transaction.
 */
using System;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public class MiniMassStartDeleteView : View<SiTiming>
	{
		/// <summary>
		/// Fixed at construction; chooses the labels, icon, name and whether Delete acts on the
		/// cached mini-mass start or all of the event's.
		/// </summary>
		private bool isAll;
		private CheckBox2 deletePunches;
		private CheckBox2 deleteMMS;

		public MiniMassStartDeleteView(SiTiming application, View parentView, bool isAll)
			: base(application, parentView)
		{
			this.isAll = isAll;
		}

		protected override void DelayedBuild()
		{
			deletePunches = new CheckBox2(this);
			deletePunches.Label = "Delete all the punches attached?";
			// Disabled and set true on every open, matching DeleteMMS, which removes punches
			// unconditionally.
			deletePunches.Enabled = false;

			deleteMMS = new CheckBox2(this);
			if (isAll)
				deleteMMS.Label = "Delete all mini-mass starts?";
			else
				deleteMMS.Label = "Delete this mini-mass start?";

			Button deleteButton = new Button(this);
			deleteButton.Label = "Delete";
			if (isAll)
				deleteButton.SetImage("DeleteAll.gif");
			else
				deleteButton.SetImage("Delete.gif");
			deleteButton.ClickDelegate = Delete;
		}

		public override string GetName()
		{
			if (isAll)
				return "Delete Mini-Mass Starts";
			return "Delete Mini-Mass Start";
		}

		protected override bool CanShowView()
		{
			bool canShowView = base.CanShowView();
			if (!DataTableCacheGet<Event>().StartTimePrecedence.ContainsPrecedence(TimePrecedence.MiniMassStart))
				canShowView = false;
			return canShowView;
		}

		protected override void OpenView(bool closingChildView)
		{
			base.OpenView(closingChildView);
			ClearView();
			deletePunches.Value = true;
		}

		private void Delete()
		{
			Application.ShowQuestion(CommonFunctions.FullDeleteQuestion("Delete selected Mini-Mass Start records?"), delegate
			{
				// Captures the transaction's failure so the completion delegate can log it instead
				// of closing the view.
				Exception deleteFail = null;
				Application.BackgroundProcess("Deleting",
				delegate
				{
					Application.Database.RunTransaction(
					delegate(DataTransaction transaction)
					{
						if (!isAll)
							DeleteMMS(transaction, DataTableCacheGet<MiniMassStart>());
						else
						{
							// All deletions share this one transaction, so a failure partway
							// reports through the error delegate.
							foreach (MiniMassStart mms in MiniMassStart.GetMiniMassStartsForEvent(DataTableCacheGet<Event>()))
								DeleteMMS(transaction, mms);
						}
					},
					null,
					delegate(Exception e) { deleteFail = e; }
					);
				},
				delegate
				{
					if (deleteFail != null)
						Application.LogException(deleteFail);
					else
						Application.CloseView();
				},
				Application.LogException);
			}, null);
		}

		/// <summary>
		/// Punches are removed before the mini-mass start itself; with the box unticked the record
		/// stays but is left without punches.
		/// </summary>
		private void DeleteMMS(DataTransaction transaction, MiniMassStart mms)
		{
			mms.DeleteAllPunches(transaction);
			if (deleteMMS.Value)
				mms.Delete(transaction, false);
		}
	}
}
