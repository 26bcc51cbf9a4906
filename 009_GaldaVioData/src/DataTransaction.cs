/*
 * Wraps one SQL transaction that is opened on construction and hands out commands enlisted in it.
 * It also collects replication records per root table until WriteToReplicationQueue passes them to
 * the queue. Callers commit explicitly, while Dispose always attempts a rollback. That rollback
 * undoes uncommitted work and is ignored once the transaction has finished. A manual-abort flag
 * and a nesting counter for action recalculations are kept for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace GaldaVio.Data
{
    public class DataTransaction : IDisposable
    {
        private SqlConnection connection;
        private SqlTransaction transaction;
        private Boolean manualAbort;
        private int levelOfActionRecalcs = 0;

        private Dictionary<DataTable, Replication.ReplicationRecord[]> replicationRecords = new Dictionary<DataTable, Replication.ReplicationRecord[]>();

        internal DataTransaction(DbConnection connection)
        {
            this.connection = (SqlConnection)connection;
            // BeginTransaction needs a connection that is already open.
            this.transaction = this.connection.BeginTransaction();
        }

        internal SqlCommand CreateCommand()
        {
            SqlCommand command = this.connection.CreateCommand();
            // A command on a connection with a pending transaction must carry that transaction, or
            // executing it throws.
            command.Transaction = this.transaction;
            return command;
        }

        internal void WriteToReplicationQueue(Database database)
        {
            foreach(DataTable table in this.replicationRecords.Keys)
            {
                ReplicationQueue.QueueMessage(table, this, this.replicationRecords[table]);
            }
        }

        internal void Commit()
        {
            this.transaction.Commit();
        }

        internal void Abort()
        {
            // Rollback throws InvalidOperationException when the transaction was already committed
            // or rolled back. A Dispose after Commit therefore ends up here and does nothing.
            try
            {
                this.transaction.Rollback();
            }
            catch (InvalidOperationException)
            {
                // Just an error abort from SQL, no need to fret.
            }
        }

        public void Dispose()
        {
            this.Abort();
        }

        internal Boolean IsManualAbort { get { return this.manualAbort; } }

        public void ManualAbort()
        {
            this.manualAbort = true;
        }

        internal void AddReplicationRecord(DataTable record, Replication.ReplicationRecord changesToRecord)
        {
            // Do not if this is a helper context.
            if (!record.Database.NoReplicate)
            {
                // Get who to tell. This is the parent child.
                DataTable replicationDataTable = null;
                // Walks up the ParentObject links. For a record C under B under A, the loop ends
                // with replicationDataTable A and allAffectedParents [A, B], root first and
                // without C itself.
                List<DataTable> allAffectedParents = new List<DataTable>();
                DataTable affectedParent = record;
                while (affectedParent != null)
                {
                    replicationDataTable = affectedParent;
                    affectedParent = affectedParent.ParentObject;
                    if (affectedParent != null) allAffectedParents.Insert(0, affectedParent);
                }

                // Process when dealig with events only. Other tables are propogated.
                if ((replicationDataTable != null) && (replicationDataTable.TableName == ReplicationQueue.DataInformation.ParentObjectTableRef.TableName))
                {
                    if (!this.replicationRecords.ContainsKey(replicationDataTable))
                    {
                        this.replicationRecords.Add(replicationDataTable, new Replication.ReplicationRecord[0]);
                    }

                    // Build an uppart based on complex data contexts.
                    List<GaldaVio.Data.Replication.ReplicationRecord> treeRootNode = new List<GaldaVio.Data.Replication.ReplicationRecord>();
                    // Collects the most recent path through the tree: the last top-level record,
                    // then the last of its children, and so on down to a record without children.
                    for (Replication.ReplicationRecord[] rrCurrentNode = this.replicationRecords[replicationDataTable]; (rrCurrentNode != null) && (rrCurrentNode.Length > 0); rrCurrentNode = rrCurrentNode[rrCurrentNode.Length - 1].ReplicationRecord1)
                    {
                        Replication.ReplicationRecord rrLatestRecord = rrCurrentNode[rrCurrentNode.Length - 1];
                        treeRootNode.Add(rrLatestRecord);
                    }

                    Boolean done = false;
                    for (int i = 0; !done; i++)
                    {
                        if ((allAffectedParents.Count > i) && (treeRootNode.Count > i))
                        {
                            // Descends while ancestor i and path node i agree on table name and ID
                            // text. The first mismatch, or running out of either list, is where
                            // the new record branches off. Only the latest path is compared, so an
                            // ancestor that appears only in an earlier sibling branch gets a new
                            // Context wrapper.
                            if ((allAffectedParents[i].TableName == treeRootNode[i].TableName) && (allAffectedParents[i].ID.ToString() == treeRootNode[i].ID)) continue;
                        }
                        Replication.ReplicationRecord sendingToRecord = changesToRecord;
                        // Wraps the change in Context records for the ancestors not yet on the
                        // path. With [A, B] and i at 0 this gives A containing B containing the
                        // change. With i at 2 the change is added bare.
                        for (int x = allAffectedParents.Count - 1; x >= i; x--)
                        {
                            sendingToRecord = new Replication.ReplicationRecord
                            {
                                TableName = allAffectedParents[x].TableName,
                                ID = allAffectedParents[x].ID.ToString(),
                                Type = GaldaVio.Data.Replication.ReplicationType.Context,
                                ReplicationRecord1 = new GaldaVio.Data.Replication.ReplicationRecord[] { sendingToRecord }
                            };
                        }
                        {
                            List<GaldaVio.Data.Replication.ReplicationRecord> recordsToBePopulated = new List<GaldaVio.Data.Replication.ReplicationRecord>();
                            // At i 0 the change joins the top-level list; otherwise it joins the
                            // children of the last matched path node. The array is rebuilt each
                            // time because arrays have a fixed length.
                            if (i > 0)
                            {
                                if (treeRootNode[i - 1].ReplicationRecord1 != null) recordsToBePopulated.AddRange(treeRootNode[i - 1].ReplicationRecord1);
                            }
                            else
                            {
                                recordsToBePopulated.AddRange(this.replicationRecords[replicationDataTable]);
                            }
                            recordsToBePopulated.Add(sendingToRecord);
                            if (i > 0)
                            {
                                treeRootNode[i - 1].ReplicationRecord1 = recordsToBePopulated.ToArray();
                            }
                            else
                            {
                                this.replicationRecords[replicationDataTable] = recordsToBePopulated.ToArray();
                            }
                            done = true;
                        }
                    }
                }
            }
        }

        internal void StartActionRecaclulations()
        {
            levelOfActionRecalcs++;
        }

        internal void EndActionRecalculation()
        {
            levelOfActionRecalcs--;
        }

        /// <summary>
        /// Counts nested Start and End calls, so it stays true until every Start has been matched
        /// by an End.
        /// </summary>
        internal bool InActionRecalculations { get { return levelOfActionRecalcs > 0; } }
    }
}
