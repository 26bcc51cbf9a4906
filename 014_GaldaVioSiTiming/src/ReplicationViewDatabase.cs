/*
 * Replicates by connecting straight to a second database from a connection string the user types.
 * StartStopTimer opens that database when replication starts and closes it when it stops, and Push
 * and Pull both reach the destination's copy of the event through DestinationParentRecord. Push
 * writes a message into the destination inside its own transaction, and Pull reads the next
 * message waiting there for this source.
 */
using System;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Data.Replication;

namespace GaldaVio.SiTiming
{
	public class ReplicationViewDatabase : ReplicationViewBase
	{
		/// <summary>
		/// Non-null only between starting and stopping replication; Push and Pull use it.
		/// </summary>
		private SiTimingDatabase destinationDatabase;

		private TextBoxText destinationConnectionString;

		public ReplicationViewDatabase(SiTiming application, View parentView, bool isCombinedEventView)
			: base(application, parentView, isCombinedEventView)
		{
		}

		protected override void CreateTransportControls()
		{
			destinationConnectionString = new TextBoxText(this);
			destinationConnectionString.Label = "Destination Connection String";
		}

		public override string GetName()
		{
			return "Replicator Database";
		}

		protected override MultipleQuestion[] StartQuestions()
		{
			return new MultipleQuestion[0];
		}

		protected override void StartStopTimer(bool running)
		{
			// The connection string is locked while running so it cannot change under an open
			// connection.
			destinationConnectionString.Enabled = !running;

			if (!running)
			{
				if (destinationDatabase != null && destinationDatabase.IsOpen)
					destinationDatabase.Close();

				destinationDatabase = null;
			}
			else
			{
				// Open failures are written to the log, and destinationDatabase keeps the instance
				// that failed to open.
				destinationDatabase = new SiTimingDatabase(true);
				Database.OpenDatabaseReturnValue openDatabaseReturnValue = destinationDatabase.Open(new ConnectionString(destinationConnectionString.Value), null, null);
				if (openDatabaseReturnValue.Exception != null)
				{
					LogMessage(Application.ExceptionMessage(openDatabaseReturnValue.Exception));
				}
				else if (!openDatabaseReturnValue.HasOpened)
				{
					LogMessage("Cannot open data client.");
				}
			}
		}

		private DataTable DestinationParentRecord
		{
			get
			{
				// Looks up the destination's copy of the event by the local event's ID, queried
				// again on each access.
				return CombinedEvent.GetById(destinationDatabase, DataTableCacheGet.CombinedEvent.ID);
			}
		}

		protected override bool Push(ReplicationQueue nextPush, out int destinationQueueOrder)
		{
			int destinationQueueOrderTemp = 0;
			bool ok = true;

			destinationDatabase.RunTransaction(
				delegate(DataTransaction transaction)
				{
					// The destination applies the pushed message and returns its own queue order
					// for it; if the transaction fails, the order stays 0 and false is returned.
					destinationQueueOrderTemp = DataTable.ReplicationRestorePushUp(DestinationParentRecord, transaction, nextPush.MessageToSend);
				},
				null,
				delegate(Exception e)
				{
					LogMessage("Destination database failed to process replication message:\r\n" + Application.ExceptionMessage(e));
					Application.LogExceptionNonVocal(e);
					ok = false;
				}
			);

			destinationQueueOrder = destinationQueueOrderTemp;
			return ok;
		}

		protected override bool Pull(out ReplicationQueueMessage pullMessage)
		{
			pullMessage = null;
			bool ok = true;
			try
			{
				DataTable parentRecord = DestinationParentRecord;
				// Asks the destination for its next message after the local last queue order,
				// passing this database's ID along with it.
				ReplicationQueue nextPull = ReplicationQueue.GetNextRecordToPullDown(parentRecord, Application.Database.DatabaseId, ReplicationQueue.GetLastQueueOrder(DataTableCacheGet.CombinedEvent));

				// No message waiting gives a null pullMessage with a true result.
				if (nextPull != null)
					pullMessage = nextPull.MessageToSend;
			}
			catch (Exception e)
			{
				LogMessage("Destination database failed to process replication message:\r\n" + Application.ExceptionMessage(e));
				Application.LogExceptionNonVocal(e);
				ok = false;
			}

			return ok;
		}
	}
}
