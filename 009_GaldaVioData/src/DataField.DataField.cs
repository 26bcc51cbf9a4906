/*
 * Describes one column of a table and builds the SQL Server statements that add, alter, rename and
 * drop it and its foreign key. It also records the schema patch in which the column appeared, was
 * renamed or was retired. The column's name and its current or retired state are judged against
 * the owning database's DatabasePatchNumber, so one field object gives the old or the new name
 * depending on the patch level being worked on. CreateField, AlterField and DropField send all SQL
 * through the database's ExecuteSQL and record each created or dropped object for the session.
 * Subclasses hold the typed value and supply defaults, SQL values, change detection and XML text.
 */
using System;
using System.Globalization;

namespace GaldaVio.Data
{
	public abstract class DataField
	{
		private const string AutoTableFieldSeparator = "__";

		/// <summary>
		/// The decimal separator is fixed to "." so numbers written to XML do not depend on the
		/// current culture.
		/// </summary>
		protected static readonly NumberFormatInfo NumberFormatForXml;

		private DataTable table;
		private string name;
		private string nameOld;
		private int nameChangedPatchNumber;
		private string sqlServerType;
		private bool nullable;
		private bool calculatedField;
		private DataTable refTable;
		private bool autoFill;
		private int? patchNumberCreated = null;
		private int? patchNumberRetired = null;

		static DataField()
		{
			NumberFormatForXml = new NumberFormatInfo();
			NumberFormatForXml.NumberDecimalSeparator = ".";
		}

		/// <summary>
		/// The field adds itself to the table's field list on construction, so creating the object
		/// is enough to register it.
		/// </summary>
		public DataField(DataTable table, string name, string sqlServerType, bool nullable, bool calculatedField, DataTable refTable = null, bool autoFill = false)
		{
			this.table = table;
			this.table.AddField(this);
			this.name = name;
			this.sqlServerType = sqlServerType;
			this.nullable = nullable;
			this.calculatedField = calculatedField;
			this.refTable = refTable;
			this.autoFill = autoFill;
		}

		internal DataTable Table
		{
			get { return table; }
		}
		public string Name
		{
			get
			{
				// For example, a column renamed at patch 12 returns its old name while the
				// database is at patch 10, and its new name from patch 12 on or while the whole
				// database is being built.
				if (string.IsNullOrEmpty(nameOld) || (table.Database.DatabasePatchNumber >= nameChangedPatchNumber) || table.Database.IsCreatingWholeDatabase)
					return name;
				return nameOld;
			}
		}
		public void SetOldName(string oldName, int patchNumberChanged)
		{
			nameOld = oldName;
			nameChangedPatchNumber = patchNumberChanged;
		}
		public string RenameSql()
		{
			// Builds sp_rename 'Table.OldName', NewName from nameOld, so SetOldName must have been
			// called first.
			return "sp_rename '" + table.TableName + "." + nameOld + "', " + name;
		}
		public string RenameFkSql()
		{
			return table.RenameFkSql(refTable);
		}
		internal bool MatchNameForRestore(string name)
		{
			// A restore can match this column by either its current name or its old name.
			return (this.name == name) || (!string.IsNullOrEmpty(nameOld) && (name == nameOld));
		}
		public string SqlName
		{
			get { return table.TableName + "." + Name; }
		}
		public string SqlNameToUse(bool useOnlyFieldNameNotTableName)
		{
			if (useOnlyFieldNameNotTableName)
				return Name;
			return SqlName;
		}
		public string SqlJoinOn
		{
			// Joins the referenced table's ID column to this field, so it only has meaning when
			// refTable is set.
			get { return refTable.TableName + ".ID = " + SqlName; }
		}
		public string AutoName
		{
			// For example, table AdminUser and field Username give AdminUser__Username, an alias
			// that stays distinct when several tables are joined.
			get { return table.TableName + AutoTableFieldSeparator + Name; }
		}
		public string AsAutoName
		{
			get { return SqlName + " AS " + AutoName; }
		}
		internal bool Nullable
		{
			get { return nullable; }
		}
		internal bool CalculatedField
		{
			get { return calculatedField; }
		}
		internal virtual bool ValueIsSqlFunction
		{
			get { return false; }
		}
		internal virtual object ConvertValueForSqlBuilder(object valueIn) { return valueIn; }
		/// <summary>
		/// A SQL comparison against NULL matches nothing, so null equality becomes IS NULL or IS
		/// NOT NULL, and any other operator throws.
		/// </summary>
		internal virtual string SqlForWhereNull(bool useOnlyFieldNameNotTableName, string operatorSymbol)
		{
			if (operatorSymbol == "=")
				return SqlNameToUse(useOnlyFieldNameNotTableName) + " IS NULL";
			else if (operatorSymbol == "<>")
				return SqlNameToUse(useOnlyFieldNameNotTableName) + " IS NOT NULL";
			throw new InvalidOperationException("Cannot do anything other than = or <> for null value.");
		}

