/*
 * Represents one punch stored in the "DownloadPunch" table and owned by a Download.
 * GetPunchesForDownload selects the rows whose DownloadID matches a saved download. Each loaded
 * row then joins the download's punch list through AfterLoadRecord, and RemoveFromCollections
 * takes it out again. New punches join that list either from copied punch data or through
 * CloneForEdit. When one punch runs its recalculations, every other punch of the same download is
 * saved again in the same transaction.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
  public class DownloadPunch : PunchBase
  {
    private DataFieldGuid downloadId;
    private DataFieldIntNullable weekCounter;
    private DataTable.DataIndex index1;
    private Download download;

    internal static void GetPunchesForDownload(Download download)
    {
      // A download that was never saved has no stored rows, so nothing is queried.
      if (!download.IsNewRecord)
      {
        DataTable.SqlBuilder sql = new DataTable.SqlBuilder();
        // This instance only supplies the columns and the DownloadID field for the query. The
        // factory below creates the punches that are actually loaded, each bound to the same
        // download.
        DownloadPunch punch = new DownloadPunch(download);
        sql.AddSimpleSelect(punch);
        sql.Append(" WHERE ");
        sql.AddWhereEquals(punch.downloadId, download.ID);
        DataTable.GetDataSet<DownloadPunch>(download.Database, sql, () => new DownloadPunch(download), null, null);
      }
    }

    /// <summary>
    /// Skips the punch whose recalculation started this pass and saves all the others in the
    /// caller's transaction.
    /// </summary>
    internal static void RecalculateTimeOfDayAllPunches(DataTransaction transaction, Download download, DownloadPunch callingPunch)
    {
      foreach (DownloadPunch punch in download.AllPunchesAsPunch)
      {
        if (punch != callingPunch)
          punch.Save(transaction, false, true);
      }
    }


    internal DownloadPunch(Download download)
    : base(download.Database, "DownloadPunch", download.Event, 321)
    {
      this.download = download;
      SetOldTableName("Punch", 0);
      #region create fields
      this.downloadId = new DataFieldGuid(this, "DownloadID", download);
      // The foreign key is set at once, so every punch created through this constructor already
      // points at its download.
      downloadId.Value = download.ID;
      this.weekCounter = new DataFieldIntNullable(this, "WeekCounter", false);
      // WeekCounter is retired at patch 275, and the matching drop-field patch is registered in
      // GetPatches.
      weekCounter.PatchNumberRetired = 275;
      #endregion

      #region create indexes
      // Index on the readout ID; the record's own ID is appended, so it stays unique while a
      // readout holds many records.
      this.index1 = new DataTable.DataIndex(this, 1, true, downloadId);
      #endregion
    }

    public DownloadPunch(Download download, IPunchData punchData)
    : this(download)
    {
      // Fields are filled before the punch is added to the download, so the download never lists a
      // punch without data.
      PunchDataHelper.CopyPunch(punchData, this);

      this.download.AddPunch(this);
    }

    public override DataTable.DataCollection[] Collections
    { get { return null; } }
    protected override bool ShouldRestoreRecord()
    {
      // A skeleton restore of the combined event never restores punch records.
      if (this.Download.Event.CombinedEvent.SkeletonRestore)
        return false;
      return base.ShouldRestoreRecord();
    }

    #region properties
    protected override DataTable ParentObject { get { return download; } }
    public Download Download { get { return download; } }
    public override IDownloadData DownloadData { get { return download; } }
    #endregion

    #region clone functions
    /// <summary>
    /// Clone all the data and creates a new row instead.
    /// </summary>
    /// <returns>The new row</returns>
    public DownloadPunch CloneForEdit()
    {
      DownloadPunch newPunch = new DownloadPunch(this.Download);
      // The clone is a new row in the same download, not a replacement of this one.
      this.Download.AddPunch(newPunch);

      DataTable.CopyFields(this, newPunch, downloadId);

      // The status is set after the field copy, so copied values cannot overwrite the edited mark.
      newPunch.PunchStatus = PunchDataStatus.StatusEdited;

      return newPunch;
    }
    #endregion
    #region overriden datatable functions
    protected override void AfterLoadRecord()
    {
      base.AfterLoadRecord();
      this.Download.AddPunch(this);
    }
    protected override void ActionRecalculations(DataTransaction transaction, DataTable.ActionRecalculationsType type)
    {
      base.ActionRecalculations(transaction, type);
      // Runs after the base recalculation so the other punches are saved against this punch's
      // updated state.
      RecalculateTimeOfDayAllPunches(transaction, this.Download, this);
    }
    protected override void RemoveFromCollections()
    {
      base.RemoveFromCollections();
      this.Download.RemovePunch(this);
    }

    protected override Database.Patch[] GetPatches()
    {
      // update the datasetVersion, when changes are made to the database
      List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());
      // Patch number 275 here must match PatchNumberRetired on weekCounter.
      patches.Add(CreatePatch(275, weekCounter.DropField));
      patches.AddRange(punchDateTime.GetPatches());
      return patches.ToArray();
    }
    #endregion
    #region PunchPrototype
    /// <summary>
    /// Wraps an unsaved punch so callers can reach its DownloadID and status fields, for example
    /// when building queries.
    /// </summary>
    internal class DownloadPunchPrototype
    {
      private DownloadPunch proto;

      public DownloadPunchPrototype(Download download)
      {
        proto = new DownloadPunch(download);
      }
      public DownloadPunch Prototype
      { get { return proto; } }
      public DataField DownloadId
      { get { return proto.downloadId; } }
      public DataField Status
      { get { return proto.status; } }
    }
    #endregion
  }
}
