/*
 * Keeps replication messages as rows of the ReplicationQueue table, each scoped to a parent object
 * through ParentObjectId. Outgoing messages are saved unsent by QueueMessage.
 * GetNextRecordToPushUp hands them out oldest first, and MarkAsSent flags them. Incoming messages
 * are stored by WriteReceipt under their own ID, so MessageAlreadyProcessed can detect a repeat.
 * GetNextRecordToPullDown serves other databases every message past a given order. The static
 * DataInformation is read by every constructor, so it must be set before any query or save.
 */
using System;
using System.Data.SqlClient;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data.Replication;

namespace GaldaVio.Data
{
    public class ReplicationQueue : DataTable
    {
        /// <summary>
        /// Holds the settings shared through DataInformation: whether this database is the master,
        /// and the table that ParentObjectId references.
        /// </summary>
        public class ReplicationQueueDataInformation
        {
            private bool masterDbForReplication;
            private DataTable parentObjectTableRef;

            public ReplicationQueueDataInformation(bool masterDbForReplication, DataTable parentObjectTableRef)
            {
                this.masterDbForReplication = masterDbForReplication;
                this.parentObjectTableRef = parentObjectTableRef;
            }

            public bool MasterDbForReplication
            {
                get { return this.masterDbForReplication; }
            }

            public DataTable ParentObjectTableRef
            {
                get { return parentObjectTableRef; }
            }
        }
        /// <summary>
        /// Selects which count GetStatistic returns.
        /// </summary>
        public enum Statistic { Sent, Unsent, Received }

        private const string TableNameToUse = "ReplicationQueue";

        /// <summary>
        /// Static, so one setting serves every instance. Initialise, WriteReceipt and
        /// FieldReplicationValueSave dereference it, so leaving it null makes them throw
        /// NullReferenceException.
        /// </summary>
        public static ReplicationQueueDataInformation DataInformation { get; set; }

        public static ReplicationQueue GetById(DataTable parentObject, Guid id)
        {
            return GetRowById<ReplicationQueue>(parentObject.Database, id, () => new ReplicationQueue(parentObject), null);
        }

	    /// <summary>
	    /// Returns every row for the parent, whatever its source or sent state. The query has no
	    /// ORDER BY, so the row order is not fixed.
	    /// </summary>
	    public static ReplicationQueue[] GetAllForContext(DataTable parentObject)
        {
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            SqlBuilder sql = new SqlBuilder();
            sql.AddSimpleSelect(temp);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            return GetDataSet<ReplicationQueue>(parentObject.Database, sql, () => new ReplicationQueue(parentObject), null, null);
        }

        /// <summary>
        /// Finds the oldest pending outgoing message. It filters to this parent, rows created by
        /// this database, and IsSent false, then takes the lowest LocalQueueOrder. Example: unsent
        /// rows with orders 7 and 9 return row 7. Returns null when nothing is pending.
        /// </summary>
        public static ReplicationQueue GetNextRecordToPushUp(DataTable parentObject)
        {
            SqlBuilder sql = new SqlBuilder();

            ReplicationQueue temp = new ReplicationQueue(parentObject);

            sql.Append("SELECT TOP(1) " + SqlFieldList(temp) + " FROM " + temp.TableName);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(temp.sourceDatabaseId, parentObject.Database.DatabaseId);
            sql.Append(" AND ");
            sql.AddWhereEquals(temp.isSent, false);

            sql.Append(" ORDER BY " + temp.localQueueOrder.SqlName);


            ReplicationQueue[] records = GetDataSet(parentObject.Database, sql, () => new ReplicationQueue(parentObject), null, null);
            if (records.Length == 0) return null;
            return records[0];
        }

