/*
 * Navigation container for the scoreboard views of the current event. The constructor builds each
 * scoreboard view as a child in the navigation panel, and several types are added twice, once with
 * false and once with true. The view has no fields of its own. Its one extra action, after
 * confirmation, clears the event's custom scoreboard configuration in a transaction and reports
 * success.
 */
using GaldaVio.Base;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	public class ScoreBoardsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
	{
		public ScoreBoardsView(SiTiming application, View parentView)
			: base(application, parentView, horizontalFlow: false)
		{
			// The children are added to the navigation panel in the order of these calls.
			AddToNavigationPanel(new RelayScoreboardView(application, this));
			AddToNavigationPanel(new EventScoreboardView(application, this));
			AddToNavigationPanel(new CombinedEventScoreboardView(application, this));
			// Paired instances differ only in the boolean passed to their constructor, whose
			// meaning is defined by each scoreboard class.
			AddToNavigationPanel(new LastFinisherScoreboardView(application, this, false));
			AddToNavigationPanel(new LastFinisherScoreboardView(application, this, true));
			AddToNavigationPanel(new LastFinisherScoreboardFastView(application, this, false));
			AddToNavigationPanel(new LastFinisherScoreboardFastView(application, this, true));
			AddToNavigationPanel(new InterClubScoreboardView(application, this));
			AddToNavigationPanel(new SeriesScoreboardView(application, this));
			AddToNavigationPanel(new RecentLapsView(application, this, false));
			AddToNavigationPanel(new RecentLapsView(application, this, true));
			AddToNavigationPanel(new PreWarningScoreboardView(application, this, false));
			AddToNavigationPanel(new PreWarningScoreboardView(application, this, true));
			AddToNavigationPanel(new RecentDownloadsScoreboardView(application, this, false));
			AddToNavigationPanel(new RecentDownloadsScoreboardView(application, this, true));
			AddToNavigationPanel(new CommentaryStageRunViews.RecentStageRunsScoreboardView(application, this, false));
			AddToNavigationPanel(new CommentaryStageRunViews.RecentStageRunsScoreboardView(application, this, true));
		}

		protected override Action[] Actions
		{
			get
			{
				List<Action> list = new List<Action>(base.Actions);
				list.Add(new Action("Delete All Custom Scoreboard Configurations", "DeleteAll.gif", DeleteScoreboardConfigurations));
				return list.ToArray();
			}
		}

		/// <summary>
		/// Nothing to build, since this view only hosts the child scoreboards.
		/// </summary>
		protected override void DelayedBuild()
		{
		}

		public override string GetName()
		{
			return "Scoreboards";
		}

		/// <summary>
		/// Clears the custom scoreboard configuration for the whole event, not for one scoreboard,
		/// by setting it to null and saving the event. The confirmation message appears only
		/// through the success callback.
		/// </summary>
		private void DeleteScoreboardConfigurations()
		{
			base.Application.ShowQuestion("Delete all Custom Scoreboard Configurations?", delegate
			{
				RunTransactionShowError(delegate(DataTransaction transaction)
				{
					Event obj = base.DataTableCacheGet.Event;
					obj.Config.ScoreboardConfig = null;
					obj.Save(transaction);
				}, delegate
				{
					base.Application.ShowMessage("Scoreboard Configurations deleted.");
				});
			}, null);
		}
	}
}
