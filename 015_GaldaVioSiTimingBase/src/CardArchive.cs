/*
 * Stores archived card records (card number, label, status, and personal or organisation details)
 * as rows of a database table, and each record keeps a list of membership child records that is
 * loaded after the row itself. The static finders build SQL with SqlBuilder, using a throwaway
 * instance as a prototype for table and column names, and join the membership table where needed.
 * They turn result rows into objects through GetDataSet and a factory delegate. RecalculateFields
 * derives the display name, and SaveValidate enforces consistency between status, card number,
 * label and details, plus card-number uniqueness for new records. Numbered schema patches add
 * columns and backfill country from memberships, and a nested comparer sorts records by a chosen
 * sequence of keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Top-level table: ParentObject returns null, and memberships hang off each record through the
	/// memberships list rather than through a parent link.
	/// </summary>
	public class CardArchive : DataTable<SiTimingDatabase>, ICardArchive
	{
		#region Core

		/// <summary>
		/// Holds a CardArchiveStatus value as an int; Status casts it in both directions.
		/// </summary>
		DataFieldInt cardStatus;
		/// <summary>
		/// Null only when the status is NoCard, as SaveValidate requires; it can be set only
		/// through the public constructor, since CardNumber has no setter.
		/// </summary>
		DataFieldIntNullable cardNumber;
		/// <summary>
		/// Derived column: RecalculateFields overwrites it with the organisation name or the
		/// formatted forename and surname.
		/// </summary>
		DataFieldStringNullable name;
		DataFieldIntNullable gender;
		DataFieldDateNullable dateOfBirth;
		DataFieldIntNullable cardLabel;
		/// <summary>
		/// Each PatchNumberCreated matches the patch number in GetPatches that creates that column
		/// (313 for these three, 381 for country).
		/// </summary>
		DataFieldStringNullable forename;
		DataFieldStringNullable surname;
		DataFieldStringNullable organisationName;
		DataFieldStringNullable country;

		/// <summary>
		/// Index on cardNumber, the column that FindByCardNumber and the uniqueness check in
		/// SaveValidate filter on.
		/// </summary>
		DataIndex index1;

		/// <summary>
		/// Only defines the fields; the static finders use such instances both as SQL prototypes
		/// and as factories for loaded rows.
		/// </summary>
		internal CardArchive(SiTimingDatabase database)
			: base(database, "CardArchive", true)
		{
			cardStatus = new DataFieldInt(this, "CardStatus", null, false);
			cardNumber = new DataFieldIntNullable(this, "CardNumber", false);
			name = new DataFieldStringNullable(this, "Name", 50, true);
			gender = new DataFieldIntNullable(this, "Gender", false);
			dateOfBirth = new DataFieldDateNullable(this, "DateOfBirth", false);
			cardLabel = new DataFieldIntNullable(this, "CardLabel", false);
			forename = new DataFieldStringNullable(this, "Forename", 35, false);
			forename.PatchNumberCreated = 313;
			surname = new DataFieldStringNullable(this, "Surname", 35, false);
			surname.PatchNumberCreated = 313;
			organisationName = new DataFieldStringNullable(this, "OrganisationName", 50, false);
			organisationName.PatchNumberCreated = 313;
			country = new DataFieldStringNullable(this, "Country", 3, false);
			country.PatchNumberCreated = 381;

			index1 = new DataIndex(this, 1, false, cardNumber);
		}

		/// <summary>
		/// The only way to give a record a card number, because the CardNumber property is
		/// read-only.
		/// </summary>
		public CardArchive(SiTimingDatabase database, int? cardNumber)
			: this(database)
		{
			this.cardNumber.Value = cardNumber;
		}

			/// <summary>
			/// Exposes memberships as a child collection: a factory for new members, the current
			/// sorted array, and a lookup by ID.
			/// </summary>
			public override DataCollection[] Collections
		{
			get
			{
				return new DataCollection[]
				{
					new DataCollection(
						delegate { return new CardArchiveMembership(this); },
						delegate { return CardArchiveMemberships; },
						delegate(Guid id)
						{
							// Linear scan over the sorted copy; returns null when no membership
							// has the requested ID.
							foreach (CardArchiveMembership newCardArchiveMembership in CardArchiveMemberships)
							{
								if (newCardArchiveMembership.ID == id)
									return newCardArchiveMembership;
							}

							return null;
						}),
				};
			}
		}

		protected override DataTable ParentObject
		{
			get { return null; }
		}

		/// <summary>
		/// Fetches this card's membership rows right after the card's own fields are read.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();
			CardArchiveMembership.GetMembershipsForCard(this);
		}

		/// <summary>
		/// Shows the card number as text, for example "12345"; records without a number, such as
		/// NoCard ones, fall back to the display name.
		/// </summary>
		public override string RecordRepresentation
		{
			get
			{
				if (CardNumber.HasValue)
					return CardNumber.ToString();
				return NameForDisplay;
			}
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Selects every column with no filter and no ORDER BY.
		/// </summary>
		static public CardArchive[] GetAll(SiTimingDatabase database)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			sql.AddSimpleSelect(cardArchive);
			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		static public CardArchive GetById(SiTimingDatabase database, Guid id)
		{
			return DataTable.GetRowById(
				database, id,	
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// A null status counts every record; with a status, a WHERE clause on cardStatus is
		/// appended, so passing NoCard counts only cardless records.
		/// </summary>
		static public int RecordsInArchive(SiTimingDatabase database, CardArchiveStatus? status = null)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			sql.AddCount(cardArchive);
			if (status.HasValue)
			{
				sql.Append(" WHERE ");
				sql.AddWhereEquals(cardArchive.cardStatus, status.Value);
			}
			return DataTable.CountQuery(database, sql);
		}
 
		/// <summary>
		/// Deletes record by record inside the caller's transaction, removing each card's
		/// memberships before the card.
		/// </summary>
		static public void EmptyArchive(SiTimingDatabase database, DataTransaction transaction)
		{
			foreach (CardArchive cardArchive in GetAll(database))
				cardArchive.DeleteAndMemberships(transaction);
		}

		/// <summary>
		/// Searches regardless of status.
		/// </summary>
		static public CardArchive FindByCardNumber(SiTimingDatabase database, int cardNumber)
		{
			return FindByCardNumber(database, cardNumber, null); 
		}
		
		/// <summary>
		/// Returns null when nothing matches; otherwise returns the first row returned, since the
		/// query has no ORDER BY.
		/// </summary>
		static public CardArchive FindByCardNumber(SiTimingDatabase database, int cardNumber, CardArchiveStatus? status)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			sql.AddSimpleSelect(cardArchive);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchive.cardNumber, cardNumber);
			if (status.HasValue)
			{
				sql.Append(" AND ");
				sql.AddWhereEquals(cardArchive.cardStatus, status.Value);
			}
			CardArchive[] cardArchiveArray = DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });

			if (cardArchiveArray.Length == 0)
				return null;

			return cardArchiveArray[0];
		}

		/// <summary>
		/// Substring match on the derived name column: "Smi" becomes "%Smi%", so organisation names
		/// as well as personal names can match.
		/// </summary>
		static public CardArchive[] FindByName(SiTimingDatabase database, string name)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
 			sql.AddSimpleSelect(cardArchive);
			sql.Append(" WHERE ");
			sql.AddWhere(cardArchive.name, "%" + name + "%", "LIKE");

			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// Requires an exact forename and surname match, and, through the inner join, a membership
		/// whose type name equals membershipType.Name.
		/// </summary>
		static public CardArchive[] FindByNameExact(SiTimingDatabase database, ForenameSurname name, MembershipTypeConfig.MembershipTypeConfig membershipType)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			CardArchiveMembership.CardArchiveMembershipPrototype cardArchiveMembership = new CardArchiveMembership.CardArchiveMembershipPrototype(cardArchive);
			sql.AddSimpleSelect(cardArchive);
			sql.Append(" INNER JOIN " + cardArchiveMembership.Prototype.TableName + " ON " +
					   cardArchiveMembership.CardArchiveId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchive.forename, name.Forename);
			sql.Append(" AND ");
			sql.AddWhereEquals(cardArchive.surname, name.Surname);		
			sql.Append(" AND ");
			sql.AddWhereEquals(cardArchiveMembership.MembershipTypeName, membershipType.Name);		
			
			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// The join and its extra condition are guarded by the same null check, so the membership
		/// table is referenced only when it has been joined.
		/// </summary>
		static public CardArchive[] FindByGenderDateOfBirth(SiTimingDatabase database, Gender gender, Date dateOfBirth, MembershipTypeConfig.MembershipTypeConfig membershipType = null)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			CardArchiveMembership.CardArchiveMembershipPrototype cardArchiveMembership = new CardArchiveMembership.CardArchiveMembershipPrototype(cardArchive);
			sql.AddSimpleSelect(cardArchive);
			if (membershipType != null)
				sql.Append(" INNER JOIN " + cardArchiveMembership.Prototype.TableName + " ON " +
						   cardArchiveMembership.CardArchiveId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchive.gender, gender);
			sql.Append(" AND ");
			sql.AddWhereEquals(cardArchive.dateOfBirth, dateOfBirth);
			if (membershipType != null)
			{
				sql.Append(" AND ");
				sql.AddWhereEquals(cardArchiveMembership.MembershipTypeName, membershipType.Name);		
			}
			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// Results come back in ascending card-number order.
		/// </summary>
		static public CardArchive[] FindByCardLabel(SiTimingDatabase database, int cardLabel)
		{
			SqlBuilder sql = new SqlBuilder();
			CardArchive cardArchive = new CardArchive(database);
			sql.AddSimpleSelect(cardArchive);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchive.cardLabel, cardLabel);
			sql.Append(" ORDER BY " + cardArchive.cardNumber.SqlName);

			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// Strips the level part from the number first. When the type has Levels, a prefix LIKE is
		/// used, so a stripped "1234" matches any stored number beginning with "1234"; otherwise
		/// the match must be exact.
		/// </summary>
		static public CardArchive[] FindByMembershipNumber(SiTimingDatabase database, MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumber)
		{
			string membershipNumberWithoutLevels = MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(membershipType, membershipNumber);

			SqlBuilder sql = new SqlBuilder();
			
			CardArchive cardArchive = new CardArchive(database);
			CardArchiveMembership.CardArchiveMembershipPrototype cardArchiveMembership = new CardArchiveMembership.CardArchiveMembershipPrototype(cardArchive);
			sql.AddSimpleSelect(cardArchive);
			sql.Append(" INNER JOIN " + cardArchiveMembership.Prototype.TableName + " ON " + cardArchiveMembership.CardArchiveId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchiveMembership.MembershipTypeName, membershipType.Name);
			sql.Append(" AND ");
			if (membershipType.Levels != null)
			{
				sql.AddWhere(cardArchiveMembership.MembershipNumber, membershipNumberWithoutLevels + "%", "LIKE");
			}
			else
			{
				sql.AddWhereEquals(cardArchiveMembership.MembershipNumber, membershipNumberWithoutLevels);
			}

			CardArchive[] cardArchiveArray = DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });

			// Orders results so numbered cards come before cards with no number, then
			// GaldaVio-type cards before other types, then by card number descending within each
			// group, so callers taking the first match get the highest GaldaVio number.
			Array.Sort(cardArchiveArray, delegate(CardArchive x, CardArchive y)
				{
					if (!x.CardNumber.HasValue && !y.CardNumber.HasValue)
						return 0;
					if (x.CardNumber.HasValue && !y.CardNumber.HasValue)
						return -1;
					if (!x.CardNumber.HasValue)
						return 1;
					bool xIsGaldavio = GaldaVio.Base.CardNumber.CardTypeIs(x.CardNumber.Value, CardType.GaldaVio);
					bool yIsGaldavio = GaldaVio.Base.CardNumber.CardTypeIs(y.CardNumber.Value, CardType.GaldaVio);
					if (xIsGaldavio != yIsGaldavio)
					{
						if (!xIsGaldavio)
							return 1;
						return -1;
					}
					// For 500 and 300, 500.CompareTo(300) is 1, which is negated to -1, so 500
					// sorts ahead.
					return -x.CardNumber.Value.CompareTo(y.CardNumber.Value);
				}
			);

			return cardArchiveArray;

		}

		/// <summary>
		/// Every card holding a membership of the given type, in no particular order.
		/// </summary>
		static public CardArchive[] FindAllByMembershipType(SiTimingDatabase database, MembershipTypeConfig.MembershipTypeConfig membershipType)
		{
			SqlBuilder sql = new SqlBuilder();

			CardArchive cardArchive = new CardArchive(database);
			CardArchiveMembership.CardArchiveMembershipPrototype cardArchiveMembership = new CardArchiveMembership.CardArchiveMembershipPrototype(cardArchive);
			sql.AddSimpleSelect(cardArchive);
			sql.Append(" INNER JOIN " + cardArchiveMembership.Prototype.TableName + " ON " + cardArchiveMembership.CardArchiveId.SqlJoinOn);
			sql.Append(" WHERE ");
			sql.AddWhereEquals(cardArchiveMembership.MembershipTypeName, membershipType.Name);
			
			return DataTable.GetDataSet(
				database, sql,
				delegate { return new CardArchive(database); });
		}

		/// <summary>
		/// (1234, 7) gives "1234 (7)"; (1234, null) gives "1234".
		/// </summary>
		static public string FormatCardNumberWithShortCode(int cardNumber, int? cardLabel)
		{
			string shortCode = cardNumber.ToString();
			if (cardLabel != null)
				shortCode = shortCode + " (" + cardLabel.Value.ToString() + ")";
			return shortCode;
		}

		#endregion

		#region Memberships

		/// <summary>
		/// In-memory membership children, kept up to date through AddMembership and
		/// RemoveMembership and read through CardArchiveMemberships.
		/// </summary>
		List<CardArchiveMembership> memberships = new List<CardArchiveMembership>();

		internal void AddMembership (CardArchiveMembership membership)
		{
			memberships.Add(membership);
		}

		internal void RemoveMembership (CardArchiveMembership membership)
		{
			memberships.Remove(membership);
		}

		#endregion
 
		#region Table settings

		public CardArchiveStatus Status
		{
			get { return (CardArchiveStatus)cardStatus.Value; }
			set { cardStatus.Value = (int)value; }
		}

		public int? CardNumber
		{
			get { return cardNumber.Value; }
		}
 
		public int? CardLabel
		{
			get { return cardLabel.Value; }
			set { cardLabel.Value = value; }
		}

		public string NameForDisplay
		{
			get { return name.Value; }
		}

		/// <summary>
		/// The getter builds a new ForenameSurname every time, even when both parts are null;
		/// setting null clears both columns.
		/// </summary>
		public ForenameSurname ForenameSurname
		{
			get
			{
				return new ForenameSurname(forename.Value, surname.Value);
			}
			set
			{
				if (value == null)
				{
					forename.Value = null;
					surname.Value = null;
					return;
				}
				forename.Value = value.Forename;
				surname.Value = value.Surname;
			}
		}

		public string OrganisationName
		{
			get { return organisationName.Value; }
			set { organisationName.Value = value; }
		}

		/// <summary>
		/// Stored as an int; null passes through in both directions without a cast.
		/// </summary>
		public Gender? Gender
		{
			get
			{
				if (gender.Value != null)
					return (Gender) gender.Value.Value;
				return null;
			}
			set
			{
				if (value == null) 
				{
					gender.Value = null;
					return;
				}
				gender.Value = (int) value.Value;
			}
		}

		public Date? DateOfBirth
		{
			get { return dateOfBirth.Value; }
			set { dateOfBirth.Value = value; }
		}

		public string Country
		{
			get { return country.Value; }
			set { country.Value = value; }
		}

		/// <summary>
		/// Returns a sorted copy, ordered by MembershipTypeName, so callers can change the array
		/// without touching the internal list.
		/// </summary>
		public CardArchiveMembership[] CardArchiveMemberships
		{
			get
			{
				CardArchiveMembership[] membershipArray = memberships.ToArray();
				Array.Sort(membershipArray, delegate (CardArchiveMembership x, CardArchiveMembership y) {
					return x.MembershipTypeName.CompareTo(y.MembershipTypeName);
				});
				return membershipArray;
			}
		}

		/// <summary>
		/// Returns the first membership, in type-name order, whose type name equals
		/// membershipType.Name, or null if none does.
		/// </summary>
		public CardArchiveMembership GetCardArchiveMembership (MembershipTypeConfig.MembershipTypeConfig membershipType	)
		{
			foreach (CardArchiveMembership cardArchiveMembership in CardArchiveMemberships)
			{
				if (cardArchiveMembership.MembershipTypeName == membershipType.Name)
					return cardArchiveMembership;
			}
			return null;
		}

		/// <summary>
		/// Null when the card has no membership of that type.
		/// </summary>
		public string GetMembershipNumber(MembershipTypeConfig.MembershipTypeConfig membershipType)
		{
			CardArchiveMembership cardArchiveMembership = GetCardArchiveMembership(membershipType);
			if (cardArchiveMembership == null)
				return null;
			return cardArchiveMembership.MembershipNumber;
		}

		/// <summary>
		/// Without a category type the result is an empty string; otherwise the category comes from
		/// the stored gender and date of birth as of eventDate.
		/// </summary>
		public string GetCategory(Date eventDate, CategoryType categoryType)
		{
			if (categoryType != null)
				return categoryType.CategoryFromGenderDateOfBirth(eventDate, Gender, DateOfBirth);
			return string.Empty;
		}

		public string GetClub(MembershipTypeConfig.MembershipTypeConfig membershipType)
		{
			CardArchiveMembership cardArchiveMembership = GetCardArchiveMembership(membershipType);
			if (cardArchiveMembership == null)
				return null;
			return cardArchiveMembership.Club;
		}

		/// <summary>
		/// Walks membershipTypes in the given order and returns the first non-empty club that
		/// ValidateClub accepts; the result is an empty string, not null, when clubType is null or
		/// no club qualifies.
		/// </summary>
		public string GetClub(MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, ClubTypeConfig.ClubTypeConfig clubType)
		{
			string club = string.Empty;
			if (clubType != null)
			{
				foreach (MembershipTypeConfig.MembershipTypeConfig membershipType in membershipTypes)
				{
					string thisClub = GetClub(membershipType);
					if (!string.IsNullOrEmpty(thisClub) && ClubTypeConfigHelper.ValidateClub(clubType, thisClub))
					{
						club = thisClub;
						break;
					}
				}
			}
			return club;
		}

		#endregion

		#region Validation

		protected override void SaveValidate()
		{
			base.SaveValidate();
			// Throws in two cases: a number is set while the status is NoCard, or a number is
			// missing under any other status.
			if (CardNumber.HasValue == (Status == CardArchiveStatus.NoCard))
				throw new InvalidOperationException("Card number must " + (CardNumber.HasValue ? "NOT " : string.Empty) + " be set with " + CommonFunctions.FormatEnumName(Status.ToString()));
			// A label makes sense only alongside a card number.
			if (CardNumber == null && CardLabel != null)
				throw new InvalidOperationException("Card label must not be set when card number is not set.");
			// PersonalDetailsApply picks which details are allowed: personal statuses forbid an
			// organisation name, and all other statuses forbid forename, surname, date of birth,
			// gender and country.
			if (CardArchiveStatusHelper.PersonalDetailsApply(Status))
			{
				if (!string.IsNullOrEmpty(OrganisationName)) 
					throw new InvalidOperationException("Cannot set organisation name unless a hire card.");
			}
			else
			{
				if ((!string.IsNullOrEmpty(forename.Value) || !string.IsNullOrEmpty(surname.Value)) || 
					dateOfBirth.Value != null ||
					gender.Value != null ||
					!string.IsNullOrEmpty(country.Value))
					throw new InvalidOperationException("Cannot set personal details if a hire card.");
			}
			// Checked only on insert, with no status filter, so a number already archived under
			// any status blocks the new record.
			if (IsNewRecord && CardNumber != null)
			{
				if (FindByCardNumber(Database, CardNumber.Value) != null)
					throw new InvalidOperationException("Card number " + CardNumber.Value + " already exists in the Archive.");
			}
		}

		/// <summary>
		/// An organisation name takes precedence: with OrganisationName "X", name becomes "X"
		/// whatever the forename and surname are.
		/// </summary>
		protected override void RecalculateFields()
		{
 			base.RecalculateFields();
			if (!string.IsNullOrEmpty(OrganisationName))
			{
				name.Value = OrganisationName;
				return;
			}
			name.Value = NameStyleType.CompetitorNameForDisplay(NameStyleType.CompetitorNameStyleStandard, ForenameSurname);
		}

		#endregion

		#region Delete
 
		/// <summary>
		/// Iterates the array copy from CardArchiveMemberships, not the live list, so the loop is
		/// unaffected if the list changes; memberships go before the card itself.
		/// </summary>
		public void DeleteAndMemberships(DataTransaction transaction)
		{
			foreach (CardArchiveMembership cardArchiveMembership in CardArchiveMemberships)
				cardArchiveMembership.Delete(transaction, false);
			Delete(transaction, false);
		}

		#endregion

		#region Patches

		/// <summary>
		/// Appends this table's patches to the base patches; the numbers match the fields'
		/// PatchNumberCreated values.
		/// </summary>
		protected override Database.Patch[] GetPatches()
		{
 			return new List<Database.Patch>(base.GetPatches())
			{ 
				CreatePatch(312, delegate
				{
					// Patch 312 clears every row of the table.
					return "DELETE FROM " + TableName; 
				}),
				CreatePatch(313, delegate(DataTransaction transaction)
				{
					// Patch 313 creates the three name columns inside the patch's transaction.
					forename.CreateField(transaction);
					surname.CreateField(transaction);
					organisationName.CreateField(transaction);
				}),
				CreatePatch(381, country.CreateField),
				CreatePatch(382, delegate
				{
					// Patch 382 builds an UPDATE ... SET Country = membership Country ... FROM ...
					// INNER JOIN statement, which copies a membership's country onto its card.
					CardArchiveMembership.CardArchiveMembershipPrototype cardArchiveMembership = new CardArchiveMembership.CardArchiveMembershipPrototype(this);
					string membershipCountry = cardArchiveMembership.Prototype.TableName + ".Country";
					StringBuilder result = new StringBuilder();
					result.Append("UPDATE ");
					result.Append(TableName);
					result.Append(" SET ");
					result.Append(country.Name);
					result.Append(" = ");
					result.Append(membershipCountry);
					result.Append(" FROM ");
					result.Append(TableName);
					result.Append(" INNER JOIN ");
					result.Append(cardArchiveMembership.Prototype.TableName);
					result.Append(" ON ");
					result.Append(cardArchiveMembership.CardArchiveId.SqlJoinOn);
					result.Append(" AND ");
					result.Append(membershipCountry);
					// The "> ''" condition skips empty strings, and NULLs too, because a
					// comparison with NULL is never true.
					result.Append(" > ''");
					return result.ToString();
				}) 
			}.ToArray();
		}

		#endregion

		#region Static Classes

		/// <summary>
		/// Applies the sort keys in the order given and moves to the next key only on a tie.
		/// </summary>
		public class CardArchiveSorter: IComparer<CardArchive>
		{
			private SortOrder[] sortBys;
			
			public CardArchiveSorter(params SortOrder[] sortBys)
			{
				this.sortBys = sortBys;
			}

			public int Compare(CardArchive x, CardArchive y)
			{
				int compare = 0;
				// The queue is rebuilt on every Compare call, so the same sortBys array serves
				// every call.
				Queue<SortOrder> allSortBys = new Queue<SortOrder>(sortBys);
				// Stops at the first non-zero result; with no sort keys, every pair compares
				// equal.
				while (allSortBys.Count > 0 && compare == 0)
				{
					SortOrder sortBy = allSortBys.Dequeue();
					
					switch(sortBy)
					{
						case SortOrder.CardNumber:
							// Records with numbers sort first, in ascending order, and records
							// without numbers go last; CardLabel below follows the same scheme.
							if (x.CardNumber == null && y.CardNumber == null)
								compare = 0;
							else if (x.CardNumber != null && y.CardNumber == null) 
								compare = -1;
							else if (x.CardNumber == null) 
								compare = 1;
							else 
								compare = x.CardNumber.Value.CompareTo(y.CardNumber);
							break;

						case SortOrder.CardLabel:
							if (x.CardLabel == null && y.CardLabel == null)
								compare = 0;
							else if (x.CardLabel != null && y.CardLabel == null) 
								compare = -1;
							else if (x.CardLabel == null) 
								compare = 1;
							else 
								compare = x.CardLabel.Value.CompareTo(y.CardLabel.Value);
							break;

						// Passes both personal and organisation names to NameStyleType.Compare.
						case SortOrder.Name:
							compare = NameStyleType.Compare(
								x.ForenameSurname, y.ForenameSurname,
								x.OrganisationName, y.OrganisationName);
							break;

						default:
							// Any SortOrder value other than the three handled here throws.
							throw new NotSupportedException("Unknown sort by for Card Archive.");
					}
				}

				return compare;
			}
		}

		public enum SortOrder
		{
			CardNumber,
			CardLabel,
			Name
		}
		#endregion
	}
}