        /// <summary>
        /// Excluding the caller's own rows keeps a message from being sent back to the database
        /// that created it. Example: with lastQueueOrder 12 and eligible rows 12, 13 and 15, row 13
        /// is returned. With none above it, the result is null.
        /// </summary>
        public static ReplicationQueue GetNextRecordToPullDown(DataTable parentObject, Guid callingDatabaseId, int lastQueueOrder)
        {
            SqlBuilder sql = new SqlBuilder();

            ReplicationQueue temp = new ReplicationQueue(parentObject);

            sql.Append("SELECT TOP(1) " + SqlFieldList(temp) + " FROM " + temp.TableName);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            sql.Append(" AND ");
            sql.AddWhere(temp.sourceDatabaseId, callingDatabaseId, "<>");
            sql.Append(" AND ");
            sql.AddWhere(temp.localQueueOrder, lastQueueOrder, ">");

            sql.Append(" ORDER BY " + temp.localQueueOrder.SqlName);


            ReplicationQueue[] records = GetDataSet(parentObject.Database, sql, () => new ReplicationQueue(parentObject), null, null);
            if (records.Length == 0) return null;
            return records[0];
        }

        /// <summary>
        /// WriteReceipt on a non-master stores the sender's LocalQueueOrder in RemoteQueueOrder. So
        /// this maximum over received rows is the latest sender order recorded here.
        /// </summary>
        public static int GetLastQueueOrder(DataTable parentObject)
        {
            SqlBuilder sql = new SqlBuilder();

            ReplicationQueue temp = new ReplicationQueue(parentObject);

            sql.Append("SELECT Max(" + temp.remoteQueueOrder.SqlName + ") AS " + temp.remoteQueueOrder.Name + " FROM " + temp.TableName);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            sql.Append(" AND ");
            sql.AddWhere(temp.sourceDatabaseId, parentObject.Database.DatabaseId, "<>");
            
            return SingleRowSingleFieldQuery(parentObject.Database, sql, temp.remoteQueueOrder, (field) => field.Value);
        }

        /// <summary>
        /// True when at least one row exists for the parent, in either direction.
        /// </summary>
        public static bool GotAnyRecords(DataTable parentObject)
        {
            SqlBuilder sql = new SqlBuilder();
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            sql.AddCount(temp);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            return CountQuery(parentObject.Database, sql) > 0;
        }

        /// <summary>
        /// Sent and Unsent count only rows this database created, split by IsSent. Received counts
        /// rows from any other database, whatever their IsSent value.
        /// </summary>
        public static int GetStatistic(DataTable parentObject, Statistic statistic)
        {
            SqlBuilder sql = new SqlBuilder();
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            sql.AddCount(temp);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            sql.Append(" AND ");
            // Each case must append a complete condition, because the builder already ends with "
            // AND ". An unknown value throws before any query runs.
            switch (statistic)
            {
                case Statistic.Sent:
                    sql.AddWhereEquals(temp.sourceDatabaseId, parentObject.Database.DatabaseId);
                    sql.Append(" AND ");
                    sql.AddWhereEquals(temp.isSent, true);
                    break;
                case Statistic.Unsent:
                    sql.AddWhereEquals(temp.sourceDatabaseId, parentObject.Database.DatabaseId);
                    sql.Append(" AND ");
                    sql.AddWhereEquals(temp.isSent, false);
                    break;
                case Statistic.Received:
                    sql.AddWhere(temp.sourceDatabaseId, parentObject.Database.DatabaseId, "<>");
                    break;
                default: throw new ApplicationException("Unknown statistic type!");
            }

            return CountQuery(parentObject.Database, sql);
        }

        /// <summary>
        /// Builds a new outgoing row from this database, stamped with local time and marked unsent.
        /// RemoteQueueOrder stays 0 until MarkAsSent replaces it. The auto-increment
        /// LocalQueueOrder sets where GetNextRecordToPushUp finds the row.
        /// </summary>
        public static void QueueMessage(DataTable parentObject, DataTransaction transaction, ReplicationRecord[] records)
        {
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            temp.sourceDatabaseId.Value = parentObject.Database.DatabaseId;
            temp.sourceCreated.Value = DateTime.Now;
            temp.remoteQueueOrder.Value = 0;
            temp.isSent.Value = false;
            temp.message.Value = new ReplicationCollection();
            temp.message.Value.ReplicationRecord = records;

            temp.Save(transaction, false, false);
        }

