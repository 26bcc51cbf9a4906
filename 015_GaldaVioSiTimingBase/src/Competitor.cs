/*
 * Competitor stores one person within an Entry as a row of the "Competitor" table, with each
 * column declared as a DataField in the constructor. GetForEntry loads the rows for a saved entry,
 * and each loaded record adds itself to its Entry in AfterLoadRecord. New competitors are added
 * through the public constructor, and RemoveFromCollections takes them out again. Membership
 * numbers share one text column as lines of the form "TypeName==number", which
 * GetMembershipNumber, SetMembershipNumber and GetByMembershipNumber read and write. Retired
 * columns are converted into the current fields before saving, and GetPatches lists the schema
 * changes by patch number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.SiTimingBase.SocialMedia;
using GaldaVio.SiTimingBase.ClubTypeConfig;

namespace GaldaVio.SiTimingBase
{
	public class Competitor : BibNumberTable, IComparable<Competitor>, ICardArchive
	{

		private const string MembershipNumbersNameToNumberSeparator = "==";

		#region Control of record creation

		/// <summary>
		/// Runs the query only for an entry that already has stored rows, and selects every
		/// Competitor row whose EntryID is the entry's ID. The returned set is not used here,
		/// because each record built from a row attaches itself to the entry through
		/// AfterLoadRecord.
		/// </summary>
		internal static void GetForEntry(Entry entry)
		{
			if (entry.IsNewRecord)
			{
				return;
			}

			SqlBuilder sqlBuilder = new SqlBuilder();
			// The internal constructor does not call AddCompetitor, so the prototype gives table
			// and field names to the SQL without joining the entry's competitors.
			Competitor prototype = new Competitor(entry);
			sqlBuilder.AddSimpleSelect(prototype);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(prototype.entryId, entry.ID);
			// The factory delegate builds one record per row, and each record is bound to this
			// entry.
			GetDataSet<Competitor>(entry.Database, sqlBuilder, delegate { return new Competitor(entry); });
		}

		/// <summary>
		/// Get an array containing all the competitors which belong to the specified combined event and which have the specified membership number for
		/// the specified membership type.
		/// </summary>
		/// <param name="combinedEvent">The combined event in which the competitor is competing.</param>
		/// <param name="membershipNumber">The number to look for.</param>
		/// <returns>An array containing all competitors which meet these criteria.</returns>
		/// <remarks>This disregards levels but still requires an exact match on other details</remarks>
		public static Competitor[] GetByMembershipNumber(CombinedEvent combinedEvent, MembershipTypeConfig.MembershipTypeConfig membershipType, string membershipNumber)
		{
			// The level is removed from the searched number first, so the LIKE filter and the
			// final comparison both ignore levels.
			string necessaryPart = MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(membershipType, membershipNumber);

			SqlBuilder sqlBuilder = new SqlBuilder();
			Entry.EntryPrototype entry = new Entry.EntryPrototype(combinedEvent);
			Competitor prototype = new Competitor(entry.Prototype);
			sqlBuilder.AddSimpleSelect(entry.Prototype);
			// Selects Entry columns joined to Competitor rows, so the query yields entries of this
			// combined event rather than competitors.
			sqlBuilder.Append(" INNER JOIN " + prototype.TableName + " ON " + prototype.entryId.SqlJoinOn);
			sqlBuilder.Append(" WHERE ");
			sqlBuilder.AddWhereEquals(entry.CombinedEventID, combinedEvent.ID);
			sqlBuilder.Append(" AND ");
			// A coarse filter. For type "Club" and number "1234" the pattern is "%Club==1234%",
			// which also matches a longer number such as "12345" or the text in another position.
			// The loop below checks each competitor exactly.
			sqlBuilder.AddWhere(prototype.membershipNumbers, "%" + MembershipTypeKey(membershipType) + necessaryPart + "%", "LIKE");

			List<Competitor> results = new List<Competitor>();
			foreach (Entry possibleEntry in GetDataSet<Entry>(combinedEvent.Database, sqlBuilder, delegate { return new Entry(combinedEvent); }))
			{
				// The join only shows that some competitor of the entry fits the pattern, so every
				// competitor of the entry is tested again here.
				foreach (Competitor competitor in possibleEntry.Competitors)
				{
					string numberInDatabase = competitor.GetMembershipNumber(membershipType);
					// A stored number counts only when it equals necessaryPart after its own level
					// is removed. A number that merely contains the searched digits is rejected.
					if (!string.IsNullOrEmpty(numberInDatabase) && MembershipTypeHelper.RemoveMembershipLevelFromMembershipNumber(membershipType, numberInDatabase) == necessaryPart)
					{
						results.Add(competitor);
					}
				}
			}
			return results.ToArray();
		}

		#endregion Control of record creation

		#region Core fields

		private Entry entry;

		private CompetitorRetiredFields retiredFields;

		private DataFieldGuid entryId;
		private DataFieldInt competitorOrder;
		private DataFieldIntNullable entrySystemId;
		private DataFieldXml<SocialMediaFields> socialMedia;
		private DataFieldIntNullable gender;
		private DataFieldDateNullable dateOfBirth;

		private DataFieldStringNullable forename;
		private DataFieldStringNullable surname;

		private DataFieldStringNullable nameForSearch;

		private DataFieldText membershipNumbers;

		private DataIndex index1;

		/// <summary>
		/// Registers every field and its patch numbers but does not add the record to the entry.
		/// The patch numbers match the steps in GetPatches.
		/// </summary>
		internal Competitor(Entry entry)
			: base(entry.Database, "Competitor")
		{
			this.entry = entry;
			retiredFields = new CompetitorRetiredFields(this);

			this.entryId = new DataFieldGuid(this, "EntryID", entry);
			// The foreign key is filled at once, so prototypes, queries and new records all refer
			// to the owning entry.
			this.entryId.Value = entry.ID;
			this.competitorOrder = new DataFieldInt(this, "CompetitorOrder");
			// The column was named TeamOrder before patch 338, and patch 338 renames it.
			this.competitorOrder.SetOldName("TeamOrder", 338);

			this.CreateBibNumberFields();
			this.bibNumberColour.PatchNumberCreated = 359;

			this.entrySystemId = new DataFieldIntNullable(this, "EntrySystemID");
			this.entrySystemId.SetOldName("SiEntriesID", 286);
			this.socialMedia = new DataFieldXml<SocialMediaFields>(this, "SocialMedia", "SocialMedia.xsd", SocialMediaHelper.SocialMediaPreDeserialise);
			this.gender = new DataFieldIntNullable(this, "Gender");
			this.dateOfBirth = new DataFieldDateNullable(this, "DateOfBirth");

			this.forename = new DataFieldStringNullable(this, "Forename", 35);
			this.forename.PatchNumberCreated = 315;
			this.surname = new DataFieldStringNullable(this, "Surname", 35);
			this.surname.PatchNumberCreated = 315;
			this.nameForSearch = new DataFieldStringNullable(this, "NameForSearch", 50, true);
			this.nameForSearch.PatchNumberCreated = 315;

			this.membershipNumbers = new DataFieldText(this, "MembershipNumbers");
			this.membershipNumbers.PatchNumberCreated = 377;

			// The index over EntryID and CompetitorOrder is dropped at patch 337 and recreated at
			// 339, around the column rename at 338.
			this.index1 = new DataIndex(this, 1, true, entryId, competitorOrder);
		}

		/// <summary>
		/// Used for new competitors. The order is set before the competitor is passed to the entry.
		/// </summary>
		public Competitor(Entry entry, int competitorOrder)
			: this(entry)
		{
			this.competitorOrder.Value = competitorOrder;
			this.Entry.AddCompetitor(this);
		}

		/// <summary>
		/// Each row loaded from the database joins its entry's competitor collection at this point.
		/// </summary>
		protected override void AfterLoadRecord()
		{
			base.AfterLoadRecord();
			this.Entry.AddCompetitor(this);
		}

		protected override DataTable ParentObject
		{
			get { return entry; }
		}

		public override DataCollection[] Collections
		{
			get { return null; }
		}

		#endregion

		#region Field accessors

		public Entry Entry
		{
			get { return entry; }
		}

		public int CompetitorOrder
		{
			get { return competitorOrder.Value; }
			set { competitorOrder.Value = value; }
		}

		public string NameForDisplay
		{
			get
			{
				return Entry.CombinedEvent.NameStyleType.CompetitorNameForDisplay(ForenameSurname);
			}
		}

		public ForenameSurname ForenameSurname
		{
			get
			{
				return new ForenameSurname(forename.Value, surname.Value);
			}
			set
			{
				// A null name clears both the forename and the surname.
				if (value == null)
				{
					forename.Value = null;
					surname.Value = null;
				}
				else
				{
					forename.Value = value.Forename;
					surname.Value = value.Surname;
				}
			}
		}

		/// <summary>
		/// A case-insensitive substring test against nameForSearch, which RecalculateFields fills.
		/// A null stored value is treated as empty, so it matches only an empty search string.
		/// </summary>
		public bool NameMatchesSearchCriteria(string searchName)
		{
			return (nameForSearch.Value ?? string.Empty).ToLower().Contains(searchName.ToLower());
		}

		#endregion Field accessors

		public BibNumberAndColour BibNumberForDisplay(bool forPublic)
		{
			// Passes the competitor's own bib first and the entry's bib second, each as a
			// one-element group, to the base concatenation.
			return BibNumberForDisplayConcatenate(new List<BibNumberTable[]>(new[] { new BibNumberTable[] { this }, new BibNumberTable[] { Entry } }).ToArray(), forPublic);
		}

		public override string RecordRepresentation
		{
			get
			{
				return CompetitorRepresentation(false);
			}
		}

		/// <summary>
		/// The competitor bib is shown only when the event defines a competitor bib type. For
		/// public output it is also hidden when that type has HideForPublic set.
		/// </summary>
		public static bool ShowCompetitorBibNumberOnRepresentation(CombinedEvent combinedEvent, bool forPublic)
		{
			if (combinedEvent.BibNumberTypeCompetitor == null)
			{
				return false;
			}
			return !forPublic || !combinedEvent.BibNumberTypeCompetitor.HideForPublic;
		}

		/// <summary>
		/// With bib "12" shown and a name style that uses names, the result is "12" plus a space
		/// and the display name. When neither part applies and the competitor order is 3, the
		/// result is "Competitor 3".
		/// </summary>
		public static string CompetitorRepresentation(CombinedEvent combinedEvent, ForenameSurname name, BibNumberAndColour bibNumber, int competitorOrder, bool forPublic)
		{
			List<string> items = new List<string>();
			if (ShowCompetitorBibNumberOnRepresentation(combinedEvent, forPublic) && !string.IsNullOrEmpty(bibNumber.Number))
			{
				items.Add(bibNumber.Number);
			}
			if (combinedEvent.NameStyleType.UseCompetitorNames && !ForenameSurname.IsNullOrEmpty(name))
			{
				items.Add(combinedEvent.NameStyleType.CompetitorNameForDisplay(name));
			}

			if (items.Count > 0)
			{
				return string.Join(" ", items.ToArray());
			}
			else
			{
				return CompetitorRepresentationNoInformation(competitorOrder);
			}
		}

		public static string CompetitorRepresentationNoInformation(int competitorOrder)
		{
			return "Competitor " + competitorOrder;
		}

		public string CompetitorRepresentation(bool forPublic)
		{
			return CompetitorRepresentation(Entry.CombinedEvent, ForenameSurname, BibNumberAndColour, CompetitorOrder, forPublic);
		}

		/// <summary>
		/// The date and category type do not affect the result; the entry's category is returned.
		/// </summary>
		public string GetCategory(Date eventDate, CategoryType categoryType)
		{
			return Entry.Category;
		}

		/// <summary>
		/// The arguments do not affect the result; the entry's club is returned.
		/// </summary>
		public string GetClub(MembershipTypeConfig.MembershipTypeConfig[] membershipTypes, ClubTypeConfig.ClubTypeConfig clubType)
		{
			return Entry.Club;
		}

		public string Country
		{
			get
			{
				return Entry.Country;
			}
		}

		public static string BibNumberTypeLabel(CombinedEvent combinedEvent, bool forPublic)
		{
			return BibNumberTypeLabelConcatenate(new[] { combinedEvent.BibNumberTypeCompetitor, combinedEvent.BibNumberTypeEntry }, forPublic);
		}

		/// <summary>
		/// Splits on CR and on LF separately and drops empty pieces, so text joined with "\r\n" or
		/// with a bare "\n" both give one item per line.
		/// </summary>
		private string[] MembershipNumberLines
		{
			get
			{
				if (string.IsNullOrEmpty(membershipNumbers.Value))
				{
					return new string[0];
				}
				return membershipNumbers.Value.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			}
		}

		/// <summary>
		/// Returns the text after the first line that starts with the key. For example, the line
		/// "Club==1234" gives "1234" for type "Club". Returns null when no line starts with the
		/// key.
		/// </summary>
		public string GetMembershipNumber(MembershipTypeConfig.MembershipTypeConfig type)
		{
			string key = MembershipTypeKey(type);
			foreach (string line in MembershipNumberLines)
			{
				if (line.StartsWith(key))
				{
					return line.Substring(key.Length);
				}
			}
			return null;
		}

		private static string MembershipTypeKey(MembershipTypeConfig.MembershipTypeConfig membershipType)
		{
			return membershipType.Name + MembershipNumbersNameToNumberSeparator;
		}

		/// <summary>
		/// Rebuilds the text, keeping the lines of other types and appending this type's line last.
		/// A null or empty number removes the type's line. AppendLine ends each line with a newline
		/// that MembershipNumberLines splits on.
		/// </summary>
		public void SetMembershipNumber(MembershipTypeConfig.MembershipTypeConfig type, string number)
		{
			string key = MembershipTypeKey(type);
			StringBuilder newMembershipNumbers = new StringBuilder();
			foreach (string line in MembershipNumberLines)
			{
				if (!line.StartsWith(key))
				{
					newMembershipNumbers.AppendLine(line);
				}
			}
			if (!string.IsNullOrEmpty(number))
			{
				newMembershipNumbers.Append(key);
				newMembershipNumbers.AppendLine(number);
			}
			membershipNumbers.Value = newMembershipNumbers.ToString();
		}

		public int? EntrySystemId
		{
			get
			{
				return entrySystemId.Value;
			}
			set
			{
				entrySystemId.Value = value;
			}
		}

		public string SocialMediaRaw
		{
			get
			{
				return socialMedia.RawValue;
			}
			set
			{
				socialMedia.RawValue = value;
			}
		}

		/// <summary>
		/// The getter returns an empty array instead of null. The setter stores null for an empty
		/// array, so an empty list is never serialised.
		/// </summary>
		public SocialMediaField[] SocialMedia
		{
			get
			{
				SocialMediaFields fields = socialMedia.Value;
				if (fields == null)
				{
					return new SocialMediaField[0];
				}
				else
				{
					return fields.SocialMediaField;
				}
			}
			set
			{
				if (value == null || value.Length == 0)
				{
					socialMedia.Value = null;
				}
				else
				{
					socialMedia.Value = new SocialMediaFields();
					socialMedia.Value.SocialMediaField = value;
				}
			}
		}

		public Gender? Gender
		{
			get
			{
				int? val = gender.Value;
				if (val != null)
				{
					return (Gender)gender.Value;
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value == null)
				{
					gender.Value = null;
				}
				else
				{
					gender.Value = (int)value;
				}
			}
		}

		public Date? DateOfBirth
		{
			get
			{
				return dateOfBirth.Value;
			}
			set
			{
				dateOfBirth.Value = value;
			}
		}

		#region Bib Numbers
		/// <summary>
		/// Bib rules for a competitor come from the event's competitor-level bib type, not from the
		/// entry's type.
		/// </summary>
		public override BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeConfig
		{
			get { return this.Entry.CombinedEvent.BibNumberTypeCompetitor; }
		}

		protected override BibNumberTypeValidatorBase BibNumberTypeValidator
		{
			get { return new Entry.BibNumberTypeValidatorCompetitor(Entry.CombinedEvent); }
		}
		#endregion
		#region Maintaining Data

		protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
		{
			base.ConvertOldFieldsPreSave(transaction);
			retiredFields.ConvertOldFieldsPreSave();
		}

		/// <summary>
		/// The search name always uses the standard name style, not the event's own style.
		/// </summary>
		protected override void RecalculateFields()
		{
			base.RecalculateFields();
			nameForSearch.Value = NameStyleType.CompetitorNameForDisplay(NameStyleType.CompetitorNameStyleStandard, ForenameSurname);
		}

		protected override bool EnforceBibNumberBlank
		{
			// The base blank-bib rule is turned off while IsRestoring is set.
			get { return !IsRestoring; }
		}

		/// <summary>
		/// When the event does not use gender and date of birth, both values are cleared on every
		/// enforcement pass.
		/// </summary>
		protected override void EnforceFieldValues()
		{
			base.EnforceFieldValues();
			
			if (!Entry.CombinedEvent.UseGenderDOB)
			{
				gender.Value = null;
				dateOfBirth.Value = null;
			}
		}

		/// <summary>
		/// The retired columns stay declared so that their old values can be read for conversion
		/// and their columns dropped by patches 317 and 380.
		/// </summary>
		private class CompetitorRetiredFields
		{
			private Competitor competitor;

			private DataFieldStringNullable name;
			private DataFieldStringNullable[] membershipNumbers = new DataFieldStringNullable[3];

			public CompetitorRetiredFields(Competitor competitor)
			{
				this.competitor = competitor;
				name = new DataFieldStringNullable(this.competitor, "Name", 50);
				name.PatchNumberRetired = 317;
				for (int i = 0; i < membershipNumbers.Length; i++)
				{
					membershipNumbers[i] = new DataFieldStringNullable(this.competitor, "MembershipNumber" + (i + 1), 15);
					membershipNumbers[i].PatchNumberRetired = 380;
				}
			}

			public void ConvertOldFieldsPreSave()
			{
				// From patch 315 onward, a legacy single name is split into forename and surname,
				// but only when the new pair is empty. Each part is cut to 35 characters, the
				// width of the new columns.
				if (competitor.Database.DatabasePatchNumber >= 315 && !string.IsNullOrEmpty(name.Value) && ForenameSurname.IsNullOrEmpty(competitor.ForenameSurname))
				{
					ForenameSurname forenameSurname = NameStyleType.StandardSplitLegacy(name.Value);
					if (forenameSurname.Forename.Length > 35)
					{
						forenameSurname = new ForenameSurname(forenameSurname.Forename.Substring(0, 35), forenameSurname.Surname);
					}
					if (forenameSurname.Surname.Length > 35)
					{
						forenameSurname = new ForenameSurname(forenameSurname.Forename, forenameSurname.Surname.Substring(0, 35));
					}
					competitor.ForenameSurname = forenameSurname;
				}
				// From patch 377 onward, the old MembershipNumber1 to MembershipNumber3 values are
				// mapped by position to the event's membership types, but only when the new text
				// field is empty. A slot beyond the number of types defined is not carried over.
				if (competitor.Database.DatabasePatchNumber >= 377 && string.IsNullOrEmpty(competitor.membershipNumbers.Value))
				{
					for (int i = 0; i < membershipNumbers.Length; i++)
					{
						if (!string.IsNullOrEmpty(membershipNumbers[i].Value) && competitor.Entry.CombinedEvent.MembershipTypes.Length > i)
						{
							competitor.SetMembershipNumber(competitor.Entry.CombinedEvent.MembershipTypes[i], membershipNumbers[i].Value);
						}
					}
				}
			}

			public Database.Patch[] GetPatches()
			{
				return new List<Database.Patch>()
				{
					competitor.CreatePatch(317, name.DropField),
					competitor.CreatePatch(380, delegate(DataTransaction transaction)
						{
							foreach (DataFieldStringNullable field in membershipNumbers)
							{
								field.DropField(transaction);
							}
						}),
				}.ToArray();
			}
		}

		/// <summary>
		/// Exposes the fields of a prototype competitor so that queries can name columns. It is
		/// built with the internal constructor, so it never joins an entry.
		/// </summary>
		internal class CompetitorPrototype
		{
			private Competitor prototype;
			public CompetitorPrototype(Entry entryMaster)
			{
				prototype = new Competitor(entryMaster);
			}
			public Competitor Prototype
			{
				get { return prototype; }
			}
			public DataField Id
			{
				get { return prototype.IDField; }
			}
			public DataField EntryId
			{
				get { return prototype.entryId; }
			}
			public DataField BibNumber
			{
				get { return prototype.bibNumber; }
			}
			public DataField Forename
			{
				get { return prototype.forename; }
			}
			public DataField Surname
			{
				get { return prototype.surname; }
			}
			public DataField NameForSearch
			{
				get { return prototype.nameForSearch; }
			}
			public DataField Gender
			{
				get { return prototype.gender; }
			}
			public DataField DateOfBirth
			{
				get { return prototype.dateOfBirth; }
			}
			public DataField EntrySystemId
			{
				get { return prototype.entrySystemId; }
			}
		}

		/// <summary>
		/// Also unlinks the competitor from its entry, undoing AddCompetitor.
		/// </summary>
		protected override void RemoveFromCollections()
		{
			base.RemoveFromCollections();
			Entry.RemoveCompetitor(this);
		}

		/// <summary>
		/// Orders competitors only by CompetitorOrder.
		/// </summary>
		public int CompareTo(Competitor other)
		{
			return this.CompetitorOrder.CompareTo(other.CompetitorOrder);
		}

		#endregion Maintaining Data

		#region Patching
		/// <summary>
		/// Collects the base patches first, then the retired-field drops, then this table's own
		/// steps, each keyed by its patch number.
		/// </summary>
		protected override Database.Patch[] GetPatches()
		{
			List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
			patches.AddRange(retiredFields.GetPatches());
			patches.Add(CreatePatch(286, entrySystemId.RenameSql));
			patches.Add(CreatePatch(315,
				delegate(DataTransaction transaction)
				{
					forename.CreateField(transaction);
					surname.CreateField(transaction);
					nameForSearch.CreateField(transaction);
				}));
			patches.Add(CreatePatch(337, index1.DropIndex));
			patches.Add(CreatePatch(338, competitorOrder.RenameSql));
			patches.Add(CreatePatch(339, index1.CreateIndex));
			patches.Add(CreatePatch(359, bibNumberColour.CreateField));
			patches.Add(CreatePatch(377, membershipNumbers.CreateField));
			return patches.ToArray();
		}
		#endregion Patching
	}
}
