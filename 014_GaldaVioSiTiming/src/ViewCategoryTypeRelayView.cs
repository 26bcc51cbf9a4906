/*
 * Shows the event's relay category type and adds raw and question-based modify views to the
 * navigation panel. The view cannot be shown for events that are not relays. Delete clears the
 * relay category type config, saves the event and redisplays.
 */
using System;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class ViewCategoryTypeRelayView : ViewCategoryTypeViewBase<DataTableCacheGetEvent>, IDeleteView
	{
		#region Constructors

		public ViewCategoryTypeRelayView(SiTiming application, View parentView)
			: base(application, parentView)
		{
			AddToNavigationPanel(new ModifyCategoryTypeRelayConfigRawView(application, this));
			AddToNavigationPanel(new ModifyCategoryTypeRelayConfigQuestionsView(application, this));
		}

		#endregion
		#region Specialisation of View

		public override string GetName()
		{
			return "Relay Category Type";
		}

		protected override bool CanShowView()
		{
		    bool result = base.CanShowView();

		    // Adds the relay requirement on top of the base checks, so a non-relay event hides the
		    // view even when the base allows it.
		    if (!DataTableCacheGet.Event.IsRelay)
		    {
		        result = false;
		    }

		    return result;
		}

		#endregion

		protected override CategoryType GetCategoryType()
		{
			return DataTableCacheGet.Event.RelayCategoryType;
		}

		public void Delete()
		{
			RunTransactionShowError(delegate(DataTransaction transaction)
			                        {
			                        	Event e = DataTableCacheGet.Event;
			                        	// A null config removes the relay category type; ShowData
			                        	// then shows the "not configured" label.
			                        	e.RelayCategoryTypeConfig = null;
			                        	e.Save(transaction);
			                        },
			                        ShowData);
		}
	}
}