        /// <summary>
        /// Gives the LocalQueueOrder of a row already stored under this message ID, or null when
        /// GetById finds none.
        /// </summary>
        public static int? MessageAlreadyProcessed(DataTable parentObject, Guid id)
        {
            ReplicationQueue queueTemp = GetById(parentObject, id);
            if (queueTemp == null) return null;
            else return queueTemp.localQueueOrder.Value;
        }

        /// <summary>
        /// Keeps the sender's message ID as this row's ID, so a later MessageAlreadyProcessed call
        /// finds it. Guid.Parse throws FormatException on a malformed ID or SourceDatabaseID,
        /// before anything is saved.
        /// </summary>
        public static int WriteReceipt(DataTable parentObject, DataTransaction transaction, ReplicationQueueMessage message)
        {
            ReplicationQueue temp = new ReplicationQueue(parentObject, Guid.Parse(message.ID));
            temp.sourceDatabaseId.Value = Guid.Parse(message.SourceDatabaseID);
            temp.sourceCreated.Value = CommonFunctions.DateTimeFromXmlString(message.SourceCreated);
            temp.isSent.Value = true;
            if (!DataInformation.MasterDbForReplication) // Only slaves have remote messages with a queue order
                temp.remoteQueueOrder.Value = message.QueueOrder;
            else
                temp.remoteQueueOrder.Value = 0;
            temp.message.Value = message.ReplicationCollection;

            temp.Save(transaction, false, false);

            // Re-reads the row because LocalQueueOrder is an auto-increment value assigned only
            // when the row is inserted.
            return GetById(parentObject, temp.ID).localQueueOrder.Value;
        }