		public virtual void Validate() { }

		public bool IsRefField
		{
			get { return refTable != null; }
		}
		public int? PatchNumberRetired
		{
			get { return patchNumberRetired; }
			set { patchNumberRetired = value; }
		}
		public bool Retired
		{
			get
			{
				if (!patchNumberRetired.HasValue)
					return false;

				// The field counts as retired from its retirement patch onward: retired at 5 means
				// retired once the database is at 5 or above.
				return !(patchNumberRetired.Value > table.Database.DatabasePatchNumber);
			}
		}
		public int? PatchNumberCreated
		{
			get { return patchNumberCreated; }
			set { patchNumberCreated = value; }
		}

		internal string FieldDefinition(bool forceNullable)
		{
			System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder();
			sqlBuilder.Append(Name);
			sqlBuilder.Append(" ");
			sqlBuilder.Append(sqlServerType);
			sqlBuilder.Append(" ");
			// forceNullable lets a column be added as NULL before existing rows have a value.
			if (nullable || forceNullable)
				sqlBuilder.Append("NULL");
			else
				sqlBuilder.Append("NOT NULL");
			return sqlBuilder.ToString();
		}
		public void CreateField(DataTransaction transaction)
		{
			CreateField(transaction, null);
		}
		public delegate string PatchDefaultValueSQLDelegate();
		public void CreateField(DataTransaction transaction, PatchDefaultValueSQLDelegate patchDefaultValueSql)
		{
			// The whole step is skipped when this column was already created in the current
			// session.
			if (!table.Database.ObjectAlreadyCreatedThisSession(table, Name))
			{
				// Auto-filled columns, such as an identity, get their values from the server, so
				// they are added with their final nullability at once.
				if (autoFill)
				{
					table.Database.ExecuteSQL(transaction, "ALTER TABLE " + table.TableName + " ADD " + FieldDefinition(false));
				}
				else
				{
					// This branch always adds the column as NULL, because either the field is
					// nullable or forceNullable is true. Existing rows are then filled, and only
					// after that is the column tightened to NOT NULL, since SQL Server rejects
					// adding a NOT NULL column with no default to a table that has rows.
					table.Database.ExecuteSQL(transaction, "ALTER TABLE " + table.TableName + " ADD " + FieldDefinition(!nullable));
					DoSetDefaultValue(transaction, patchDefaultValueSql);

					if (!nullable)
						DoAlterField(transaction);
				}

				// The foreign key is added only after the column exists.
				CreateFK(transaction);
				table.Database.AddObjectCreatedThisSession(table, Name);
			}
		}
		public void AlterField(DataTransaction transaction)
		{
			if (!table.Database.ObjectAlreadyCreatedThisSession(table, Name))
			{
				// Existing NULLs are filled first, because the ALTER COLUMN to NOT NULL would
				// otherwise fail.
				if (!nullable)
					DoSetDefaultValue(transaction, null);

				DoAlterField(transaction);
			}
		}
		private void DoSetDefaultValue(DataTransaction transaction, PatchDefaultValueSQLDelegate patchDefaultValueSql)
		{
			// SQL supplied by a patch replaces the default-value update entirely.
			if (patchDefaultValueSql != null)
			{
				table.Database.ExecuteSQL(transaction, patchDefaultValueSql());
				return;
			}
			if (GotDefaultValue())
			{
				// Loads the default into this field's value so that SqlValue returns it for the
				// UPDATE.
				ApplyDefaultValue();

				var sqlBuilder = new DataTable.SqlBuilder();
				sqlBuilder.Append("UPDATE " + table.TableName + " SET " + Name + " = ");
				// A SQL-function value is written into the statement as text, while a plain value
				// is passed as a parameter.
				if (ValueIsSqlFunction)
				{
					sqlBuilder.Append(SqlValue().ToString());
				}
				else
				{
					sqlBuilder.Append(Table.Database.Parameter("FieldValue"), new DataParameter("FieldValue", SqlValue()));
				}
				// Only rows that are still NULL are updated, so existing data is kept.
				sqlBuilder.Append(" WHERE " + Name + " IS NULL");
				table.Database.ExecuteSQL(transaction, sqlBuilder);
			}
		}
		private void DoAlterField(DataTransaction transaction)
		{
			table.Database.ExecuteSQL(transaction, "ALTER TABLE " + table.TableName + " ALTER COLUMN " + FieldDefinition(false));
		}
		public void DropField(DataTransaction transaction)
		{
			// The constraint is dropped first, because SQL Server will not drop a column that a
			// foreign key still references.
			DropFK(transaction);
			table.Database.ExecuteSQL(transaction, "ALTER TABLE " + table.TableName + " DROP COLUMN " + Name);
			table.Database.AddObjectDroppedThisSession(table, Name);
		}
		public void CreateFK(DataTransaction transaction)
		{
			if (IsRefField)
			{
				string fkName = DataTable.FKName(table.TableName, refTable.TableName);
				if (!table.Database.ObjectAlreadyCreatedThisSession(table, fkName))
				{
					table.Database.ExecuteSQL(transaction, "ALTER TABLE " + table.TableName + " ADD CONSTRAINT " + fkName + " FOREIGN KEY (" + Name + ") REFERENCES " + refTable.TableName + " (ID)");
					table.Database.AddObjectCreatedThisSession(table, fkName);
				}
			}
		}
		private void DropFK(DataTransaction transaction)
		{
			if (IsRefField)
			{
				string fkName = DataTable.FKName(table.TableName, refTable.TableName);
				// OBJECT_ID with type 'F' makes the drop do nothing when the constraint does not
				// exist.
				table.Database.ExecuteSQL(transaction, "IF OBJECT_ID(" + table.Database.Parameter("FKName") + ", 'F') IS NOT NULL ALTER TABLE " + table.TableName + " DROP CONSTRAINT " + fkName, new DataParameter("FKName", fkName));
				table.Database.AddObjectDroppedThisSession(table, fkName);
			}
		}

		public bool IsCurrent
		{
			get
			{
				// When the whole database is being built, every field with no retirement patch is
				// created, whatever its creation patch.
				if (table.Database.IsCreatingWholeDatabase)
				{
					return PatchNumberRetired == null;
				}
				else
				{
					// Otherwise a field is current once its creation patch, if it has one, is
					// reached and until its retirement patch. For example, a field created at 3
					// and retired at 8 is current at patches 3 through 7.
					if (((PatchNumberCreated != null) && (PatchNumberCreated <= table.Database.DatabasePatchNumber)) ||
						(PatchNumberCreated == null))
					{
						return (PatchNumberRetired == null) || (PatchNumberRetired > table.Database.DatabasePatchNumber);
					}
				}
				return false;
			}
		}

		internal abstract void ApplyDefaultValue();
		internal abstract bool GotDefaultValue();
		internal abstract void SetFieldValue(object value);
		internal abstract void SetOldValue();
		public abstract bool Changed { get; }
		internal abstract object SqlValue();
		internal abstract string XmlValue { get; set; }
	}
}
