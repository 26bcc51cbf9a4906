/*
 * Stores one membership entry of a card archive record and keeps it registered with its owning
 * CardArchive. GetMembershipsForCard loads all rows that carry the archive's ID, and
 * AfterLoadRecord adds each loaded record to the archive. The public constructor adds a new record
 * right away, and RemoveFromCollections takes it out again. Saves are refused unless the archive
 * status allows personal details. GetPatches lists the upgrade steps, including turning the old
 * integer membership type into a type name and recording non-standard types on the singleton.
 */
namespace GaldaVio.SiTimingBase
{
  using GaldaVio.Base;
  using GaldaVio.Data;
  using System;
  using System.Collections.Generic;

  public class CardArchiveMembership : DataTable<SiTimingDatabase>
  {
    private CardArchive cardArchive;
    private DataFieldGuid cardArchiveId;
    private DataFieldInt membershipType;
    private DataFieldStringNullable membershipNumber;
    private DataFieldStringNullable club;
    private DataFieldStringNullable country;
    private DataFieldString membershipTypeName;
    private DataTable.DataIndex index1;

    /// <summary>
    /// An unsaved archive has no stored rows, so nothing is queried. The reference record only
    /// supplies the table and field names for the SQL. It comes from the internal constructor, so
    /// it never joins the archive. The factory builds one record per returned row, and
    /// AfterLoadRecord then registers each with the archive.
    /// </summary>
    internal static void GetMembershipsForCard(CardArchive cardArchive)
    {
      if (!cardArchive.IsNewRecord)
      {
        SqlBuilder sb = new SqlBuilder();
        CardArchiveMembership referenceRecord = new CardArchiveMembership(cardArchive);
        sb.AddSimpleSelect(referenceRecord);
        sb.Append(" WHERE ");
        sb.AddWhereEquals(referenceRecord.cardArchiveId, cardArchive.ID);

        SiTimingDatabase database = cardArchive.Database;

        DataTable.GetDataSet<CardArchiveMembership>(database, sb, () => new CardArchiveMembership(cardArchive), null, null);
      }
    }

    /// <summary>
    /// Defines the columns and the index on archive ID plus type name, but does not register with
    /// the archive. Loading, SQL reference records and the prototype class all use it.
    /// </summary>
    internal CardArchiveMembership(CardArchive cardArchive) :
      base(cardArchive.Database, "CardArchiveMembership", true)
    {
      this.cardArchive = cardArchive;

      this.cardArchiveId = new DataFieldGuid(this, "CardArchiveID", cardArchive);
      this.cardArchiveId.Value = cardArchive.ID;
      this.membershipType = new DataFieldInt(this, "MembershipType", null, false);
      // The integer type and country columns remain only for patches that run before they are
      // dropped: 375 drops MembershipType and 383 drops Country in GetPatches.
      this.membershipType.PatchNumberRetired = 375;
      this.membershipNumber = new DataFieldStringNullable(this, "MembershipNumber", 15, false);
      this.club = new DataFieldStringNullable(this, "Club", 50, false);
      this.country = new DataFieldStringNullable(this, "Country", 3, false);
      this.country.PatchNumberRetired = 383;
      this.membershipTypeName = new DataFieldString(this, "MembershipTypeName", 30, false);
      // Patch 372 creates this column and fills existing rows with a placeholder, and patch 373
      // then writes the real names.
      this.membershipTypeName.PatchNumberCreated = 372;
      this.index1 = new DataTable.DataIndex(this, 1, true, new DataField[] { this.cardArchiveId, this.membershipTypeName });
    }

    /// <summary>
    /// The new record joins the archive's memberships at once, before any save. SaveValidate can
    /// still refuse the save later.
    /// </summary>
    public CardArchiveMembership(CardArchive cardArchive, string membershipTypeName) :
      this(cardArchive)
    {
      this.membershipTypeName.Value = membershipTypeName;

      cardArchive.AddMembership(this);
    }

    public override DataCollection[] Collections
    {
      get { return null; }
    }

    protected override DataTable ParentObject
    {
      get { return this.cardArchive; }
    }

    public CardArchive CardArchive
    {
      get { return this.cardArchive; }
    }

    /// <summary>
    /// Loaded records join the archive here, because the loading constructor does not add them.
    /// </summary>
    protected override void AfterLoadRecord()
    {
      base.AfterLoadRecord();

      this.CardArchive.AddMembership(this);
    }

    public override string RecordRepresentation
    {
      get
      {
        return this.MembershipTypeName.ToString();
      }
    }