        /// <summary>
        /// Deletes both outgoing and received rows for the parent, inside the caller's transaction.
        /// </summary>
        public static void ClearQueue(DataTable parentObject, DataTransaction transaction)
        {
            SqlBuilder sql = new SqlBuilder();
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            sql.Append("DELETE FROM " + temp.TableName + " WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            parentObject.Database.ExecuteSQL(transaction, sql);
        }

        /// <summary>
        /// Clears IsSent on every row for the parent, so GetNextRecordToPushUp offers all of this
        /// database's messages again. RemoteQueueOrder is left as it was.
        /// </summary>
        public static void ResetQueue(DataTable parentObject, DataTransaction transaction)
        {
            SqlBuilder sql = new SqlBuilder();
            ReplicationQueue temp = new ReplicationQueue(parentObject);
            sql.Append("UPDATE " + temp.TableName + " SET " + temp.isSent.SqlName + " = 0 WHERE ");
            sql.AddWhereEquals(temp.parentObjectId, parentObject.ID);
            parentObject.Database.ExecuteSQL(transaction, sql);
        }

        /// <summary>
        /// The ReplicationCollection payload, kept as XML in the Message column.
        /// </summary>
        private DataFieldXml<ReplicationCollection> message;
        private DataFieldBoolean isSent;
        private DataFieldGuid sourceDatabaseId;
        /// <summary>
        /// Sequence that orders the queue. Push, pull, the index and MessageToSend all use it.
        /// </summary>
        private DataFieldAutoIncrement localQueueOrder;
        /// <summary>
        /// For outgoing rows this is the value given to MarkAsSent. For received rows at a
        /// non-master it is the sender's LocalQueueOrder. Otherwise it is 0.
        /// </summary>
        private DataFieldInt remoteQueueOrder;
        private DataFieldDateTime sourceCreated;
        private DataTable parentObject;
        private DataFieldGuid parentObjectId;

        /// <summary>
        /// Starts true and is returned by ShouldRestoreRecord until SetShouldRestore changes it.
        /// </summary>
        private bool shouldRestore = true;

        /// <summary>
        /// Covers the columns that GetNextRecordToPushUp filters and sorts on: parent, source, sent
        /// flag and local order.
        /// </summary>
        private DataTable.DataIndex index1;

        /// <summary>
        /// Also serves as the throwaway template whose fields the static queries use to build SQL.
        /// </summary>
        public ReplicationQueue(DataTable parentObject)
            : base(parentObject.Database, TableNameToUse, true)
        {
            Initialise(parentObject);
        }

        /// <summary>
        /// Takes an explicit id so WriteReceipt can store a received message under the sender's ID.
        /// </summary>
        private ReplicationQueue(DataTable parentObject, Guid id)
            : base(parentObject.Database, TableNameToUse, id)
        {
            Initialise(parentObject);
        }

        /// <summary>
        /// Both constructors run this after the base constructor. It creates every field, so a
        /// field is unusable until it has run.
        /// </summary>
        private void Initialise(DataTable parentObject)
        {
            this.parentObject = parentObject;
            message = new DataFieldXml<ReplicationCollection>(this, "Message", "Replication.xsd", null, null);

            isSent = new DataFieldBoolean(this, "IsSent", null, false);
            sourceDatabaseId = new DataFieldGuid(this, "SourceDatabaseId", false);
            localQueueOrder = new DataFieldAutoIncrement(this, "LocalQueueOrder");
            remoteQueueOrder = new DataFieldInt(this, "RemoteQueueOrder", null, false);
            sourceCreated = new DataFieldDateTime(this, "SourceCreated", null);

            parentObjectId = new DataFieldGuid(this, "ParentObjectId", DataInformation.ParentObjectTableRef);
            // Preset so that every row and every query template is tied to its parent object.
            parentObjectId.Value = parentObject.ID;
            
            index1 = new DataIndex(this, 1, true, parentObjectId, sourceDatabaseId, isSent, localQueueOrder);
        }

        public void SetShouldRestore(bool value) { shouldRestore = value; }
        protected override bool ShouldRestoreRecord() { return shouldRestore; }

        public override DataCollection[] Collections { get { return null; } }
        protected internal override DataTable ParentObject { get { return parentObject; } }

        public override string RecordRepresentation { get { return null; } }

        public string RawMessage { get { return message.RawValue; } }

        protected override bool? ShouldReplicate { get { return false; } }

        /// <summary>
        /// Only a backup taken on the master changes the value. There, RemoteQueueOrder is written
        /// as this row's LocalQueueOrder. Example: a master row with LocalQueueOrder 42 and
        /// RemoteQueueOrder 0 backs up with 42. Every other case returns the base result unchanged.
        /// </summary>
        protected override ReplicationField FieldReplicationValueSave(DataField field, bool isBackup)
        {
            ReplicationField repField = base.FieldReplicationValueSave(field, isBackup);
            if (isBackup && field == remoteQueueOrder && DataInformation.MasterDbForReplication)
        {
                repField.Value = localQueueOrder.XmlValue;
            }

            return repField;
        }

        /// <summary>
        /// Builds a new wire object on every get. QueueOrder carries the local order, which a
        /// non-master receiver stores as RemoteQueueOrder. SourceCreated uses the XML date format
        /// that WriteReceipt parses back.
        /// </summary>
        public ReplicationQueueMessage MessageToSend
        {
            get
            {
                return new ReplicationQueueMessage()
                {
                    ID = ID.ToString(),
                    SourceDatabaseID = sourceDatabaseId.Value.ToString(),
                    SourceCreated = CommonFunctions.DateTimeToXmlString(sourceCreated.Value, true),
                    QueueOrder = localQueueOrder.Value,
                    ReplicationCollection = message.Value
                };
            }
        }

        /// <summary>
        /// Setting IsSent makes GetNextRecordToPushUp skip this row. The parameter shadows the
        /// field of the same name, hence this.remoteQueueOrder.
        /// </summary>
        public void MarkAsSent(DataTransaction transaction, int remoteQueueOrder)
        {
            isSent.Value = true;
            this.remoteQueueOrder.Value = remoteQueueOrder;
            Save(transaction, false, false);
        }

        /// <summary>
        /// Returns the stored message XML as written in the Message column.
        /// </summary>
        public override string ToString()
        {
            return RawMessage;
        }
    }
}
