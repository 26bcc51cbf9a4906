using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
  /// <summary>
  /// Static functions for generating serialised StoredResults.  
  /// </summary>
  public static class StoredResultHelper
  {
    private static BinaryFormatter formatter = new BinaryFormatter();

    /// <summary>
    /// Serialise result object.
    /// </summary>
    /// <param name="result">Result containing serialisable information to store in the database.</param>
    /// <returns>Serialised object as a sequence of bytes suitable for storing in the database.</returns>
    public static byte[] Serialise (StoredResult3 result)
    {
      byte[] data;

      // Format the object as Binary
      using (MemoryStream ms = new MemoryStream())
      {
        // The shared formatter writes the whole StoredResult3 graph, so every type reachable from
        // it must be serialisable or this call throws.
        formatter.Serialize (ms, result);
        data = ms.ToArray();
      }

      return data;
    }

    /// <summary>
    /// Deserialise serialised StoredResult structure.
    /// </summary>
    /// <param name="data">Serialised object as a sequence of bytes as retrieved from the database.</param>
    /// <returns>Result containing serialisable information to store in the database.</returns>
    public static StoredResult3 Deserialise (byte[] data)
    {
      StoredResult3 deserialised;

      // Format the object as Binary
      using (MemoryStream ms = new MemoryStream())
      {
        // This is necessary because if data is from database, memory stream not as expected.  See http://stackoverflow.com/a/10155045
        ms.Write(data, 0, data.Length);
        ms.Position = 0;
        // The cast assumes the stored bytes hold a StoredResult3, and any other root type throws
        // an invalid cast exception.
        deserialised = (StoredResult3) formatter.Deserialize(ms);
      }

      return deserialised;
    }

    /// <summary>
    /// Split's colour as would logically appear on screen.
    /// </summary>
    /// <param name="split">Split from results to check colour for.</param>
    /// <returns>Colour description as an enum.</returns>
    public static Color SplitTextColour (StoredSplit split)
    {
      return SplitTextColour (split.Invalid, split.Disq, split.PunchStatus);
    }

    /// <summary>
    /// Split text colour: a split that does not count (invalid) is grey like a deleted punch;
    /// otherwise the SI data colour (red when disqualified, else by punch status).
    /// The three-argument PunchDataHelper.SplitTextColour the callers named does not exist in
    /// GaldaVio.Base, so the invalid case is decided here.
    /// </summary>
    public static Color SplitTextColour (bool invalid, bool disq, PunchDataStatus? punchStatus)
    {
      if (invalid && !disq)
        return Color.Gray;
      return GaldaVio.Base.PunchDataHelper.SplitTextColour (disq, punchStatus);
    }

    /// <summary>
    /// Whether middle of stored result suggests competitor/result should be disqualified, or time at this point is not actually accurate.
    /// </summary>
    /// <param name="entryEvent">If determining whether to show broken stick fine details always visible.</param>
    /// <param name="interimResultSettings">Whether masterstart or medalstart course, and whether punching allowed after this control.</param>
    /// <param name="split">Split to check.</param>
    /// <param name="disq">Current flag to change if result is disqualified.</param>
    public static void StoredSplitResultDisq (IEntryEventForCalculatedResult entryEvent, InterimResultSettings interimResultSettings, StoredSplit split, ref bool disq)
    {
      // Once results are validated, or every competitor has returned or is lost or broken, only an
      // explicit Disq on a split sets the flag, and it is never cleared back to false.
      if (interimResultSettings == null || interimResultSettings.Validated || entryEvent.AllReturnedOrLostBroken)
      {
        if (split.Disq)
        {
          disq = true;
        }
      }
      else
      {
        // While interim results are still live, the flag follows just the latest split, so a split
        // without a total marks the result disqualified and a later split with one clears it.
        disq = ! split.Total.HasValue;
      }
    }


    /// <summary>
    /// Build a structure containing the important information at a serialised result at a split (eg. total time so far, score dropped).
    /// </summary>
    /// <param name="entryEvent">If determining whether to show broken stick fine details always visible.</param>
    /// <param name="storedResult">Original result to find result at.</param>
    /// <param name="interimResultSettings">Whether masterstart or medalstart course, and whether punching allowed after this control.</param>
    /// <returns>Details of result at this point.</returns>
    public static StoredResultAt GetResultAt (IEntryEventForCalculatedResult entryEvent, StoredResult3 storedResult, InterimResultSettings interimResultSettings)
    {
      bool disqAtNoPunching;
      StoredResultAt resultAt;
      
      disqAtNoPunching = false;
      resultAt = new StoredResultAt();
      
      resultAt.VariantName = storedResult.VariantName;
      resultAt.Disq = false;

      List<StoredSplit> splits = new List<StoredSplit>();
      // Splits are walked in stored order, so each running total holds the sum up to and including
      // the current split, and the last matching split wins for the Last* fields.
      for (int index = 0; index < storedResult.Splits.Length; ++ index)
      {
        StoredSplit split = storedResult.Splits[index];

        splits.Add(split);

        // Running totals
        if (split.ExcludedTime.HasValue)
        {
          resultAt.TimeToExclude += split.ExcludedTime.Value;
        }
        resultAt.ExcludedExcess += split.ExcludedExcess;
        resultAt.LiaisonExcess += split.LiaisonExcess;
        if (split.Penalty.HasValue)
        {
          resultAt.TotalTimePenalty += split.Penalty.Value;
        }
        if (split.Bonus.HasValue)
        {
          resultAt.TotalTimeBonus += split.Bonus.Value;
        }
        resultAt.Score += split.Points;
        resultAt.Penalty += split.PenaltyPoints;
        // FinalScore is recomputed on every split so it always matches the running totals, for
        // example 30 points less 5 penalty points gives 25.
        resultAt.FinalScore = resultAt.Score - resultAt.Penalty;
        resultAt.ElapsedTime = split.Elapsed;
        resultAt.TotalTime = split.Total;
        // Only course controls numbered 1000 or below set the journey time, so splits from
        // higher-numbered controls leave it at the last low-numbered control's elapsed time.
        if (split.CourseControlNumber.HasValue && split.CourseControlNumber.Value <= CourseControl.FinishControlNumber)
        {
          // Journey time only taken from course controls numbered up to 1000
          resultAt.JourneyTime = split.Elapsed;
        }

        // Check whether considered disqualified at this point
        StoredSplitResultDisq(entryEvent, interimResultSettings, split, ref resultAt.Disq);

        // Store disqualification reasons (inc. non-standard)
        resultAt.DisqReason = split.DisqReason;

        // Laps score
        if (split.LapScore.HasValue)
        {
          resultAt.LapsScore += split.LapScore.Value;
        }

        // Compute start wave from a result.  This is for when a class masterstart is used rather than the event.
        if (split.CourseControlNumber.HasValue && split.CourseControlNumber.Value == CourseControl.StartControlNumber)
        {
          // Only the first time source that has a time is looked at, and the wave name is taken
          // from it only when that source is MiniMass.
          foreach (StoredTimeSource timeSource in split.TimeSources)
          {
            if (timeSource.Time.HasValue)
            {
              if (timeSource.Source == TimePrecedence.MiniMass)
              {
                resultAt.StartWaveName = timeSource.WaveName;
              }
              break;    // We have found the time that was used by the results calculation
            }
          }
        }

        // Next control (if at super try SSS-223)
        // If all run back, then there is no next to show (the HUB does this, but since the message shows at relay start or whenever, need to edit it out).
        if ((! entryEvent.AllReturnedOrLostBroken) && split.ETALower.HasValue)
        {
          // "Next control" message
          resultAt.NextETA = split;
        }

        // Previous control
        if (split.CourseControlNumber.HasValue && ! split.Invalid)
        {
          // NB. No longer check for a real punch, so allow for split-statuses when showing last control (SO-113)
          resultAt.LastSplitCourse = split;

          // Last control with interim results (SSS-945, otherwise could show a leg on in the case of a teleport)
          if (!string.IsNullOrEmpty(split.InterimResults))
          {
            resultAt.LastSplitInterimResults = split;
          }

          // Last control with a liveEventUpdate (SSS-945, otherwise could show a leg on in the case of a teleport)
          if (split.LiveEventUpdate)
          {
            resultAt.LastSplitUpdate = split;
          }

          // Last control with a real punch
          bool foundPunch = false;
          foreach (StoredTimeSource timeSource in split.TimeSources)
          {
            // A source that was found and whose type needs a punch counts as a real visit, even
            // when a split status decided the time.
            if (timeSource.Found && TimePrecedenceHelper.SourceRequiringPunch(timeSource.Source)) 
            {
              // Yes was definitely a punch.  (Cannot just check the time took precedence because SI Config Card 
              // logic - can be overridden by SplitStatus)
              foundPunch = true;
              break;
            }
          }
          if (foundPunch)
          {
            resultAt.LastSplitPresentAt = split;
          }
        }

        // Honour MasterStart interim result course messages
        if (interimResultSettings != null)
        {
          if (! string.IsNullOrEmpty (split.InterimResults))
          {
            // Recorded as an interim splits check at this control
            if (split.InterimResults == interimResultSettings.ControlMasterInterimResultVisit.StoredResultValue)
            {
              bool hasLaterSplitFinishResult = false;
              // The scan looks ahead for a later valid split that carries the same interim result
              // marker, and an invalid repeat is ignored.
              for (int laterIndex = index + 1; laterIndex < storedResult.Splits.Length; ++ laterIndex)
              {
                StoredSplit laterSplit = storedResult.Splits[laterIndex];
                if (! string.IsNullOrEmpty (laterSplit.InterimResults))
                {
                  if (laterSplit.InterimResults == interimResultSettings.ControlMasterInterimResultVisit.StoredResultValue && ! laterSplit.Invalid)
                  {
                    hasLaterSplitFinishResult = true;
                    break;
                  }
                }
              }

              // No need to put forward any further splits on runner
              if (! hasLaterSplitFinishResult)
              {
                disqAtNoPunching = true;
                // This stops the summary at the last interim result visit, so later splits are
                // left out of Splits and out of every running total.
                break;
              }
            }
          }
        }
      } // running summary loop
      // Splits holds only the splits walked before the loop ended, which can be fewer than in the
      // stored result.
      resultAt.Splits = splits.ToArray();

      // Remove next control "telling" - implemented as if been there
      if (resultAt.NextETA.HasValue && resultAt.LastSplitCourse.HasValue)
      {
        // An ETA for a control at or before the last visited course control is dropped, because it
        // is already behind the competitor.
        if (resultAt.NextETA.Value.CourseControlNumber <= resultAt.LastSplitCourse.Value.CourseControlNumber)
        {
          resultAt.NextETA = null;
        }
      }

      // Current pen
      if (interimResultSettings != null)
      {
        // In mass start mode, before validation, the disqualified state is replaced by whether any
        // interim result control has been reached yet.
        if (interimResultSettings.MassStartMode && ! interimResultSettings.Validated && ! entryEvent.AllReturnedOrLostBroken)
        {
          // Has not yet punched control (and may not - when in MasterStart mode)
          resultAt.Disq = ! resultAt.LastSplitInterimResults.HasValue;
        }
      }

      // With interim result settings, there is only a result if the interim control was reached (SSS-160)
      if (interimResultSettings != null && ! disqAtNoPunching)
      {
        // With interim settings given, a competitor who never reached a final interim visit gets
        // the default struct, which has no splits and a null NextETA.
        return default(StoredResultAt);
      }
      else
      {
        return resultAt;
      }
    }

    /// <summary>
    /// A StoredResultAt to signify a disqualification of no result.
    /// </summary>
    /// <param name="classObj">Class to get variant and disq reason code config from.</param>
    /// <param name="disqReason">Standard code form of reason for no result.</param>
    /// <returns>A result suitable for results to note down for disqualification with no/ball-park result.</returns>
    public static StoredResultAt ResultForNoResult(Class classObj, GaldaVio.SiTimingBase.DisqReasonConfig.StandardCode disqReason)
    {
      StoredResultAt resultAt = new StoredResultAt();

      // This assumes the class has a course with at least one variant, and a missing one throws
      // here.
      resultAt.VariantName = classObj.Course.FirstVariant.VariantName;
      resultAt.Disq = true;
      resultAt.DisqReason = DisqReasonHelper.StandardCodeToString(classObj.Event.DisqReasonConfig, disqReason);
      // An empty array rather than null, so callers can loop over Splits without a null check.
      resultAt.Splits = new StoredSplit[0];

      return resultAt;
    }
    
    /// <summary>
    /// A headline will be shown at the foot of the splits for next ETA if later leg controls have not been punched.
    /// </summary>
    /// <param name="eventObj">Need to change DisplayTimeDiagnostic setting.</param>
    /// <param name="resultAt">Result at time. Should contain enough "look-forward"</param>
    /// <param name="shortVersion">If true, put in less details (eg. can be trying to fit into a table).  If false, put in all the info in one line (can be trying to put
    /// the message in a status field).</param>
    /// <returns>Next message that can be shown, or empty string.</returns>
    public static string NextETAMessage (Event eventObj, StoredResultAt resultAt, bool shortVersion)
    {
     if (! resultAt.NextETA.HasValue)
      {
        return string.Empty;
      }

      StringBuilder message = new StringBuilder();

      if (shortVersion)
      {
        // Just the control code  (Left-margin names in splits report table.)
        message.Append (resultAt.NextETA.Value.ControlNameShort);
      }
      else
      {
        message.Append ("ETA ");
        message.Append (resultAt.NextETA.Value.ControlNameLong);
      }
      message.Append (" ");
      
      // Lower limit of the estimate, then the upper limit if different, SSS-1075
      message.Append (eventObj.FormatTimespanTimeOfDayEstimate(resultAt.NextETA.Value.ETALower));

      // The upper limit is added only when it differs from the lower one, giving for example "ETA
      // Ctl 12:05 - 12:09", or just "12:05" when the two are equal.
      if (resultAt.NextETA.Value.ETALower != resultAt.NextETA.Value.ETAUpper)
      {
        message.Append (" - ");
        message.Append (eventObj.FormatTimespanTimeOfDayEstimate(resultAt.NextETA.Value.ETAUpper));
      }

      return message.ToString();
    }

    /// <summary>
    /// Find a split in a serialised result that represents visiting a control to show on a "Splits" report.
    /// </summary>
    /// <param name="resultAt">Full stored result to search.</param>
    /// <param name="courseControl">Course control to match.</param>
    /// <returns>Found split or null if no match.</returns>
    public static StoredSplit? FindSplitForSplitsReportingControl (StoredResultAt resultAt, CourseControl courseControl)
    {
      foreach (StoredSplit split in resultAt.Splits)
      {
        // Splits published as "*" are never returned, so such a control shows as unvisited on the
        // splits report.
        if (split.CourseControlNumber.HasValue && split.PublishedSequence != "*")
        {
          if (split.CourseControlNumber.Value == courseControl.Number)
          {
            return split;
          }
        }
      }

      return null;
    }
    
  }
}
