/*
 * Extracts the time each competitor took between two controls from stored results, ranks those
 * times, and estimates how much time each competitor lost on the leg. A Leg is a pair of sets of
 * published control codes. GetLegTimes walks each entry's splits looking for consecutive course
 * controls that match the From and To sets, builds LegTime objects, then sorts them and assigns
 * positions through ResultHelper with CompareLegTimes. LegTimeBase holds the position and time
 * behind that arrive through the result interfaces. SetTimeLosses reads both, so it gives results
 * only after positions and time behind the leader have been assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  public static class LegTimeHelper
  {
    /// <summary>
    /// A leg from any of several published start codes to any of several published end codes; two
    /// legs count as equal when they overlap, not only when their lists are identical.
    /// </summary>
    public class Leg
    {
      /// <summary>
      /// Reference equality is checked first, so two nulls are equal and a single null gives false
      /// before Equals is reached.
      /// </summary>
      public static bool operator ==(Leg x, Leg y)
      {
        if (object.ReferenceEquals(x, y)) return true;
        if ((object)x == null || (object)y == null) return false;

        return x.Equals(y);
      }

      public static bool operator !=(Leg x, Leg y)
      {
        return !(x == y);
      }

      /// <summary>
      /// Both lists keep insertion order, which Legend and the arrays from PublishedCodeFrom and
      /// PublishedCodeTo follow.
      /// </summary>
      private List<string> publishedCodesFrom = new List<string>();
      private List<string> publishedCodesTo = new List<string>();
      public Leg(string publishedCodeFrom, string publishedCodeTo)
      {
        publishedCodesFrom.Add(publishedCodeFrom);
        publishedCodesTo.Add(publishedCodeTo);
      }
      public Leg(string[] publishedCodesFrom, string[] publishedCodesTo)
      {
        this.publishedCodesFrom.AddRange(publishedCodesFrom);
        this.publishedCodesTo.AddRange(publishedCodesTo);
      }
      /// <summary>
      /// ToArray builds a new array, so callers cannot change the leg's codes through it.
      /// </summary>
      public string[] PublishedCodeFrom
      {
        get
        {
          return publishedCodesFrom.ToArray();
        }
      }
      public string[] PublishedCodeTo
      {
        get
        {
          return publishedCodesTo.ToArray();
        }
      }
      public bool MatchPublishedCodeFrom(string code)
      {
        return publishedCodesFrom.Contains(code);
      }
      public bool MatchPublishedCodeTo(string code)
      {
        return publishedCodesTo.Contains(code);
      }

      public override bool Equals(object obj)
      {
        if (obj is Leg)
        {
          return Equals(obj as Leg);
        }
        return base.Equals(obj);
      }

      /// <summary>
      /// Legs are equal when they share at least one From code and at least one To code, e.g. From
      /// {31,32} To {40} equals From {32} To {40,41}. A leg with an empty list on either side never
      /// matches.
      /// </summary>
      public bool Equals(Leg other)
      {
        var matchFrom = false;
        foreach (var code in publishedCodesFrom)
        {
          if (other.publishedCodesFrom.Contains(code))
          {
            matchFrom = true;
            break;
          }
        }
        var matchTo = false;
        foreach (var code in publishedCodesTo)
        {
          if (other.publishedCodesTo.Contains(code))
          {
            matchTo = true;
            break;
          }
        }
        if (matchFrom)
        {
          return matchTo;
        }
        return false;
      }

      /// <summary>
      /// XOR over the hashes of every code on both sides, so the order of codes does not change the
      /// result.
      /// </summary>
      public override int GetHashCode()
      {
        var hashCode = 0;
        foreach (var code in publishedCodesFrom)
        {
          hashCode = hashCode ^ code.GetHashCode();
        }
        foreach (var code in publishedCodesTo)
        {
          hashCode = hashCode ^ code.GetHashCode();
        }
        return hashCode;
      }

      /// <summary>
      /// Alternatives are joined with " or " and the two sides with " - ", e.g. From {31,32} To
      /// {40} gives "31 or 32 - 40".
      /// </summary>
      public string Legend
      {
        get
        {
          return string.Join(" or ", publishedCodesFrom.ToArray()) + " - " + string.Join(" or ", publishedCodesTo.ToArray());
        }
      }
      public override string ToString()
      {
        return Legend;
      }
    }
    /// <summary>
    /// Has no members; it is passed wherever the generic result interfaces and ResultHelper expect
    /// an options type.
    /// </summary>
    public class LegTimeResultsOptions : IResultsOptions { }
    /// <summary>
    /// One competitor's result on one leg: the leg time, plus the position, time behind and time
    /// loss that ranking and SetTimeLosses fill in later.
    /// </summary>
    public class LegTimeBase : IResultWithTimeBehind<LegTimeResultsOptions>, IGotEntry
    {
      /// <summary>
      /// Time loss is only computed when the leg has at least this many classified results
      /// (Position.ClassifiedCount) and at least this many usable ratios.
      /// </summary>
      private const int MinResultsPerLegForTimeLoss = 5;
      private const int MinLegsPerResultForTimeLoss = 5;
      /// <summary>
      /// TimeLossHighlight needs both thresholds: a loss of at least 15 seconds and at least 10
      /// percent of the competitor's own leg time.
      /// </summary>
      private const double TimeLossHighlightPercentage = 10;
      private const double TimeLossHighlightSeconds = 15;

      private EntryEvent entryEvent;
      private TimeSpan legTime;
      private Position position;
      private TimeBehind timeBehind;
      private TimeSpan? timeLoss;
      /// <summary>
      /// Orders by leg time alone; resultsOptions and compareForEquals are not used.
      /// </summary>
      public static int CompareLegTimes(LegTimeBase x, LegTimeBase y, LegTimeResultsOptions resultsOptions, bool compareForEquals)
      {
        return CommonFunctions.CompareTimes(x.legTime, y.legTime, false);
      }
      /// <summary>
      /// The leader's time is recovered as legTime minus time behind the leader. Each usable
      /// result's ratio legTime/leaderTime is collected, and the median ratio becomes the factor.
      /// Expected time is leaderTime × factor, passed through FloorToLevelRequired with the display
      /// time format, and loss is legTime minus expected. Example: leader 100 s, factor 1.2 and
      /// competitor 150 s give an expected 120 s and a loss of 30 s. Unusable results, and every
      /// result on a leg with fewer than five ratios, keep a null TimeLoss.
      /// </summary>
      public static void SetTimeLosses(Event eventObj, LegTimeBase[] legTimes)
      {
        var timeLosses = new List<double>();
        foreach (var i in legTimes)
        {
          if (i.TimeLossCanBeUsed)
          {
            timeLosses.Add(i.legTime.TotalSeconds / (i.legTime - i.timeBehind.Time(TimeBehindSettings.LegTimeBehindLeader).Value).TotalSeconds);
          }
        }

        if (timeLosses.Count >= MinResultsPerLegForTimeLoss)
        {
          var timeLossArray = timeLosses.ToArray();
          Array.Sort(timeLossArray);
          // Index Length/2 of the sorted ratios is the middle one for an odd count and the upper
          // of the two middle ones for an even count, e.g. index 3 of 6.
          var timeLossFactor = timeLossArray[timeLossArray.Length / 2];
          foreach (var i in legTimes)
          {
            if (i.TimeLossCanBeUsed)
            {
              i.timeLoss = i.legTime - TimeFunctions.FloorToLevelRequired(TimeSpan.FromSeconds((i.legTime - i.timeBehind.Time(TimeBehindSettings.LegTimeBehindLeader).Value).TotalSeconds * timeLossFactor), eventObj.CombinedEvent.TimeFormat(TimeFormatType.Display));
            }
          }
        }
      }

      /// <summary>
      /// Position, time behind and time loss stay null until SetPosition, SetTimeBehind and
      /// SetTimeLosses run.
      /// </summary>
      public LegTimeBase(EntryEvent entryEvent, TimeSpan legTime)
      {
        this.entryEvent = entryEvent;
        this.legTime = legTime;
      }
      public EntryEvent EntryEvent
      {
        get
        {
          return entryEvent;
        }
      }
      public Entry Entry
      {
        get
        {
          return EntryEvent.Entry;
        }
      }
      public void SetPosition(Position position, LegTimeResultsOptions resultsOptions)
      {
        this.position = position;
      }
      /// <summary>
      /// Always false: a leg time is never treated as a missing result.
      /// </summary>
      public bool NoResult(LegTimeResultsOptions resultsOptions)
      {
        return false;
      }
      /// <summary>
      /// Competitive status comes from the entry's results flag, not from the leg.
      /// </summary>
      public bool AreNonCompetitive(LegTimeResultsOptions resultsOptions)
      {
        return !entryEvent.GetCompetitive(CompetitiveFlags.Results);
      }
      public Position GetPosition(LegTimeResultsOptions resultsOptions)
      {
        return position;
      }
      public TimeSpan? GetResultTime(LegTimeResultsOptions resultsOptions)
      {
        return legTime;
      }
      public void SetTimeBehind(TimeBehind timeBehind, LegTimeResultsOptions resultsOptions)
      {
        this.timeBehind = timeBehind;
      }
      public Position Position
      {
        get
        {
          return position;
        }
      }
      public TimeBehind TimeBehind
      {
        get
        {
          return timeBehind;
        }
      }
      public TimeSpan? TimeLoss
      {
        get
        {
          return timeLoss;
        }
      }
      /// <summary>
      /// Example: a 30 s loss on a 150 s leg is 20 percent and is highlighted. A 20 s loss on a 300
      /// s leg is under 10 percent and is not. A 12 s loss is below 15 s whatever the percentage.
      /// </summary>
      public bool TimeLossHighlight
      {
        get
        {
          if (!timeLoss.HasValue)
          {
            return false;
          }
          var timeLossSeconds = timeLoss.Value.TotalSeconds;
          if (timeLossSeconds < TimeLossHighlightSeconds)
          {
            return false;
          }
          var timeLossPercentageOfLeg = (timeLossSeconds * 100) / legTime.TotalSeconds;
          return (timeLossPercentageOfLeg >= TimeLossHighlightPercentage);
        }
      }

      /// <summary>
      /// Needs a position on a leg with at least five classified results and a time behind the
      /// leader. Both come from the ranking step, so this stays false until they are set.
      /// </summary>
      private bool TimeLossCanBeUsed
      {
        get
        {
          return (position != null && position.ClassifiedCount >= MinResultsPerLegForTimeLoss && timeBehind != null && timeBehind.Time(TimeBehindSettings.LegTimeBehindLeader).HasValue);
        }
      }
    }
    /// <summary>
    /// Adds the leg, the stored split that ended it and the lap number. The leg time is the split's
    /// Leg value, which must be present or the base constructor call throws.
    /// </summary>
    public class LegTime : LegTimeBase, IResultWithTimeBehind<LegTimeResultsOptions>
    {
      private Leg leg;
      private StoredSplit split;
      private int lapNo;
      public LegTime(EntryEvent entryEvent, Leg leg, StoredSplit split, int lapNo)
        : base(entryEvent, split.Leg.Value)
      {
        this.leg = leg;
        this.split = split;
        this.lapNo = lapNo;
      }
      public Leg Leg
      {
        get
        {
          return leg;
        }
      }
      public StoredSplit Split
      {
        get
        {
          return split;
        }
      }
      public int LapNo
      {
        get
        {
          return lapNo;
        }
      }
    }

    /// <summary>
    /// Collects entries with results from every course of the event, then delegates. When
    /// excludeUnclassified is set, the filter's third argument is false instead of null.
    /// </summary>
    public static LegTime[] GetLegTimes(Leg leg, Event eventObj, bool excludeUnclassified)
    {
      var entryEventList = new List<EntryEvent>();
      foreach (var i in Course.GetCoursesForEvent(eventObj))
      {
        var entryEvents = EntryEvent.GetEntriesByCourse(i);
        entryEvents = EntryEvent.FilterThoseWithResult(entryEvents, false, excludeUnclassified ? (bool?)false : null);
        entryEventList.AddRange(entryEvents);
      }
      return GetLegTimes(leg, entryEventList.ToArray());
    }
    /// <summary>
    /// One entry can add several leg times. All of them are sorted together and given positions by
    /// ResultHelper using CompareLegTimes.
    /// </summary>
    public static LegTime[] GetLegTimes(Leg leg, EntryEvent[] entries)
    {
      var legTimes = new List<LegTime>();
      foreach (var entry in entries)
      {
        legTimes.AddRange(GetLegTimes(entry, leg));
      }
      var legTimeArray = legTimes.ToArray();
      new ResultHelper<LegTime, LegTimeResultsOptions>(LegTimeBase.CompareLegTimes, new LegTimeResultsOptions()).SortAndSetPositions(legTimeArray);
      return legTimeArray;
    }
    /// <summary>
    /// Walks splits in order, counting only those with a course control number. A leg time is taken
    /// when the current split's code is in the To set, the previous counted split's code is in the
    /// From set, and the split has a leg value.
    /// </summary>
    public static LegTime[] GetLegTimes(EntryEvent entry, Leg leg)
    {
      var legTimes = new List<LegTime>();
      StoredSplit? lastSplit = null;
      // Laps start at 1. After a split carrying Laps = n, later legs are recorded as lap n + 1,
      // while that split itself still gets the lap number in force before it.
      var lapNo = 1;
      foreach (var i in entry.Result.Splits)
      {
        // Splits without a course control number are skipped entirely and never become lastSplit,
        // so the previous counted split is the one compared against From.
        if (i.CourseControlNumber.HasValue)
        {
          if (leg.MatchPublishedCodeTo(i.PublishedCode) && lastSplit.HasValue && leg.MatchPublishedCodeFrom(lastSplit.Value.PublishedCode))
          {
            if (i.Leg.HasValue)
            {
              legTimes.Add(new LegTime(entry, leg, i, lapNo));
            }
          }
          if (i.Laps.HasValue)
          {
            lapNo = i.Laps.Value + 1;
          }
          lastSplit = i;
        }
      }
      return legTimes.ToArray();
    }
  }
}
