using System;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
	public abstract partial class ReplicationViewBase
	{
		/// <summary>
		/// One run of the timer: in the background, pushes the queued records up one at a time when
		/// the event pushes up, and otherwise pulls the next message down when it pulls down, until
		/// nothing is left, a step fails or the timer stops. Push up goes first, so local changes
		/// reach the destination before remote ones are applied. Returns false when nothing was
		/// started, true once the background run (which ends the refresh itself) has begun.
		/// </summary>
		private bool Replicate(bool fromTimer)
		{
			CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
			if (!combinedEvent.IsPullDownReplication
				&& (!combinedEvent.IsPushUpReplication || ReplicationQueue.GetStatistic(combinedEvent, ReplicationQueue.Statistic.Unsent) <= 0))
			{
				LogMessage("Nothing to replicate.");
				ShowStatistics();
				return false;
			}

			Application.BackgroundProcess("Replicating", delegate
			{
				bool success;
				do
				{
					success = false;
					ReplicationQueue nextPush = combinedEvent.IsPushUpReplication ? ReplicationQueue.GetNextRecordToPushUp(combinedEvent) : null;
					if (nextPush != null)
					{
						LogMessage("Attempting push up.");
						lastMessage.Value = nextPush.RawMessage;
						int destinationQueueOrder;
						if (Push(nextPush, out destinationQueueOrder))
						{
							// Marked as sent only once the destination has taken it, so a failed
							// push stays queued for the next run.
							Application.Database.RunTransaction(delegate(DataTransaction transaction)
							{
								nextPush.MarkAsSent(transaction, destinationQueueOrder);
							}, delegate
							{
								LogMessage("Pushed up one record.");
								success = true;
							}, Application.LogException);
						}
					}
					else if (combinedEvent.IsPullDownReplication)
					{
						LogMessage("Attempting pull down.");
						ReplicationQueueMessage pullMessage;
						if (Pull(out pullMessage))
						{
							if (pullMessage == null)
							{
								LogMessage("Nothing to pull down.");
							}
							else
							{
								Application.Database.RunTransaction(delegate(DataTransaction transaction)
								{
									DataTable.ReplicationRestorePullDown(combinedEvent, transaction, pullMessage);
								}, delegate
								{
									LogMessage("Pulled down one record.");
									success = true;
								}, delegate(Exception e)
								{
									LogMessage("Local database failed to process replication message:\r\n" + Application.ExceptionMessage(e));
									Application.LogExceptionNonVocal(e);
								});
							}
						}
					}
					else
					{
						LogMessage("Nothing more to replicate.");
					}
					ShowStatistics();
				} while (success && refresh.Running);
			}, refresh.EndAsyncronousRefresh, Application.LogException);

			return true;
		}
	}
}
