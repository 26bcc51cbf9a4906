/*
 * Stores administrator accounts in an AdminUser table. Each row holds a username, a hashed
 * password, a failed-login counter, disabled and super-user flags, a display name and an optional
 * filter reference. The static DataInformation must be set before any instance is built, because
 * the constructor reads it to link the filter table and, when a drop patch is set, to retire the
 * super-user and filter columns at that patch. AttemptLogin finds the user by name, checks
 * lock-out and password, saves the updated failure counter in a transaction and returns a Session
 * only when the password matched. EncryptPassword must also be assigned, because every password
 * check and change calls it.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.Data
{
	public class AdminUser<T> : DataTable<T> where T : Database
	{
		public const int UsernameLength = 20;
		public const int NameLength = 50;
		/// <summary>
		/// A user whose failed attempts reach this count is locked out.
		/// </summary>
		private const int MaxLoginAttempts = 5;

		private DataFieldString username;
		private DataFieldString password;
		private DataFieldInt failedLoginAttempts;
		private DataFieldBoolean accountDisabled;
		private DataFieldBoolean superUser;
		private DataFieldString name;
		private DataFieldGuidNullable filter;

		public static AdminUserDataInformation DataInformation { get; set; }

		public static AdminUser<T> GetById(T database, Guid id)
		{
			return GetRowById(database, id, () => new AdminUser<T>(database));
		}

		public static AdminUser<T>[] GetAllUsers(T database)
		{
			var sql = new DataTable.SqlBuilder();
			var user = new AdminUser<T>(database);
			sql.AddSimpleSelect(user);
			sql.Append(" ORDER BY " + user.username.SqlName);
			return GetDataSet(database, sql, () => new AdminUser<T>(database));
		}

		public static AdminUser<T> FindUser(T database, string username)
		{
			var sql = new DataTable.SqlBuilder();
			var refAdminUser = new AdminUser<T>(database);
			sql.AddSimpleSelect(refAdminUser);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(refAdminUser.username, username);
			var result = GetDataSet(database, sql, () => new AdminUser<T>(database));
			// Both zero matches and more than one match give null.
			if (result.Length == 1)
				return result[0];
			return null;
		}

		public delegate string EncryptPasswordDelegate(Guid id, string rawPassword);

		public static EncryptPasswordDelegate EncryptPassword;

		public static Session AttemptLogin(Base.Application application, T database, string username, string password, TimeSpan timeLimit)
		{
			bool loginOK = false;
			AdminUser<T> user = FindUser(database, username);
			// Locked-out or disabled users get no transaction and no session, and their counter is
			// left as it is.
			if ((user != null) && !user.LockedOut && !user.AccountDisabled)
			{
				bool passwordOK = user.CheckPassword(password);

				database.RunTransaction(
					delegate(DataTransaction transaction)
					{
						// A correct password resets the counter and a wrong one adds one, so the
						// fifth wrong attempt in a row locks the account.
						if (passwordOK)
							user.failedLoginAttempts.Value = 0;
						else
							user.failedLoginAttempts.Value++;

						user.Save(transaction, false, false);
					},
					delegate
					{
						// loginOK is set only here, in the second delegate passed to
						// RunTransaction.
						if (passwordOK)
							loginOK = true;
					},
					application.LogExceptionNonVocal
					);
			}
			if (loginOK)
				return new Session(timeLimit, user.Username, user.SuperUser, user.GetFilter());
			return null;
		}

		public AdminUser(T database)
			: base(database, "AdminUser", true)
		{
			username = new DataFieldString(this, "Username", UsernameLength);
			// The 64-character column holds the output of EncryptPassword.
			password = new DataFieldString(this, "Password", 64);
			failedLoginAttempts = new DataFieldInt(this, "FailedLoginAttempts", 0);
			accountDisabled = new DataFieldBoolean(this, "AccountDisabled", false);
			superUser = new DataFieldBoolean(this, "SuperUser", null);
			// The super-user and filter columns are retired at the drop patch, so they stop being
			// current from that patch on.
			if (DataInformation.DropFilterPatchNumber.HasValue)
			{
				superUser.PatchNumberRetired = DataInformation.DropFilterPatchNumber.Value;
			}
			name = new DataFieldString(this, "Name", NameLength);
			filter = new DataFieldGuidNullable(this, "Filter", DataInformation.FilterTableRef);
			if (DataInformation.DropFilterPatchNumber.HasValue)
			{
				filter.PatchNumberRetired = DataInformation.DropFilterPatchNumber.Value;
			}
		}

		public class AdminUserDataInformation
		{
			public delegate ISessionFilter[] GetAllFiltersDelegate(T database);
			public delegate ISessionFilter GetFilterDelegate(T database, Guid id);

			private int? creationPatchNumber = null;
			private int? dropFilterPatchNumber = null;

			/// <summary>
			/// Used for the patch-based setup: no filter delegates are set, so SuperUser reports
			/// true and GetFilter returns null.
			/// </summary>
			public AdminUserDataInformation(DataTable oldLicensorPrototype, int creationPatchNumber, int dropFilterPatchNumber)
			{
				this.filterTableRef = oldLicensorPrototype;
				this.creationPatchNumber = creationPatchNumber;
				this.dropFilterPatchNumber = dropFilterPatchNumber;
			}

			/// <summary>
			/// Used when filtering is wanted: no patch numbers are set, so GetPatches adds neither
			/// a creation patch nor a drop patch.
			/// </summary>
			public AdminUserDataInformation(DataTable filterTableRef, GetFilterDelegate getFilter, GetAllFiltersDelegate getAllFilters)
			{
				this.filterTableRef = filterTableRef;
				this.getFilter = getFilter;
				this.getAllFilters = getAllFilters;
			}

			private DataTable filterTableRef;
			private GetFilterDelegate getFilter;
			private GetAllFiltersDelegate getAllFilters;
			public DataTable FilterTableRef { get { return filterTableRef; } }
			public GetFilterDelegate GetFilter { get { return getFilter; } }
			public GetAllFiltersDelegate GetAllFilters { get { return getAllFilters; } }
			public int? CreationPatchNumber { get { return creationPatchNumber; } }
			public int? DropFilterPatchNumber { get { return dropFilterPatchNumber; } }
		}

		public override DataCollection[] Collections
		{
			get { return null; }
		}

		protected internal override DataTable ParentObject
		{
			get { return null; }
		}

		public override string RecordRepresentation
		{
			get { return Name; }
		}

		public string Username
		{
			get { return username.Value; }
			set { username.Value = value; }
		}
		public bool AccountDisabled
		{
			get { return accountDisabled.Value; }
			set { accountDisabled.Value = value; }
		}
		public bool SuperUser
		{
			get {
				// Without a filter lookup, every user counts as a super user.
				if (DataInformation.GetFilter == null)
					return true;
				return superUser.Value; }
			set { superUser.Value = value; }
		}
		public string Name
		{
			get { return name.Value; }
			set { name.Value = value; }
		}
		public bool LockedOut
		{
			get { return failedLoginAttempts.Value >= MaxLoginAttempts; }
		}
		public Guid? FilterID
		{
			get { return filter.Value; }
			set { filter.Value = value; }
		}

		public ISessionFilter GetFilter()
		{
			// Gives null when no filter lookup is set or when this user has no filter stored.
			if ((DataInformation.GetFilter == null) || (filter.Value == null))
				return null;
			return DataInformation.GetFilter(Database, filter.Value.Value);
		}

		public bool CheckPassword(string rawPassword)
		{
			// Null or empty passwords fail before EncryptPassword is called; otherwise the row ID
			// and the raw password are encrypted and compared with the stored value.
			return !String.IsNullOrEmpty(rawPassword) && EncryptPassword(ID, rawPassword) == password.Value;
		}

		public void SetPassword(string rawPassword)
		{
			password.Value = EncryptPassword(ID, rawPassword);
			// Setting a new password also clears the lock-out.
			failedLoginAttempts.Value = 0;
		}

		protected override void SaveValidate()
		{
			base.SaveValidate();

			AdminUser<T> refUser = FindUser(Database, Username);
			// Saving throws when FindUser returns a row that is not this object.
			if ((refUser != null) && (refUser != this))
				throw new ApplicationException("Duplicate username!");
		}

		protected internal override Database.Patch[] GetPatches()
		{
			List<Database.Patch> result = new List<Database.Patch>(base.GetPatches());
			// The creation patch creates the table, and the drop patch removes the super-user and
			// filter columns.
			if (DataInformation.CreationPatchNumber != null)
			{
				result.Add(CreatePatch(DataInformation.CreationPatchNumber.Value, CreateTable));
			}
			if (DataInformation.DropFilterPatchNumber != null)
			{
				result.Add(CreatePatch(DataInformation.DropFilterPatchNumber.Value,
					transaction =>
					{
						superUser.DropField(transaction);
						filter.DropField(transaction);
					}
					));
			}
			return result.ToArray();
		}
	}
}
