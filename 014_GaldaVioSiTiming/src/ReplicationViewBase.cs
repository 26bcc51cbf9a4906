/*
 * Provides the shared screen for replicating one event's queued changes to a destination and back,
 * with subclasses supplying the transport through CreateTransportControls, StartStopTimer,
 * StartQuestions, Push and Pull. DelayedBuild lays out the identity fields, asks the subclass for
 * its controls, then wires an AutoRefreshController whose start/stop and tick call back into this
 * class and the subclass. OpenViewShowData fills in the source database and event IDs, puts the
 * subclass into its stopped state and shows the queue statistics. The menu actions edit the local
 * queue inside transactions and redraw the statistics once each transaction succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Data.Replication;

namespace GaldaVio.SiTiming
{
	public abstract partial class ReplicationViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, IRefreshView, ILicenceRestrictedView
	{
		/// <summary>
		/// Set by the constructor; when false, CanShowView also requires the event to be a single
		/// event.
		/// </summary>
		private bool isCombinedEventView;

		private TextBoxText databaseId;
		private TextBoxText contextId;
		private AutoRefreshController refresh;

		/// <summary>
		/// One title label per ReplicationQueue.Statistic value, filled in DelayedBuild and looked
		/// up by ShowStatistics, so every enum value must have an entry.
		/// </summary>
		private Dictionary<ReplicationQueue.Statistic, DataLabel> statistics = new Dictionary<ReplicationQueue.Statistic, DataLabel>();

		private TextBoxText lastMessage;

		private LogWindow logWindow;

		public ReplicationViewBase(SiTiming application, View parentView, bool isCombinedEventView)
			: base(application, parentView, false)
		{
			this.isCombinedEventView = isCombinedEventView;
		}

		protected override void DelayedBuild()
		{
			databaseId = new TextBoxText(this);
			databaseId.Label = "Source Database ID";
			databaseId.Enabled = false;

			contextId = new TextBoxText(this);
			contextId.Enabled = false;

			// Subclass controls are created here, after the ID fields and before the refresh
			// controller, which fixes their place in the layout.
			CreateTransportControls();

			refresh = new AutoRefreshController(this, false, true);
			refresh.StartStopName = "Replication";
			refresh.SetRange(5, 1, 300, 1);
			// Start/stop and the start questions are delegated to the subclass, so starting
			// replication runs the subclass's StartStopTimer(true).
			refresh.Refresh = Replicate;
			refresh.StartStop = StartStopTimer;
			refresh.StartQuestions = StartQuestions;

			LayoutPanel statisticsPanel = new LayoutPanel(this, true);

			// Builds one label per enum value so that ShowStatistics can index the dictionary
			// without a missing key.
			foreach (ReplicationQueue.Statistic statisticType in Enum.GetValues(typeof(ReplicationQueue.Statistic)))
			{
				DataLabel l = new DataLabel(statisticsPanel);
				l.SetFont(Label.FontType.Title);
				statistics.Add(statisticType, l);
			}

			new Label(this).Text = "Last Message:";

			lastMessage = new TextBoxText(this);
			lastMessage.Enabled = false;
			lastMessage.Length = int.MaxValue;
			lastMessage.Height = 120;
			lastMessage.Required = false;

			new Label(this).Text = "Log:";

			logWindow = new LogWindow(this, true);
			logWindow.MaxMessagesToDisplay = 200;
		}

		//ILicenceRestrictedView
		public Base.LicenceDetails.Products LicenceProductRequired()
		{
			return Base.LicenceDetails.Products.CombinedEvents;
		}

		protected override bool CanShowView()
		{
			bool ok = base.CanShowView();

			// Hides the view when the event has no replication mode set.
			if (!DataTableCacheGet.CombinedEvent.ReplicationMode.HasValue)
				ok = false;

			// Outside the combined-event context, only single events may be replicated from this
			// view.
			if (!isCombinedEventView && !DataTableCacheGet.CombinedEvent.IsSingleEvent)
				ok = false;

			return ok;
		}

		protected abstract void CreateTransportControls();

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;

			databaseId.Value = Application.Database.DatabaseId.ToString();
			contextId.Label = combinedEvent.ReadableTableName + " ID";
			contextId.Value = combinedEvent.ID.ToString();

			// Calls the subclass with false so its transport controls start enabled and any
			// leftover connection is dropped before the user starts replication.
			StartStopTimer(false);
			ShowStatistics();
		}

		protected abstract MultipleQuestion[] StartQuestions();

		protected abstract void StartStopTimer(bool running);

		protected override Action[] Actions
		{
			get
			{
				List<Action> actions = new List<Action>(base.Actions);
				actions.AddRange(new Action[] { 
					new Action("Delete Top 1", "Delete.gif", DeleteTop1),
					new Action("Reset Queue for this Event", "Action.gif", ResetQueueContext),
					new Action("Clear Queue for this Event", "DeleteAll.gif", ClearQueueContext)
				});
				return actions.ToArray();
			}
		}

		protected override string CloseViewQuestion
		{
			get
			{
				// While the refresh controller is running, closing the view first asks whether to
				// stop replication.
				if (refresh.Running)
					return "Stop replication?";
				return base.CloseViewQuestion;
			}
		}

		protected void LogMessage(string message)
		{
			logWindow.LogMessage(message);
		}

		/// <summary>
		/// Called through IRefreshView; it only redraws the statistics and does not replicate.
		/// </summary>
		public void Refresh()
		{
			ShowStatistics();
		}

		protected void ShowStatistics()
		{
			CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;

			foreach (ReplicationQueue.Statistic statisticType in Enum.GetValues(typeof(ReplicationQueue.Statistic)))
			{
				// Each label shows the statistic's count followed by its formatted enum name,
				// queried fresh for the current event.
				statistics[statisticType].Text = ReplicationQueue.GetStatistic(combinedEvent, statisticType).ToString() + " " + CommonFunctions.FormatEnumName(statisticType.ToString());
			}
		}

		/// <summary>
		/// Sends one queued record to the destination; the out value is the queue order the
		/// destination reports back.
		/// </summary>
		protected abstract bool Push(ReplicationQueue nextPush, out int destinationQueueOrder);
		/// <summary>
		/// Fetches the next message from the destination; true with a null message is how a
		/// subclass reports that nothing came back.
		/// </summary>
		protected abstract bool Pull(out ReplicationQueueMessage pullMessage);

		/// <summary>
		/// Shows the record that would be pushed next, summarised, and deletes it after
		/// confirmation.
		/// </summary>
		private void DeleteTop1()
		{
			if (ValidateView())
			{
				ReplicationQueue top1 = ReplicationQueue.GetNextRecordToPushUp(DataTableCacheGet.CombinedEvent);
				if (top1 == null)
				{
					Application.ShowMessage("No messages!");
					return;
				}

				// Counts identical summary lines so repeats print once; three records that give
				// the same line show it once with " (x3)" after it.
				Dictionary<string, int> summary = new Dictionary<string, int>();
				foreach (ReplicationRecord record in top1.MessageToSend.ReplicationCollection.ReplicationRecord)
				{
					foreach (string line in ReplicationHelper.ReplicationRecordToStrings(record))
					{
						if (!summary.ContainsKey(line))
							summary.Add(line, 0);
						summary[line]++;
					}
				}

				StringBuilder sb = new StringBuilder();
				foreach (string line in summary.Keys)
				{
					sb.Append(line);
					if (summary[line] > 1)
					{ sb.Append(" (x"); sb.Append(summary[line]); sb.Append(")"); }
					sb.AppendLine();
				}

				Application.ShowQuestion(
					"Delete this record? (NO UNDO POSSIBLE)\r\n\r\n" + sb.ToString(),
					delegate()
					{
						RunTransactionShowError(
							delegate(DataTransaction transaction)
							{
								// Deletes only the next record to push; the statistics are redrawn
								// only after the transaction succeeds.
								top1.Delete(transaction, false);
							},
							delegate()
							{
								ShowStatistics();
								Application.ShowMessage("Message deleted.");
							}
						);
					}
				);
			}
		}

		private void ClearQueueContext()
		{
			Application.ShowQuestion(
				"Clear down the queue for this Event? (NO UNDO POSSIBLE)",
				delegate()
				{
					RunTransactionShowError(
						delegate(DataTransaction transaction)
						{
							// Clears every queue entry for this event, not just the next one.
							ReplicationQueue.ClearQueue(DataTableCacheGet.CombinedEvent, transaction);
						},
						delegate()
						{
							ShowStatistics();
							Application.ShowMessage("Queue cleared.");
						}
					);
				}
			);
		}

		private void ResetQueueContext()
		{
			Application.ShowQuestion(
				"Reset the queue for this Event?",
				delegate()
				{
					RunTransactionShowError(
						delegate(DataTransaction transaction)
						{
							ReplicationQueue.ResetQueue(DataTableCacheGet.CombinedEvent, transaction);
						},
						delegate()
						{
							ShowStatistics();
							Application.ShowMessage("Queue reset.");
						}
					);
				}
			);
		}
	}
}
