/*
 * Static helpers for ordered time-source lists, each an array of CourseControlTimePrecedence in
 * which earlier entries take precedence over later ones. Single-source predicates classify a
 * TimePrecedence value: whether it needs a punch, belongs on a start list, is valid only at a
 * start control, or is valid at a finish control. The array scans such as
 * ContainsSourceRequiringPunch build on those predicates. Builder methods create entries and
 * default orders, and SourceValidToFollow and PriorityApplies judge an entry by its position. The
 * two converters turn legacy integer settings into arrays. No state is held, so the methods can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GaldaVio.Data;

using GaldaVio.Base;

using GaldaVio.SiTimingBase.CourseControlConfig;
using static GaldaVio.Data.Database;

namespace GaldaVio.SiTimingBase
{
    public static class TimePrecedenceHelper
    {
        /// <summary>
        /// Shared message text for callers that check an event's precedence; nothing in this class
        /// emits either string.
        /// </summary>
        public const string AllocatedWarningMessage = "Event is set to use Allocated Start Times but Start Time Precedence does not include Allocated.";
        public const string RelayStartWarningMessage = "Start Time Precedence does not include both Relay Mass and Prior Leg Finish.";

        /// <summary>
        /// The four listed sources return true, and every other value returns false, including
        /// Allocated, Mass and ClassMass. ContainsSourceRequiringPunch applies this test to each
        /// entry.
        /// </summary>
        public static bool SourceRequiringPunch(TimePrecedence source)
        {
            switch (source)
            {
                case TimePrecedence.Punching:
                case TimePrecedence.Sprinter:
                case TimePrecedence.MiniMass:
                case TimePrecedence.BeaconMiniMassStart:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Extension form, true only for Allocated, Mass and ClassMass.
        /// </summary>
        public static bool SourceForStartList(this TimePrecedence source)
        {
            switch (source)
            {
                case TimePrecedence.Allocated:
                case TimePrecedence.Mass:
                case TimePrecedence.ClassMass:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Source is set, so Priority and every other field keep the type's defaults.
        /// </summary>
        public static CourseControlTimePrecedence CreatePrecedence(TimePrecedence source)
        {
            return new CourseControlTimePrecedence() { Source = source };
        }

        /// <summary>
        /// Priority defaults to Never, which ToString treats as no priority and leaves out of the
        /// text.
        /// </summary>
        public static CourseControlTimePrecedence CreatePunchingPrecedence(TimePrecedencePriority priority = TimePrecedencePriority.Never)
        {
            return new CourseControlTimePrecedence() { Source = TimePrecedence.Punching, Priority = priority };
        }

        /// <summary>
        /// The relay default order is RelayMass, then MiniMass, then Punching with priority Never,
        /// then PriorLegFinish. It uses the same four sources that SourcesAllowedEvent allows for a
        /// relay, and it has no Allocated entry.
        /// </summary>
        public static CourseControlTimePrecedence[] RelayDefaultStartPrecedenceOrder()
        {
            return new List<CourseControlTimePrecedence>()
            {
                CreatePrecedence(TimePrecedence.RelayMass),
                CreatePrecedence(TimePrecedence.MiniMass),
                CreatePunchingPrecedence(),
                CreatePrecedence(TimePrecedence.PriorLegFinish),
            }.ToArray();
        }

        /// <summary>
        /// Linear scan that stops at the first entry whose Source matches. A null array, or a null
        /// entry, throws NullReferenceException from the foreach.
        /// </summary>
        public static bool ContainsSource(this CourseControlTimePrecedence[] precedenceOrder, TimePrecedence sourceToFind)
        {
            foreach (CourseControlTimePrecedence precedence in precedenceOrder)
            {
                if (precedence.Source == sourceToFind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a one-entry array holding that source. For example, [Mass] gives true for
        /// Mass, while [Mass, Punching] and an empty array give false.
        /// </summary>
        public static bool OnlyContainsSource(CourseControlTimePrecedence[] precedenceOrder, TimePrecedence precedenceToFind)
        {
            return ContainsSource(precedenceOrder, precedenceToFind) && (precedenceOrder.Length == 1);
        }

        /// <summary>
        /// Returns on the first entry that SourceRequiringPunch accepts, and false for an empty
        /// array.
        /// </summary>
        public static bool ContainsSourceRequiringPunch(CourseControlTimePrecedence[] precedenceOrder)
        {
            foreach (CourseControlTimePrecedence precedence in precedenceOrder)
            {
                if (SourceRequiringPunch(precedence.Source))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only MiniMass entries with a non-null MiniMassStart list are examined. One sub-start
        /// with a non-empty WaveName is enough to return true.
        /// </summary>
        public static bool ContainsMiniMassWithWaveNames(CourseControlTimePrecedence[] precedenceOrder)
        {
            foreach (CourseControlTimePrecedence precedence in precedenceOrder)
            {
                if (precedence.Source == TimePrecedence.MiniMass && precedence.MiniMassStart != null)
                {
                    foreach (CourseControlTimePrecedenceMiniMassStart miniMassStart in precedence.MiniMassStart)
                    {
                        if (!String.IsNullOrEmpty(miniMassStart.WaveName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A relay event gets four sources and never Allocated. Any other event gets seven sources,
        /// and RelayMass and PriorLegFinish never appear in that list. The list order is fixed by
        /// the Add calls.
        /// </summary>
        public static TimePrecedence[] SourcesAllowedEvent(Event eventObj)
        {
            List<TimePrecedence> list = new List<TimePrecedence>();
            if (eventObj.IsRelay)
            {
                list.Add(TimePrecedence.RelayMass);
                list.Add(TimePrecedence.PriorLegFinish);
                list.Add(TimePrecedence.Punching);
                // Do not allow allocated start times.
                list.Add(TimePrecedence.MiniMass);
            }
            else
            {
                list.Add(TimePrecedence.Punching);
                list.Add(TimePrecedence.Allocated);
                list.Add(TimePrecedence.Mass);
                list.Add(TimePrecedence.ClassMass);
                list.Add(TimePrecedence.MiniMass);
                list.Add(TimePrecedence.BeaconMiniMassStart);
                list.Add(TimePrecedence.Sprinter);
            }
            return list.ToArray();

        }

        /// <summary>
        /// True for the four sources that only make sense at a start control, and false for
        /// Punching, Mass, MiniMass and the rest.
        /// </summary>
        public static bool SourceValidForStartControlOnly(TimePrecedence source)
        {
            switch (source)
            {
                case TimePrecedence.Allocated:
                case TimePrecedence.RelayMass:
                case TimePrecedence.PriorLegFinish:
                case TimePrecedence.ClassMass:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Punching and Sprinter may drive a finish time.
        /// </summary>
        public static bool SourceValidForFinishControl(TimePrecedence source)
        {
            switch (source)
            {
                case TimePrecedence.Punching:
                case TimePrecedence.Sprinter:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// sourceExisting is the entry already in the order and sourceNext is the candidate to
        /// follow it. After Mass or PriorLegFinish nothing is valid. After Punching only Sprinter,
        /// MiniMass and BeaconMiniMassStart are rejected, so Punching followed by Allocated gives
        /// true. Every other pair is valid.
        /// </summary>
        public static bool SourceValidToFollow(TimePrecedence sourceExisting, TimePrecedence sourceNext)
        {
            bool valid = true;
            if (sourceExisting == TimePrecedence.Mass)
            {
                // Following mass everything else is pointless.
                valid = false;
            }
            if (sourceExisting == TimePrecedence.PriorLegFinish)
            {
                // Following prior leg finish everything else is pointless.
                valid = false;
            }
            if (sourceExisting == TimePrecedence.Punching)
            {
                // Following punching, sprinter and mini mass sources are pointless.
                switch (sourceNext)
                {
                    case TimePrecedence.Sprinter:
                    case TimePrecedence.MiniMass:
                    case TimePrecedence.BeaconMiniMassStart:
                        valid = false;
                        break;
                }
            }
            return valid;
        }

        /// <summary>
        /// orderPtr is the entry's index in the order. A priority is only meaningful for Punching
        /// below the first position, so Punching at index 0 gives false and at index 1 gives true.
        /// </summary>
        public static bool PriorityApplies(TimePrecedence source, int orderPtr)
        {
            return (source == TimePrecedence.Punching && orderPtr > 0);
        }

        /// <summary>
        /// Each entry adds the formatted source name, then " Priority ..." unless the priority is
        /// Never, then the mass start time, "(Unique)" and each mini mass start time when present.
        /// The entries are joined with ", ", and an empty array yields an empty string.
        /// </summary>
        public static string ToString(Event eventObj, CourseControlTimePrecedence[] precedenceOrder)
        {
            List<String> list = new List<String>();
            foreach (CourseControlTimePrecedence precedence in precedenceOrder)
            {
                String toDisplay = CommonFunctions.FormatEnumName(precedence.Source.ToString());
                if (precedence.Priority != TimePrecedencePriority.Never)
                {
                    toDisplay += " Priority " + CommonFunctions.FormatEnumName(precedence.Priority.ToString());
                }
                if (precedence.MassStartTime != null)
                {
                    toDisplay += " " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, precedence.MassStartTime);
                }
                if (precedence.AllocatedTimesUnique)
                {
                    toDisplay += " (Unique)";
                }
                if (precedence.MiniMassStart != null)
                {
                    foreach (CourseControlTimePrecedenceMiniMassStart miniMassStart in precedence.MiniMassStart)
                    {
                        if (miniMassStart.MassStartTime != null)
                        {
                            toDisplay += " " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.Calculation, miniMassStart.MassStartTime);
                        }
                    }
                }
                list.Add(toDisplay);
            }
            return String.Join(", ", list.ToArray());
        }

        /// <summary>
        /// Returns the first control's array only when every later control's array compares equal
        /// to it, and otherwise returns null. An empty controls array also returns null, which
        /// callers cannot tell apart from a mismatch.
        /// </summary>
        public static CourseControlTimePrecedence[] CommonPrecedence(CourseControl[] controls)
        {
            CourseControlTimePrecedence[] result = null;
            foreach (CourseControl control in controls)
            {
                if (result == null)
                {
                    result = control.TimePrecedence;
                }
                else
                {
                    if (!PrecedencesEqual(result, control.TimePrecedence))
                    {
                        return null;
                    }
                }
            }
            return result;
        }

        public static bool PrecedencesEqual(CourseControlTimePrecedence[] x, CourseControlTimePrecedence[] y)
        {
            // Equality means identical XML text. Entry order and every serialised field count,
            // while being the same object does not.
            return XmlSerialisationHelper.Serialise(x) == XmlSerialisationHelper.Serialise(y);
        }

        /// <summary>
        /// Two mini mass starts will overlap if <br/>
        ///  <br/>
        /// (1) Assume X begins first. Overlap occurs if the start of Y falls before the end of X. <br/>
        /// (2) Assume Y begins first. Overlap occurs if the start of X falls before the end of Y. <br/>
        /// </summary>
        public static bool MiniMassStartPunchWindowsOverlap(
            TimeSpan? windowFromX, TimeSpan? windowToX,
            TimeSpan? windowFromY, TimeSpan? windowToY)
        {
            // A missing bound is treated as open-ended, using MinValue for a missing from-time and
            // MaxValue for a missing to-time. Endpoints are inclusive: X from 10:00 to 10:05 and Y
            // from 10:05 to 10:10 overlap, because endX (10:05) is not before startY (10:05).
            TimeSpan startX = windowFromX == null ? TimeSpan.MinValue : windowFromX.GetValueOrDefault();
            TimeSpan endX = windowToX == null ? TimeSpan.MaxValue : windowToX.GetValueOrDefault();
            TimeSpan startY = windowFromY == null ? TimeSpan.MinValue : windowFromY.GetValueOrDefault();
            TimeSpan endY = windowToY == null ? TimeSpan.MaxValue : windowToY.GetValueOrDefault();
            // Identical starts always overlap, whatever the end times are.
            if (startX == startY)
            {
                return true;
            }
            else if (startX < startY)
            {
                return endX >= startY;
            }
            else
            {
                return startX <= endY;
            }
        }

        /// <summary>
        /// A single Allocated entry is built up front carrying the uniqueStartTimes flag, and each
        /// case adds it at most once. Cases 1 and 2 add it unconditionally, while cases 3, 6, 9 and
        /// 10 add it only when useAllocatedStartTimes is set.
        /// </summary>
        internal static CourseControlTimePrecedence[] ConvertOldStartTimePrecedence(int oldValue, bool useAllocatedStartTimes, bool uniqueStartTimes)
        {
            CourseControlTimePrecedence precedenceAllocated = CreatePrecedence(TimePrecedence.Allocated);
            precedenceAllocated.AllocatedTimesUnique = uniqueStartTimes;
            List<CourseControlTimePrecedence> list = new List<CourseControlTimePrecedence>();
            // Any value without a case, such as 4 or 7, matches nothing and yields an empty array.
            switch (oldValue)
            {
                // 0 StartTimePrecedence.Interleaved .. Punch
                case 0:
                    list.Add(CreatePunchingPrecedence());
                    break;

                // 1 StartTimePrecedence.AllocatedTime .. Allocated, Punch
                case 1:
                    list.Add(precedenceAllocated);
                    list.Add(CreatePunchingPrecedence());
                    break;

                // 2 StartTimePrecedence.RealTime .. Punch, Allocated
                case 2:
                    list.Add(CreatePunchingPrecedence());
                    list.Add(precedenceAllocated);
                    break;

                // 3 StartTimePrecedence.AllocatedPlusRealTime .. Punch, Allocated (if enabled), Mass
                case 3:
                    list.Add(CreatePunchingPrecedence());
                    if (useAllocatedStartTimes)
                    {
                        list.Add(precedenceAllocated);
                    }
                    list.Add(CreatePrecedence(TimePrecedence.Mass));
                    break;

                // 5 MiniMassRelayLegStart .. MiniMass, Punch, RelayMass, PriorLegFinish
                case 5:
                    list.Add(CreatePrecedence(TimePrecedence.MiniMass));
                    list.Add(CreatePunchingPrecedence());
                    list.Add(CreatePrecedence(TimePrecedence.RelayMass));
                    list.Add(CreatePrecedence(TimePrecedence.PriorLegFinish));
                    break;

                // 6 MiniMassRelayLegStartThenRealTime .. MiniMass, Punch, Allocated (if enabled), Mass
                case 6:
                    list.Add(CreatePrecedence(TimePrecedence.MiniMass));
                    list.Add(CreatePunchingPrecedence());
                    if (useAllocatedStartTimes)
                    {
                        list.Add(precedenceAllocated);
                    }
                    list.Add(CreatePrecedence(TimePrecedence.Mass));
                    break;

                // 8 EventMassStart .. Mass
                case 8:
                    list.Add(CreatePrecedence(TimePrecedence.Mass));
                    break;

                // 9 MiniMassRelayLegStartThenMassEventMassStart .. MiniMass, Allocated (if enabled), Mass
                case 9:
                    list.Add(CreatePrecedence(TimePrecedence.MiniMass));
                    if (useAllocatedStartTimes)
                    {
                        list.Add(precedenceAllocated);
                    }
                    list.Add(CreatePrecedence(TimePrecedence.Mass));
                    break;

                // 10 SprinterThenRealTime .. Allocated (if enabled), Sprinter, Punch when later
                case 10:
                    if (useAllocatedStartTimes)
                    {
                        list.Add(precedenceAllocated);
                    }
                    list.Add(CreatePrecedence(TimePrecedence.Sprinter));
                    list.Add(CreatePunchingPrecedence(TimePrecedencePriority.WhenLater));
                    break;

                // 11 SprinterRaceStart .. Sprinter
                case 11:
                    list.Add(CreatePrecedence(TimePrecedence.Sprinter));
                    break;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Maps a legacy integer finish setting to a new order; a value without a case gives an
        /// empty array.
        /// </summary>
        internal static CourseControlTimePrecedence[] ConvertOldFinishTimePrecedence(int oldValue)
        {
            List<CourseControlTimePrecedence> list = new List<CourseControlTimePrecedence>();
            switch (oldValue)
            {
                // 0 FinishTimePrecedence.RealTime .. Punching
                case 0:
                    list.Add(CreatePunchingPrecedence());
                    break;

                // 1 SprinterThenRealTime .. Sprinter, Punching when earlier
                case 1:
                    list.Add(CreatePrecedence(TimePrecedence.Sprinter));
                    list.Add(CreatePunchingPrecedence(TimePrecedencePriority.WhenEarlier));
                    break;

                // 2 SprinterRaceStart .. Punching
                case 2:
                    list.Add(CreatePunchingPrecedence());
                    break;

                // 3 SprinterOnly .. Sprinter
                case 3:
                    list.Add(CreatePrecedence(TimePrecedence.Sprinter));
                    break;
            }
            return list.ToArray();
        }

    }
}
