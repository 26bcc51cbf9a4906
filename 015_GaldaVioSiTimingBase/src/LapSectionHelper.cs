/*
 * Lays out lap columns for results: splits that have Laps set are grouped by lap section name,
 * with a null name treated as empty. A caller keeps a dictionary from section name to column
 * count, raises it per result with CalcMaxLapsInEachSection, then addresses columns by one flat
 * zero-based index. LapColumnTitle and GetLapSplit walk the sections in the dictionary's
 * enumeration order, so they agree only when given the same unchanged dictionary. The other
 * members pick a result's last lap split, its fastest laps in a section, and whether a bib number
 * column is shown.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    public static class LapSectionHelper
    {
        /// <summary>
        /// Lists keep Splits order, so item x of a section is that section's lap x+1.
        /// </summary>
        private static Dictionary<string, List<StoredSplit>> GetLapsInSections(StoredResultAt resultAt)
        {
            var dict = new Dictionary<string, List<StoredSplit>>();

            foreach (var split in resultAt.Splits)
            {
                if (split.Laps != null)
                {
                    var lapSectionName = split.LapSectionName ?? string.Empty;

                    if (!dict.ContainsKey(lapSectionName))
                    {
                        dict.Add(lapSectionName, new List<StoredSplit>());
                    }

                    dict[lapSectionName].Add(split);
                }
            }

            return dict;
        }

        /// <summary>
        /// Only sections already present as keys are updated; a section the dictionary lacks is
        /// ignored, so keys must be seeded first. Example: {"A": 2} with a result holding three A
        /// laps becomes {"A": 3}.
        /// </summary>
        public static void CalcMaxLapsInEachSection(Dictionary<string, int> lapSectionsToCount, StoredResultAt resultAt)
        {
            var sectionsOfLaps = GetLapsInSections(resultAt);
            foreach (var lapSection in sectionsOfLaps.Keys)
            {
                if (lapSectionsToCount.ContainsKey(lapSection))
                {
                    lapSectionsToCount[lapSection] = Math.Max(lapSectionsToCount[lapSection], sectionsOfLaps[lapSection].Count);
                }
            }
        }

        /// <summary>
        /// The column index counts across sections while the lap number restarts at 1 in each.
        /// Example: with {"A": 2, "": 1} enumerated in that order, index 1 gives "A Lap 2" and
        /// index 2 gives "Lap 1"; an index past the total gives an empty string.
        /// </summary>
        public static string LapColumnTitle(Dictionary<string, int> lapSectionsToCount, int lapColumnRepeatPtr)
        {
            var i = 0;
            foreach (var lapSection in lapSectionsToCount.Keys)
            {
                for (int x = 1; x <= lapSectionsToCount[lapSection]; x++)
                {
                    if (i == lapColumnRepeatPtr)
                    {
                        return $"{(!string.IsNullOrEmpty(lapSection) ? $"{lapSection} " : string.Empty)}Lap {x}";
                    }

                    i++;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same walk as LapColumnTitle with x zero-based, so both map an index to the same section
        /// and lap; null comes back when the result has fewer laps in that section or the index is
        /// past the total.
        /// </summary>
        public static StoredSplit? GetLapSplit(Dictionary<string, int> lapSectionsToCount, StoredResultAt resultAt, int lapColumnRepeatPtr)
        {
            var sectionsOfLaps = GetLapsInSections(resultAt);
            var i = 0;
            foreach (var lapSection in lapSectionsToCount.Keys)
            {
                for (int x = 0; x < lapSectionsToCount[lapSection]; x++)
                {
                    if (i == lapColumnRepeatPtr)
                    {
                        if (sectionsOfLaps.ContainsKey(lapSection) && sectionsOfLaps[lapSection].Count > x)
                        {
                            return sectionsOfLaps[lapSection][x];
                        }
                        else
                        {
                            return null;
                        }
                    }

                    i++;
                }
            }

            return null;
        }

        /// <summary>
        /// The last split with Laps set, across all sections; null when there is none.
        /// </summary>
        public static StoredSplit? GetLastLapSplitAnySection(StoredResultAt resultAt)
        {
            StoredSplit? lastSplit = null;
            foreach (var split in resultAt.Splits)
            {
                if (split.Laps != null)
                {
                    lastSplit = split;
                }
            }

            return lastSplit;
        }

        public static StoredSplit? GetFastestLapEntry(StoredResultAt resultAt, string lapSectionName)
        {
            StoredSplit? fastestLap = null;
            foreach (var split in resultAt.Splits)
            {
                if (LapCanBeFastest(lapSectionName, split))
                {
                    // LapTime.Value is read only after LapCanBeFastest has checked it is non-null;
                    // on equal times the earlier split stays.
                    if (fastestLap == null || split.LapTime.Value < fastestLap.Value.LapTime.Value)
                    {
                        fastestLap = split;
                    }
                }
            }

            return fastestLap;
        }

        /// <summary>
        /// With onePerCompetitor false, every qualifying split becomes a Lap in Splits order and
        /// the dictionary stays empty. With it true, splits are keyed by competitor representation
        /// when the event can show it on splits, otherwise all share the empty key and only the
        /// single fastest lap is returned; on ties the earlier split is kept.
        /// </summary>
        public static Lap[] GetFastestLaps(EntryEvent entryEvent, StoredResultAt resultAt, string lapSectionName, bool onePerCompetitor)
        {
            var laps = new List<Lap>();
            var bestPerCompetitor = new Dictionary<string, StoredSplit>();
            foreach (var split in resultAt.Splits)
            {
                if (LapCanBeFastest(lapSectionName, split))
                {
                    if (!onePerCompetitor)
                    {
                        laps.Add(new Lap(entryEvent, split));
                    }
                    else
                    {
                        var key = entryEvent.Event.CanShowCompetitorRepresentationOnSplit
                            ? split.CompetitorRepresentation
                            : string.Empty;
                        if (!bestPerCompetitor.ContainsKey(key))
                        {
                            bestPerCompetitor.Add(key, split);
                        }
                        else if (split.LapTime.Value < bestPerCompetitor[key].LapTime.Value)
                        {
                            bestPerCompetitor[key] = split;
                        }
                    }
                }
            }

            foreach (var split in bestPerCompetitor.Values)
            {
                laps.Add(new Lap(entryEvent, split));
            }

            return laps.ToArray();
        }

        private static bool LapCanBeFastest(string lapSectionName, StoredSplit split)
        {
            // A null section name and an empty one are treated as the same section, as in the
            // grouping of laps.
            return split.Laps != null &&
                   split.LapTime != null &&
                   split.LapCanBeFastest &&
                   (split.LapSectionName ?? string.Empty) == (lapSectionName ?? string.Empty);
        }

        /// <summary>
        /// Returns false when the event can show competitor representation on splits and
        /// Competitor.ShowCompetitorBibNumberOnRepresentation is true for the combined event;
        /// otherwise BibNumberApplies(true) decides.
        /// </summary>
        public static bool ShowBibNumberColumn(Event eventObj)
        {
            if (eventObj.CanShowCompetitorRepresentationOnSplit &&
                Competitor.ShowCompetitorBibNumberOnRepresentation(eventObj.CombinedEvent, true))
            {
                return false;
            }

            return eventObj.BibNumberApplies(true);
        }
    }
}
