/*
 * Builds the column keys for stage-based timing results, where each key names a stage, a kind of
 * time (sector, run, best run, best run sector, total, cumulative or best sector), an optional run
 * number and sector leg, and how it is titled and ranked. Every public GetKeys method goes through
 * GetKeysInternal with different flags. That method walks the controls of the course's only
 * variant in order, gathers sector legs until it reaches a stage finish, then emits that stage's
 * keys and clears the gathered sectors. An interim result setting stops the walk at its control.
 * Equality and hashing use only stage name, key type, run number and sector leg.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public class StageTimeKey
  {
    private string stageName;
    /// <summary>
    /// True when the course has exactly one stage; Title then leaves out the stage name.
    /// </summary>
    private bool singleStage;
    private string stageVoidWord;
    private StageTimeKeyType keyType;
    /// <summary>
    /// Null for best, total, cumulative and best sector keys; otherwise the 1-based run.
    /// </summary>
    private int? runNumber;
    private LegTimeHelper.Leg sectorLeg;
    /// <summary>
    /// False whenever the event has a non-competitive sort order, and also for expanded run and
    /// sector keys of stages with unlimited runs.
    /// </summary>
    private bool showPositions;
    private string subTitle;

    public static bool operator ==(StageTimeKey x, StageTimeKey y)
    {
        if (object.ReferenceEquals(x, y))
        {
            // short-circuit the common case

            return true;
        }

        // The casts to object make these null tests compare references instead of calling this
        // operator again.
        if (((object)x == null) || ((object)y == null))
        {
            // one but not both is null.

            return false;
        }

        return x.Equals(y);
    }

    public static  bool operator !=(StageTimeKey x, StageTimeKey y)
    {
        return !(x == y);
    }

    /// <summary>
    /// Pairs a sector leg with its display name while controls are scanned up to the next stage
    /// finish.
    /// </summary>
    class SectorDetails
    {
        public SectorDetails(LegTimeHelper.Leg sectorLeg, string sectorName)
        {
            SectorLeg = sectorLeg;
            SectorName = sectorName;
        }
        public LegTimeHelper.Leg SectorLeg { get; private set; }
        public string SectorName { get; private set; }
    }

    /// <summary>
    /// For example "Void" gives "[Void]"; null or empty gives an empty string.
    /// </summary>
    public static string VoidLegend(string stageVoidWord)
    {
        if (!string.IsNullOrEmpty(stageVoidWord))
        {
            return "["+stageVoidWord+"]";
        }
        return string.Empty;
    }


    /// <summary>
    /// For one entry, with sectors and without cumulative keys, so an unlimited stage gets as many
    /// run columns as this entry completed.
    /// </summary>
    public static StageTimeKey[] GetKeysDetail(EntryEvent entry, InterimResultSettings irs)
    {
      return GetKeysInternal(entry.Class, irs, new EntryEvent[]{entry}, false, false, true);
    }

    public static StageTimeKey[] GetKeysDetail(ICourseClass courseClass, InterimResultSettings irs, EntryEvent[] entries, bool includeCumulative = false, bool includeSectors = false)
    {
      return GetKeysInternal(courseClass, irs, entries, false, includeCumulative, includeSectors);
    }

    /// <summary>
    /// With no entries and no sectors, multi-run stages get no per-run columns, only Best and Total
    /// where their conditions hold.
    /// </summary>
    public static StageTimeKey[] GetKeysSummary(ICourseClass courseClass, InterimResultSettings irs)
    {
      return GetKeysInternal(courseClass, irs, null);
    }

    public static StageTimeKey[] GetKeysScoreboard(ICourseClass courseClass, InterimResultSettings irs)
    {
      return GetKeysInternal(courseClass, irs, null, true, false, true);
    }
      
      /// <summary>
      /// Forcing best and total guarantees a Total key for every stage; only Total and Cumulative
      /// keys are returned.
      /// </summary>
      public static StageTimeKey[] GetKeysSpecialResultsFormats(ICourseClass courseClass, InterimResultSettings irs, bool includeCumulative = false, bool includeSectors = false)
      {
          List<StageTimeKey> ret = new List<StageTimeKey>();
          foreach (StageTimeKey key in GetKeysInternal(courseClass, irs, null, false, includeCumulative, includeSectors, true))
          {
              if (key.KeyType == StageTimeKeyType.Total || key.KeyType == StageTimeKeyType.Cumulative)
              {
                  ret.Add(key);
              }
          }
          return ret.ToArray();
      }

      /// <summary>
      /// Null settings make the whole course be scanned, and forcing best and total gives each
      /// stage finish one BestRun and one Total key.
      /// </summary>
      public static StageTimeKey GetSingleStageKey(ICourseClass courseClass, string stageName, bool wantTotal)
    {
      List<StageTimeKey> ret = new List<StageTimeKey>();
      foreach (StageTimeKey key in GetKeysInternal(courseClass, null, null, false, false, false, true))
      {
        if (key.StageName != stageName)
          continue;
        switch (key.KeyType)
        {
          case StageTimeKeyType.BestRun:
            if (wantTotal)
              continue;
            ret.Add(key);
            break;
          case StageTimeKeyType.Total:
            if (wantTotal)
              ret.Add(key);
            break;
        }
      }
      // Thrown when no stage finish has this name or when more than one does.
      if (ret.Count != 1)
        throw new InvalidOperationException("Cannot find a single " + (wantTotal ? "Total" : "Best") + " Run key!");
      return ret[0];
    }

    public static StageTimeKey[] GetBestSectorKeys(ICourseClass courseClass)
    {
      List<StageTimeKey> ret = new List<StageTimeKey>();
      // Sectors are included and best and total forced, so each stage finish adds a BestSector key
      // per sector gathered for it.
      foreach (StageTimeKey key in GetKeysInternal(courseClass, null, null, false, false, true, true))
      {
        if (key.KeyType == StageTimeKeyType.BestSector)
          ret.Add(key);
      }
      return ret.ToArray();
    }
    
    private static StageTimeKey[] GetKeysInternal(ICourseClass courseClass, InterimResultSettings irs, EntryEvent[] entries, bool forScoreboard = false, bool includeCumulative = false, bool includeSectors = false, bool forceBestAndTotal = false)
    {
      List<StageTimeKey> ret = new List<StageTimeKey>();
      // A course that does not use stages yields an empty array.
      if (courseClass.CourseDetails.UseStages)
      {
        bool aloneStage = courseClass.CourseDetails.StageNames.Length == 1;
        List<SectorDetails> currentSectors = new List<SectorDetails>();
        foreach (CourseControl control in courseClass.CourseDetails.OnlyVariant.Controls)
        {
          // Controls without a stage name add no keys but still take part in the interim stop
          // check below.
          if (!string.IsNullOrEmpty(control.StageName))
          {
            if (includeSectors)
            {
              LegTimeHelper.Leg sectorLeg = control.StageSectorLeg;
              if (sectorLeg != null)
              {
                // We have a stage sector leg that ends at this control
                string sectorName = control.StageConfig.SectorName;
                if (string.IsNullOrEmpty(sectorName))
                {
                  // If not specified, we use Sector N
                  sectorName = "Sector " + (currentSectors.Count + 1).ToString();
                }
                currentSectors.Add(new SectorDetails(sectorLeg, sectorName));
              }
            }

            if (control.IsStageFinish)
            {
              int runsToCount = control.StageRunsToCount;
              int maximumRuns = control.StageMaximumRuns;
              // int.MaxValue marks a stage with no run limit.
              bool unlimited = maximumRuns == int.MaxValue;
              string stageVoidWord = control.StageConfig.StageVoidWord;

              // A stage run exactly once gets its sector keys as run 1, and Total only when there
              // are several stages or it is forced.
              if (runsToCount == 1 && maximumRuns == 1)
              {
                foreach (SectorDetails sector in currentSectors)
                  ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.Sector, 1, sector.SectorLeg, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, sector.SectorName));
                if (forceBestAndTotal)
                  ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.BestRun, null, null, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, "Best"));
                if (!aloneStage || forceBestAndTotal)
                    ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord,
                      StageTimeKeyType.Total, null, null,
                      !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue,
                      currentSectors.Count == 0 ? string.Empty : "Stage"));
                // Cumulative keys appear only when the course has interim settings for this
                // stage's cumulative result.
                if (includeCumulative && courseClass.CourseDetails.InterimResultSettingsForStageCumulative(control.StageName) != null)
                    ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord,
                      StageTimeKeyType.Cumulative, null, null,
                      !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue,
                      "Overall"));
              }
              else
              {
                // With entries, every run is expanded with its sectors; for unlimited stages the
                // count comes from the entries.
                if (entries != null)
                {
                  // Expanded details
                  int max = maximumRuns;
                  if (unlimited)
                  {
                    max = 0;
                    // For example entries with 2, 4 and 3 completed runs give 4 run columns;
                    // entries without result data are ignored, and if none have data no run
                    // columns are made.
                    foreach (EntryEvent entry in entries)
                    {
                      if (entry.GotResultData)
                        max = Math.Max(max, entry.StageTimes.RunsCompleted(control.StageName));
                    }
                  }
                  for (int runNo = 1; runNo <= max; ++runNo)
                  {
                    foreach (SectorDetails sector in currentSectors)
                      ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.Sector, runNo, sector.SectorLeg, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue && !unlimited, sector.SectorName));
                    ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.Run, runNo, null, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue && !unlimited, "Run " + runNo.ToString()));
                  }
                }
                else if (forScoreboard)
                {
                  // Runs are expanded when at most two are allowed or when a single stage has a
                  // fixed limit, so maximumRuns is never int.MaxValue inside this loop.
                  if (maximumRuns <= 2 || (aloneStage && !unlimited))
                  {
                    // Expanded headings
                    for (int runNo = 1; runNo <= maximumRuns; ++runNo)
                    {
                      if (aloneStage)
                      {
                        // Sector columns per run are only shown when the course has a single
                        // stage.
                        foreach (SectorDetails sector in currentSectors)
                          ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.Sector,
                            runNo, sector.SectorLeg, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue && !unlimited, sector.SectorName));
                      }
                      ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.Run, runNo, null, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, "Run "+runNo.ToString()));
                    }
                  }
                  else if (aloneStage && runsToCount == 1)
                  {
                    if (unlimited)
                    {
                      // Compact details for unlimited Stage
                      foreach (SectorDetails sector in currentSectors)
                        ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.BestRunSector, null, sector.SectorLeg, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, sector.SectorName));
                    }
                  }
                }

                // A separate Best column is added when more than one run counts, or when forced.
                if (runsToCount > 1 || forceBestAndTotal)
                  ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.BestRun, null, null, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, "Best"));
                if (!aloneStage || forceBestAndTotal)
                    ret.Add(new StageTimeKey(control.StageName,
                      aloneStage, stageVoidWord, StageTimeKeyType.Total, null, null,
                      !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue,
                      runsToCount == 1 && !forceBestAndTotal ? "Best" : "Total"));
                if (includeCumulative && courseClass.CourseDetails.InterimResultSettingsForStageCumulative(control.StageName) != null)
                    ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord,
                      StageTimeKeyType.Cumulative, null, null,
                      !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue,
                      "Overall"));
              }
              // Best sector keys are only produced when best and total keys are forced.
              if (forceBestAndTotal)
              {
                foreach (SectorDetails sector in currentSectors)
                  ret.Add(new StageTimeKey(control.StageName, aloneStage, stageVoidWord, StageTimeKeyType.BestSector,
                    null, sector.SectorLeg, !courseClass.Event.CombinedEvent.NonCompetitiveEventSortOrder.HasValue, sector.SectorName));
              }
              // Clearing here makes the next stage's sectors start again, both in numbering and in
              // which keys they join.
              currentSectors.Clear();
            }
          }
          // The control matching the interim visit is processed first, so keys of a stage
          // finishing at it are included before the walk stops.
          if (irs != null && irs.ControlMasterInterimResultVisit == control.ControlMasterInterimResultVisit)
            break;
        }
      }
      return ret.ToArray();
    }

    private StageTimeKey(string stageName, bool singleStage, string stageVoidWord, StageTimeKeyType keyType, int? runNumber, LegTimeHelper.Leg sectorLeg, bool showPositions, string subTitle)
    {
      this.stageName = stageName;
      this.singleStage = singleStage;
      this.stageVoidWord = stageVoidWord;
      this.keyType = keyType;
      this.runNumber = runNumber;
      this.sectorLeg = sectorLeg;
      this.showPositions = showPositions;
      this.subTitle = subTitle;
    }

    /// <summary>
    /// For example stage "Stage 2" in a multi-stage course with void word "Void" and subtitle "Run
    /// 1" gives "Stage 2 [Void] Run 1"; empty parts are skipped.
    /// </summary>
    public string Title
    {
      get
      {
        List<string> parts = new List<string>();
        if (!singleStage)
          parts.Add(stageName);
        if (!string.IsNullOrEmpty(stageVoidWord))
          parts.Add(VoidLegend(stageVoidWord));
        if (!string.IsNullOrEmpty(subTitle))
          parts.Add(subTitle);
        return string.Join(" ", parts.ToArray());
      }
    }
    
    public string StageName
    {
      get { return stageName; }
    }
    
    public string StageVoidWord
    {
      get { return stageVoidWord; }
    }
    
    public StageTimeKeyType KeyType
    {
      get { return keyType; }
    }

    public int? RunNumber
    {
      get { return runNumber; }
    }

    public LegTimeHelper.Leg SectorLeg
    {
      get { return sectorLeg; }
    }

    public bool ShowPositions
    {
      get { return showPositions; }
    }

    /// <summary>
    /// Sector keys never show time behind; the other key types follow ShowPositions.
    /// </summary>
    public bool ShowTimeBehind
    {
      get
      {
        if (!ShowPositions)
          return false;
        switch (KeyType)
        {
          case StageTimeKeyType.Sector:
            return false;
        }
        return true;
      }
    }

    public string SubTitle
    {
      get { return subTitle; }
    }

    #region GetHashCode, Equals

    /// <summary>
    /// Compares another object with this one and returns true if they are equal or false if not.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is StageTimeKey)
        return Equals(obj as StageTimeKey);
      // Anything that is not a StageTimeKey falls back to the base comparison.
      return base.Equals(obj);
    }

    /// <summary>
    /// Compares another StageTimeKey object with this one and returns true if they are equal or false if not.
    /// </summary>
    public bool Equals(StageTimeKey other)
    {
      // Subtitle, void word, single-stage flag and ShowPositions are not compared, so keys
      // differing only in them are equal.
      return this.StageName == other.StageName &&
        this.KeyType == other.KeyType &&
        this.RunNumber == other.RunNumber &&
        this.SectorLeg == other.SectorLeg;
    }

    /// <summary>
    /// Calculates the hash code for this StageTimeKey instance.
    /// </summary>
    /// <returns>the hash code for this instance.</returns>
    public override int GetHashCode()
    {
      // The same four fields are combined by XOR as Equals compares, with a null run number or
      // sector leg left out, so equal keys get equal hash codes.
      int ret = this.StageName.GetHashCode() ^ this.KeyType.GetHashCode();
      if (runNumber.HasValue)
        ret ^= runNumber.GetHashCode();
      if (sectorLeg != null)
        ret ^= sectorLeg.GetHashCode();
      return ret;
    }

    #endregion


    /// <summary>
    /// Returns the display title, so a key prints as its column heading.
    /// </summary>
    public override string ToString()
    {
      return Title;
    }
  }
}