    public string MembershipTypeName
    {
      get { return this.membershipTypeName.Value; }
    }

    public string MembershipNumber
    {
      get { return this.membershipNumber.Value; }
      set { this.membershipNumber.Value = value; }
    }

    public string Club
    {
      get { return this.club.Value; }
      set { this.club.Value = value; }
    }

    /// <summary>
    /// For Hire or LostHire, PersonalDetailsApply returns false, so saving throws and the message
    /// includes the formatted status name.
    /// </summary>
    protected override void SaveValidate()
    {
      base.SaveValidate();

      if (!this.CardArchive.Status.PersonalDetailsApply())
      {
        throw new InvalidOperationException("Cannot add membership information when status is " + CommonFunctions.FormatEnumName(this.CardArchive.Status.ToString()) + ".");
      }
    }

    protected override void RemoveFromCollections()
    {
      base.RemoveFromCollections();

      // Reverses the registration done by the public constructor or AfterLoadRecord.
      this.cardArchive.RemoveMembership(this);
    }

    protected override Data.Database.Patch[] GetPatches()
    {
      // The table's own upgrade steps follow those of the base class.
      List<Data.Database.Patch> result = new List<Data.Database.Patch>(base.GetPatches());
      // Patch 311 deletes every row of the table.
      result.Add(CreatePatch(311, delegate()
      {
        return "DELETE FROM " + this.TableName;
      }));
      // Existing rows get the placeholder 'TEMP' so the new column has a value until patch 373
      // converts them.
      result.Add(CreatePatch(372, delegate(DataTransaction transaction)
      {
        membershipTypeName.CreateField(transaction, delegate()
        {
          return "UPDATE " + this.TableName + " SET " + this.membershipTypeName.SqlName + " = 'TEMP'";
        });
      }));
      result.Add(CreatePatch(373, delegate(DataTransaction transaction)
      {
        // Each distinct old integer type is converted once and cached. Every non-standard result
        // is collected once in customConfigs.
        Dictionary<int, MembershipTypeConfig.MembershipTypeConfig> conversions =
          new Dictionary<int, MembershipTypeConfig.MembershipTypeConfig>();

        List<MembershipTypeConfig.MembershipTypeConfig> customConfigs =
          new List<MembershipTypeConfig.MembershipTypeConfig>();

        // Walks every archive and its memberships, writes the converted name into each, and saves
        // each one in the patch's transaction.
        foreach (CardArchive cardArchive in CardArchive.GetAll(Database))
        {
          foreach (CardArchiveMembership membership in cardArchive.CardArchiveMemberships)
          {
            if (!conversions.ContainsKey(membership.membershipType.Value))
            {
              // Convert
              MembershipTypeConfig.MembershipTypeConfig config = MembershipTypeHelper.ConvertOldMembershipType(membership.membershipType.Value);
              conversions.Add(membership.membershipType.Value, config);
              if (!MembershipTypeHelper.IsStandardType(config))
              {
                customConfigs.Add(config);
              }
            }
            membership.membershipTypeName.Value = conversions[membership.membershipType.Value].Name;
            membership.Save(transaction, false, false);
          }
        }

        // Replaces the singleton's custom type list with the types found. If every type was
        // standard, the list is empty.
        Singleton singleton = Singleton.GetSingleton(Database);
        singleton.CardArchiveMembershipTypesCustom = customConfigs.ToArray();
        singleton.Save(transaction, false, false);
      }));
      // The index is rebuilt only after the names are set, and only after that are the old columns
      // dropped.
      result.Add(CreatePatch(374, this.index1.RebuildIndex));
      result.Add(CreatePatch(375, this.membershipType.DropField));
      result.Add(CreatePatch(383, this.country.DropField));
      return result.ToArray();
    }

    #region Nested Types

    /// <summary>
    /// Holds an unregistered instance so internal callers can reach its private field objects.
    /// </summary>
    internal class CardArchiveMembershipPrototype
    {
      private CardArchiveMembership proto;

      public CardArchiveMembershipPrototype(CardArchive cardArchive)
      {
        this.proto = new CardArchiveMembership(cardArchive);
      }

      public CardArchiveMembership Prototype
      {
        get { return this.proto; }
      }

      public DataField CardArchiveId
      {
        get { return this.proto.cardArchiveId; }
      }

      public DataField MembershipTypeName
      {
        get { return this.proto.membershipTypeName; }
      }

      public DataField MembershipNumber
      {
        get { return this.proto.membershipNumber; }
      }
    }

    #endregion
  }
}
