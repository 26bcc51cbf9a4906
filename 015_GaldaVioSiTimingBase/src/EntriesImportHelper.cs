/*
 * Supports importing entries into an event by working out which import modes the event allows,
 * clearing existing entries for the delete-then-add mode, matching each incoming row to an
 * existing entry, and shaping a matched or new entry's competitors and names. FindEntryForUpdate
 * tries entry-system ids first, then bib number, then exact names via FindEntriesByNameExact, and
 * then decides whether the row should go ahead under the chosen mode. DeleteAll runs one database
 * transaction per entry. EnsureNumberCompetitors and ImportSoloName change an entry master passed
 * in by the caller, and deletions run in the caller's transaction.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    public static class EntriesImportHelper
    {
        /// <summary>
        /// Returns the EntriesImportMode values in enum order, dropping DeleteExistingThenAddAll
        /// unless the event has a single event and a single course per entry, which is the same
        /// condition DeleteAll checks.
        /// </summary>
        public static EntriesImportMode[] ValidModes(Event eventObj)
        {
            List<EntriesImportMode> modes = new List<EntriesImportMode>();
            foreach (EntriesImportMode m in Enum.GetValues(typeof(EntriesImportMode)))
            {
                switch (m)
                {
                    case EntriesImportMode.DeleteExistingThenAddAll:
                        if (eventObj.IsSingleEventAndSingleCoursePerEntry)
                        {
                            modes.Add(m);
                        }
                        break;
                    default:
                        modes.Add(m);
                        break;
                }
            }
            return modes.ToArray();
        }

        /// <summary>
        /// Returns false without touching data when that condition fails. Otherwise each entry on
        /// the combined event is deleted in its own transaction, so a failure sets deleteOK to
        /// false and records the exception but does not stop later entries: a false result can
        /// follow a partial deletion.
        /// </summary>
        public static bool DeleteAll(Event eventObj, ProcessingResult result)
        {
            bool deleteOK = false;
            if (!eventObj.IsSingleEventAndSingleCoursePerEntry)
            {
                result.AddError(
                    "Cannot delete existing then add all on a Combined Event or when multiple Courses per entry.");
            }
            else
            {
                deleteOK = true;
                foreach (Entry entry in Entry.GetAllEntriesOnCombinedEvent(eventObj.CombinedEvent))
                {
                    eventObj.Database.RunTransaction(
                        delegate(DataTransaction transaction)
                            {
                                // Entry events are deleted first, which also removes their SI
                                // cards and reassigns downloads and punches; then competitors and
                                // finally the entry itself go, all inside the same transaction.
                                foreach (EntryEvent entryEvent in EntryEvent.GetForEntryMaster(entry, eventObj))
                                {
                                    entryEvent.DeleteAndSiCardsAndReassignDownloadsAndPunches(transaction);
                                }
                                foreach (Competitor competitor in entry.Competitors)
                                {
                                    competitor.Delete(transaction);
                                }
                                entry.Delete(transaction);
                            },
                        null,
                        delegate(Exception e)
                            {
                                deleteOK = false;
                                result.AddError(e);
                            });
                }
            }
            return deleteOK;
        }

        public static EntriesImportFindEntryResult FindEntryForUpdate(
            EntryEventKey entryEventKey, EntriesImportModeExtended modeExtended,
            int[] entrySystemIds, BibNumberAndColour entryMasterBibNumber, string entryName, ForenameSurname[] competitorNames, int numCompsRequired)
        {
            Entry entry;
            if (entryEventKey.Event.IsSingleEventAndSingleCoursePerEntry &&
                (modeExtended.Mode == EntriesImportMode.AddAll || modeExtended.Mode == EntriesImportMode.DeleteExistingThenAddAll))
            {
                // Importing Single Course per Entry, so all are always being added, so there is no existing record to find.
                entry = null;
            }
            else 
            {
                // Lookup order is entry-system ids if given, else bib number when the combined
                // event has an entry bib number type and a number was supplied, else exact names.
                // Each lookup counts only on exactly one match, so two entries sharing bib 12
                // leave entry null just as no match does.
                if (entrySystemIds != null)
                {
                    Entry[] entries = Entry.GetByEntrySystemIds(entryEventKey.Event.CombinedEvent, entrySystemIds);
                    if (entries.Length == 1)
                    {
                        entry = entries[0];
                    }
                    else
                    {
                        entry = null;
                    }
                }
                else if (entryEventKey.Event.CombinedEvent.BibNumberTypeEntry != null &&
                         !String.IsNullOrEmpty(entryMasterBibNumber.Number))
                {
                    Entry[] entries = Entry.GetByBibNumber(entryEventKey.Event.CombinedEvent, entryMasterBibNumber.Number);
                    if (entries.Length == 1)
                    {
                        entry = entries[0];
                    }
                    else
                    {
                        entry = null;
                    }
                }
                else
                {
                    Entry[] entries = FindEntriesByNameExact(entryEventKey.Event.CombinedEvent, entryName, competitorNames);
                    if (entries.Length == 1)
                    {
                        entry = entries[0];
                    }
                    else
                    {
                        entry = null;
                    }
                }
            }

            // proceed starts true and any check below can clear it; only the first two checks add
            // reasons, so a row skipped by the mode checks comes back with no invalidation
            // reasons.
            bool proceed = true;
            List<string> invalidationReasons = new List<string>();
            if (entry == null && !modeExtended.ShouldUpdateEntryMasters)
            {
                // Can't find Entry Master to match to!
                invalidationReasons.Add("Cannot find entry master.");
                proceed = false;
            }
            // The competitor count must match only when entry masters are not being updated and
            // cards are allocated to specific competitors.
            if (entry != null && entry.Competitors.Length != numCompsRequired && !modeExtended.ShouldUpdateEntryMasters
                && entryEventKey.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
            {
                // Number of competitors doesn't match!
                invalidationReasons.Add("Mismatch on number of competitors.");
                proceed = false;
            }

            // An entry found on the combined event may still have no entry event for this key, in
            // which case entryEvent stays null and the row counts as missing for the mode checks.
            EntryEvent entryEvent = null;
            if (entry != null)
            {
                entryEvent = EntryEvent.GetForEntryMaster(entry, entryEventKey);
            }

            // Are we updating only or adding missing only?
            if (entryEvent == null && modeExtended.Mode == EntriesImportMode.UpdateExistingOnly)
            {
                proceed = false;
            }
            if (entryEvent != null && modeExtended.Mode == EntriesImportMode.AddMissingOnly)
            {
                proceed = false;
            }

            return new EntriesImportFindEntryResult(proceed, entry, entryEvent, invalidationReasons.ToArray());
        }

        // When Name Style not @usingEntryNames is used, then we don't have entry-level names.
        // There can also be an issue with Name Styles of:
        // o NameStyleUsingEntryNamesNoIndividualNamesForSingleCompetitor (since a single name can match on Entry Name if create one).  
        public static Entry[] FindEntriesByNameExact(CombinedEvent combinedEvent, string entryName, ForenameSurname[] competitorNames)
        {
            // When the name style uses entry names for this many competitors, matching is by entry
            // name alone and competitor names are ignored.
            if (combinedEvent.NameStyleType.UseEntryNames(competitorNames.Length))
            {
                return Entry.GetByEntryNameExact(combinedEvent, entryName);
            }
            // With no competitor names there is nothing to search on, so no entries match.
            if (competitorNames.Length == 0)
            {
                return new Entry[0];
            }
           
            List<Entry> entries = new List<Entry>();
            // Candidates come from competitors matching the first given name; an entry is kept
            // only if it has the same competitor count and each of its competitors equals some
            // given name, in any order, so given [Smith, Jones] matches an entry holding Jones
            // then Smith. Contains stops an entry being listed twice when it is reached through
            // more than one competitor.
            foreach (Competitor competitor in Entry.GetByCompetitorNameExact(combinedEvent, competitorNames[0]))
            {
                if (competitor.Entry.Competitors.Length == competitorNames.Length)
                {
                    // The Entries do have the same number of competitors; need to match every one of our competitors to be a match.
                    bool match = true;
                    foreach (Competitor comp in competitor.Entry.Competitors)
                    {
                        bool found = false;
                        foreach (ForenameSurname nm in competitorNames)
                        {
                            if (comp.ForenameSurname == nm)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match && !entries.Contains(competitor.Entry))
                    {
                        entries.Add(competitor.Entry);
                    }
                }
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Grows or shrinks the entry's competitor list to numCompsRequired. New competitors are
        /// numbered from the current count plus one, so growing from 2 to 4 adds competitors 3 and
        /// 4; shrinking always removes the last competitor, one at a time.
        /// </summary>
        public static void EnsureNumberCompetitors(
            DataTransaction transaction, Event eventObj, Entry entryMaster, int numCompsRequired, EntryEvent entryEventInFocus)
        {
            while (entryMaster.Competitors.Length < numCompsRequired)
            {
                // Add extra competitors if necessary.
                new Competitor(entryMaster, entryMaster.Competitors.Length + 1);
            }
            while (entryMaster.Competitors.Length > numCompsRequired)
            {
                // Remove extra competitors if necessary.
                Competitor competitor = entryMaster.Competitors[entryMaster.Competitors.Length - 1];
                
                if (entryMaster.CombinedEvent.CardAllocation.SpecificCompetitor)
                {
                    // Also remove cards for the eliminated competitor, but only when card allocation is to specific competitors.
                    foreach (Event e in entryMaster.CombinedEvent.Events)    
                    {
                        foreach (EntryEvent entryEvtLoop in EntryEvent.GetForEntryMaster(entryMaster, e))
                        {
                            // When the looped entry event equals the caller's entryEventInFocus,
                            // the caller's instance is used, so its SiCards are the ones read and
                            // deleted.
                            EntryEvent entryEvt = (entryEvtLoop == entryEventInFocus) ? entryEventInFocus : entryEvtLoop;
                            foreach (SiCard siCard in entryEvt.SiCards)
                            {
                                if (siCard.Competitor == competitor)
                                {
                                    siCard.DeleteAndReassignDownloadsAndPunches(transaction);
                                }
                            }
                        }
                    }
                }

                competitor.Delete(transaction);
            }
        }

        /// <summary>
        /// Sets the first competitor's name when the style uses competitor names. Then, when the
        /// style uses entry names for a single competitor, the entry name is copied from that
        /// competitor's display name, or, if competitor names are not used, formatted from the
        /// given name with the standard competitor style.
        /// </summary>
        public static void ImportSoloName(Entry entryMaster, ForenameSurname forenameSurname)
        {
            if (entryMaster.CombinedEvent.NameStyleType.UseCompetitorNames)
            {
                entryMaster.Competitors[0].ForenameSurname = forenameSurname;
            }
            if (entryMaster.CombinedEvent.NameStyleType.UseEntryNames(1))
            {
                if (entryMaster.CombinedEvent.NameStyleType.UseCompetitorNames)
                {
                    entryMaster.EntryName = entryMaster.Competitors[0].NameForDisplay;
                }
                else
                {
                    entryMaster.EntryName = NameStyleType.CompetitorNameForDisplay(
                        NameStyleType.CompetitorNameStyleStandard, forenameSurname);
                }
            }
        }
    }
}
