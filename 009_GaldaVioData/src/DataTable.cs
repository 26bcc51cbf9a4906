/*
 * Maps record objects to database tables. Each instance holds a list of DataField objects, an
 * optional Guid ID field and its indexes, and builds the SQL for select, insert, update, delete,
 * create table and rename from them. Static helpers run a SqlBuilder query through
 * Database.GetData, build instances through a caller-supplied delegate, fill their fields and then
 * call the AfterLoadRecord hook. Save and Delete run a fixed sequence of virtual hooks, write SQL
 * inside a DataTransaction, queue a ReplicationRecord when the parent chain opts in, and then run
 * action recalculations. Backup turns a record and its child collections into a nested
 * ReplicationRecord tree, and the Restore methods replay such trees as inserts, updates and
 * deletes. Patch numbers decide which table name applies and whether the table counts as retired.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Linq;
using GaldaVio.Data.Replication;

namespace GaldaVio.Data
{
    /// <summary>
    /// Base for one row of one table. Subclasses supply Collections, ParentObject and
    /// RecordRepresentation, and their fields are appended through AddField. Identity, equality,
    /// SQL generation and replication all hinge on the optional idField.
    /// </summary>
    public abstract class DataTable
    {
        /// <summary>
        /// Used both as the primary key column name and as the SQL parameter name in the WHERE
        /// clauses that Save and Delete build.
        /// </summary>
        protected internal const string IDFieldName = "ID";

        private Database database;
        private string tableName;
        /// <summary>
        /// When set, TableName returns this old name until the database reaches
        /// tableNameChangedPatchNumber. The rename helpers use it as the source name.
        /// </summary>
        private string tableNameOld;
        private int tableNameChangedPatchNumber;
        private DataFieldGuid idField;
        /// <summary>
        /// True from construction until SetFieldValues loads a row or an insert succeeds. Save uses
        /// it to choose insert or update, and Delete does nothing while it is true.
        /// </summary>
        private bool _bIsNewRecord;
        /// <summary>
        /// Set to true by RestoreUpdateRecord just before the restored record is saved, and cleared
        /// by RestoreCollections once its child records have been restored.
        /// </summary>
        private bool isRestoring;
        /// <summary>
        /// Holds every registered field, including ones that are not current. SetFieldValues and
        /// the restore field matching scan this whole list, while SQL generation goes through
        /// CurrentFields.
        /// </summary>
        private List<DataField> fields = new List<DataField>();
        private List<DataIndex> indexes = new List<DataIndex>();
        /// <summary>
        /// Null means the table is never retired. Otherwise this is the patch number from which
        /// Retired reports true.
        /// </summary>
        private int? patchNumberRetired = null;

        #region compare operators
        /// <summary>
        /// Null operands are checked through object casts, so this operator is not re-entered.
        /// Equal records then go through Equals, which compares ID values, so two separately loaded
        /// instances of the same row compare equal.
        /// </summary>
        public static bool operator ==(DataTable x, DataTable y)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(x, y))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }

            // Return true if the fields match:
            return x.Equals(y);
        }

        /// <summary>
        /// Defined as the exact negation of ==, so it follows the same ID-based rules.
        /// </summary>
        public static bool operator !=(DataTable x, DataTable y)
        {
            return !(x == y);
        }
        #endregion

        /// <summary>
        /// Child record sets. Backup walks them to nest child records, and RestoreCollections
        /// restores nested records into them. Null or empty is accepted by Backup but makes
        /// RestoreCollections throw when nested records exist.
        /// </summary>
        public abstract DataCollection[] Collections { get; }

        /// <summary>
        /// Replicate climbs this chain until some object's ShouldReplicate is non-null. Returning
        /// null ends the chain.
        /// </summary>
        protected internal abstract DataTable ParentObject { get; }

        /// <summary>
        /// ToString returns this text, falling back to the default type name when it is null or
        /// empty.
        /// </summary>
        public abstract string RecordRepresentation { get; }

        /// <summary>
        /// Receives the record and the same result row, so a joined query can fill child
        /// collections from the row that produced the parent.
        /// </summary>
        protected delegate void CreateCollection<T>(T parentRecord, Database.ReadData data);
        protected delegate T CreateInstance<T>();
        protected delegate void PreAfterLoadRecord<T>(T record);
        protected delegate T2 SingleFieldQueryGetFieldValue<T1, T2>(T1 field) where T1 : DataField;

        #region Record Selection
        /// <summary>
        /// Reads every row of the query and builds one instance per row. Rows whose ID was already
        /// seen are merged into the first instance rather than added again. Example: rows (A,c1),
        /// (A,c2), (B,c3) yield two records, and createCollection runs three times, twice on A.
        /// Records without an ID field are never merged. After all rows are read, each distinct
        /// record gets preAfterLoadRecord and then AfterLoadRecord, in first-seen order.
        /// </summary>
        protected static T[] GetDataSet<T>(Database database, SqlBuilder sql, CreateInstance<T> createInstance, CreateCollection<T> createCollection = null, PreAfterLoadRecord<T> preAfterLoadRecord = null) where T : DataTable
        {
            var objects = new Dictionary<Guid, T>();
            List<T> dataSet = new List<T>();
            foreach (Database.ReadData foundRecord in database.GetData(sql.Sql, sql.Parameters))
            {
                T obj = createInstance.Invoke();
                obj.SetFieldValues(foundRecord);

                // Type 1 (always include non-unique records as it is not using a primary index).
                if (obj.idField == null)
                {
                    dataSet.Add(obj);
                }
                // Type 2 (unique records)
                else if (!objects.ContainsKey(obj.ID))
                {
                    objects.Add(obj.ID, obj);
                    dataSet.Add(obj);
                }
                else
                {
                    // The newly built duplicate is dropped and the earlier instance takes its
                    // place, so the collection callback below attaches children to the record that
                    // was returned.
                    obj = objects[obj.ID];
                }

                // Create any collections if needed.
                if (createCollection != null) createCollection.Invoke(obj, foundRecord);
            }

            // The hooks are deferred until every row has been read, so collections gathered from
            // later duplicate rows are complete when AfterLoadRecord runs.
            foreach (T obj in dataSet)
            {
                if (preAfterLoadRecord != null) preAfterLoadRecord(obj);
                obj.AfterLoadRecord();
            }

            return dataSet.ToArray();
        }

        /// <summary>
        /// The instance from createInstance supplies the select list, table name and ID field for
        /// the query, and it is also the object that gets returned. The table must have an ID
        /// field, because the WHERE clause is built on it.
        /// </summary>
        protected static T GetRowById<T>(Database database, Guid id, CreateInstance<T> createInstance, PreAfterLoadRecord<T> preAfterLoadRecord = null) where T : DataTable
        {
            T obj = createInstance.Invoke();

            var sql = new SqlBuilder();
            sql.AddSimpleSelect(obj);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(obj.idField, id);
            Database.ReadData[] dataset = database.GetData(sql.Sql, sql.Parameters);

            // Zero matching rows, or more than one, both produce null, and no hooks run in that
            // case.
            if (dataset.Length == 1)
            {
                obj.SetFieldValues(dataset[0]);
            }
            else
            {
                obj = null;
            }

            if (obj != null)
            {
                if (preAfterLoadRecord != null) preAfterLoadRecord(obj);
                obj.AfterLoadRecord();
            }

            return obj;
        }

        // Setup a record on existing data
        protected static T CreateFromFieldValues<T>(Database database, Database.ReadData data, CreateInstance<T> createInstance, CreateCollection<T> createCollection = null) where T : DataTable
        {
            // Builds a record from a row that was already fetched. If the row carries an ID
            // column, found by name or by auto name, and that column is null, the method returns
            // null. If the ID column is missing from the row, the record is still built. Unlike
            // GetDataSet, there is no preAfterLoadRecord step.
            T obj = createInstance.Invoke();

            bool valid = true;
            if (obj.idField != null)
            {
                Database.ReadData.ReadDataField idField = data.GetFieldByName(obj.idField.Name);
                if (idField == null) idField = data.GetFieldByName(obj.idField.AutoName);

                if (idField != null)
                {
                    valid = !idField.IsNull;
                }
            }

            // Don't create the record if it failed the valid test.
            if (!valid) return null;

            obj.SetFieldValues(data);

            // Create any collections if needed.
            if (createCollection != null) createCollection.Invoke(obj, data);

            obj.AfterLoadRecord();

            return obj;
        }
        #endregion

        /// <summary>
        /// Accumulates SQL text and a separate parameter list. Text and parameters are appended
        /// independently, so a caller may add parameters before the text that references them, as
        /// Save does.
        /// </summary>
        protected internal class SqlBuilder
        {
            /// <summary>
            /// Alias that AddCount writes and CountQuery reads back, so the two must agree.
            /// </summary>
            public const string CountName = "Count";
            public const string TempTableName = "TempTableName";
            public const string DummySelectField = "'' AS DummySelectField";

            private StringBuilder sql = new StringBuilder();
            private List<DataParameter> parameters = new List<DataParameter>();

            public SqlBuilder()
            {
            }

            /// <summary>
            /// Empties both the text and the parameters so the same builder can be reused for a new
            /// statement.
            /// </summary>
            public void Clear()
            {
                sql.Clear();
                parameters.Clear();
            }

            public void Append(string sql)
            {
                this.sql.Append(sql);
            }

            public void Append(params DataParameter[] parameters)
            {
                this.parameters.AddRange(parameters);
            }

            public void Append(string sql, params DataParameter[] parameters)
            {
                this.sql.Append(sql);
                this.parameters.AddRange(parameters);
            }

            public void Append(SqlBuilder sqlBuilder)
            {
                Append(sqlBuilder.Sql, sqlBuilder.Parameters);
            }

            /// <summary>
            /// Selects every current field under its AsAutoName form, and uses the patch-aware
            /// TableName.
            /// </summary>
            public void AddSimpleSelect(DataTable table)
            {
                sql.Append("SELECT " + DataTable.SqlFieldList(table) + " FROM " + table.TableName);
            }

            public void AddCount(DataTable table)
            {
                sql.Append("SELECT Count(*) AS Count FROM " + table.TableName);
            }

            public void AddWhereEquals(DataField field, object equals)
            {
                AddWhere(field, equals, "=");
            }

            /// <summary>
            /// A null value is delegated to the field's own null comparison and adds no parameter.
            /// Otherwise the value is converted by the field and bound to a parameter named from
            /// the current parameter count. Example: with 2 parameters already present, the clause
            /// reads "&lt;name&gt; = " followed by the database's form of AutoParam2. The
            /// database's Parameter method supplies the placeholder syntax.
            /// </summary>
            public void AddWhere(DataField field, object equals, string operatorSymbol, bool useOnlyFieldNameNotTableName = false)
            {
                if (equals == null)
                {
                    Append(field.SqlForWhereNull(useOnlyFieldNameNotTableName, operatorSymbol));
                    return;
                }

                object equalsToUse = field.ConvertValueForSqlBuilder(equals);

                const string paramName = "AutoParam";
                string runningName = paramName + parameters.Count;
                string whereClause = String.Format("{0} {1} {2}", field.SqlNameToUse(useOnlyFieldNameNotTableName), operatorSymbol, field.Table.Database.Parameter(runningName));
                Append(whereClause, new DataParameter(runningName, equalsToUse));
            }

            /// <summary>
            /// The string is rebuilt on every read, and Parameters returns a new array each time,
            /// so later appends do not alter values already taken.
            /// </summary>
            public string Sql
            {
                get
                {
                    return sql.ToString();
                }
            }

            public DataParameter[] Parameters
            {
                get
                {
                    return parameters.ToArray();
                }
            }

            public override string ToString()
            {
                return sql.ToString();
            }
        }

        /// <summary>
        /// Expects a query built with AddCount. Zero rows or a null count yields 0. FieldValue is
        /// unboxed with an int cast, so a count boxed as another numeric type throws
        /// InvalidCastException.
        /// </summary>
        protected static int CountQuery(Database database, SqlBuilder sql)
        {
            var countData = database.GetData(sql.Sql, sql.Parameters);

            if (countData.Length == 0 || countData[0].GetFieldByName(SqlBuilder.CountName).IsNull)
                return 0;

            return (int)countData[0].GetFieldByName(SqlBuilder.CountName).FieldValue;
        }

        // Select a single numbered column from records
        protected static T2[] SingleFieldQuery<T1, T2>(Database database, SqlBuilder sql, T1 protoField, SingleFieldQueryGetFieldValue<T1, T2> getFieldValue) where T1 : DataField
        {
            // Reuses protoField as a holder: each row's value is loaded into it and then read out
            // through getFieldValue. A null value yields default(T2). The column is looked up only
            // by protoField.Name, so the query must select it under that name.
            List<T2> dataSet = new List<T2>();

            foreach (Database.ReadData foundRecord in database.GetData(sql.Sql, sql.Parameters))
            {
                dataSet.Add(SingleFieldGetFieldValue<T1, T2>(foundRecord, protoField, getFieldValue));
            }

            return dataSet.ToArray();
        }

        // Select a single numbered column from a single record
        protected static T2 SingleRowSingleFieldQuery<T1, T2>(Database database, SqlBuilder sql, T1 protoField, SingleFieldQueryGetFieldValue<T1, T2> getFieldValue) where T1 : DataField
        {
            // Only the first row is read. An empty result gives default(T2).
            Database.ReadData[] result = database.GetData(sql.Sql, sql.Parameters);

            if (result.Length == 0) return default(T2);

            return SingleFieldGetFieldValue<T1, T2>(result[0], protoField, getFieldValue);
        }

        /// <summary>
        /// Loading the value through SetFieldValue lets the field's own conversion apply before
        /// getFieldValue reads the typed value.
        /// </summary>
        private static T2 SingleFieldGetFieldValue<T1, T2>(Database.ReadData data, T1 protoField, SingleFieldQueryGetFieldValue<T1, T2> getFieldValue) where T1 : DataField
        {
            Database.ReadData.ReadDataField field = data.GetFieldByName(protoField.Name);
            if (field.IsNull) return default(T2);
            protoField.SetFieldValue(field.FieldValue);
            return getFieldValue.Invoke(protoField);
        }

        #region Copy, load values from another record
        /// <summary>
        /// Joins the AsAutoName form of each prototype's current fields with commas. Passing
        /// several prototypes builds one select list for a joined query; SetFieldValues reads each
        /// column back by name first and then by auto name.
        /// </summary>
        protected internal static string SqlFieldList(params DataTable[] prototypes)
        {
            List<string> fields = new List<string>();

            foreach (DataTable prototype in prototypes)
            {
                foreach (DataField field in prototype.CurrentFields)
                    fields.Add(field.AsAutoName);
            }

            return string.Join(", ", fields.ToArray());
        }

        /// <summary>
        /// Pairs fields by position in the two CurrentFields arrays, so both records must register
        /// their fields in the same order. Values are carried through XmlValue. The target's
        /// IsNewRecord flag is untouched, so a later Save of the target inserts or updates
        /// according to its own state.
        /// </summary>
        protected static void CopyFields<T>(T from, T to, params DataField[] fromFieldsNotToCopy) where T : DataTable
        {
            // The ID field is never copied
            List<DataField> ignoreFields = new List<DataField>();
            ignoreFields.AddRange(fromFieldsNotToCopy);
            if (!ignoreFields.Contains(from.IDField))
                ignoreFields.Add(from.IDField);

            var fromFields = from.CurrentFields;
            var toFields = to.CurrentFields;

            // The loop length comes from the source. A target with fewer current fields would
            // throw IndexOutOfRangeException.
            for (int i = 0; i < fromFields.Length; i++)
            {
                if (!ignoreFields.Contains(fromFields[i]))
                    toFields[i].XmlValue = fromFields[i].XmlValue;
            }

            to.AfterLoadRecord();
        }
        #endregion

        /// <summary>
        /// Returns all records which are common to all input arrays (where they have been queried basically the same way)
        /// </summary>
        public static T[] Intersection<T>(params T[][] recordSets) where T : DataTable
        {
            // Trivial result
            var output = new List<T>();
            // With no input sets the result is empty. With one set, that set is returned as a
            // copy.
            if (recordSets.Length <= 0)
            {
                return output.ToArray();
            }
            // ELSE: Get or intersect

            output.AddRange(recordSets[0]);
            // Each further set filters the running result. An empty set ends the loop early with
            // an empty result.
            for (int i = 1; i < recordSets.Length; i += 1)
            {
                // Handle a rudimentary case
                if (recordSets[i].Length == 0)
                {
                    // Empty result
                    return new T[0];
                }
                // List.Contains uses Equals, so records from separate queries match when their IDs
                // are equal. The order comes from the first set.
                var nextList = new List<T>(recordSets[i]);
                // Check each record in the master copy
                foreach (var next in output.ToArray())
                {
                    if (!nextList.Contains(next))
                    {
                        // Record needs to be removed (it does not exist in all record sets)
                        output.Remove(next);
                    }
                }
            }
            return output.ToArray();
        }

        #region Record classfields
        public Database Database { get { return database; } }

        /// <summary>
        /// Returns the current name unless an old name is set, the database patch number is below
        /// the change patch, and a whole database is not being created. Example: renamed at patch
        /// 50, so a database at patch 49 uses the old name and one at patch 50 uses the new name.
        /// </summary>
        public string TableName { get { return string.IsNullOrEmpty(tableNameOld) || Database.DatabasePatchNumber >= tableNameChangedPatchNumber || Database.IsCreatingWholeDatabase ? tableName : tableNameOld; } }

        /// <summary>
        /// Registers the name this table had before patchNumberChanged, which TableName, the rename
        /// SQL and restore matching all use.
        /// </summary>
        protected void SetOldTableName(string oldName, int patchNumberChanged)
        {
            tableNameOld = oldName;
            tableNameChangedPatchNumber = patchNumberChanged;
        }

        /// <summary>
        /// Builds a SQL Server sp_rename call from the old name to the new one. It relies on
        /// SetOldTableName having been called.
        /// </summary>
        protected string RenameTableSql()
        {
            return "sp_rename " + tableNameOld + ", " + tableName;
        }

        protected string RenamePkSql()
        {
            return "sp_rename " + PKName(tableNameOld) + ", " + PKName(tableName);
        }

        /// <summary>
        /// Each side uses its table's old name when set, otherwise its current name, to rebuild the
        /// existing constraint name. The target name always uses both current names.
        /// </summary>
        internal string RenameFkSql(DataTable refTable)
        {
            string fkTableName = string.IsNullOrEmpty(tableNameOld) ? tableName : tableNameOld;
            string refTableName = string.IsNullOrEmpty(refTable.tableNameOld) ? refTable.tableName : refTable.tableNameOld;

            string oldFk = FKName(fkTableName, refTableName);
            string newFk = FKName(tableName, refTable.tableName);

            return "sp_rename " + oldFk + ", " + newFk;
        }

        private static string PKName(string tableName)
        {
            return "PK" + tableName;
        }

        /// <summary>
        /// Plain concatenation, for example "FK" + "A" + "B" gives "FKAB". CreateTable and the
        /// rename methods must use these same builders for the names to match.
        /// </summary>
        internal static string FKName(string tableName, string refTableName)
        {
            return "FK" + tableName + refTableName;
        }

        /// <summary>
        /// Lets backups written under the table's previous name still restore into it.
        /// </summary>
        private bool MatchTableNameForRestore(string tableName)
        {
            return this.tableName == tableName || (!string.IsNullOrEmpty(tableNameOld) && tableName == tableNameOld);
        }

        public bool GotIDField { get { return idField != null; } }

        /// <summary>
        /// Throws NullReferenceException for tables built without an ID field; check GotIDField
        /// first.
        /// </summary>
        public Guid ID { get { return idField.Value; } }

        protected DataFieldGuid IDField
        {
            get
            {
                return this.idField;
            }
        }

        public bool IsNewRecord { get { return _bIsNewRecord; } }

        public bool IsRestoring { get { return isRestoring; } }

        /// <summary>
        /// By default captures the field's name and XmlValue. An override may return null to leave
        /// a field out: Save and Backup both drop null results, and Backup also drops entries whose
        /// Value is null. isBackup is true only when called from Backup.
        /// </summary>
        protected virtual ReplicationField FieldReplicationValueSave(DataField field, bool isBackup)
        {
            ReplicationField rf = new ReplicationField()
            {
                Name = field.Name, Value = field.XmlValue
            };
            return rf;
        }

        /// <summary>
        /// Called on the collection prototype during restore. Returning false skips the record and
        /// all its nested records, but it still counts as a matched table, so no exception is
        /// raised.
        /// </summary>
        protected virtual bool ShouldRestoreRecord()
        {
            return true;
        }

        /// <summary>
        /// Called only on the replication path, before each restored record is changed, so an
        /// override can throw to stop that restore.
        /// </summary>
        protected virtual void ReplicationRestoreCheck()
        {
        }

        /// <summary>
        /// Checked for each non-calculated matched field during restore. Returning false keeps the
        /// record's current value for that field.
        /// </summary>
        protected virtual bool ShouldRestoreFieldValue(DataField field)
        {
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is DataTable)
                return this.Equals(obj as DataTable);
            return base.Equals(obj);
        }

        /// <summary>
        /// Compares ID values when both records have an ID field. Otherwise it falls back to
        /// reference equality.
        /// </summary>
        public bool Equals(DataTable other)
        {
            if (this.idField == null || other.idField == null)
                return base.Equals((object)other);
            return this.idField.Value == other.idField.Value;
        }

        /// <summary>
        /// Hashes the ID value when there is one, matching Equals. The hash changes if the ID value
        /// is reassigned, for example during an insert restore.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.idField == null) return base.GetHashCode();
            return this.idField.Value.GetHashCode();
        }

        public override string ToString()
        {
            string representation = RecordRepresentation;
            if (string.IsNullOrEmpty(representation))
                return base.ToString();
            return representation;
        }

        public virtual string ReadableTableName
        {
            get { return TableName; }
        }
        #endregion

        #region Create/alter/drop
        /// <summary>
        /// Skipped when the database has already recorded this table as created this session.
        /// Otherwise the order is: CREATE TABLE from the current fields, a clustered primary key on
        /// ID, foreign keys (except during a whole-database build), the indexes, and the
        /// AfterTableCreation hook. The table and each of its fields are then recorded, so repeated
        /// calls do nothing.
        /// </summary>
        protected internal void CreateTable(DataTransaction transaction)
        {
            if (!this.Database.ObjectAlreadyCreatedThisSession(this, null))
            {
                var fields = new List<string>();
                foreach (var field in this.CurrentFields)
                {
                    fields.Add(field.FieldDefinition(false));
                }
                this.Database.ExecuteSQL(transaction, "CREATE TABLE " + this.TableName + " (" + string.Join(", ", fields.ToArray()) + ")");

                if (idField != null)
                {
                    this.Database.ExecuteSQL(transaction, "ALTER TABLE " + this.TableName + " ADD CONSTRAINT " + PKName(this.TableName) + " PRIMARY KEY CLUSTERED (" + idField.Name + ")");
                }

                // During a whole-database build foreign keys are not created here, so in that mode
                // they come only from a separate CreateFKs call.
                if (!this.Database.IsCreatingWholeDatabase)
                {
                    this.CreateFKs(transaction);
                }

                foreach (var index in this.indexes)
                {
                    index.CreateIndex(transaction);
                }

                this.AfterTableCreation(transaction);

                this.Database.AddObjectCreatedThisSession(this, null);
                foreach (var field in this.CurrentFields)
                {
                    this.Database.AddObjectCreatedThisSession(this, field.Name);
                }
            }
        }

        /// <summary>
        /// Each current field creates its own foreign key, if it has one.
        /// </summary>
        protected internal void CreateFKs(DataTransaction transaction)
        {
            foreach (var field in this.CurrentFields)
            {
                field.CreateFK(transaction);
            }
        }

        protected virtual void AfterTableCreation(DataTransaction transaction)
        {
        }

        /// <summary>
        /// Uses the patch-aware TableName. It does not touch the session's created or dropped
        /// records.
        /// </summary>
        protected void DropTable(DataTransaction transaction)
        {
            this.Database.ExecuteSQL(transaction, "DROP TABLE " + this.TableName);
        }
        #endregion

        #region Indexes
        /// <summary>
        /// Uses the table.index form of DROP INDEX with the patch-aware table name.
        /// </summary>
        protected void DoDropIndex(DataTransaction transaction, string indexName)
        {
            this.Database.ExecuteSQL(transaction, "DROP INDEX " + this.TableName + "." + indexName);
        }

        /// <summary>
        /// Drops and recreates every registered index without the session check, so each index must
        /// already exist.
        /// </summary>
        internal void RebuildIndexes(DataTransaction transaction)
        {
            foreach (var index in this.indexes)
            {
                index.RebuildIndex(transaction);
            }
        }
        #endregion

        /// <summary>
        /// Constructing an index registers it with its table, so CreateTable and RebuildIndexes
        /// pick it up without further calls. With terminateWithID the record's ID becomes the last
        /// key column and the index is made UNIQUE.
        /// </summary>
        protected class DataIndex
        {
            private DataTable table;
            private int indexNo;
            private bool terminateWithID;
            private DataField[] fields;

            /// <summary>
            /// For example, table T with index number 2 gives "IXT2".
            /// </summary>
            public static string CreateIndexName(string tableName, int indexNo)
            {
                return "IX" + tableName + indexNo;
            }

            public DataIndex(DataTable table, int indexNo, bool terminateWithID, params DataField[] fields)
            {
                this.table = table;
                this.table.indexes.Add(this);
                this.indexNo = indexNo;
                this.terminateWithID = terminateWithID;

                // Without terminateWithID the caller's array is stored as given.
                if (!terminateWithID)
                {
                    this.fields = fields;
                }
                else
                {
                    List<DataField> newFields = new List<DataField>();
                    newFields.AddRange(fields);
                    newFields.Add(this.table.idField);
                    this.fields = newFields.ToArray();
                }
            }

            /// <summary>
            /// Follows the patch-aware TableName, so before a table rename patch it resolves to the
            /// index's old name.
            /// </summary>
            private string IndexName { get { return CreateIndexName(table.TableName, indexNo); } }

            /// <summary>
            /// Renames the index built on the old table name. The table part is qualified with the
            /// new table name, so this must run after the table itself has been renamed.
            /// </summary>
            public string RenameSql()
            {
                return "sp_rename '" + table.tableName + "." + CreateIndexName(table.tableNameOld, indexNo) + "', " + CreateIndexName(table.tableName, indexNo);
            }


            /// <summary>
            /// Creates the index only if this session has not already recorded it.
            /// </summary>
            public void CreateIndex(DataTransaction transaction)
            {
                if (!this.table.Database.ObjectAlreadyCreatedThisSession(this.table, IndexName))
                {
                    DoCreateIndex(transaction);
                }
            }

            /// <summary>
            /// Fields that are no longer current are left out of the key. Once created, the index
            /// is recorded for the session.
            /// </summary>
            private void DoCreateIndex(DataTransaction transaction)
            {
                var fieldNames = new List<string>();

                foreach (var field in this.fields)
                {
                    if (field.IsCurrent)
                    {
                        fieldNames.Add(field.Name);
                    }
                }
                
                string unique = string.Empty;
                // Any key that ends with the row's unique ID is itself unique, so UNIQUE is added
                // only in that case.
                if (terminateWithID) unique = "UNIQUE ";
                
                this.table.Database.ExecuteSQL(transaction, "CREATE " + unique + "NONCLUSTERED INDEX " + this.IndexName + " ON " + this.table.TableName + " (" + string.Join(", ", fieldNames.ToArray()) + ")");
                this.table.Database.AddObjectCreatedThisSession(this.table, IndexName);
            }

            /// <summary>
            /// Records the drop with the database after issuing it.
            /// </summary>
            public void DropIndex(DataTransaction transaction)
            {
                this.table.DoDropIndex(transaction, IndexName);
                this.table.Database.AddObjectDroppedThisSession(this.table, IndexName);
            }

            /// <summary>
            /// No session check is made; DoCreateIndex records the new index as created.
            /// </summary>
            public void RebuildIndex(DataTransaction transaction)
            {
                this.table.DoDropIndex(transaction, IndexName);
                DoCreateIndex(transaction);
            }
        }

        #region Make a copy of data for restore, stored to replicationCollection
        /// <summary>
        /// Null defers the decision to the parent. If every object up the chain returns null,
        /// nothing is replicated.
        /// </summary>
        protected virtual bool? ShouldReplicate
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The first non-null ShouldReplicate found on this object or an ancestor decides. Example:
        /// the child returns null and its parent returns true, so the record replicates. The queued
        /// record carries the table name, the ID as a string when present, the type and the two
        /// recalculation flags. Only inserts also carry an Action.
        /// </summary>
        private void Replicate(DataTransaction transaction, ReplicationType replicationType, bool dontRecalculateFields, bool dontActionRecalculations, ReplicationField[] replicationFields)
        {
            bool replicate = false;

            for (DataTable obj = this; obj != null; obj = obj.ParentObject)
            {
                bool? r = obj.ShouldReplicate;
                if (r != null)
                {
                    replicate = (bool)r;
                    break;
                }
            }

            if (replicate)
            {
                ReplicationRecord rr = new ReplicationRecord();
                rr.TableName = this.TableName;
                if (this.idField != null)
                {
                    rr.ID = this.ID.ToString();
                }
                rr.Type = replicationType;
                rr.DontRecalculateFields = dontRecalculateFields;
                rr.DontActionRecalculations = dontActionRecalculations;
                switch (replicationType)
                {
                    case ReplicationType.Insert:
                        {
                            rr.Action = this.ReplicationActionInsert();
                            break;
                        }
                }
                rr.ReplicationField = replicationFields;

                // The record is handed to the transaction, which holds it alongside this record's
                // SQL writes.
                transaction.AddReplicationRecord(this, rr);
            }
        }

        // For backup
        public ReplicationRecord Backup()
        {
            // Collects the non-ID, non-calculated current fields through FieldReplicationValueSave
            // with isBackup set to true. The record is typed as an Insert, so restoring it inserts
            // with the original ID unless it is copied.
            List<ReplicationField> rf = new List<ReplicationField>();

            foreach (DataField df in CurrentFields)
            {
                if (df != this.idField && !df.CalculatedField)
                {
                    ReplicationField _rf = this.FieldReplicationValueSave(df, true);
                    if (_rf != null && _rf.Value != null)
                    {
                        rf.Add(_rf);
                    }
                }
            }

            // A record with no field values is left out entirely, and so are its children.
            if (rf.Count == 0) return null;
            ReplicationRecord rr = new ReplicationRecord();
            rr.TableName = this.TableName;
            if (this.idField != null)
            {
                rr.ID = this.ID.ToString();
            }
            rr.Type = ReplicationType.Insert;
            rr.ReplicationField = rf.ToArray();
            List<ReplicationRecord> cr = new List<ReplicationRecord>();
            DataCollection[] cs = this.Collections;
            if (cs != null && cs.Length > 0)
            {
                foreach (DataCollection col in cs)
                {
                    DataTable proto = col.Prototype;
                    // Collections whose prototype table is retired are not backed up.
                    if (!proto.Retired)
                    {
                        foreach (DataTable t in col.Collection)
                        {
                            ReplicationRecord r = t.Backup();
                            if (r != null)
                            {
                                cr.Add(r);
                            }
                        }
                    }
                }
            }
            rr.ReplicationRecord1 = cr.ToArray();
            return rr;
        }

        /// <summary>
        /// Returns the receipt result from ReplicationQueue.WriteReceipt. PullDown runs the same
        /// restore but discards that result.
        /// </summary>
        public static int ReplicationRestorePushUp(DataTable parentObject, DataTransaction transaction, ReplicationQueueMessage message)
        {
            return ReplicationRestoreInternal(parentObject, transaction, message);
        }

        public static void ReplicationRestorePullDown(DataTable parentObject, DataTransaction transaction, ReplicationQueueMessage message)
        {
            ReplicationRestoreInternal(parentObject, transaction, message);
        }

        /// <summary>
        /// Each top-level record is applied straight onto parentObject, with no lookup by ID, and
        /// must name that table's current TableName. Old names are not accepted here. Nested
        /// records then go through the usual collection restore, all inside the given transaction.
        /// </summary>
        private static int ReplicationRestoreInternal(DataTable parentObject, DataTransaction transaction, ReplicationQueueMessage message)
        {
            try
            {
                // Set flag so restore doesn't replicate back up the message
                parentObject.Database.NoReplicate = true;

                if (message.ReplicationCollection.ReplicationRecord != null)
                {
                    foreach (ReplicationRecord rr in message.ReplicationCollection.ReplicationRecord)
                    {
                        // A record for any other table aborts the whole message. Because of the
                        // finally block, NoReplicate is still reset.
                        if (rr.TableName != parentObject.TableName)
                            throw new InvalidOperationException("You cannot replicate to table " + rr.TableName + " here!");

                        // idReplacements can be null here because it is only used when insertCopy
                        // is true.
                        RestoreUpdateRecord(transaction, true, false, rr, null, parentObject);
                        RestoreCollections(parentObject.Database, true, false, rr, parentObject, null, transaction, null);
                    }
                }
                // The receipt is written inside the same transaction after every record has been
                // applied.
                return ReplicationQueue.WriteReceipt(parentObject, transaction, message);
            }
            finally
            {
                // Reset even when a restore step throws, so later saves replicate normally.
                parentObject.Database.NoReplicate = false;
            }
        }

        /// <summary>
        /// Each top-level record runs in its own new transaction, and NoReplicate stays set for the
        /// whole call. One idReplacements map is shared across the whole tree, so in copy mode a
        /// reference to any record copied earlier is remapped. topLevel may veto individual
        /// top-level records.
        /// </summary>
        public static DataTable[] Restore(Database database, DataCollection[] collections, ReplicationRecord[] records, Database.TransactionFailDelegate transactionFail, bool insertCopy = false, RestoreFindRecordTopLevel topLevel = null)
        {
            try
            {
                database.NoReplicate = true;
                return RestoreInternal(
                    database, false, insertCopy, collections,
                    records, new Dictionary<Guid, Guid>(), topLevel,
                    null /* no existing transaction */, transactionFail
                    );
            }
            finally
            {
                database.NoReplicate = false;
            }
        }

        /// <summary>
        /// Every record and nested record writes into the caller's transaction. No topLevel filter
        /// is applied and no failure callback is passed.
        /// </summary>
        public static DataTable[] RestoreExistingTransaction(Database database, DataCollection[] collections, ReplicationRecord[] records, DataTransaction existingTransaction, bool insertCopy = false)
        {
            // No need to set the noReplicate flag in this instance as the records will not be restored *yet* (or possibly *ever* if rolled back)
            return RestoreInternal(
                database, false, insertCopy, collections,
                records, new Dictionary<Guid, Guid>(), null,
                existingTransaction, null
                );
        }

        /// <summary>
        /// Each record goes to the first collection whose prototype matches its table name, current
        /// or old. A record with no match throws. When topLevel is given, it receives the existing
        /// record looked up by the backup ID and decides whether to restore it.
        /// </summary>
        private static DataTable[] RestoreInternal(Database database, bool isReplicationRestore, bool insertCopy, DataCollection[] collections, ReplicationRecord[] records, Dictionary<Guid, Guid> idReplacements, RestoreFindRecordTopLevel topLevel, DataTransaction existingTransaction, Database.TransactionFailDelegate transactionFail)
        {
            List<DataTable> recordsRestored = new List<DataTable>();
            foreach (ReplicationRecord record in records)
            {
                bool foundTable = false;
                foreach (DataCollection collection in collections)
                {
                    DataTable proto = collection.Prototype;
                    if (proto.MatchTableNameForRestore(record.TableName))
                    {
                        if (proto.ShouldRestoreRecord())
                        {
                            bool restore = true;
                            if (topLevel != null)
                            {
                                restore = topLevel.Invoke(collection.GetById(new Guid(record.ID)), transactionFail);
                            }

                            if (restore)
                            {
                                // With a caller's transaction, the record and its nested records
                                // all run in it. Otherwise only this record's own write runs in a
                                // new transaction, and its nested records follow afterwards, each
                                // one in its own new transaction.
                                if (existingTransaction != null)
                                {
                                    DataTable recordRestored = RestoreFindRecord(existingTransaction, isReplicationRestore, insertCopy, collection, record, idReplacements);
                                    RestoreCollections(database, isReplicationRestore, insertCopy, record, recordRestored, idReplacements, existingTransaction, transactionFail);
                                    recordsRestored.Add(recordRestored);
                                }
                                else
                                {
                                    DataTable recordRestored = null;
                                    bool failed = false;
                                    // If the transaction fails, transactionFail is told and this
                                    // record and its nested records are skipped. The loop then
                                    // carries on with the next record.
                                    database.RunTransaction(delegate(DataTransaction newTransaction)
                                    {
                                        recordRestored = RestoreFindRecord(newTransaction, isReplicationRestore, insertCopy, collection, record, idReplacements);
                                    }, null, delegate(Exception e)
                                    {
                                        transactionFail(e);
                                        failed = true;
                                    });

                                    if (!failed)
                                    {
                                        RestoreCollections(database, isReplicationRestore, insertCopy, record, recordRestored, idReplacements, null, transactionFail);
                                        recordsRestored.Add(recordRestored);
                                    }
                                }
                            }
                        }
                        // Marked as found even when the record was skipped by ShouldRestoreRecord
                        // or by topLevel.
                        foundTable = true;
                        break;
                    }
                }

                if (!foundTable)
                    throw new InvalidOperationException(database.CantFindCollectionForRestoreMessage(record.TableName));
            }
            return recordsRestored.ToArray();
        }

        /// <summary>
        /// Picks the object to restore into according to the record type. An unknown type or a
        /// missing existing record throws ApplicationException.
        /// </summary>
        private static DataTable RestoreFindRecord(DataTransaction transaction, bool isReplicationRestore, bool insertCopy, DataCollection collection, ReplicationRecord record, Dictionary<Guid, Guid> idReplacements)
        {
            DataTable recordForRestore;
            switch (record.Type)
            {
                case ReplicationType.Modify:
                case ReplicationType.Delete:
                case ReplicationType.Context:
                    // Context records are loaded but neither saved nor deleted by
                    // RestoreUpdateRecord. They still anchor their nested records in
                    // RestoreCollections.
                    recordForRestore = collection.GetById(new Guid(record.ID));
                    break;
                // Inserts fill the object returned by the collection's Prototype delegate.
                case ReplicationType.Insert:
                    recordForRestore = collection.Prototype;
                    break;
                default:
                    throw new ApplicationException("Unknown replication type: " + record.Type.ToString());
            }

            if (recordForRestore == null)
                throw new ApplicationException("Cannot find record for replication: " + record.TableName + " " + record.ID.ToString());

            return RestoreUpdateRecord(transaction, isReplicationRestore, insertCopy, record, idReplacements, recordForRestore);
        }

        /// <summary>
        /// Applies one backup record to recordForRestore. Deletes are issued directly. Inserts and
        /// modifies copy matching field values and then Save with the record's own recalculation
        /// flags.
        /// </summary>
        private static DataTable RestoreUpdateRecord(DataTransaction transaction, bool isReplicationRestore, bool insertCopy, ReplicationRecord record, Dictionary<Guid, Guid> idReplacements, DataTable recordForRestore)
        {
            if (isReplicationRestore)
                recordForRestore.ReplicationRestoreCheck();

            // Update record for restore
            if (record.Type == ReplicationType.Delete)
            {
                recordForRestore.Delete(transaction, record.DontActionRecalculations);
            }
            else
            {
                // A plain insert restore gives the new row the backed-up ID, so references held by
                // other backed-up records still point to it.
                if (record.Type == ReplicationType.Insert && !insertCopy && record.ID != null && recordForRestore.idField != null)
                {
                    recordForRestore.idField.Value = new Guid(record.ID);
                }

                // In copy mode the record keeps its own ID, and the mapping from original to new
                // ID is stored. A second entry for the same original ID makes Dictionary.Add
                // throw.
                if (insertCopy)
                {
                    idReplacements.Add(new Guid(record.ID), recordForRestore.ID);
                }

                if (record.Type == ReplicationType.Insert || record.Type == ReplicationType.Modify)
                {
                    // Replication fields are matched against all fields, not only current ones,
                    // through MatchNameForRestore.
                    if (record.ReplicationField != null)
                    {
                        foreach (ReplicationField repField in record.ReplicationField)
                        {
                            foreach (DataField dataField in recordForRestore.fields)
                            {
                                if (dataField.MatchNameForRestore(repField.Name))
                                {
                                    // Modify always overwrites. On insert, a Guid reference field
                                    // that is already initialised keeps its value, so a link set
                                    // on the prototype beforehand is not replaced by the backed-up
                                    // value.
                                    if (record.Type == ReplicationType.Modify || !dataField.IsRefField || dataField is DataFieldGuid == false || !(dataField as DataFieldGuid).IsInitialised)
                                    {
                                        if (!dataField.CalculatedField && recordForRestore.ShouldRestoreFieldValue(dataField))
                                        {
                                            // A null backed-up value is written only to nullable
                                            // fields. Non-nullable fields keep their present
                                            // value.
                                            if (dataField.Nullable || repField.Value != null)
                                            {
                                                dataField.XmlValue = repField.Value;
                                                // In copy mode, Guid values equal to an earlier
                                                // copied record's original ID are replaced with that
                                                // copy's new ID. Parents are restored before their
                                                // nested records, so child references to them
                                                // resolve.
                                                if (insertCopy)
                                                {
                                                    if (dataField is DataFieldGuid && idReplacements.ContainsKey(((DataFieldGuid)dataField).Value))
                                                        ((DataFieldGuid)dataField).Value = idReplacements[((DataFieldGuid)dataField).Value];
                                                    if (dataField is DataFieldGuidNullable)
                                                    {
                                                        var val = ((DataFieldGuidNullable)dataField).Value;
                                                        if (val.HasValue)
                                                        {
                                                            if (idReplacements.ContainsKey(((DataFieldGuidNullable)dataField).Value.Value))
                                                                ((DataFieldGuidNullable)dataField).Value = idReplacements[((DataFieldGuidNullable)dataField).Value.Value];
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The flag is set before the hooks and Save, and RestoreCollections clears it
                    // after the nested records are done.
                    recordForRestore.isRestoring = true;
                    if (record.Type == ReplicationType.Insert)
                    {
                        // Inserts run AfterLoadRecord so derived state is built from the restored
                        // values before saving.
                        recordForRestore.AfterLoadRecord();
                    }
                    if (insertCopy)
                    {
                        recordForRestore.InsertingCopy();
                    }
                    recordForRestore.Save(transaction, record.DontRecalculateFields, record.DontActionRecalculations);
                }
            }
            return recordForRestore;
        }

        /// <summary>
        /// Restores nested records into recordRestored's own collections, clears its isRestoring
        /// flag, then calls a post-restore hook. Which hook runs depends only on whether a
        /// transaction was passed in, so RestoreExistingTransaction also reaches the replication
        /// hook.
        /// </summary>
        private static void RestoreCollections(Database database, bool isReplicationRestore, bool insertCopy, ReplicationRecord record, DataTable recordRestored, Dictionary<Guid, Guid> idReplacements, DataTransaction existingTransaction, Database.TransactionFailDelegate transactionFail)
        {
            // Deletes never restore nested records, even when some are present.
            if (record.Type != ReplicationType.Delete && record.ReplicationRecord1 != null && record.ReplicationRecord1.Length > 0)
            {
                DataCollection[] _collections = recordRestored.Collections;
                if (_collections == null || _collections.Length == 0)
                    throw new ApplicationException("No collections exist on " + recordRestored.TableName + ".");
                RestoreInternal(database, isReplicationRestore, insertCopy, _collections, record.ReplicationRecord1, idReplacements, null, existingTransaction, transactionFail);
            }

            // Cleared for every type, including Delete and Context, after all nested records are
            // handled.
            recordRestored.isRestoring = false;
            if (record.Type == ReplicationType.Insert || record.Type == ReplicationType.Modify)
            {
                // Posibility to fix in post-restore
                if (existingTransaction != null)
                {
                    recordRestored.AfterRestoredCollectionsReplication(existingTransaction, record.Action);
                }
                else
                {
                    recordRestored.AfterRestoredCollectionsRestore(transactionFail, record.Action);
                }
            }
        }
        #endregion

        #region Patching
        /// <summary>
        /// The default is no patches. Subclasses return theirs, each bound to this table through
        /// CreatePatch.
        /// </summary>
        protected internal virtual Database.Patch[] GetPatches()
        {
            return new Database.Patch[0];
        }

        /// <summary>
        /// Each overload ties the patch to this table instance; the overloads differ only in
        /// whether SQL, a delegate or neither performs the change.
        /// </summary>
        protected Database.Patch CreatePatch(int patchNumber)
        {
            return new Database.Patch(this, patchNumber);
        }

        protected Database.Patch CreatePatch(int patchNumber, Database.Patch.SqlPatch sql)
        {
            return new Database.Patch(this, patchNumber, sql);
        }

        protected Database.Patch CreatePatch(int patchNumber, Database.Patch.DelegatePatchDelegate delegatePatchDelegate)
        {
            return new Database.Patch(this, patchNumber, delegatePatchDelegate);
        }

        /// <summary>
        /// Example: retired at patch 30, so a database at patch 29 gives false and one at patch 30
        /// or above gives true.
        /// </summary>
        internal Boolean Retired
        {
            get
            {
                if (patchNumberRetired == null)
                    return false;
                if (Database.IsCreatingWholeDatabase) // Don't check patch number when creating the whole database from scratch.
                    return true;
                // The int cast is valid because the null case returned earlier.
                return (int)patchNumberRetired <= Database.DatabasePatchNumber;
            }
        }

        /// <summary>
        /// Write-only, so subclasses mark retirement and read it back through Retired.
        /// </summary>
        protected int? PatchNumberRetired
        {
            set { patchNumberRetired = value; }
        }
        #endregion


        #region DataTable
        /// <summary>
        /// Without autoIdField the record has no ID field: it cannot be updated or deleted, and
        /// equality falls back to reference comparison.
        /// </summary>
        public DataTable(Database database, string tableName, Boolean autoIdField)
        {
            this.database = database;
            this.tableName = tableName;

            if (autoIdField)
            {
                // Creates the primary key field named by IDFieldName and gives it a fresh Guid, so
                // every new record has a distinct ID before it is saved.
                this.idField = new DataFieldGuid(this, IDFieldName, false);
                this.idField.Value = Guid.NewGuid();
            }

            // Every constructed record starts as new, so its first Save inserts.
            _bIsNewRecord = true;
        }

        /// <summary>
        /// Replaces the generated Guid with the given one. The record is still marked new, so Save
        /// inserts a row with that ID.
        /// </summary>
        public DataTable(Database database, string tableName, Guid id) : this(database, tableName, true)
        {
            this.idField.Value = id;
        }
        #endregion

        /// <summary>
        /// The registration order sets the column order for CREATE TABLE and selects, and the
        /// position pairing used by CopyFields.
        /// </summary>
        internal void AddField(DataField field)
        {
            this.fields.Add(field);
        }

        #region Overridable hooks
        /// <summary>
        /// Runs after rows are loaded by the query helpers, after CopyFields, and before an insert
        /// restore is saved.
        /// </summary>
        protected virtual void AfterLoadRecord()
        {
        }

        /// <summary>
        /// Called only when restoring in copy mode, after field values are set and before Save.
        /// </summary>
        protected virtual void InsertingCopy()
        {
        }

        /// <summary>
        /// Called after a restored record's nested records are done, when a transaction was passed
        /// in; the Action from the backup record is passed back.
        /// </summary>
        protected virtual void AfterRestoredCollectionsReplication(DataTransaction transaction, string action)
        {
        }

        protected virtual void AfterRestoredCollectionsRestore(Database.TransactionFailDelegate transactionFail, string action)
        {
        }

        /// <summary>
        /// The value is stored as Action on insert replication records and handed back to the
        /// post-restore hooks.
        /// </summary>
        protected virtual string ReplicationActionInsert()
        {
            return null;
        }

        /// <summary>
        /// Save calls the hooks in this order: ConvertOldFieldsPreSave, RecalculateFields (unless
        /// suppressed), EnforceFieldValues, SaveValidate (skipped while patching), per-field
        /// Validate, then the SQL, and then ConvertOldFieldsPostSave.
        /// </summary>
        protected virtual void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
        }

        protected virtual void EnforceFieldValues()
        {
        }

        protected virtual void RecalculateFields()
        {
        }

        protected virtual void SaveValidate()
        {
        }

        /// <summary>
        /// Runs first in Delete, and only for records that are already stored.
        /// </summary>
        protected virtual void DeleteValidate()
        {
        }

        /// <summary>
        /// Runs after the DELETE SQL and the replication step.
        /// </summary>
        protected virtual void RemoveFromCollections()
        {
        }

        protected virtual void ConvertOldFieldsPostSave(DataTransaction transaction)
        {
        }

        /// <summary>
        /// Brackets the hook so that Save and Delete calls made inside it see
        /// InActionRecalculations. Inserts and deletes then throw, and updates may change only
        /// calculated fields.
        /// </summary>
        private void DoActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
        {
            transaction.StartActionRecaclulations();
            ActionRecalculations(transaction, type);
            transaction.EndActionRecalculation();
        }

        protected virtual void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
        {
        }
        #endregion

        #region Widely Used methods
        /// <summary>
        /// Builds a new filtered array on each read, keeping registration order.
        /// </summary>
        private DataField[] CurrentFields
        {
            get
            {
                var currentFields = new List<DataField>();
                foreach (var field in this.fields)
                {
                    if (field.IsCurrent)
                        currentFields.Add(field);
                }
                return currentFields.ToArray();
            }
        }

        /// <summary>
        /// Marks the record as stored, then fills every field found in the row, by name first and
        /// then by auto name. Missing columns leave a field unchanged.
        /// </summary>
        void SetFieldValues(Database.ReadData data)
        {
            _bIsNewRecord = false;

            foreach (var field in this.fields)
            {
                Database.ReadData.ReadDataField readDataField = data.GetFieldByName(field.Name);

                if (readDataField == null)
                    readDataField = data.GetFieldByName(field.AutoName);

                if (readDataField != null)
                {
                    field.SetFieldValue(readDataField.FieldValue);
                    // Resetting the old value makes loaded values count as unchanged, so a
                    // following Save updates only fields edited afterwards.
                    field.SetOldValue();
                }
            }
        }

        /// <summary>
        /// The recalculation type is captured before the insert clears the new-record flag. For a
        /// retired table all SQL and replication are skipped, but change tracking is still reset
        /// and the post-save hook and recalculations still run.
        /// </summary>
        public void Save(DataTransaction transaction, bool dontRecalculateFields = false, bool dontActionRecalculations = false)
        {
            ActionRecalculationsType actionRecalculationType = IsNewRecord ? ActionRecalculationsType.Insert : ActionRecalculationsType.Update;

			if (!this.Retired)
			{
			    this.ConvertOldFieldsPreSave(transaction);

			    if (!dontRecalculateFields) this.RecalculateFields();

			    this.EnforceFieldValues();
			    if (!Database.IsPatching)
			        this.SaveValidate();

			    foreach (DataField field in this.CurrentFields)
			    {
			        field.Validate();
			    }

			    var sql = new SqlBuilder();
			    var changedFields = new List<ReplicationField>();

			    // Insert
			    if (this._bIsNewRecord)
			    {
			        // An insert inside an actioned recalculation throws before any SQL runs.
			        if (transaction.InActionRecalculations)
			            throw new NotSupportedException("You cannot insert a new record as an actioned recalculation!");

			        var fieldNames = new List<string>();
			        var paramNames = new List<string>();
			        // Parameters are numbered only for bound values. Values the field reports as
			        // SQL functions are written into the statement as text. Example: the fields a
			        // (value), b (function), c (value) bind Param1 and Param2.
			        int i = 1;

			        foreach (var field in this.CurrentFields)
			        {
			            // Columns with a null SQL value are left out of the INSERT, so the
			            // database supplies their default or null.
			            if (field.SqlValue() != null)
			            {
			                fieldNames.Add(field.Name);
			                if (field.ValueIsSqlFunction)
			                    paramNames.Add(field.SqlValue().ToString());
			                else
			                {
			                    paramNames.Add(this.Database.Parameter("Param" + i));
			                    sql.Append(new DataParameter("Param" + i, field.SqlValue()));
			                    i++;
			                }

			                // Calculated fields are written to the table but not included in the
			                // replicated values.
			                if (!field.CalculatedField)
			                {
			                    var rf = this.FieldReplicationValueSave(field, false);
			                    if (rf != null)
			                    {
			                        changedFields.Add(rf);
			                    }
			                }
			            }
			        }
			        sql.Append("INSERT INTO " + this.TableName + " (" + string.Join(", ", fieldNames.ToArray()) + ") VALUES (" + string.Join(", ", paramNames.ToArray()) + ")");
			        this.Database.ExecuteSQL(transaction, sql);
			        // Set only after the SQL succeeds, so a failed insert leaves the record new.
			        this._bIsNewRecord = false;

			        this.Replicate(transaction, ReplicationType.Insert, dontRecalculateFields, dontActionRecalculations, changedFields.ToArray());
			    }

			    // Update
			    else
			    {
			        // Updates require an ID field because the WHERE clause filters on it.
			        if (this.idField == null)
			            throw new InvalidOperationException("Cannot update a row without an ID field.");

			        int i = 1;
			        var updateFields = new List<string>();
			        bool recalculatedField = false;
			        foreach (var field in this.CurrentFields)
			        {
			            // Only fields flagged as Changed, other than the ID, are written.
			            if (field != this.idField && field.Changed)
			            {
			                string updateField = field.Name + " = ";
			                // A null value is written as the literal null instead of being bound
			                // as a parameter.
			                if (field.SqlValue() == null)
			                    updateField += "null";
			                else if (field.ValueIsSqlFunction)
			                    updateField += field.SqlValue().ToString();
			                else
			                {
			                    updateField += this.Database.Parameter("Param" + i);
			                    sql.Append(new DataParameter("Param" + i, field.SqlValue()));
			                    i++;
			                }

			                updateFields.Add(updateField);

			                // Changes to calculated fields mark the row for replication but are
			                // not listed. A change to any other field inside an actioned
			                // recalculation throws before the UPDATE runs.
			                if (field.CalculatedField)
			                {
			                    recalculatedField = true;
			                }
			                else
			                {
			                    if (transaction.InActionRecalculations)
			                        throw new NotSupportedException("You cannot modify a field which isn't flagged as calculated during an actioned recalculation!");

			                    var rf = this.FieldReplicationValueSave(field, false);
			                    if (rf != null)
			                    {
			                        changedFields.Add(rf);
			                    }
			                }
			            }
			        }
			        // Nothing is sent when no field changed. Otherwise exactly one affected row is
			        // required; 0, for example when the row was already deleted, throws.
			        if (updateFields.Count > 0)
			        {
			            sql.Append("UPDATE " + this.TableName + " SET " + string.Join(", ", updateFields.ToArray()) + " WHERE ID = " + this.Database.Parameter(IDFieldName), new DataParameter(IDFieldName, this.ID));
			            var retVal = this.Database.ExecuteSQL(transaction, sql);
			            if (retVal != 1)
			                throw new InvalidOperationException("Record " + this.ID + " in " + this.TableName + " cannot be found for update.");
			        }

			        // A change limited to calculated fields still queues a Modify record, with an
			        // empty field list.
			        if (changedFields.Count > 0 || recalculatedField)
			        {
			            this.Replicate(transaction, ReplicationType.Modify, dontRecalculateFields, dontActionRecalculations, changedFields.ToArray());
			        }
			    }
			}

			// Resets change tracking so the next Save writes only fields changed after this one.
			foreach (var field in this.CurrentFields)
			{
			    field.SetOldValue();
			}

			this.ConvertOldFieldsPostSave(transaction);

			// Runs after the SQL and the post-save hook, using the insert or update type captured
			// at the start.
			if (!dontActionRecalculations)
			    DoActionRecalculations(transaction, actionRecalculationType);
		    }

        public void Delete(DataTransaction transaction, bool dontActionRecalculations = false)
        {
            // A record that was never stored has no row, so nothing happens and no hooks run.
            if (!this.IsNewRecord)
            {
                this.DeleteValidate();
                if (idField == null)
                    throw new NotSupportedException("Cannot delete a row without an ID field.");
                if (transaction.InActionRecalculations)
                    throw new NotSupportedException("You cannot delete a record as an actioned recalculation!");

                // The number of affected rows is not checked, unlike in the update path.
                this.Database.ExecuteSQL(transaction, "DELETE FROM " + this.TableName + " WHERE ID = " + this.Database.Parameter(IDFieldName), new DataParameter(IDFieldName, this.ID));
                this.Replicate(transaction, ReplicationType.Delete, false, dontActionRecalculations, null);
                // Runs after the row is deleted and the delete is queued for replication.
                this.RemoveFromCollections();
                if (!dontActionRecalculations)
                    DoActionRecalculations(transaction, ActionRecalculationsType.Delete);
            }
        }
        #endregion

        #region Enums
        protected enum ActionRecalculationsType
        {
            Insert,
            Update,
            Delete
        }

        /// <summary>
        /// Gets whatever the collection's GetById returns for the backed-up ID, along with the
        /// failure callback. Returning false skips that top-level record and its nested records.
        /// </summary>
        public delegate bool RestoreFindRecordTopLevel(DataTable existingRecord, Database.TransactionFailDelegate transactionFail);
        #endregion

        /// <summary>
        /// Wraps three delegates. Each read of Prototype or Collection and each GetById call
        /// invokes the delegate again, so restore can obtain a prototype for matching and another
        /// for inserting.
        /// </summary>
        public sealed class DataCollection
        {
            private GetPrototype getPrototype;
            private GetCollection getCollection;
            private GetRecordById getRecordById;

            public DataCollection(GetPrototype getPrototype, GetCollection getCollection, GetRecordById getRecordById)
            {
                this.getPrototype = getPrototype;
                this.getCollection = getCollection;
                this.getRecordById = getRecordById;
            }

            /// <summary>
            /// RestoreInternal reads this once per record to match table names, and
            /// RestoreFindRecord reads it again to get the object an insert fills.
            /// </summary>
            internal DataTable Prototype
            {
                get { return getPrototype(); }
            }

            internal DataTable[] Collection
            {
                get { return getCollection(); }
            }

            internal DataTable GetById(Guid id)
            {
                return getRecordById(id);
            }

            public delegate DataTable GetPrototype();
            public delegate DataTable[] GetCollection();
            public delegate DataTable GetRecordById(Guid id);
        }
    }
}
