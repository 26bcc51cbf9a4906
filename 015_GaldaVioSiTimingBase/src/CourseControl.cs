/*
 * Stores one control of a course variant as a record in the "CourseControl" table and provides the
 * rules and helpers that go with it. Its fields cover the control's number, type, time exclusion,
 * per-control XML configuration, complex scoring settings and time penalties. Static helpers
 * convert control numbers to and from their display form, build configuration warnings, offer
 * penalty presets and renumber controls. While loading and saving, the nested RetiredFields class
 * and the pre-deserialise hooks rewrite older stored data into the current fields and XML. A
 * non-prototype constructor registers the control with its variant and gives it a default punching
 * time precedence, and AfterLoadRecord resolves its ControlMaster. SaveValidate rejects duplicate
 * numbers, invalid time precedence orders and malformed stage layouts before a save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Data;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase
{
  public class CourseControl : DataTable<SiTimingDatabase>, IMapFeature
  {
    /// <summary>
    /// Number of the start control; numbers below it are pre-start controls, which
    /// ConvertNumberForPresentation shows as "S-n".
    /// </summary>
    public const int StartControlNumber = 0;
    /// <summary>
    /// Number of the finish control; numbers above it are post-finish controls, shown as "F+n".
    /// </summary>
    public const int FinishControlNumber = 1000;
    /// <summary>
    /// A number that SaveValidate's stage and free-order checks skip, so a control can hold it
    /// briefly without taking part in those checks.
    /// </summary>
    public const int TempImpossibleControlNumber = -999;

    /// <summary>
    /// How a leg's time counts towards the competitor's total. The stored value 2 has no member
    /// here, but the ExcludeFromTime getter reads it as Excluded.
    /// </summary>
    public enum LegTimeExcluded
    {
      No = 0, Excluded = 1, LiaisonWithLimit = 3
    }

    /// <summary>
    /// One configuration warning, as produced by GetWarnings: a full message, a short error title,
    /// an optional help identifier and optional extra detail.
    /// </summary>
    public class Warning
    {
      private string fullMessage;
      private string workflowError;
      private string workflowHelpId;
      private string workflowMoreInfo;

      /// <summary>
      /// workflowHelpId and workflowMoreInfo may stay null; GetWorkflowMoreInfo ignores a null or
      /// empty extra detail.
      /// </summary>
      public Warning(string fullMessage, string workflowError, string workflowHelpId=null, string workflowMoreInfo=null)
      {
        this.fullMessage = fullMessage;
        this.workflowError = workflowError;
        this.workflowHelpId = workflowHelpId;
        this.workflowMoreInfo = workflowMoreInfo;
      }

      public string FullMessage
      {
        get { return fullMessage; }
      }

      public string WorkflowError
      {
        get { return workflowError; }
      }

      public string WorkflowHelpId
      {
        get { return workflowHelpId; }
      }

      /// <summary>
      /// Appends this warning's extra detail to the caller's text with a single space; for example
      /// "Base" with detail "Optional, Free Order" gives "Base Optional, Free Order". With no
      /// detail the caller's text is returned unchanged.
      /// </summary>
      public string GetWorkflowMoreInfo(string basicMoreInfo)
      {
        string result = basicMoreInfo;
        if (!string.IsNullOrEmpty(workflowMoreInfo))
          result += " " + workflowMoreInfo;
        return result;
      }
    }

    /// <summary>
    /// A named, ready-made list of time-limit score penalties that can be offered as a preset; the
    /// event is kept only to format times in Description.
    /// </summary>
    public class StandardPenalties
    {
      private Event eventObj;
      private string name;
      private SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] penalties;

      /// <summary>
      /// Returns the six presets in a fixed order, ending with "Blank", which has no penalty
      /// entries at all.
      /// </summary>
      public static StandardPenalties[] GetStandardPenalties(Event eventObj)
      {
        return new StandardPenalties[] {
          new StandardPenalties(eventObj, "MBO Score (Trailquest)", MboScore), 
          new StandardPenalties(eventObj, "BikeO (Lanequest)", BikeO), 
          new StandardPenalties(eventObj, "Open5", Open5), 
          new StandardPenalties(eventObj, "OMM", OMM), 
          new StandardPenalties(eventObj, "Ourea", Ourea), 
          new StandardPenalties(eventObj, "Blank", new CourseControlConfig.CourseControlScorePenalty[0])};
      }

      /// <summary>
      /// Each preset property builds a new array on every read, so a caller can change the entries
      /// it gets without touching the next caller's copy. Bands are consecutive: 0–5 minutes over
      /// loses 1 point per started minute, 5–10 loses 2, 10–15 loses 5, 15–30 loses 10, and over 30
      /// minutes loses all points.
      /// </summary>
      public static SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] MboScore
      {
        get
        {
          return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty[]
            {
                CreatePenalty(false, TimeSpan.Zero, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), 1, null),
                CreatePenalty(false, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(1), 2, null),
                CreatePenalty(false, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(1), 5, null),
                CreatePenalty(false, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(1), 10, null),
                CreatePenalty(false, TimeSpan.FromMinutes(30), null, null, null, null)
            };
        }
      }

      /// <summary>
      /// Same banding as MboScore for 0–15 minutes, but everything is lost from 15 minutes over.
      /// </summary>
      public static SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] BikeO
      {
        get
        {
          return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty[]
          {
              CreatePenalty(false, TimeSpan.Zero, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), 1, null),
              CreatePenalty(false, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(1), 2, null),
              CreatePenalty(false, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(1), 5, null),
              CreatePenalty(false, TimeSpan.FromMinutes(15), null, null, null, null)
          };
        }
      }

      /// <summary>
      /// The last entry is a bonus: 2 points gained per whole minute under the limit, with
      /// PointsRequired -1, which CalculateTimeLimitPenalty reads as "only if the clearance score
      /// is reached".
      /// </summary>
      public static SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] Open5
      {
        get
        {
          return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty[]
            {
                CreatePenalty(false, TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(1), 2, null),
                CreatePenalty(false, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(1), 5, null),
                CreatePenalty(false, TimeSpan.FromMinutes(20), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(1), 10, null),
                CreatePenalty(false, TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(45), TimeSpan.FromMinutes(1), 20, null),
                CreatePenalty(false, TimeSpan.FromMinutes(45), null, null, null, null),
                CreatePenalty(true, TimeSpan.FromMinutes(0), null, TimeSpan.FromMinutes(1), 2, -1)
            };
        }
      }

      /// <summary>
      /// A single open-ended band: 2 points lost per started minute over, with no lose-all entry.
      /// </summary>
      public static SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] OMM
      {
        get
        {
          return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty[]
            {
                CreatePenalty(false, TimeSpan.FromMinutes(0), null, TimeSpan.FromMinutes(1), 2, null)
            };
        }
      }

      /// <summary>
      /// Bands of 0–5, 5–15 and 15–30 minutes lose 1, 2 and 5 points per started minute, and
      /// everything is lost beyond 30 minutes.
      /// </summary>
      public static SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] Ourea
      {
        get
        {
          return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty[]
          {
              CreatePenalty(false, TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), 1, null),
              CreatePenalty(false, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(1), 2, null),
              CreatePenalty(false, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(1), 5, null),
              CreatePenalty(false, TimeSpan.FromMinutes(30), null, null, null, null)
          };
        }
      }

      /// <summary>
      /// A null To leaves the band open-ended, a null Repeat applies the points once, and a null
      /// pointsLostOrGained means lose all points.
      /// </summary>
      private static SiTimingBase.CourseControlConfig.CourseControlScorePenalty CreatePenalty(bool isBonus, TimeSpan from, TimeSpan? to, TimeSpan? repeat, decimal? pointsLostOrGained, decimal? pointsRequired = null)
      {
        return new SiTimingBase.CourseControlConfig.CourseControlScorePenalty()
        {
          IsBonus = isBonus,
          From = from,
          To = to,
          Repeat = repeat,
          PointsLostOrGained = pointsLostOrGained,
          PointsRequired = pointsRequired
        };
      }

      /// <summary>
      /// The params array is stored as given, so Penalties returns the same array that the preset
      /// property built.
      /// </summary>
      private StandardPenalties(Event eventObj, string name, params SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] penalties)
      {
        this.eventObj = eventObj;
        this.name = name;
        this.penalties = penalties;
      }

      public SiTimingBase.CourseControlConfig.CourseControlScorePenalty[] Penalties
      {
        get { return penalties; }
      }

      /// <summary>
      /// Produces "name: first; second; …", with each entry rendered by PenaltyDescription against
      /// the stored event.
      /// </summary>
      public string Description
      {
        get
        {
          List<string> penaltiesStr = new List<string>();
          foreach (SiTimingBase.CourseControlConfig.CourseControlScorePenalty penalty in Penalties)
            penaltiesStr.Add(PenaltyDescription(eventObj, penalty));
          return name + ": " + GaldaVio.Base.CommonFunctions.ObjectJoin("; ", penaltiesStr.ToArray());
        }
      }

      public override string ToString()
      {
        return Description;
      }
    }

    #region Utilities

    /// <summary>
    /// The copy is built as a prototype, so it is not added to any variant and gets no default time
    /// precedence. The master object is shared with the source, and the remaining field values come
    /// from CopyFields.
    /// </summary>
    public static CourseControl Clone(CourseVariant courseVariant, CourseControl existingControl)
    {
      CourseControl newControl = new CourseControl(courseVariant, isPrototype: true);
      newControl.controlMaster = existingControl.controlMaster;
      CopyFields(existingControl, newControl, existingControl.courseVariantId);
      return newControl;
    }

    /// <summary>
    /// Maps internal numbers to display text, for example 1000 → "F", 1003 → "F+3", 0 → "S", -2 →
    /// "S-2" and 7 → "7". The finish tests come first, so 1000 and above never reach the
    /// plain-number branch.
    /// </summary>
    public static string ConvertNumberForPresentation(int number)
    {
      if (number == FinishControlNumber)
        return "F";
      else if (number > FinishControlNumber)
        return "F+" + (number - FinishControlNumber).ToString();
      else if (number == StartControlNumber)
        return "S";
      else if (number < 0)
        return "S-" + (-number).ToString();
      else return number.ToString();
    }

    /// <summary>
    /// Inverse of ConvertNumberForPresentation: "S-2" → -2, "F+3" → 1003 and "7" → 7. Text that
    /// matches no form, such as "X" or "S-", returns null. A null value throws, because StartsWith
    /// is called on it.
    /// </summary>
    public static int? ConvertNumberFromPresentation(string value)
    {
      if (value == "S")
        return StartControlNumber;
      else if (value.StartsWith("S-") && GaldaVio.Base.CommonFunctions.IsInt32(value.Substring(2)))
        return -int.Parse(value.Substring(2));
      else if (value == "F")
        return FinishControlNumber;
      else if (value.StartsWith("F+") && GaldaVio.Base.CommonFunctions.IsInt32(value.Substring(2)))
        return FinishControlNumber + int.Parse(value.Substring(2));
      else if (GaldaVio.Base.CommonFunctions.IsInt32(value))
        return int.Parse(value);
      else return null;
    }

    /// <summary>
    /// Gathers every non-fatal problem with a control's proposed settings, without saving anything,
    /// so callers can pass in values still being edited. The checks run in a fixed sequence and
    /// each one adds at most one warning, except the time precedence loop, which can add one per
    /// source. An empty result means no warning applied.
    /// </summary>
    public static Warning[] GetWarnings(CourseVariant courseVariant, Class[] classesOnCourse, int controlNumber, ControlType controlType, SiTimingBase.ControlMasterConfig.Station[] stations, TimeSpan? beaconMmsWindow, LegTimeExcluded excluded, string[] activitiesExcludeBlanks, bool pointsIsZero, SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] timePrecedenceOrder, bool stopControl)
    {
      // Warnings are collected in check order, and that order is kept in the returned array.
      List<Warning> warnings = new List<Warning>();

      // With no stations, a precedence source that needs a punch can never be satisfied.
      if (stations.Length == 0 && TimePrecedenceHelper.ContainsSourceRequiringPunch(timePrecedenceOrder))
        warnings.Add(new Warning("No station information has been entered so no punch can ever be made.", "No station information", "BDBCB895-1793-477E-88C9-BD01FD394DE6"));
      // The reverse case: stations exist but nothing uses a punch. Lap controls are exempt from
      // this warning.
      if (stations.Length > 0 && (!TimePrecedenceHelper.ContainsSourceRequiringPunch(timePrecedenceOrder)) && ((controlType & ControlType.Lap) == 0))
        warnings.Add(new Warning("Station information has been entered but the Time Precedence has no source which requires a punch.", "Station information not needed", "D8F2CFCC-B243-44F0-99C2-9DAD9B8170A5"));

      if (controlNumber == StartControlNumber && excluded != LegTimeExcluded.No)
        warnings.Add(new Warning("Start controls should not have their leg time excluded.", "Start Excluded", "7DFF15B9-6351-4B18-846F-A8900A6030E4"));
      if (controlNumber == StartControlNumber && activitiesExcludeBlanks.Length != 0)
        warnings.Add(new Warning("Start controls should not have activities.", "Start with Activity", "834125A3-45BF-44B9-9DE8-54CB8E2F81F6"));

      // Only on points courses without complex scoring: an Optional, Free Order, non-Transition
      // control with zero points is flagged.
      if (courseVariant.Course.ResultMethod == ResultMethod.Points)
        if (pointsIsZero && (controlType & ControlType.Optional) > 0 && (controlType & ControlType.FreeOrder) > 0 && (controlType & ControlType.Transition) == 0 && !courseVariant.Course.ComplexScoring)
          warnings.Add(new Warning("It is expected that this control should have non-zero points.", "Points course control with no points", "507112DE-9CAA-48AF-81BF-40CCEC821EA1"));

      // The variant decides whether this number belongs on it; a non-empty message becomes the
      // warning text as it stands.
      string messageToBeShownIfNotControl = courseVariant.ShouldHaveControl(controlNumber, true);
      if (!string.IsNullOrEmpty(messageToBeShownIfNotControl))
        warnings.Add(new Warning(messageToBeShownIfNotControl, "Unexpected Control", "3101B489-C1A0-4A91-A46E-4A597E2A0ADD"));

      // For start and finish, ne is the set of type flags that should not appear on them.
      // FreeOrder is always unwanted, Optional is unwanted unless the course uses stages, and
      // Possible is unwanted unless results are by laps.
      if (!courseVariant.Course.ComplexScoring)
      {
        if (controlNumber == StartControlNumber || controlNumber == FinishControlNumber)
        {
          ControlType ne = ControlType.None | ControlType.FreeOrder;
          if (!courseVariant.Course.UseStages)
            ne |= ControlType.Optional;
          if (courseVariant.Course.ResultMethod != ResultMethod.Laps)
            ne |= ControlType.Possible;

          // For example, a start typed Optional | FreeOrder on a course without stages gives a
          // feedback mask with both flags, and both names are listed as extra detail.
          ControlType feedback = controlType & ne;
          if (feedback > 0)
          {
            List<string> choices = new List<string>();
            // Every enum value that shares a bit with the mask is listed, so composite enum values
            // that overlap it appear too.
            foreach (ControlType ct in System.Enum.GetValues(typeof(ControlType)))
              if ((ct & feedback) > 0)
                choices.Add(Base.CommonFunctions.FormatEnumName(ct.ToString()));
            string msg;
            // Lap courses get a different message, since a lap start may legitimately use Rejoin
            // types.
            if (courseVariant.Course.ResultMethod != ResultMethod.Laps)
              msg = "It is strongly advised that start and finish are " + GaldaVio.SiTimingBase.ControlTypeHelper.ControlTypeToString(ControlType.None) + " (this is a change from previous versions of the software)";
            else msg = "Lap courses start controls should be either " + GaldaVio.SiTimingBase.ControlTypeHelper.ControlTypeToString(ControlType.None) + " or one of the Rejoin types";
            warnings.Add(new Warning(msg, "Unexpected Control Type", "178388A9-A14E-4C7B-8174-B1005E69E3CD", string.Join(", ", choices.ToArray())));
          }
        }
      }

      // Builds the station modes that suit this number's position, then warns unless at least one
      // configured station uses one of them. Stations with no mode are ignored, so if none has a
      // mode the warning is always raised.
      if (stations.Length > 0)
      {
        List<Base.StationMode> expected = new List<Base.StationMode>();
        // Pre-start controls (negative numbers) accept any of the four pre-start style modes.
        if (controlNumber < StartControlNumber)
        {
          expected.Add(Base.StationMode.PreStart);
          expected.Add(Base.StationMode.TimingPreStart);
          expected.Add(Base.StationMode.ResetStationOnly);
          expected.Add(Base.StationMode.CentralPunchingPreStart);
        }
        // A start on a staged course expects StageControl or StageStart, plus
        // CentralPunchingPreStart when journey time is shown. Without stages, a Lap start expects
        // StageControl and any other start expects StageStart or TotalTimeStart.
        if (controlNumber == StartControlNumber)
        {
          if (courseVariant.Course.UseStages)
          {
            expected.Add(Base.StationMode.StageControl);
            expected.Add(Base.StationMode.StageStart);
            if (courseVariant.Course.StageOptions.ShowJourneyTime)
              expected.Add(Base.StationMode.CentralPunchingPreStart);
          }
          else
          {
            if ((controlType & ControlType.Lap) > 0)
              expected.Add(Base.StationMode.StageControl);
            else
            {
              expected.Add(Base.StationMode.StageStart);
              expected.Add(Base.StationMode.TotalTimeStart);
            }
          }
        }
        // Ordinary controls strictly between start and finish expect only StageControl.
        if (controlNumber > StartControlNumber && controlNumber < FinishControlNumber)
          expected.Add(Base.StationMode.StageControl);
        // A finish mirrors the start: stage modes on staged courses, otherwise StageFinish or
        // TotalTimeFinish.
        if (controlNumber == FinishControlNumber)
        {
          if (courseVariant.Course.UseStages)
          {
            expected.Add(Base.StationMode.StageControl);
            expected.Add(Base.StationMode.StageFinish);
            if (courseVariant.Course.StageOptions.ShowJourneyTime)
              expected.Add(Base.StationMode.CentralPunchingPreStart);
          }
          else
          {
            expected.Add(Base.StationMode.StageFinish);
            expected.Add(Base.StationMode.TotalTimeFinish);
          }
        }
        // Post-finish controls expect CentralPunchingPreStart.
        if (controlNumber > FinishControlNumber)
          expected.Add(Base.StationMode.CentralPunchingPreStart);

        bool found = false;
        List<string> feedback = new List<string>();

        // feedback records every configured mode, whether or not it matched, so the warning can
        // show what is actually set.
        foreach (SiTimingBase.ControlMasterConfig.Station expectStationMode in stations)
          if (expectStationMode.StationMode != null)
          {
            feedback.Add(Base.CommonFunctions.FormatEnumName(expectStationMode.StationMode.ToString()));
            if (expected.Contains(expectStationMode.StationMode.Value))
              found = true;
          }
        if (!found)
          warnings.Add(new Warning("Station mode was expected to be " + string.Join<Base.StationMode>(" or ", expected.ToArray()) + ".", "Unexpected Station Mode", "96EFEC17-FBC9-4B29-A7A2-C4EE825551BF", string.Join(", ", feedback.ToArray())));
      }

      // Checks that each chosen precedence source has what it depends on; a source that fails adds
      // one warning carrying the source's formatted name.
      foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedence precedence in timePrecedenceOrder)
      {
        string sourceName = Base.CommonFunctions.FormatEnumName(precedence.Source.ToString());
        switch (precedence.Source)
        {
          case SiTimingBase.TimePrecedence.Mass:
            // nothing to check
            break;
          // Sprinter needs at least one station in a TotalTimeStart or TotalTimeFinish mode.
          case SiTimingBase.TimePrecedence.Sprinter:
            bool found = false;
            foreach (SiTimingBase.ControlMasterConfig.Station expectStationMode in stations)
              if (expectStationMode.StationMode != null)
                switch (expectStationMode.StationMode.Value)
                {
                  case Base.StationMode.TotalTimeStart:
                  case Base.StationMode.TotalTimeFinish:
                    found = true;
                    break;
                }
            if (!found)
              warnings.Add(new Warning("Time Precedence Source is invalid because the Control Master does not have a Sprinter mode.", "Invalid Time Precedence Source", "8378E6EF-6826-4580-B79A-9C9AEB1B4FB5", sourceName));
            break;
          // BeaconMiniMassStart needs a window defined on the master, which the caller passes in
          // as beaconMmsWindow.
          case SiTimingBase.TimePrecedence.BeaconMiniMassStart:
            if (beaconMmsWindow == null)
              warnings.Add(new Warning("Time Precedence Source is invalid because the Control Master does not have a Beacon Mini-Mass Start Window defined.", "Invalid Time Precedence Source", "8378E6EF-6826-4580-B79A-9C9AEB1B4FB5", sourceName));
            break;
          // ClassMass needs at least one true class among the classes on the course.
          case SiTimingBase.TimePrecedence.ClassMass:
            if (!Class.AreAnyTrueClasses(classesOnCourse))
              warnings.Add(new Warning("Time Precedence Source is invalid because the Course does not have any true Classes.", "Invalid Time Precedence Source", "8378E6EF-6826-4580-B79A-9C9AEB1B4FB5", sourceName));
            break;
          // Allocated needs the event to be set to use allocated start times.
          case SiTimingBase.TimePrecedence.Allocated:
            if (!courseVariant.Course.Event.UseAllocatedStartTimes)
              warnings.Add(new Warning("Time Precedence Source is invalid because the Event is not set to use Allocated Start Times.", "Invalid Time Precedence Source", "8378E6EF-6826-4580-B79A-9C9AEB1B4FB5", sourceName));
            break;
        }
      }

      // Between start and finish the only usual source is Punching; anything else is flagged
      // together with the whole order in text form.
      switch (controlNumber)
      {
        case CourseControl.StartControlNumber:
        case CourseControl.FinishControlNumber:
          break;
        default:
          if (!TimePrecedenceHelper.OnlyContainsSource(timePrecedenceOrder, SiTimingBase.TimePrecedence.Punching))
            warnings.Add(new Warning("Time Precedence Source is not usually used outside of Start or Finish.", "Unusual Time Precedence Source", "FE0F1CF9-6A41-4322-9B1B-3922C500759B", TimePrecedenceHelper.ToString(courseVariant.Course.Event, timePrecedenceOrder)));
          break;
      }

      // These two checks are public so the same conditions can be tested without building the full
      // warning list.
      if (CourseControl.AllocatedStartTimesWarning(courseVariant.Course.Event, controlNumber, timePrecedenceOrder))
        warnings.Add(new Warning("Event is set to use Allocated Start Times but Start Time Precedence does not include Allocated.", "Time Precedence does not include Allocated", "AEDF33D9-5186-4D0C-B579-A4203AD0199B"));

      if (CourseControl.RelayStartPrecedenceWarning(courseVariant.Course.Event, controlNumber, timePrecedenceOrder))
        warnings.Add(new Warning("Start Time Precedence does not include both Relay Mass and Prior Leg Finish.", "Time Precedence should include Relay Mass and Prior Lap Finish", "E19E0923-2946-4BAB-B135-ECEAB74AA616"));

      // The stop-control flag is decided by the caller and passed in.
      if (stopControl)
        warnings.Add(new Warning("The Control Master is a stop control which should not be used on a course.", "Stop Control Unexpected", "75FF00AE-5671-4E34-99CA-FBDE9D7C157E"));

      return warnings.ToArray();
    }

    /// <summary>
    /// True only for the start control of an event that uses allocated start times when Allocated
    /// is missing from the precedence order.
    /// </summary>
    public static bool AllocatedStartTimesWarning(Event eventObj, int controlNumber, SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] timePrecedenceOrder)
    {
      return (controlNumber == StartControlNumber && eventObj.UseAllocatedStartTimes && !TimePrecedenceHelper.ContainsSource(timePrecedenceOrder, SiTimingBase.TimePrecedence.Allocated));
    }

    /// <summary>
    /// True for a relay event's start control when either RelayMass or PriorLegFinish is missing
    /// from the precedence order.
    /// </summary>
    public static bool RelayStartPrecedenceWarning(Event eventObj, int controlNumber, SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] timePrecedenceOrder)
    {
      return (eventObj.IsRelay && controlNumber == StartControlNumber && (!TimePrecedenceHelper.ContainsSource(timePrecedenceOrder, SiTimingBase.TimePrecedence.RelayMass) || !TimePrecedenceHelper.ContainsSource(timePrecedenceOrder, SiTimingBase.TimePrecedence.PriorLegFinish)));
    }

    /// <summary>
    /// Renders one penalty band as space-separated parts: "&gt; From", optional "&lt;= To",
    /// optional "Every Repeat", then "Lose n", "Gain n" or "… ALL", and optionally a points
    /// condition. For example, MboScore's first entry gives "&gt; [0] &lt;= [5 min] Every [1 min]
    /// Lose 1", with times formatted by the combined event.
    /// </summary>
    public static string PenaltyDescription(Event eventObj, SiTimingBase.CourseControlConfig.CourseControlScorePenalty penalty)
    {
      string lostOrGained = penalty.IsBonus ? "Gain" : "Lose";

      List<string> result = new List<string>();
      // From is always present, so every description starts with the "> " part.
      result.Add("> " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Calculation, penalty.From));
      if (penalty.To.HasValue)
        result.Add("<= " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Calculation, penalty.To.Value));
      if (penalty.Repeat != null)
        result.Add("Every " + eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Calculation, penalty.Repeat.Value));
      if (penalty.PointsLostOrGained != null)
        result.Add(lostOrGained + " " + penalty.PointsLostOrGained.Value.ToString());
      else
        result.Add(lostOrGained + " ALL");
      // A PointsRequired of -1 becomes "for Clearance", matching the clearance-score rule in
      // CalculateTimeLimitPenalty. Any other value is shown as a minimum number of points.
      if (penalty.PointsRequired != null)
        if (!(penalty.PointsRequired == -1 && penalty.PointsRequired != null))
          result.Add("Min Points: " + penalty.PointsRequired.Value.ToString());
        else
          result.Add("for Clearance");
      return string.Join(" ", result.ToArray());
    }

    /// <summary>
    /// Shifts every ordinary control numbered numberFrom or higher by changeInNumber and saves each
    /// one in the given transaction. The control being edited, the start, the finish and pre- and
    /// post-finish controls are left alone.
    /// </summary>
    public static void CascadeControlNumbers(DataTransaction transaction, CourseVariant courseVariant, int numberFrom, int changeInNumber, Guid controlBeingChangedId)
    {
      List<CourseControl> cascadeControls = new List<CourseControl>();
      // The list keeps the variant's order; only controls strictly between start and finish
      // qualify.
      foreach (CourseControl cc in courseVariant.Controls)
        if (cc.Number > StartControlNumber && cc.Number < FinishControlNumber && cc.Number >= numberFrom && cc.ID != controlBeingChangedId)
          cascadeControls.Add(cc);
      CourseControl[] ccArr = cascadeControls.ToArray();
      // When numbers move up, the list is walked in reverse. With controls in ascending order,
      // each one then moves onto a number already vacated rather than one still held by another
      // control, which SaveValidate would reject as a duplicate. For example, shifting 3, 4 and 5
      // by +1 saves 5→6, then 4→5, then 3→4.
      if (changeInNumber > 0)
        Array.Reverse(ccArr);
      foreach (CourseControl cc in ccArr)
      {
        // A published number moves with the control only when it equals the internal number; a
        // custom published number stays as set.
        if (cc.PublishedNumber != null)
          if (cc.PublishedNumber.Value == cc.Number)
            cc.PublishedNumber += changeInNumber;
        cc.Number += changeInNumber;
        cc.Save(transaction);
      }
    }

    /// <summary>
    /// Transition controls are the only type this rule forbids from carrying points.
    /// </summary>
    public static bool CanHavePoints(ControlType controlType)
    {
      return (controlType & ControlType.Transition) == 0;
    }

    /// <summary>
    /// Replaces all controls of a variant with those described by a complex scoring configuration,
    /// creating or updating a ControlMaster for each. The existing start's time precedence is kept
    /// and reused on the new start.
    /// </summary>
    internal static void ComplexScoringControlsImport(DataTransaction transaction, CourseVariant variant, SiTimingBase.ComplexScoringConfig.Control[] configControls)
    {
      SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] startTimePrecedence = null;
      // A new variant has no stored controls, so there is nothing to delete and no start
      // precedence to keep.
      if (!variant.IsNewRecord)
      {
        CourseControl existingStart = variant.StartControl;
        if (existingStart != null)
          startTimePrecedence = existingStart.TimePrecedence;
        foreach (CourseControl existingControl in variant.Controls)
          existingControl.Delete(transaction, false);
      }

      // A null or empty configuration leaves the variant with no controls once the existing ones
      // are deleted.
      if (configControls != null && configControls.Length > 0)
      {
        bool foundStart = false;
        // Counters give pre-start controls -1, -2, …, ordinary controls 1, 2, … and post-finish
        // controls 1001, 1002, …, in configuration order.
        int nextControlNumber = 1;
        int nextPreStartNumber = 1;
        int nextPostFinishNumber = 1;
        foreach (SiTimingBase.ComplexScoringConfig.Control configControl in configControls)
        {
          // Trimmed to 50 characters, the size of this class's Description field, and the same
          // text is written to the master.
          string controlDescription = configControl.Description ?? string.Empty;
          if (controlDescription.Length > 50)
            controlDescription = controlDescription.Substring(0, 50);

          // The master is found or created by code within the event, and its descriptive settings
          // are overwritten from the configuration on every import.
          ControlMaster master = ControlMaster.FindOrCreate(variant.Course.Event, configControl.Code);
          master.Description = controlDescription;
          master.PunchWindow = configControl.PunchWindow;
          master.Label = configControl.Label;
          master.ThreeLetterWord = configControl.ThreeLetterWord;
          master.NumberStations = configControl.NumberStations;
          master.StationFittingNotes = configControl.StationFittingNotes;
          // Stations are added only to newly created masters, so stations configured by hand on an
          // existing master are kept.
          if (master.IsNewRecord)
          {
            int stationCode;
            // A numeric code becomes the station code, with an extra StageStart or StageFinish
            // station when the hint says start or finish. Otherwise a code starting with "S" or
            // "F" gets a start or finish station with no code.
            if (int.TryParse(configControl.Code, out stationCode))
            {
              master.AddStation(new Base.StationConfigCourse(Base.StationMode.StageControl, stationCode));
              switch (configControl.ControlNumberHint)
              {
                case SiTimingBase.ComplexScoringConfig.ControlNumberHint.Start:
                  master.AddStation(new Base.StationConfigCourse(Base.StationMode.StageStart, stationCode));
                  break;
                case SiTimingBase.ComplexScoringConfig.ControlNumberHint.Finish:
                  master.AddStation(new Base.StationConfigCourse(Base.StationMode.StageFinish, stationCode));
                  break;
              }
            }
            else if (configControl.Code.StartsWith("S"))
              master.AddStation(new Base.StationConfigCourse(Base.StationMode.StageStart));
            else if (configControl.Code.StartsWith("F"))
              master.AddStation(new Base.StationConfigCourse(Base.StationMode.StageFinish));
          }
          master.Save(transaction);

          // Creating the control without the prototype flag adds it to the variant and gives it
          // the default Punching precedence.
          CourseControl newControl = new CourseControl(variant);
          // The number hint sets both the number and a default type: start and finish are
          // mandatory linear, all others Optional | FreeOrder.
          switch (configControl.ControlNumberHint)
          {
            case SiTimingBase.ComplexScoringConfig.ControlNumberHint.PreStart:
              newControl.Number = -nextPreStartNumber++;
              newControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
              break;
            case SiTimingBase.ComplexScoringConfig.ControlNumberHint.Start:
              newControl.Number = StartControlNumber;
              newControl.ControlType = ControlType.None;
              if (startTimePrecedence != null)
                newControl.TimePrecedence = startTimePrecedence;
              foundStart = true;
              break;
            case SiTimingBase.ComplexScoringConfig.ControlNumberHint.Control:
              newControl.Number = nextControlNumber++;
              newControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
              break;
            case SiTimingBase.ComplexScoringConfig.ControlNumberHint.Finish:
              newControl.Number = FinishControlNumber;
              newControl.ControlType = ControlType.None;
              break;
            case SiTimingBase.ComplexScoringConfig.ControlNumberHint.PostFinish:
              newControl.Number = FinishControlNumber + nextPostFinishNumber++;
              newControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
              break;
          }
          // An explicit override replaces the type chosen from the hint.
          if (configControl.ControlTypeOverrideIsMandatoryLinear != null)
          {
            if (configControl.ControlTypeOverrideIsMandatoryLinear.Value)
              newControl.ControlType = ControlType.None;
            else newControl.ControlType = ControlType.Optional | ControlType.FreeOrder;
          }
          newControl.ControlMaster = master;
          newControl.Description = controlDescription;
          newControl.NumberToPunch = configControl.NumberToPunch;
          // Settings are stored only when they were not produced by default.
          if (configControl.ControlSettings.CreatedByDefault == null)
            newControl.complexScoringConfig.Value = configControl.ControlSettings;
        }

        // The start control is required, so when the configuration has none a start is added using
        // a master coded "STA", which is created and saved if it does not exist.
        if (!foundStart)
        {
          ControlMaster startMaster = ControlMaster.FindOrCreate(variant.Course.Event, "STA");
          if (startMaster.IsNewRecord)
          {
            startMaster.Description = "Start";
            startMaster.ShortDescription = "Start";
            startMaster.Save(transaction);
          }
          CourseControl startControl = new CourseControl(variant);
          startControl.Number = StartControlNumber;
          // The start is made Optional only when the event has neither non-download data nor
          // downloads set; both enum values are compared as integers against zero.
          if ((int)variant.Course.Event.UseNonDownloadData == 0 && (int)variant.Course.Event.NumberDownloads == 0)
            startControl.ControlType = ControlType.Optional;
          else startControl.ControlType = ControlType.None;
          startControl.ControlMaster = startMaster;
          if (startTimePrecedence != null)
            startControl.TimePrecedence = startTimePrecedence;
          // The added start gets explicit complex scoring settings containing only a StartControl
          // element.
          SiTimingBase.ComplexScoringConfig.ControlSettings startSettings = new SiTimingBase.ComplexScoringConfig.ControlSettings();
          startSettings.StartControl = new SiTimingBase.ComplexScoringConfig.StartControl();
          startControl.complexScoringConfig.Value = startSettings;
        }
      }
    }

    #endregion

    #region Retired Fields

    /// <summary>
    /// Holds field definitions and conversions for columns that patches remove or replace.
    /// </summary>
    private RetiredFields retiredFields;

    /// <summary>
    /// Owns the definitions of columns that later patches drop. It reads their old values in
    /// ConvertOldFieldsPreSave and creates the patches that move or drop them.
    /// </summary>
    private class RetiredFields
    {
      private CourseControl courseControl;
      private DataFieldGuid courseId;
      private DataFieldStringNullable variationName;
      private DataFieldTimeOldNullable massStartTime;
      private DataFieldTimeOldNullable excludedLimit;
      private DataFieldTimeOldNullable missedPenalty;
      private DataFieldTimeOldNullable visitedBonus;
      private DataFieldTimeOldNullable minLegTime;

      public RetiredFields(CourseControl courseControl)
      {
        this.courseControl = courseControl;
        this.courseId = new DataFieldGuid(this.courseControl, "CourseID", courseControl.CourseVariant.Course);
        // Setting PatchNumberRetired to 268 ties these two fields to patch 268, which drops both.
        this.courseId.PatchNumberRetired = 268;
        this.variationName = new DataFieldStringNullable(this.courseControl, "VariationName", 10, false);
        this.variationName.PatchNumberRetired = 268;
        this.massStartTime = new DataFieldTimeOldNullable(this.courseControl, "MassRestartTime", 280, false);
        this.excludedLimit = new DataFieldTimeOldNullable(this.courseControl, "ExcludedLimit", 328, false);
        this.missedPenalty = new DataFieldTimeOldNullable(this.courseControl, "MissedPenalty", 328, false);
        this.visitedBonus = new DataFieldTimeOldNullable(this.courseControl, "VisitedBonus", 328, false);
        this.minLegTime = new DataFieldTimeOldNullable(this.courseControl, "MinLegTime", 328, false);
      }

      /// <summary>
      /// Patches are returned in ascending number; patch 262 has no action of its own.
      /// </summary>
      public Database.Patch[] GetPatches()
      {
        List<Database.Patch> patches = new List<Database.Patch>();
        patches.Add(courseControl.CreatePatch(262));
        // 268 drops the course and variation-name columns, whose job is taken by CourseVariantID,
        // which patch 266 fills.
        patches.Add(courseControl.CreatePatch(268, delegate(DataTransaction transaction)
        {
          courseId.DropField(transaction);
          variationName.DropField(transaction);
        }));
        // 270 re-saves every control on points courses, which runs ConvertOldFieldsPreSave on
        // each.
        patches.Add(courseControl.CreatePatch(270, ConvertScorePointsPatch));
        patches.Add(courseControl.CreatePatch(280, massStartTime.DropField));
        // For each time field, the new column is created and filled by SQL from the old value, and
        // only then is the old column dropped, so no value is lost.
        patches.Add(courseControl.CreatePatch(328, delegate(DataTransaction transaction)
        {
          courseControl.excludedTimeLimit.CreateField(transaction, delegate()
          {
            return excludedLimit.SqlToNewTimeField(courseControl.excludedTimeLimit);
          });
          excludedLimit.DropField(transaction);

          courseControl.missedTimePenalty.CreateField(transaction, delegate()
          {
            return missedPenalty.SqlToNewTimeField(courseControl.missedTimePenalty);
          });
          missedPenalty.DropField(transaction);

          courseControl.visitedTimeBonus.CreateField(transaction, delegate()
          {
            return visitedBonus.SqlToNewTimeField(courseControl.visitedTimeBonus);
          });
          visitedBonus.DropField(transaction);

          courseControl.minimumLegTime.CreateField(transaction, delegate()
          {
            return minLegTime.SqlToNewTimeField(courseControl.minimumLegTime);
          });
          minLegTime.DropField(transaction);
        }));
        return patches.ToArray();
      }

      /// <summary>
      /// Walks every combined event, event, points course and control of the course's only variant,
      /// and saves each control so the save-time conversion applies.
      /// </summary>
      private void ConvertScorePointsPatch(DataTransaction transaction)
      {
        foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(courseControl.Database))
          foreach (Event eventObj in combinedEvent.Events)
            foreach (Course course in Course.GetCoursesForEvent(eventObj))
              if (course.ResultMethod == ResultMethod.Points)
                foreach (CourseControl cc in course.OnlyVariant.Controls)
                  cc.Save(transaction);
      }

      /// <summary>
      /// Builds an UPDATE that fills CourseVariantID by joining each control to the variant with
      /// the same course ID and variant name. ISNULL(…, '') makes a null name match an empty one.
      /// </summary>
      public string CourseVariantDefaultValueSql()
      {
        CourseVariant.CourseVariantPrototype courseVariant = new CourseVariant.CourseVariantPrototype(courseControl.CourseVariant.Course);
        return "UPDATE " + courseControl.TableName + " SET " + courseControl.courseVariantId.SqlName + " = " + courseVariant.Id.SqlName + " FROM " + courseVariant.Prototype.TableName + " WHERE " + courseVariant.CourseId.SqlName + " = " + courseId.SqlName + " AND ISNULL(" + courseVariant.VariantName.SqlName + ", '') = ISNULL(" + variationName.SqlName + ", '')";
      }

      /// <summary>
      /// Runs before each save and moves data from old fields and formats into current ones. Each
      /// step checks a database patch number or a null target, so re-running it leaves converted
      /// data unchanged.
      /// </summary>
      public void ConvertOldFieldsPreSave(DataTransaction transaction)
      {
        // Set only for controls created by CreateWithCourseForRestoreOldBackup. The control is
        // moved from its placeholder variant to the variant of the backup course whose name
        // matches.
        if (courseControl.courseFromOldBackup != null)
        {
          courseControl.CourseVariant.RemoveControl(courseControl);

          // A null variation name is treated as empty, so it matches a variant whose name is
          // empty.
          string variationName = this.variationName.Value ?? string.Empty;
          CourseVariant foundVariant = null;
          foreach (CourseVariant variant in courseControl.courseFromOldBackup.Variants)
            if (variant.VariantName == variationName)
            {
              foundVariant = variant;
              break;
            }

          // If no variant matches, one is created and saved with that name, so the control always
          // ends up on a real variant.
          if (foundVariant == null)
          {
            foundVariant = new CourseVariant(courseControl.courseFromOldBackup);
            foundVariant.VariantName = variationName;
            foundVariant.Save(transaction);
          }

          courseControl.courseVariant = foundVariant;
          courseControl.courseVariantId.Value = foundVariant.ID;
          foundVariant.AddControl(courseControl);
        }

        // On staged courses, a Transition control has its Segment flag toggled. It is an
        // XOR, so a control that already had Segment has it cleared.
        if (courseControl.CourseVariant.Course.UseStages && (courseControl.ControlType & ControlType.Transition) > 0)
          courseControl.ControlType ^= ControlType.Segment;

        // From patch 261 onward on points courses, a zero ScorePoints is replaced by the value
        // read from the old XML, when one was found.
        if (courseControl.Database.DatabasePatchNumber >= 261 && courseControl.CourseVariant.Course.ResultMethod == ResultMethod.Points)
          if (courseControl.oldScorePointsXml != null && courseControl.ScorePoints == 0) // problems with setting complex scoring one in 4.405, and it did not revert to zero after upgrade, but 4.406 fixed this but didn't ignore
            courseControl.ScorePoints = courseControl.oldScorePointsXml.Value;

        // From patch 276 onward, a control whose precedence container is missing is given an order
        // built from the event's retired settings and this control's number.
        if (courseControl.Database.DatabasePatchNumber >= 276 && courseControl.courseControlConfig.Value.CourseControlTimePrecedences == null)
        {
          SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] t;
          switch (courseControl.Number)
          {
            case CourseControl.StartControlNumber:
              t = courseControl.CourseVariant.Course.Event.RetiredFields.StartTimePrecedenceForConversion;
              // At the start, each Mass entry is replaced by a Mass entry carrying this control's
              // mass start time, or dropped when there is none. Other entries keep their order.
              if (TimePrecedenceHelper.ContainsSource(t, SiTimingBase.TimePrecedence.Mass))
              {
                List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence> n = new List<CourseControlConfig.CourseControlTimePrecedence>();
                foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedence ptc in t)
                {
                  if (ptc.Source != SiTimingBase.TimePrecedence.Mass)
                    n.Add(ptc);
                  else if (massStartTime.Value != null)
                  {
                    SiTimingBase.CourseControlConfig.CourseControlTimePrecedence p = TimePrecedenceHelper.CreatePrecedence(SiTimingBase.TimePrecedence.Mass);
                    p.MassStartTime = massStartTime.Value.Value;
                    n.Add(p);
                  }
                }
                t = n.ToArray();
              }
              break;
            case CourseControl.FinishControlNumber:
              // At the finish, the event's finish order is used as it is.
              t = courseControl.CourseVariant.Course.Event.RetiredFields.FinishTimePrecedenceForConversion;
              break;
            default:
              // Elsewhere: a mass start time gives Mass alone; otherwise a master with a beacon
              // window gives BeaconMiniMassStart followed by Punching (Never); otherwise Punching
              // (Never) alone.
              List<SiTimingBase.CourseControlConfig.CourseControlTimePrecedence> o = new List<CourseControlConfig.CourseControlTimePrecedence>();
              if (massStartTime.Value != null)
              {
                SiTimingBase.CourseControlConfig.CourseControlTimePrecedence massPrecedence = TimePrecedenceHelper.CreatePrecedence(SiTimingBase.TimePrecedence.Mass);
                massPrecedence.MassStartTime = massStartTime.Value.Value;
                o.Add(massPrecedence);
              }
              else if (courseControl.ControlMaster.BeaconMiniMassStartWindow != null)
              {
                o.Add(TimePrecedenceHelper.CreatePrecedence(SiTimingBase.TimePrecedence.BeaconMiniMassStart));
                o.Add(TimePrecedenceHelper.CreatePunchingPrecedence(SiTimingBase.CourseControlConfig.TimePrecedencePriority.Never));
              }
              else
                o.Add(TimePrecedenceHelper.CreatePunchingPrecedence(SiTimingBase.CourseControlConfig.TimePrecedencePriority.Never));
              t = o.ToArray();
              break;
          }
          // The container must exist before the setter runs, because the TimePrecedence setter
          // writes into it.
          courseControl.courseControlConfig.Value.CourseControlTimePrecedences = new CourseControlConfig.CourseControlConfigCourseControlTimePrecedences();
          courseControl.TimePrecedence = t;
        }

        // Each time value is copied only when the new field is still empty and the database is at
        // patch 328 or later.
        if (excludedLimit.Value != null && courseControl.excludedTimeLimit.Value == null && courseControl.Database.DatabasePatchNumber >= 328)
          courseControl.excludedTimeLimit.Value = excludedLimit.Value;
        if (missedPenalty.Value != null && courseControl.missedTimePenalty.Value == null && courseControl.Database.DatabasePatchNumber >= 328)
          courseControl.missedTimePenalty.Value = missedPenalty.Value;
        if (visitedBonus.Value != null && courseControl.visitedTimeBonus.Value == null && courseControl.Database.DatabasePatchNumber >= 328)
          courseControl.visitedTimeBonus.Value = visitedBonus.Value;
        if (minLegTime.Value != null && courseControl.minimumLegTime.Value == null && courseControl.Database.DatabasePatchNumber >= 328)
          courseControl.minimumLegTime.Value = minLegTime.Value;
      }
    }

    #endregion

    #region DataFields

    /// <summary>
    /// Each DataField is bound to a column of the CourseControl table by the constructor.
    /// </summary>
    private DataFieldGuid controlMasterId;
    private DataFieldInt number;
    private DataFieldIntNullable publishedNumber;
    private DataFieldInt controlType;
    private DataFieldInt excludeFromTime;
    private DataFieldStringNullable discipline;
    private DataFieldBoolean hideControlResults;
    private DataFieldXml<SiTimingBase.CourseControlConfig.CourseControlConfig> courseControlConfig;
    private DataFieldStringNullable activities;
    private DataFieldStringNullable description;
    private DataFieldBoolean liveEventUpdate;
    private DataFieldIntNullable numberToPunch;
    private DataFieldXml<SiTimingBase.ComplexScoringConfig.ControlSettings> complexScoringConfig;
    private DataFieldStringNullable stageName;
    private DataFieldInt scorePoints;
    private DataFieldGuid courseVariantId;
    private DataFieldBoolean identifierControl;
    private DataFieldTimeNullable excludedTimeLimit;
    private DataFieldTimeNullable missedTimePenalty;
    private DataFieldTimeNullable visitedTimeBonus;
    private DataFieldTimeNullable minimumLegTime;

    /// <summary>
    /// index1 covers CourseVariantID plus Number; index2 covers ControlMasterID.
    /// </summary>
    private DataIndex index1, index2;

    #endregion

    #region Construction

    /// <summary>
    /// Builds every field and index; a prototype stops there, while a real control is also
    /// registered with its variant and given a starting configuration.
    /// </summary>
    public CourseControl(CourseVariant courseVariant, bool isPrototype = false)
      : base(courseVariant.Database, "CourseControl", true)
    {
      this.courseVariant = courseVariant;

      retiredFields = new RetiredFields(this);

      // The reference field is given a prototype ControlMaster of the same event.
      controlMasterId = new DataFieldGuid(this, "ControlMasterID", new ControlMaster(courseVariant.Course.Event, isPrototype: true));
      number = new DataFieldInt(this, "Number", null, false);
      publishedNumber = new DataFieldIntNullable(this, "PublishedNumber");
      controlType = new DataFieldInt(this, "ControlType", 0, false);
      excludeFromTime = new DataFieldInt(this, "ExcludeFromTime", 0, false);
      discipline = new DataFieldStringNullable(this, "Discipline", 10);
      hideControlResults = new DataFieldBoolean(this, "HideControlResults", false);
      // SetOldName gives the column's earlier name and the patch number at which the rename
      // happens.
      hideControlResults.SetOldName("LiveEventHideControl", 272);
      // The pre-deserialise hook rewrites the raw XML before parsing, and the post hook ensures a
      // configuration object exists afterwards.
      courseControlConfig = new DataFieldXml<SiTimingBase.CourseControlConfig.CourseControlConfig>(this, "CourseControlConfig", "CourseControlConfig.xsd", CourseControlConfigPreDeserialise, CourseControlConfigPostDeserialise);
      courseControlConfig.SetOldName("CourseControlCheckingConfig", 399);
      activities = new DataFieldStringNullable(this, "Activities", ActivitiesConstants.FieldSizeRequired);
      activities.SetOldName("SubStages", 200);
      description = new DataFieldStringNullable(this, "Description", 50);
      liveEventUpdate = new DataFieldBoolean(this, "LiveEventUpdate", false);
      numberToPunch = new DataFieldIntNullable(this, "NumberToPunch");
      complexScoringConfig = new DataFieldXml<SiTimingBase.ComplexScoringConfig.ControlSettings>(this, "ComplexScoringConfig", "ComplexScoringConfig.xsd", ComplexScoringConfigPreDeserialise);
      complexScoringConfig.SetOldName("TRSConfig", 237);
      stageName = new DataFieldStringNullable(this, "StageName", 30);
      scorePoints = new DataFieldInt(this, "ScorePoints", 0, false);
      // PatchNumberCreated ties the column to the patch that adds it, here 261, which GetPatches
      // creates with scorePoints.CreateField.
      scorePoints.PatchNumberCreated = 261;
      courseVariantId = new DataFieldGuid(this, "CourseVariantID", courseVariant);
      // The variant ID is set at once, so even a prototype refers to its variant.
      courseVariantId.Value = courseVariant.ID;
      courseVariantId.PatchNumberCreated = 265;
      identifierControl = new DataFieldBoolean(this, "IdentifierControl", false);
      identifierControl.PatchNumberCreated = 273;
      excludedTimeLimit = new DataFieldTimeNullable(this, "ExcludedTimeLimit");
      excludedTimeLimit.PatchNumberCreated = 328;
      missedTimePenalty = new DataFieldTimeNullable(this, "MissedTimePenalty");
      missedTimePenalty.PatchNumberCreated = 328;
      visitedTimeBonus = new DataFieldTimeNullable(this, "VisitedTimeBonus");
      visitedTimeBonus.PatchNumberCreated = 328;
      minimumLegTime = new DataFieldTimeNullable(this, "MinimumLegTime");
      minimumLegTime.PatchNumberCreated = 328;

      index1 = new DataIndex(this, 1, true, courseVariantId, number);
      index2 = new DataIndex(this, 2, true, controlMasterId);

      // Only non-prototype controls join the variant's list. PostDeserialise must run before the
      // container is set, because a fresh record has no configuration object yet.
      if (!isPrototype)
      {
        courseVariant.AddControl(this);
        CourseControlConfigPostDeserialise();
        // Every new control starts with the single entry Punching (Never), which satisfies
        // SaveValidate's rule that the precedence must not be empty.
        courseControlConfig.Value.CourseControlTimePrecedences = new CourseControlConfig.CourseControlConfigCourseControlTimePrecedences();
        TimePrecedence = new SiTimingBase.CourseControlConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(CourseControlConfig.TimePrecedencePriority.Never) };
      }
    }

    /// <summary>
    /// Gives access to the field definitions of a control that is never added to a variant, so
    /// callers can use the column names.
    /// </summary>
    internal class CourseControlPrototype
    {
      private CourseControl proto;
      public CourseControlPrototype(CourseVariant courseVariant)
      {
        this.proto = new CourseControl(courseVariant, isPrototype: true);
      }

      public CourseControl Prototype
      {
        get { return proto; }
      }

      public DataField CourseVariantId
      {
        get { return proto.courseVariantId; }
      }

      public DataField ControlMasterId
      {
        get { return proto.controlMasterId; }
      }
    }

    /// <summary>
    /// Score points found in old team-size XML during the last deserialise; null when none was
    /// found.
    /// </summary>
    private int? oldScorePointsXml = null;

    /// <summary>
    /// Rewrites raw configuration XML into the current element and attribute forms before it is
    /// parsed. It also records old score points as a side effect. Null or empty input is returned
    /// unchanged.
    /// </summary>
    private string CourseControlConfigPreDeserialise(string configRaw)
    {
      oldScorePointsXml = null;

      if (!string.IsNullOrEmpty(configRaw))
      {
        // The old root name is renamed to the current one wherever it appears.
        if (configRaw.Contains("CourseControlCheckingConfig"))
          configRaw = configRaw.Replace("CourseControlCheckingConfig", "CourseControlConfig");

        // remove speed weighting, no longer used for anything
        if (configRaw.Contains("CurrentSpeedWeighting=\""))
        {
          // Only the first CurrentSpeedWeighting attribute is cut out, up to its closing quote.
          // For example, `a CurrentSpeedWeighting="1.5" b` becomes `a  b`.
          string before = configRaw.Substring(0, configRaw.IndexOf("CurrentSpeedWeighting=\""));
          string after = configRaw.Substring(before.Length + "CurrentSpeedWeighting=\"".Length);
          after = after.Substring(after.IndexOf("\"") + 1);
          configRaw = before + after;
        }

        // A true StageVoid becomes StageVoidWord="Void"; a false one is simply removed.
        if (configRaw.Contains("StageVoid="))
        {
          configRaw = configRaw.Replace("StageVoid=\"true\"", "StageVoidWord=\"Void\"");
          configRaw = configRaw.Replace("StageVoid=\"false\"", string.Empty);
        }

        // The self-closing zero team size has no closing tag, so it is removed first; the loop
        // below looks for a closing tag.
        if (configRaw.Contains("<CourseControlTeamSize TeamSize=\"0\" />"))
          configRaw = configRaw.Replace("<CourseControlTeamSize TeamSize=\"0\" />", string.Empty);

        // Removes each remaining team-size block in turn, from its opening tag through
        // "</CourseControlTeamSize>". The length added, 21 + 3, is exactly that closing tag's 24
        // characters.
        while (configRaw.Contains("CourseControlTeamSize"))
        {
          string before = configRaw.Substring(0, configRaw.IndexOf("<CourseControlTeamSize"));
          string after = configRaw.Substring(before.Length);
          string teamSizeXml = after.Substring(0, after.IndexOf("</CourseControlTeamSize>") + "CourseControlTeamSize".Length + 3);
          configRaw = before + after.Substring(teamSizeXml.Length);

          if (oldScorePointsXml == null) // because there are 4 of these, possibly, and only want the first one
          {
            // older format saved score points with CourseControlTeamSize
            System.Xml.XmlDocument oldDoc = Base.XML.loadDocumentFromString(teamSizeXml);
            // Reads ScorePoints from CourseControlNumberPunched elements in the removed block; the
            // first non-zero value that parses wins.
            foreach (System.Xml.XmlElement ele in oldDoc.DocumentElement.GetElementsByTagName("CourseControlNumberPunched"))
            {
              string pointsStr = Base.XML.getAttributeValue(ele, string.Empty, "ScorePoints");
              if (!string.IsNullOrEmpty(pointsStr))
              {
                decimal points;
                if (decimal.TryParse(pointsStr, out points))
                  if (points != 0)
                  {
                    // Rounded down, so "7.9" gives 7 and "-2.5" gives -3.
                    oldScorePointsXml = (int)Math.Floor(points);
                    break;
                  }
              }
            }
          }
        }

        // Attributes that hold whole seconds, each rewritten to its name without "Seconds" in
        // clock form.
        string[] timeAttributeIDArr = new string[] {
          "TimeLimitSeconds", // can't just use TimeLimit, because CourseControlChecking also has TimeLimit
          "SecondsFrom",
          "SecondsTo",
          "SecondsRepeat"
        };
        for (int i = 0; i < timeAttributeIDArr.Length; i++)
        {
          string searchId = timeAttributeIDArr[i];
          string searchIdOld = searchId + "=\"";
          string replacement = searchId.Replace("Seconds", string.Empty);
          // Loops because an attribute may appear many times. The rewritten name lacks "Seconds",
          // so each pass removes one match and the loop ends. A value that is not an integer makes
          // int.Parse throw.
          while (configRaw.Contains(searchIdOld))
          {
            string before = configRaw.Substring(0, configRaw.IndexOf(searchIdOld));
            string after = configRaw.Substring(before.Length + searchIdOld.Length);
            string secondsStr = after.Substring(0, after.IndexOf("\""));
            after = after.Substring(secondsStr.Length + 1);
            // For example, SecondsFrom="90000" is 1 day and 1 hour, giving From set to one hour in
            // HH:MM:SS plus FromDays="1". SecondsFrom="-60" gives one minute plus
            // FromIsNegative="true".
            TimeSpan ts = TimeSpan.FromSeconds(int.Parse(secondsStr));
            bool isNegative = false;
            if (ts < TimeSpan.Zero)
            {
              isNegative = true;
              ts = -ts;
            }
            // Whole days are split off, so the clock part stays under 24 hours and the days go
            // into a separate attribute.
            int days = (int)Math.Floor(ts.TotalDays);
            ts = ts - TimeSpan.FromDays(days);
            configRaw = before + replacement + "=\"" + Base.TimeFunctions.TimeSpanToTime(ts, "HH:MM:SS", false);
            if (days > 0)
              configRaw += "\" " + replacement + "Days=\"" + days.ToString(); // extra bit done after so it is easy to check for attribute above
            if (isNegative)
              configRaw += "\" " + replacement + "IsNegative=\"true";
            configRaw += "\"" + after;
          }
        }

        // The precedence source name PriorLapFinish is rewritten to PriorLegFinish, which
        // GetWarnings and RelayStartPrecedenceWarning use.
        if (configRaw.Contains("Source=\"PriorLapFinish\""))
          configRaw = configRaw.Replace("Source=\"PriorLapFinish\"", "Source=\"PriorLegFinish\"");
      }

      return configRaw;
    }

    private void CourseControlConfigPostDeserialise()
    {
      if (courseControlConfig.Value == null)
        courseControlConfig.Value = new CourseControlConfig.CourseControlConfig();
    }

    /// <summary>
    /// Renames old complex scoring element and attribute names in the raw XML: StartIsStageStart
    /// becomes StartAutomatically, and FailStage tags become Fail tags.
    /// </summary>
    private string ComplexScoringConfigPreDeserialise(string configRaw)
    {
      if (!string.IsNullOrEmpty(configRaw))
      {
        if (configRaw.Contains("StartIsStageStart=\""))
          configRaw = configRaw.Replace("StartIsStageStart=\"", "StartAutomatically=\"");

        if (configRaw.Contains("<FailStage"))
          configRaw = configRaw.Replace("<FailStage", "<Fail");

        if (configRaw.Contains("</FailStage"))
          configRaw = configRaw.Replace("</FailStage", "</Fail");
      }
      return configRaw;
    }

    /// <summary>
    /// After a stored record is read, the cached master is resolved from the event by ID and the
    /// control joins its variant's list. Both are needed before properties such as ControlMaster or
    /// IsStageStart can be used.
    /// </summary>
    protected override void AfterLoadRecord()
    {
      base.AfterLoadRecord();
      controlMaster = this.CourseVariant.Course.Event.GetControlMasterById(controlMasterId.Value);
      this.CourseVariant.AddControl(this);
    }

    /// <summary>
    /// Returns null, so the control has no child collections.
    /// </summary>
    public override DataCollection[] Collections
    {
      get { return null; }
    }

    #endregion

    #region General

    /// <summary>
    /// Non-null only for controls built by CreateWithCourseForRestoreOldBackup.
    /// </summary>
    private Course courseFromOldBackup;

    /// <summary>
    /// Builds a placeholder control on a prototype variant. The remembered course lets
    /// ConvertOldFieldsPreSave move the control to the correct variant once its variation name is
    /// known.
    /// </summary>
    internal static CourseControl CreateWithCourseForRestoreOldBackup(Course course)
    {
      return new CourseControl(new CourseVariant(course, isPrototype: true), isPrototype: true) { courseFromOldBackup = course };
    }

    private CourseVariant courseVariant;

    /// <summary>
    /// The variant is this record's parent in the data model.
    /// </summary>
    protected override DataTable ParentObject
    {
      get { return courseVariant; }
    }

    public CourseVariant CourseVariant
    {
      get { return courseVariant; }
    }

    private ControlMaster controlMaster;

    /// <summary>
    /// The ID field and the cached object are set together so they stay in step; a null value
    /// throws a NullReferenceException when its ID is read.
    /// </summary>
    public ControlMaster ControlMaster
    {
      get { return controlMaster; }
      set
      {
        controlMasterId.Value = value.ID;
        controlMaster = value;
      }
    }

    /// <summary>
    /// Interim results apply only when the master has them and this control is not free order.
    /// </summary>
    private bool InterimResults
    {
      get { return this.ControlMaster.InterimResults && !this.ControlType.HasFlag(ControlType.FreeOrder); }
    }

    /// <summary>
    /// Identifies which visit to a master this control is, for interim results. Returns null when
    /// interim results do not apply.
    /// </summary>
    public ControlMasterInterimResultVisit ControlMasterInterimResultVisit
    {
      get
      {
        if (!InterimResults)
          return null;
        // need to get visit number from course
        CourseControl[] interimControlsSameMaster = Array.FindAll<CourseControl>(CourseVariant.Controls, delegate(CourseControl findCourseControl)
        {
          return findCourseControl.ControlMaster == this.ControlMaster && findCourseControl.InterimResults;
        });
        // A master used once gets no visit number; used more than once, visits are numbered from 1
        // in the variant's control order. For example, a master at controls 3 and 8 gives 3 visit
        // 1 and 8 visit 2.
        if (interimControlsSameMaster.Length == 1)
          return new ControlMasterInterimResultVisit(this.ControlMaster, this.Number == FinishControlNumber, null);
        else
        {
          for (int i = 0; i < interimControlsSameMaster.Length; i++)
            if (interimControlsSameMaster[i] == this)
              return new ControlMasterInterimResultVisit(this.ControlMaster, this.Number == FinishControlNumber, i + 1);
          // Reached only if this control is not in its own variant's list.
          throw new InvalidOperationException("Cannot find the current interim control on the variant.");
        }
      }
    }

    /// <summary>
    /// Record text uses the display number, such as "S", "F+1" or "12".
    /// </summary>
    public override string RecordRepresentation
    {
      get { return ConvertNumberForPresentation(Number); }
    }

    public int Number
    {
      get { return number.Value; }
      set { number.Value = value; }
    }

    /// <summary>
    /// A stored 2 is read as Excluded. The setter writes the enum's own value, so it writes 1 for
    /// Excluded.
    /// </summary>
    public LegTimeExcluded ExcludeFromTime
    {
      get
      {
        if (excludeFromTime.Value == 2)
          return LegTimeExcluded.Excluded;
        else return (LegTimeExcluded)excludeFromTime.Value;
      }
      set { excludeFromTime.Value = (int)value; }
    }

    /// <summary>
    /// Only relevant when ExcludeFromTime is not no.  When calculating competitor's time on course, this limit is used to cap that time.  Seconds.  NULL if not configured.
    /// </summary>
    public TimeSpan? ExcludedLimit
    {
      get { return excludedTimeLimit.Value; }
      set { excludedTimeLimit.Value = value; }
    }

    public ControlType ControlType
    {
      get { return (ControlType)controlType.Value; }
      set { controlType.Value = (int)value; }
    }

    /// <summary>
    /// This is measured in seconds FROM the start time (of the start control).
    /// </summary>
    public TimeSpan? BlockPunchesBefore
    {
      get { return courseControlConfig.Value.BlockPunchesBefore; }
      set { courseControlConfig.Value.BlockPunchesBefore = value; }
    }

    /// <summary>
    /// This is measured in seconds FROM the finish time (of the finish control).
    /// </summary>
    public TimeSpan? BlockPunchesAfter
    {
      get { return courseControlConfig.Value.BlockPunchesAfter; }
      set { courseControlConfig.Value.BlockPunchesAfter = value; }
    }

    public CourseControlConfig.CourseControlTimeLimit TimeLimitConfig
    {
      get { return courseControlConfig.Value.CourseControlTimeLimit; }
      set { courseControlConfig.Value.CourseControlTimeLimit = value; }
    }

    public CourseControlConfig.CourseControlMultiRun MultiRunConfig
    {
      get { return courseControlConfig.Value.CourseControlMultiRun; }
      set { courseControlConfig.Value.CourseControlMultiRun = value; }
    }

    public CourseControlConfig.CourseControlETA ETAConfig
    {
      get { return courseControlConfig.Value.CourseControlETA; }
      set { courseControlConfig.Value.CourseControlETA = value; }
    }

    /// <summary>
    /// Returns null on courses without stages. Otherwise the getter creates the configuration and
    /// stage objects when they are missing, so reading it can change the stored XML.
    /// </summary>
    public CourseControlConfig.CourseControlStage StageConfig
    {
      get
      {
        if (!this.CourseVariant.Course.UseStages)
          return null;

        if (courseControlConfig.Value == null)
          courseControlConfig.Value = new CourseControlConfig.CourseControlConfig();

        if (courseControlConfig.Value.CourseControlStage == null)
          courseControlConfig.Value.CourseControlStage = new CourseControlConfig.CourseControlStage();

        return courseControlConfig.Value.CourseControlStage;
      }
    }

    /// <summary>
    /// The points attained by the competitor if they punch this control.  If a control occurs multiple times in the 
    /// competitor's punches then the highest number of points is selected which leads to the lowest number of legs 
    /// needed.  A finish control can also have scorePoints defined, which is considered in the same way, e.g. using a 
    /// BikeO style of scorePoints, would be to have a nominal scorePoints of 100 (that sort of thing).
    /// </summary>
    public int ScorePoints
    {
      get { return scorePoints.Value; }
      set { scorePoints.Value = value; }
    }

    internal struct PenaltyPointsWithLoseAll
    {
      public decimal PenaltyPoints;
      public bool LoseAll;
    }

    /// <summary>
    /// Adds up the penalty or bonus points for a total time against this control's time limit by
    /// walking the penalty bands in list order. A result with LoseAll set means all totalPoints are
    /// lost.
    /// </summary>
    internal PenaltyPointsWithLoseAll CalculateTimeLimitPenalty(TimeSpan totalTime, decimal totalPoints, decimal clearanceScore)
    {
      PenaltyPointsWithLoseAll result = new PenaltyPointsWithLoseAll();
      result.PenaltyPoints = 0;
      result.LoseAll = false;

      // Set when any lose-all band is visited. Because the loop only breaks at a lose-all band,
      // this equals "the list has a lose-all band".
      bool findLoseAll = false;
      // TimeLimitConfig and its penalty list are read without null checks.
      foreach (CourseControlConfig.CourseControlScorePenalty pen in TimeLimitConfig.CourseControlScorePenalty)
      {
        if (pen.PointsLostOrGained == null)
          findLoseAll = true;
        // over is the time beyond the band's start. With a 60-minute limit, a From of 5 minutes
        // and a total of 67 minutes, over is 2 minutes.
        TimeSpan over = totalTime - (TimeLimitConfig.TimeLimit + pen.From);
        // For bonuses the sign flips, so over is how far the total is below limit + From; a finish
        // 3.5 minutes early gives over = 3.5 minutes.
        if (pen.IsBonus)
          over = -over;
        if (over > TimeSpan.Zero)
        {
          bool doesApply;
          // A null PointsRequired always applies; -1 applies when the clearance score is reached;
          // any other value is a minimum on totalPoints.
          if (pen.PointsRequired == null)
            doesApply = true;
          else if (pen.PointsRequired == -1 && pen.PointsRequired != null)
            doesApply = (totalPoints >= clearanceScore);
          else doesApply = (totalPoints >= pen.PointsRequired);
          if (doesApply)
          {
            // A lose-all band sets the penalty to every point and stops, so bands listed after it
            // are never applied.
            if (pen.PointsLostOrGained == null)
            {
              result.PenaltyPoints = totalPoints;
              result.LoseAll = true;
              break;
            }
            else
            {
              decimal ptsLost = pen.PointsLostOrGained.Value;
              if (pen.IsBonus)
                ptsLost = -ptsLost;
              // Without Repeat the band's points count once; bonus points are negated so they
              // reduce the penalty.
              if (pen.Repeat == null)
                result.PenaltyPoints += ptsLost;
              else
              {
                // repeat
                if (pen.To != null)
                {
                  // A closed band caps over at its width. In MboScore, 67 minutes against a
                  // 60-minute limit gives the 0–5 band 5 minutes, 5 × 1 = 5 points, and the 5–10
                  // band 2 minutes, 2 × 2 = 4 points, for a total of 9.
                  TimeSpan deltaTo = pen.To.Value - pen.From;
                  if (pen.IsBonus)
                    deltaTo = -deltaTo;
                  if (over > deltaTo)
                    over = deltaTo;
                }
                double times = (over.TotalSeconds / pen.Repeat.Value.TotalSeconds);
                int timesMult; // closest whole number, but floors and ceilings depend on bonus or not - biggest bonus, smallest penalty
                // Bonuses round the count down and penalties round it up. So 30 seconds over loses
                // a whole repeat, while 3.5 minutes early earns only 3 bonus repeats.
                if (pen.IsBonus)
                  timesMult = (int)Math.Floor(times);
                else timesMult = (int)Math.Ceiling(times);
                result.PenaltyPoints += timesMult * ptsLost;
              }
            }
          }
        }
      }

      // A penalty larger than the points held is capped at all points, but only when a lose-all
      // band exists. Otherwise the penalty may exceed totalPoints.
      if (result.PenaltyPoints > totalPoints)
        if (findLoseAll)
        {
          result.PenaltyPoints = totalPoints;
          result.LoseAll = true;
        }
      return result;
    }

    /// <summary>
    /// This is the related 'section' of the event, so the Start, the Finish and all controls inbetween.  Controls on the same section all have the same section name, ultimately used for multi-day handling (section is transferred across usually).
    /// 
    /// There must be exactly one BeginSection (on the Start control) and one EndSection (on the Finish control) for the Section to be valid.
    /// BeginSection and EndSection need to have valid section names.
    /// </summary>
    public string StageName
    {
      get { return stageName.Value; }
      set { stageName.Value = value; }
    }

    /// <summary>
    /// True only for the first control, in variant order, with this stage name. False without
    /// stages or without a name.
    /// </summary>
    public bool IsStageStart
    {
      get
      {
        if (!CourseVariant.Course.UseStages || string.IsNullOrEmpty(StageName))
          return false;
        foreach (CourseControl control in CourseVariant.Controls)
          if (control.StageName == StageName)
            return control == this;
        return false;
      }
    }

    /// <summary>
    /// The leg from the previous control's published code to this one, within a stage. There is no
    /// leg for the first control, a stage start, an excluded leg, or a finish that directly follows
    /// its stage's start.
    /// </summary>
    public LegTimeHelper.Leg StageSectorLeg
    {
      get
      {
        if (!this.CourseVariant.Course.UseStages || string.IsNullOrEmpty(StageName))
          return null;
        if (IsStageStart || ExcludeFromTime != LegTimeExcluded.No)
          return null;

        CourseControl[] allControls = this.CourseVariant.Controls;
        // The loop starts at 1, so the variant's first control never gets a leg.
        for (int i = 1; i < allControls.Length; i++)
          if (allControls[i] == this)
          {
            if (IsStageFinish && allControls[i - 1].IsStageStart)
              return null;
            else return new LegTimeHelper.Leg(allControls[i - 1].ControlMaster.PublishedCode, this.ControlMaster.PublishedCode);
          }
        return null;
      }
    }

    /// <summary>
    /// True when the next control in variant order has a different stage name, or when this is the
    /// last control.
    /// </summary>
    public bool IsStageFinish
    {
      get
      {
        if (!this.CourseVariant.Course.UseStages || string.IsNullOrEmpty(StageName))
          return false;
        bool foundThis = false;
        foreach (CourseControl control in CourseVariant.Controls)
        {
          if (foundThis)
            return control.StageName != StageName;
          if (control == this)
            foundThis = true;
        }
        return true;
      }
    }

    /// <summary>
    /// How many of these controls do we need to punch on a multiple runs in a free order section test, before the leg is complete for score courses?
    /// </summary>
    public int StageRunsToCount
    {
      // Non-free-order controls, or controls without a multi-run config, always count one run.
      get
      {
        if ((ControlType & ControlType.FreeOrder) == 0 || MultiRunConfig == null)
          return 1;
        return MultiRunConfig.RunsToCount;
      }
    }

    /// <summary>
    /// How high can the competitor go as far as number of controls punched if punching this control on a multiple runs in a free order section?
    /// </summary>
    public int StageMaximumRuns
    {
      get
      {
        if ((ControlType & ControlType.FreeOrder) == 0 || MultiRunConfig == null)
          return 1;
        if (MultiRunConfig.MaximumRuns != null)
          return MultiRunConfig.MaximumRuns.Value;
        // With no maximum configured, the limit is int.MaxValue.
        return int.MaxValue;
      }
    }

    /// <summary>
    /// This is what is routinely shown in results etc.  Useful for showing controls in different ways than what is punched.  Normally safe to consider the default InstallationConstants value.
    /// </summary>
    public int? PublishedNumber
    {
      get { return publishedNumber.Value; }
      set { publishedNumber.Value = value; }
    }

    /// <summary>
    /// Controls strictly between start and finish show the master's published code when free order
    /// or unpublished, and the published number otherwise. Start, finish, pre- and post-finish
    /// controls use the display number.
    /// </summary>
    public string NumberForDisqReason
    {
      get
      {
        if (Number > StartControlNumber && Number < FinishControlNumber)
        {
          if ((ControlType & ControlType.FreeOrder) > 0 || PublishedNumber == null)
            return this.ControlMaster.PublishedCode;
          else return PublishedNumber.Value.ToString();
        }
        else return ConvertNumberForPresentation(Number);
      }
    }

    /// <summary>
    /// Normally NULL, otherwise the time penalty if this is a free order control that the competitor misses.  
    /// ExcludeFromTime is ignored for these controls if the competitor misses them.  
    /// This can be negative in which case it becomes a bonus (subtracted from time) - these must only occur in the LiaisonWithLimit region.
    /// </summary>
    public TimeSpan? MissedPenalty
    {
      get { return missedTimePenalty.Value; }
      set { missedTimePenalty.Value = value; }
    }

    /// <summary>
    /// Normally NULL, otherwise the time penalty (bonus) if this is a free order control that the competitor visits, but should also be in a Liaison region.  
    /// This should always be negative - but it is the opposite of a penalty - so should be a bonus (subtracted from time) - these must only occur in the LiaisonWithLimit region.
    /// </summary>
    public TimeSpan? VisitedBonus
    {
      get { return visitedTimeBonus.Value; }
      set { visitedTimeBonus.Value = value; }
    }

    /// <summary>
    /// Mostly used by multi sports, but should be used by any event type which can validate the discipline types.
    /// </summary>
    public string Discipline
    {
      get { return discipline.Value; }
      set { discipline.Value = value; }
    }

    /// <summary>
    /// Can this control appear as part of interim results on live event pages - if so, does this visit count towards the total interim results shown for this controlMaster.
    /// If this is false, then this control will never show in live results - no matter the value of LiveEventOverallResults.
    /// </summary>
    public bool HideControlResults
    {
      get { return hideControlResults.Value; }
      set { hideControlResults.Value = value; }
    }

    /// <summary>
    /// If any control on a combined event has this set to true, as far as that whole combined event goes, then only one is updated, but any subsequent controls with true set are ignored (treated as if false) for update.
    /// </summary>
    public bool LiveEventUpdate
    {
      get { return liveEventUpdate.Value; }
      set { liveEventUpdate.Value = value; }
    }

    /// <summary>
    /// This defines the minimum leg time allowed between the last control and this control, on this course for any class.
    /// This is used by Option 1 anti-cheating, the idea being that you can't reach the next control in less than this amount of time, 
    /// and if the competitor does, then the competitor has cheated - e.g. the competitor may have teleported to the next control.
    /// </summary>
    public TimeSpan? MinLegTime
    {
      get { return minimumLegTime.Value; }
      set { minimumLegTime.Value = value; }
    }

    /// <summary>
    /// Identifier controls do not need to be punched on their own, instead they are concatenated with the previous control.
    /// </summary>
    public bool IdentifierControl
    {
      get { return identifierControl.Value; }
      set { identifierControl.Value = value; }
    }

    /// <summary>
    /// The stored Activities column holds up to three names joined by ";". FieldSizeRequired is 3 ×
    /// 20 + 1 × 2 = 62 characters.
    /// </summary>
    public static class ActivitiesConstants
    {
      public const int MaxActivitiesPerControl = 3;
      public const int MaxLengthActivityName = 20;
      // this one can't change!, it is saved in the database
      private const string Separator = ";";

      public static readonly int FieldSizeRequired = MaxActivitiesPerControl * MaxLengthActivityName + Separator.Length * 2; // allow extras, as not exact, but this is limited

      /// <summary>
      /// The entries in the control's activities list.  If set to null or an empty array, will make the Activities property null.  (Currently no validation of number of activities or length of activities.)
      /// </summary>
      public static string[] Split(string input)
      {
        // Null or empty input gives an empty array; empty entries are kept, so "a;;b" gives "a",
        // "" and "b".
        if (string.IsNullOrEmpty(input))
          return new string[0];
        return input.Split(new string[] { Separator }, StringSplitOptions.None);
      }

      /// <summary>
      /// Null or empty arrays store null, so Split of that value returns an empty array.
      /// </summary>
      public static string Join(string[] input)
      {
        if (input == null || input.Length == 0)
          return null;
        return string.Join(Separator, input);
      }
    }

    /// <summary>
    /// This property is used to say what competitors should do at this control.  Typically a 'female' at a control will say 'Collect the next letter'
    /// 
    /// This may be null.
    /// If present there may be 1, 2 or 3 entries.  Empty entries are allowed in lists of more than one - they just show nothing.
    /// Use trimming to check the Activities is present.
    /// </summary>
    public string[] Activities
    {
      get { return ActivitiesConstants.Split(activities.Value); }
      set { activities.Value = ActivitiesConstants.Join(value); }
    }

    /// <summary>
    /// Drops empty entries; GetWarnings is given this list to decide whether a start has
    /// activities.
    /// </summary>
    public string[] ActivitiesExcludeBlanks
    {
      get
      {
        List<string> activities = new List<string>();
        foreach (string act in Activities)
          if (!string.IsNullOrEmpty(act))
            activities.Add(act);
        return activities.ToArray();
      }
    }

    /// <summary>
    /// Informational field.  Can optionally be used to output more specific information about what you want the competitor to do.  
    /// </summary>
    public string Description
    {
      get { return description.Value; }
      set { description.Value = value; }
    }

    /// <summary>
    /// For controlMaster/stations where multiple punches can be made subsequently, this property defines the number of punches that make up the complete visit - normally 1.  The published number is what defines the leg - so a control may need to be punched 3 times in course but the letter or control code collected may remain the same.  Optional.  A value of one or less defaults to 1.
    /// </summary>
    public int? NumberToPunch
    {
      get { return numberToPunch.Value; }
      set { numberToPunch.Value = value; }
    }

    /// <summary>
    /// Time precedence order - may vary for each control - how we decide how to score and record, normally defaults in from course master - always overridable.
    /// 
    /// If set to an empty array the XML list is removed and an empty array is returned on read.
    /// </summary>
    public CourseControlConfig.CourseControlTimePrecedence[] TimePrecedence
    {
      // A missing list reads as an empty array; the container itself must exist, or this throws.
      get { return courseControlConfig.Value.CourseControlTimePrecedences.CourseControlTimePrecedence ?? new CourseControlConfig.CourseControlTimePrecedence[0]; }
      set
      {
        // An empty array clears the list, which SaveValidate then rejects; a null value throws on
        // Length.
        if (value.Length == 0)
          courseControlConfig.Value.CourseControlTimePrecedences.CourseControlTimePrecedence = null;
        else courseControlConfig.Value.CourseControlTimePrecedences.CourseControlTimePrecedence = value;
      }
    }

    /// <summary>
    /// True for the start, any excluded leg, a stage start, or, on complex scoring courses, a
    /// control with a time-limit start or a timeout end setting.
    /// </summary>
    public bool IsStartOrRestart
    {
      get
      {
        if (Number == StartControlNumber)
          return true;
        if (ExcludeFromTime != LegTimeExcluded.No)
          return true;
        if (IsStageStart)
          return true;
        if (CourseVariant.Course.ComplexScoring)
        {
          if (ComplexScoringConfig.TimeLimitStartControl != null)
            return true;
          if (ComplexScoringConfig.TimeoutEndControl != null)
            return true;
          return false;
        }
        return false;
      }
    }

    public string ComplexScoringConfigRaw
    {
      get { return complexScoringConfig.RawValue; }
      set { complexScoringConfig.RawValue = value; }
    }

    /// <summary>
    /// When nothing is stored on a complex scoring course, a default marked CreatedByDefault is
    /// returned but not stored. ComplexScoringControlsImport uses that mark to decide whether to
    /// store settings.
    /// </summary>
    public SiTimingBase.ComplexScoringConfig.ControlSettings ComplexScoringConfig
    {
      get
      {
        ComplexScoringConfig.ControlSettings result = complexScoringConfig.Value;
        if (result == null && CourseVariant.Course.ComplexScoring)
        {
          result = new ComplexScoringConfig.ControlSettings();
          result.CreatedByDefault = new SiTimingBase.ComplexScoringConfig.CreatedByDefault();
          // Number is read only once it has been initialised; defaults for start and finish get
          // their start or finish element.
          if (number.IsInitialised)
          {
            // default is control with no special settings
            if (Number == StartControlNumber)
              result.StartControl = new SiTimingBase.ComplexScoringConfig.StartControl();
            if (Number == FinishControlNumber)
              result.FinishControl = new SiTimingBase.ComplexScoringConfig.FinishControl();
          }
        }
        return result;
      }
      set { complexScoringConfig.Value = value; }
    }

    public string[] ComplexScoringConfigErrors
    {
      get { return complexScoringConfig.DeserialiseErrors; }
    }

    /// <summary>
    /// If Activities exists then this is a convenience to test it.
    /// </summary>
    public bool ContainsActivity(string activity)
    {
      // Matching is exact and case-sensitive on each entry, including empty ones.
      return new List<string>(Activities).Contains(activity);
    }

    #endregion

    #region Map

    public PointDouble LonLat
    {
      get { return this.ControlMaster.LonLat; }
    }

    /// <summary>
    /// Pre-start numbers map to Start and post-finish numbers to Finish, as well as 0 and 1000
    /// themselves.
    /// </summary>
    public MapFeatureType MapFeatureType
    {
      get
      {
        if (Number <= StartControlNumber)
          return MapFeatureType.Start;
        if (Number >= FinishControlNumber)
          return MapFeatureType.Finish;
        return MapFeatureType.Control;
      }
    }

    /// <summary>
    /// For example "7 - " followed by the event naming model's long name; the number prefix is left
    /// out when unpublished.
    /// </summary>
    public string MapLabel
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        if (PublishedNumber != null)
        {
          sb.Append(PublishedNumber.Value.ToString());
          sb.Append(" - ");
        }
        sb.Append(this.CourseVariant.Course.Event.ControlNamingModel.CourseControlNameLong(this));
        return sb.ToString();
      }
    }

    #endregion

    /// <summary>
    /// The base conversion runs before the retired-field conversion.
    /// </summary>
    protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
    {
      base.ConvertOldFieldsPreSave(transaction);
      retiredFields.ConvertOldFieldsPreSave(transaction);
    }

    /// <summary>
    /// Clears values that the control's type or course settings make meaningless, so inconsistent
    /// combinations are never stored.
    /// </summary>
    protected override void EnforceFieldValues()
    {
      base.EnforceFieldValues();

      // Free order and Possible controls cannot have a published number.
      if ((ControlType & (ControlType.FreeOrder | ControlType.Possible)) > 0) // not allowed
        publishedNumber.Value = null;

      // Without stages, the stage name and the stage and multi-run settings are removed.
      if (!CourseVariant.Course.UseStages)
      {
        StageName = null;
        if (courseControlConfig.Value != null)
        {
          courseControlConfig.Value.CourseControlStage = null;
          courseControlConfig.Value.CourseControlMultiRun = null;
        }
      }

      if (!CourseVariant.Course.ComplexScoring)
        ComplexScoringConfigRaw = null;
    }

    /// <summary>
    /// Throws InvalidOperationException on the first rule broken; the message names the problem.
    /// </summary>
    protected override void SaveValidate()
    {
      base.SaveValidate();
      // Numbers must be unique within the variant; this is why CascadeControlNumbers orders its
      // saves.
      foreach (CourseControl cc in this.CourseVariant.Controls)
        if (cc != this && cc.Number == Number)
          throw new InvalidOperationException("Control " + ConvertNumberForPresentation(Number) + " is a duplicate.");
      if (TimePrecedence.Length == 0)
        throw new InvalidOperationException("Time Precedence must be set.");
      // Each precedence source must be allowed by the event, appear once, be valid after every
      // earlier source, and suit the control's position and type.
      List<TimePrecedence> allowed = new List<TimePrecedence>(TimePrecedenceHelper.SourcesAllowedEvent(this.CourseVariant.Course.Event));
      List<TimePrecedence> found = new List<TimePrecedence>();
      foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedence timePrecedence in TimePrecedence)
      {
        if (!allowed.Contains(timePrecedence.Source))
          throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " not allowed on this Event.");
        if (found.Contains(timePrecedence.Source))
          throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " is duplicate.");
        foreach (TimePrecedence previous in found)
          if (!TimePrecedenceHelper.SourceValidToFollow(previous, timePrecedence.Source))
            throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " cannot follow " + Base.CommonFunctions.FormatEnumName(previous.ToString()) + ".");
        if (Number != StartControlNumber)
          if (TimePrecedenceHelper.SourceValidForStartControlOnly(timePrecedence.Source))
            throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " is only valid on a Start control.");
        if (Number == FinishControlNumber)
          if (!TimePrecedenceHelper.SourceValidForFinishControl(timePrecedence.Source))
            throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " is not valid for a Finish control.");
        if ((ControlType & ControlType.FreeOrder) > 0)
          if (!TimePrecedenceHelper.SourceRequiringPunch(timePrecedence.Source))
            throw new InvalidOperationException(Base.CommonFunctions.FormatEnumName(timePrecedence.Source.ToString()) + " is not valid for a Free Order control.");
        // Within one source, mini-mass starts that have a start time must not repeat a time and
        // their punch windows must not overlap; entries without a time are not checked.
        if (timePrecedence.MiniMassStart != null)
        {
          List<TimeSpan> previousMMSStart = new List<TimeSpan>();
          List<TimeSpan?> previousMMSWindowFrom = new List<TimeSpan?>();
          List<TimeSpan?> previousMMSWindowTo = new List<TimeSpan?>();
          foreach (SiTimingBase.CourseControlConfig.CourseControlTimePrecedenceMiniMassStart mms in timePrecedence.MiniMassStart)
            if (mms.MassStartTime != null)
            {
              if (previousMMSStart.Contains(mms.MassStartTime.Value))
                throw new InvalidOperationException("Duplicate Mini-Mass Start time.");
              previousMMSStart.Add(mms.MassStartTime.Value);
              for (int j = 0; j < previousMMSWindowFrom.Count; j++)
                if (TimePrecedenceHelper.MiniMassStartPunchWindowsOverlap(previousMMSWindowFrom[j], previousMMSWindowTo[j], mms.WindowFrom, mms.WindowTo))
                  throw new InvalidOperationException("Mini-Mass Start time punch windows overlap.");
              previousMMSWindowFrom.Add(mms.WindowFrom);
              previousMMSWindowTo.Add(mms.WindowTo);
            }
        }
        found.Add(timePrecedence.Source);
      }

      // The layout checks across the whole variant are skipped while restoring.
      if (!base.IsRestoring)
      {
        Dictionary<string, bool> stages = new Dictionary<string, bool>();
        string previousStageName = null;
        List<ControlMaster> controlsFreeOrderCurrent = new List<ControlMaster>();
        foreach (CourseControl cc in CourseVariant.Controls)
        {
          // Controls holding the temporary number are left out of both layout checks.
          if (cc.Number != CourseControl.TempImpossibleControlNumber)
          {
            if (!string.IsNullOrEmpty(cc.StageName))
            {
              // A name may only recur on consecutive controls. For example A, A, B, A fails at the
              // last A, because A was already seen and the previous name was B.
              if (cc.StageName != previousStageName)
                if (stages.ContainsKey(cc.StageName))
                  throw new InvalidOperationException("You cannot duplicate Stage names or have gaps in Stages.");
              // Stage names are allowed only from the start to the finish inclusive.
              if ((cc.Number < CourseControl.StartControlNumber || cc.Number > CourseControl.FinishControlNumber))
                throw new InvalidOperationException("You cannot have stages before the start or after the finish.");
              bool thisLapControl = (cc.ControlType & ControlType.FreeOrder) > 0;
              // The first control of a stage sets whether the stage is free order; every later one
              // must match.
              if (stages.ContainsKey(cc.StageName) && stages[cc.StageName] != thisLapControl)
                throw new InvalidOperationException("An individual stage may not mix linear and free order controls.");
              if (!stages.ContainsKey(cc.StageName))
                stages.Add(cc.StageName, thisLapControl);
            }
            // Any control, named or not, resets previousStageName, so an unnamed control between
            // two controls with the same name makes a gap.
            previousStageName = cc.StageName;

            // check for same free order at the same time for a linear control, times can be modified on same control
            if ((cc.ControlType & ControlType.FreeOrder) == 0) // routine break
              controlsFreeOrderCurrent.Clear();
            else
            {
              // The list holds the masters of the current run of consecutive free-order controls
              // and is cleared at each linear control; a repeated master within a run fails.
              if (controlsFreeOrderCurrent.Contains(cc.ControlMaster))
                throw new InvalidOperationException("You cannot have the same control master more than once in a single free order section.");
              controlsFreeOrderCurrent.Add(cc.ControlMaster);
            }
          }
        }
      }
    }

    /// <summary>
    /// The control also leaves its variant's list when removed.
    /// </summary>
    protected override void RemoveFromCollections()
    {
      base.RemoveFromCollections();
      this.CourseVariant.RemoveControl(this);
    }

    #region ToString

    /// <summary>
    /// For example "5 (121) Description (10)[Excluded]": published number, master code, master
    /// description, score points when non-zero, then TimeoutDetails. Without a published number the
    /// text starts with " (".
    /// </summary>
    public string Legend
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        if (PublishedNumber != null)
          sb.Append(PublishedNumber.Value.ToString());
        sb.Append(" (");
        sb.Append(this.ControlMaster.PublishedCode);
        sb.Append(")");
        if (!string.IsNullOrEmpty(this.ControlMaster.Description))
        {
          sb.Append(" ");
          sb.Append(this.ControlMaster.Description);
        }
        if (ScorePoints != 0)
        {
          sb.Append(" (");
          sb.Append(ScorePoints.ToString());
          sb.Append(")");
        }
        string timeoutDetailsStr = TimeoutDetails;
        if (!string.IsNullOrEmpty(timeoutDetailsStr))
          sb.Append(timeoutDetailsStr);
        return sb.ToString();
      }
    }

    /// <summary>
    /// Empty when the leg is not excluded; otherwise the formatted exclusion name in brackets, with
    /// "(Max: …)" when a limit is set.
    /// </summary>
    public string TimeoutDetails
    {
      get
      {
        if (ExcludeFromTime == LegTimeExcluded.No)
          return string.Empty;
        StringBuilder sb = new StringBuilder();
        sb.Append("[");
        sb.Append(Base.CommonFunctions.FormatEnumName(ExcludeFromTime.ToString()));
        if (ExcludedLimit != null)
        {
          sb.Append(" (Max: ");
          sb.Append(this.CourseVariant.Course.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Calculation, ExcludedLimit));
          sb.Append(")");
        }
        sb.Append("]");
        return sb.ToString();
      }
    }

    public override string ToString()
    {
      return Legend;
    }

    #endregion

    #region Patching

    /// <summary>
    /// Gathers the base patches, the retired-field patches and this class's own rename, create and
    /// index patches, each tagged with its patch number.
    /// </summary>
    protected override Database.Patch[] GetPatches()
    {
      List<Database.Patch> result = new List<Database.Patch>(base.GetPatches());

      result.AddRange(retiredFields.GetPatches());

      // trs->scoring
      result.Add(CreatePatch(237, new Database.Patch.SqlPatch(this.complexScoringConfig.RenameSql)));

      // 261 adds the ScorePoints column; 270, in the retired-field patches, re-saves points
      // courses so old XML points move into it.
      result.Add(CreatePatch(261, scorePoints.CreateField));

      // 266 creates CourseVariantID and fills it using the join SQL from RetiredFields, before 268
      // drops the columns that join reads.
      result.Add(CreatePatch(266, delegate(DataTransaction transaction)
      {
        this.courseVariantId.CreateField(transaction, retiredFields.CourseVariantDefaultValueSql);
      }));

      // 267 rebuilds the index on variant and number once CourseVariantID exists.
      result.Add(CreatePatch(267, index1.RebuildIndex));

      result.Add(CreatePatch(272, new Database.Patch.SqlPatch(this.hideControlResults.RenameSql)));

      result.Add(CreatePatch(273, identifierControl.CreateField));

      // 399 renames the configuration column; the pre-deserialise hook also renames the matching
      // XML root name.
      result.Add(CreatePatch(399, new Database.Patch.SqlPatch(this.courseControlConfig.RenameSql)));

      return result.ToArray();
    }

    #endregion
  }
}
