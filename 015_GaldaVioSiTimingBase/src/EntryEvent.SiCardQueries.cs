/*
 * Static queries on EntryEvent that look up SI cards, outstanding cards, non-starters and
 * allocated start times for one event. Most methods build SQL with SqlBuilder, joining the
 * entry-event table to the SiCard table and filtering on the event's ID. They then load whole
 * EntryEvent records through DataTable.GetDataSet, using a factory delegate bound to the event,
 * and filter each record's SiCards collection in memory. The Any... methods instead run a count or
 * max query and turn the number into a bool. BlankAllocatedStartTimes is the only writer; it saves
 * each changed entry through the caller's transaction.
 */
using System;
using System.Collections.Generic;

using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    public partial class EntryEvent : ManualValueTable, IResultWithTimeBehind<EntryEvent.EntryEventResultsOptions>, IResultWithTopN<EntryEvent.EntryEventResultsOptions>, IGotEntry, IEntryEventForCalculatedResult
    {
        // METHODS FOR ACCESSING DATABASE
        public static SiCard[] GetByCardNumber(Event eventObj, int cardNo)
        {
            SqlBuilder components = new SqlBuilder();

            // These prototype instances are never saved; they only supply table names, field lists
            // and column descriptors for the SQL being built.
            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            // The select list takes fields from both the entry-event and SiCard prototypes, so one
            // joined query fills each EntryEvent together with its card data.
            components.Append("SELECT " + DataTable.SqlFieldList(entryEvent, siCard.Prototype) +
                " FROM " + entryEvent.TableName);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            components.AddWhereEquals(siCard.CardNumber, cardNo);

            // The delegate creates a fresh EntryEvent tied to eventObj for each record that
            // GetDataSet materialises.
            EntryEvent[] recordSet = DataTable.GetDataSet<EntryEvent>(eventObj.Database, components,
                delegate { return new EntryEvent(eventObj); });

            // A matched EntryEvent carries its whole SiCards collection, which can include cards
            // with other numbers, so the card number is checked again here.
            List<SiCard> list = new List<SiCard>();
            foreach (EntryEvent entryEvent2 in recordSet)
            {
                foreach (SiCard siCard2 in entryEvent2.SiCards)
                {
                    if (siCard2.CardNumber == cardNo)
                        list.Add(siCard2);
                }
            }
            return list.ToArray();
        }
        public static SiCard GetMostRecentPreviousUse(Event eventObj, int cardNumber)
        {
            List<SiCard> list = new List<SiCard>();
            foreach (SiCard siCard in GetByCardNumber(eventObj, cardNumber))
            {
                // Only cards already returned, on entries with exactly one competitor, count as a
                // previous use.
                if (siCard.ReturnedTime.HasValue && siCard.EntryEvent.Entry.Competitors.Length == 1)
                    list.Add(siCard);
            }
            if (list.Count == 0)
                return null;
            SiCard[] array = list.ToArray();
            // The comparison is negated, so the sort runs newest first. With return times 10:05
            // and 09:40, the 10:05 card ends up at index 0 and is returned.
            Array.Sort(array, delegate(SiCard x, SiCard y) { return -x.ReturnedTime.Value.CompareTo(y.ReturnedTime.Value); });
            return array[0];
        }

        public static bool AnySiCardReuse(Event eventObj)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            // The inner query counts joined rows per card number, and the outer query takes the
            // largest count. For example, card 123 attached to two entry events gives a count of
            // 2, and the method returns true.
            components.Append("SELECT Max(Count) AS Count FROM (");
            components.AddCount(entryEvent);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" GROUP BY " + siCard.CardNumber.SqlName);
            components.Append(") AS CountCardUse");

            return DataTable.CountQuery(eventObj.Database, components) > 1;
        }
        public static bool AnySiCardOfType(Event eventObj, CardType cardType)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            components.AddCount(entryEvent);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            // These two conditions keep card numbers inside the inclusive range that CardNumber
            // defines for the requested type.
            components.AddWhere(siCard.CardNumber, CardNumber.MinCardNumberForType(cardType), ">=", false);
            components.Append(" AND ");
            components.AddWhere(siCard.CardNumber, CardNumber.MaxCardNumberForType(cardType), "<=", false);

            return DataTable.CountQuery(eventObj.Database, components) > 0;
        }

        public static bool AnySiCardMultipleDownload(Event eventObj)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            // Takes the highest NumberDownloads of any card in the event. A value above 1 means at
            // least one card was downloaded more than once.
            components.Append("SELECT Max(" + siCard.NumberDownloads.SqlName + ") AS Count FROM " + entryEvent.TableName);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);

            return DataTable.CountQuery(eventObj.Database, components) > 1;
        }

        public static bool AnyAllocatedStartTimes(Event eventObj)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            // Counts this event's entries whose allocated start time is set; any non-zero count
            // returns true.
            components.AddCount(entryEvent);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            components.AddWhere(entryEvent.allocatedStartTime, null, "<>", false);

            return DataTable.CountQuery(eventObj.Database, components) > 0;
        }
        public static void BlankAllocatedStartTimes(DataTransaction transaction, Event eventObj, bool excludeManual = false)
        {
            // Applies the per-class overload to every class of the event, all inside the same
            // transaction.
            foreach (Class @class in Class.GetClassesForEvent(eventObj))
                EntryEvent.BlankAllocatedStartTimes(transaction, @class, excludeManual);
        }
        public static void BlankAllocatedStartTimes(DataTransaction transaction, ICourseClass courseClass, bool excludeManual = false)
        {
            foreach (EntryEvent entryEvent in courseClass.GetEntries())
            {
                // Entries that already have no start time are skipped, so they cause no save.
                if (null != entryEvent.AllocatedStartTime)
                {
                    // With excludeManual, times whose assumed preference is Manual are kept, and
                    // only the other allocations are cleared.
                    if (excludeManual && (entryEvent.StartTimePrefAssumed == StartTimePreference.Manual))
                        continue;

                    entryEvent.AllocatedStartTime = null;
                    entryEvent.Save(transaction, false);
                }
            }
        }

        public static SiCard GetSiCardById(Event eventObj, Guid siCardId)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            components.Append("SELECT " + DataTable.SqlFieldList(entryEvent, siCard.Prototype) +
                " FROM " + entryEvent.TableName);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            components.AddWhereEquals(siCard.Id, siCardId);

            EntryEvent[] recordSet = DataTable.GetDataSet<EntryEvent>(eventObj.Database, components,
                delegate { return new EntryEvent(eventObj); });

            // Only the first record is examined; it is searched for the card with the matching ID.
            // The method returns null when no record matched or no card in it has that ID.
            if (recordSet.Length > 0)
            {
                foreach (SiCard siCard2 in recordSet[0].SiCards)
                {
                    if (siCard2.ID == siCardId)
                        return siCard2;
                }
            }

            return null;
        }

        public static SiCard[] GetOutstanding(Event eventObj)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            // Unlike GetByCardNumber, this uses AddSimpleSelect for the entry-event part of the
            // query instead of listing the fields of both tables.
            components.AddSimpleSelect(entryEvent);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            // SQL limits the rows to cards that hold data, have no returned time and are not
            // marked lost or broken.
            components.AddWhereEquals(siCard.AnyData, true);
            components.Append(" AND ");
            components.AddWhereEquals(siCard.ReturnedTime, null);
            components.Append(" AND ");
            components.AddWhereEquals(siCard.CardLostOrBroken, false);

            EntryEvent[] recordSet = DataTable.GetDataSet<EntryEvent>(eventObj.Database, components,
                delegate { return new EntryEvent(eventObj); });

            List<SiCard> list = new List<SiCard>();
            foreach (EntryEvent entryEvent2 in recordSet)
            {
                foreach (SiCard siCard2 in entryEvent2.SiCards)
                {
                    // The same condition is checked again in memory, using ReturnedOrLostBroken,
                    // because each loaded record includes all of its entry's cards, including
                    // those the SQL excluded.
                    if (siCard2.AnyData && !siCard2.ReturnedOrLostBroken)
                        list.Add(siCard2);
                }
            }
            return list.ToArray();
        }

        public static NonStarter[] GetNonStarters(Event eventObj)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            components.AddSimpleSelect(entryEvent);
            // A LEFT JOIN keeps entries that have no card row at all; for them AnyData is null,
            // which the first branch of the OR condition matches.
            components.Append(" LEFT JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND (");
            components.AddWhereEquals(siCard.AnyData, null);
            components.Append(" OR ");
            components.AddWhereEquals(siCard.AnyData, false);
            components.Append(")");

            // Ordering not required but helps set a repeatable sequence
            EntryEvent.SortOrder sortOrder;
            // Bib-number order is used when bib numbers apply to the event, and name order
            // otherwise.
            if (eventObj.BibNumberApplies(false))
                sortOrder = EntryEvent.SortOrder.BibNumber;
            else
                sortOrder = EntryEvent.SortOrder.Name;

            EntryEvent[] recordSet = DataTable.GetDataSet<EntryEvent>(eventObj.Database, components,
                delegate { return new EntryEvent(eventObj); });
            // Sorting happens in memory after loading, through EntryEventSorter.
            Array.Sort(recordSet, new EntryEventSorter(eventObj, sortOrder));

            List<NonStarter> result = new List<NonStarter>();
            foreach (EntryEvent entryEvent2 in recordSet)
            {
                // With per-competitor card allocation, each competitor who has no card with data
                // becomes a separate NonStarter. For example, in a two-person entry where only one
                // competitor's card has data, the other competitor is reported. The SQL keeps an
                // entry if any of its card rows lacks data, so this loop decides who really counts
                // as a non-starter.
                if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                {
                    foreach (Competitor competitor in entryEvent2.Entry.Competitors)
                    {
                        bool competitorHasData = false;
                        foreach (SiCard siCard2 in entryEvent2.SiCards)
                        {
                            if ((siCard2.Competitor == competitor) && siCard2.AnyData)
                            {
                                competitorHasData = true;
                                break;
                            }
                        }
                        if (!competitorHasData)
                            result.Add(new NonStarter(entryEvent2, competitor));
                    }
                }
                else
                {
                    // Otherwise the whole entry is a non-starter only when none of its cards has
                    // data. In that case it is reported once, with a null competitor.
                    bool anyData = false;
                    foreach (SiCard siCard2 in entryEvent2.SiCards)
                    {
                        if (siCard2.AnyData)
                        {
                            anyData = true;
                            break;
                        }
                    }
                    if (!anyData)
                        result.Add(new NonStarter(entryEvent2, null));
                }
            }
            return result.ToArray();
        }

        public static SiCard[] GetCardUses(Event eventObj, int cardNumber)
        {
            SqlBuilder components = new SqlBuilder();

            EntryEvent entryEvent = new EntryEvent(eventObj);
            SiCard.SiCardPrototype siCard = new SiCard.SiCardPrototype(entryEvent);
            // Returns the same cards as GetByCardNumber, but the query uses AddSimpleSelect
            // instead of an explicit field list.
            components.AddSimpleSelect(entryEvent);
            components.Append(" INNER JOIN " + siCard.Prototype.TableName + " ON " + siCard.EntryEventId.SqlJoinOn);
            components.Append(" WHERE ");
            components.AddWhereEquals(entryEvent.eventId, eventObj.ID);
            components.Append(" AND ");
            components.AddWhereEquals(siCard.CardNumber, cardNumber);

            List<SiCard> result = new List<SiCard>();
            foreach (EntryEvent entryEvent2 in DataTable.GetDataSet<EntryEvent>(eventObj.Database, components,
                delegate { return new EntryEvent(eventObj); }))
            {
                // Each loaded entry brings all of its cards, so only those with the requested card
                // number are added to the result.
                foreach (SiCard siCard2 in entryEvent2.SiCards)
                {
                    if (siCard2.CardNumber == cardNumber)
                        result.Add(siCard2);
                }
            }
            return result.ToArray();
        }
    }
}
