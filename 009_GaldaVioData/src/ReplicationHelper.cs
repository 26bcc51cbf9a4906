/*
 * Turns tables into replication records and renders records as XML or as readable lines. DoBackup
 * gathers the non-null backup record of each table. SerialiseRecords wraps records and an
 * application version in a ReplicationCollection and writes it as XML. ReplicationRecordToStrings
 * flattens a record tree into text.
 */
using System.Collections.Generic;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Data.Replication;

namespace GaldaVio.Data
{
    public static class ReplicationHelper
    {
        public const string ReplicationDirectionName = "replicationdirection";
        public enum Direction { up, down };

        public const string SourceDatabaseIdName = "sourcedatabaseid";
        public const string LastQueueOrder = "lastqueueorder";

	    /// <summary>
	    /// The result keeps the input order, but a table whose Backup returns null adds nothing, so
	    /// the array can be shorter than the input or empty.
	    /// </summary>
	    public static ReplicationRecord[] DoBackup(DataTable[] recordsToBackup)
	    {
	        List<ReplicationRecord> records = new List<ReplicationRecord>();
	        foreach (DataTable fieldObject in recordsToBackup)
	        {
	            ReplicationRecord newRecord = fieldObject.Backup();
	            if (newRecord != null) records.Add(newRecord);
	        }

	        return records.ToArray();
	    }


        public static void SerialiseRecords(TextWriter textWriter, string applicationVersion, ReplicationRecord[] records)
	    {
	        ReplicationCollection collection = new ReplicationCollection() { ApplicationVersion = applicationVersion, ReplicationRecord = records };
	        XmlSerialisationHelper.Serialise(textWriter, collection);
	    }




        /// <summary>
        /// Recurses depth-first, putting a record's own line before its children's lines. A Context
        /// record adds no line of its own, only its children's lines. Example: a Context record
        /// holding "Insert A" with a child "Modify B" yields "Insert A", then "Modify B".
        /// </summary>
        public static string[] ReplicationRecordToStrings(ReplicationRecord record)
        {
            List<string> strings = new List<string>();

            if (record.Type != ReplicationType.Context)
                strings.Add(record.Type + " " + record.TableName );

            if (record.ReplicationRecord1 != null)
                foreach (ReplicationRecord childRecord in record.ReplicationRecord1)
                    strings.AddRange(ReplicationRecordToStrings(childRecord));

            return strings.ToArray();
        }
    }
}
