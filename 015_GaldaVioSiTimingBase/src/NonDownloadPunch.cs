/*
 * Stores punches that arrive without a card download, such as station backup memory, as rows tied
 * to an event, and derives a sprinter time for each one from trigger punches or from beacon mini
 * mass start groups. The static queries build SQL with a throwaway prototype instance whose field
 * objects supply column names, and they build result rows through a factory delegate. When a punch
 * is saved, ActionRecalculations finds its control master, regroups the punches at that master
 * into time-ordered waves, and writes a time taken from the first punch of a related wave into
 * each punch's sprinter field. SaveBackupMemory imports a batch, fills in approximate times from
 * neighbouring entries and gives each punch its own transaction with shared counters. The nested
 * RetiredFields class keeps old columns that are needed only by database patches and by the
 * conversion of old backups.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// A row for one punch that was not taken from a card download. Besides the base punch fields
    /// it stores the owning event id, an approximate time and a derived sprinter time.
    /// </summary>
    public class NonDownloadPunch : PunchBase
    {
        /// <summary>
        /// Foreign key to the owning event. The constructor sets it to eventObj.ID, and the
        /// event-scoped queries below filter on it first.
        /// </summary>
        private DataFieldGuid eventId;
        /// <summary>
        /// Approximate time for an entry with no time of its own. SaveBackupMemory copies it from
        /// the nearest neighbouring entry, and CalculatedTimeOfDayApproxIfNull falls back to it.
        /// </summary>
        private PunchDateTimeFields approxPunchDateTime;
        /// <summary>
        /// Derived time written by SprinterRecalc or BeaconMiniMassStartRecalc, and null when no
        /// wave supplies one. RecalculateFields clears it when the punch's control master uses
        /// neither mode.
        /// </summary>
        private PunchDateTimeFields sprinterPunchDateTime;
        private RetiredFields retiredFields;

        /// <summary>
        /// Indexes over eventId and base-class columns. Besides being created, they supply rename
        /// SQL for RetiredFields.FixIndexesSql.
        /// </summary>
        private DataIndex index1;
        private DataIndex index5;
        private DataIndex index6;

        private Event eventObj;
        /// <summary>
        /// Card to link after the first save of a row restored from an old backup.
        /// RetiredFields.ConvertOldFieldsPostSave consumes it and then clears it.
        /// </summary>
        private SiCard siCardOldBackup;

        public static NonDownloadPunch GetById(Event eventObj, Guid id)
        {
            // The factory gives each loaded row the same event, so Event and ParentObject are set
            // on the result.
            return GetRowById(eventObj.Database, id, delegate { return new NonDownloadPunch(eventObj); });
        }

        public static int GetPunchCountEvent(Event eventObj)
        {
            // The prototype exists only so its field objects can name the table and columns in the
            // SQL.
            var sql = new SqlBuilder();
            var proto = new NonDownloadPunch(eventObj);
            sql.AddCount(proto);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(proto.eventId, eventObj.ID);
            return CountQuery(eventObj.Database, sql);
        }

        public static NonDownloadPunch[] GetAllForEvent(Event eventObj)
        {
            var sql = new SqlBuilder();
            var proto = new NonDownloadPunch(eventObj);
            sql.AddSimpleSelect(proto);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(proto.eventId, eventObj.ID);
            return GetDataSet(eventObj.Database, sql, delegate { return new NonDownloadPunch(eventObj); });
        }

        public static NonDownloadPunch[] GetAllForCardNumber(Event eventObj, int cardNumber)
        {
            var sql = new SqlBuilder();
            var proto = new NonDownloadPunch(eventObj);
            sql.AddSimpleSelect(proto);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(proto.eventId, eventObj.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(proto.cardNumber, cardNumber);
            return GetDataSet(eventObj.Database, sql, delegate { return new NonDownloadPunch(eventObj); });
        }

        public static NonDownloadPunch[] GetUnidentified(Event eventObj, bool includeDeleted, bool includeTriggerCardNo)
        {
            var sql = new SqlBuilder();
            var proto = new NonDownloadPunch(eventObj);
            var siCardProto = new SiCardNonDownloadPunch.SiCardNonDownloadPunchPrototype(proto);
            sql.AddSimpleSelect(proto);

            // Left join to the card link table. The filter on the link's id below keeps only
            // punches that no link row matches.
            sql.Append(" LEFT JOIN " + siCardProto.Prototype.TableName + " ON " + siCardProto.NonDownloadPunchId.SqlJoinOn);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(proto.eventId, eventObj.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(siCardProto.Id, null);
            if (!includeTriggerCardNo)
            {
                sql.Append(" AND ");
                // Card number 0 marks trigger punches, as in GetAllSprinterTimes.
                sql.Append(proto.cardNumber.SqlName + " <> " + 0);
            }
            if (!includeDeleted)
            {
                sql.Append(" AND ");
                sql.AddWhere(proto.status, PunchDataStatus.Deleted, "<>");
            }

            return GetDataSet(eventObj.Database, sql, delegate { return new NonDownloadPunch(eventObj); });
        }

        public static NonDownloadPunch[] GetAllAtControlMaster(ControlMaster controlMaster)
        {
            // Returns an empty array without querying when the master has no stations, so
            // AddStationConfigCourseSql is only ever given a non-empty list.
            if (controlMaster.Stations.Length == 0)
            {
                return new NonDownloadPunch[0];
            }

            var sql = new SqlBuilder();
            var proto = new NonDownloadPunch(controlMaster.Event);
            sql.AddSimpleSelect(proto);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(proto.eventId, controlMaster.Event.ID);
            sql.Append(" AND ");
            AddStationConfigCourseSql(sql, proto, controlMaster.Stations);
            return GetDataSet(controlMaster.Database, sql, delegate { return new NonDownloadPunch(controlMaster.Event); });
        }

        /// <summary>
        /// Pairs trigger waves (card number 0) with participant waves in time order at a sprinter
        /// or finish station. Each SprinterPunch also carries the neighbouring sprinter times and
        /// punch waves.
        /// </summary>
        public static SprinterPunch[] GetAllSprinterTimes(ControlMaster sprinterMaster, bool includeDeleted, NonDownloadPunch callingPunch)
        {
            // Get all punches at Sprinter/Finish station, split into sprinter times and participants.
            var allSprinter = new List<NonDownloadPunch>();
            var allParticipants = new List<NonDownloadPunch>();
            foreach (var punch in GetAllAtControlMaster(sprinterMaster))
            {
                if (punch.CardNumber == 0)
                { // Use CardNumber rather than SiCard to determine sprinters.
                    allSprinter.Add(punch);
                }
                else
                {
                    allParticipants.Add(punch);
                }
            }

            // Both lists are grouped by the same rule, and GetSprinterOrBeaconInternal sorts each
            // one in place before grouping.
            var derivedSprinterTimes = GetSprinterOrBeaconInternal(allSprinter.ToArray(), includeDeleted, callingPunch, NeedNewSprinterWave);

            var derivedPunchTimes = GetSprinterOrBeaconInternal(allParticipants.ToArray(), includeDeleted, callingPunch, NeedNewSprinterWave);

            var sprinterPunches = new List<SprinterPunch>();

            int sprinterWaveIndex = 0;
            int punchWaveIndex = 0;

            // Each pass emits one pair and advances each index by at most one. A deleted sprinter
            // wave is emitted alone without using up a punch wave. A deleted punch wave is emitted
            // alone, and its sprinter wave is put back for the next pass. Example: sprinter waves
            // S1, S2 and punch waves P1 (deleted), P2 give (null, P1), (S1, P2), (S2, null).
            while (sprinterWaveIndex < derivedSprinterTimes.Length || punchWaveIndex < derivedPunchTimes.Length)
            {
                PunchWave sprinterTime = null;
                PunchWave punchTime = null;
                // Zero and MaxValue are the bounds used when there is no earlier or later sprinter
                // wave.
                TimeSpan priorSprinterTime = TimeSpan.Zero;
                TimeSpan nextSprinterTime = TimeSpan.MaxValue;
                PunchWave priorPunch = null;
                PunchWave nextPunch = null;

                // Read before the current wave is taken, so it refers to the wave just before the
                // one this pass will take.
                if (sprinterWaveIndex > 0)
                {
                    priorSprinterTime = derivedSprinterTimes[sprinterWaveIndex - 1].PunchesInWave[0].CalculatedTimeOfDay.Value;
                }
                if (punchWaveIndex > 0)
                {
                    priorPunch = derivedPunchTimes[punchWaveIndex - 1];
                }
                if (sprinterWaveIndex < derivedSprinterTimes.Length)
                {
                    sprinterTime = derivedSprinterTimes[sprinterWaveIndex];
                    sprinterWaveIndex++;
                }
                if (punchWaveIndex < derivedPunchTimes.Length)
                {
                    if (sprinterTime == null || sprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted)
                    {
                        punchTime = derivedPunchTimes[punchWaveIndex];
                        punchWaveIndex++;
                        if (punchTime.PunchesInWave[0].PunchStatus == PunchDataStatus.Deleted && sprinterTime != null)
                        { // Clear sprinter time if punch is deleted
                            sprinterTime = null;
                            // Stepping the index back lets the same sprinter wave be paired with
                            // the next participant wave.
                            sprinterWaveIndex--;
                        }
                    }
                }
                // Read after this pass's waves are taken, so these are the waves the next pass
                // will look at first.
                if (sprinterWaveIndex < derivedSprinterTimes.Length)
                {
                    nextSprinterTime = derivedSprinterTimes[sprinterWaveIndex].PunchesInWave[0].CalculatedTimeOfDay.Value;
                }
                if (punchWaveIndex < derivedPunchTimes.Length)
                {
                    nextPunch = derivedPunchTimes[punchWaveIndex];
                }
                sprinterPunches.Add(new SprinterPunch(sprinterMaster, sprinterTime, punchTime, priorSprinterTime, nextSprinterTime, priorPunch, nextPunch));
            }

            return sprinterPunches.ToArray();
        }

        /// <summary>
        /// Starts a new wave unless the punch has the same status as the wave's first punch, that
        /// status is not Error, and both share a memory slot or the same non-zero card number.
        /// Comparing against the first punch rather than the last keeps a wave to one slot or card.
        /// Trigger punches with card number 0 can only merge by memory slot.
        /// </summary>
        private static bool NeedNewSprinterWave(NonDownloadPunch currentPunch, NonDownloadPunch firstPunchInWave)
        {
            bool result = true;
            if (firstPunchInWave.PunchStatus == currentPunch.PunchStatus
                    && currentPunch.PunchStatus != PunchDataStatus.Error)
            {
                if (firstPunchInWave.MemorySlot != null && currentPunch.MemorySlot != null
                                                        && firstPunchInWave.MemorySlot.Value == currentPunch.MemorySlot.Value) // Same memory slot
                {
                    result = false;
                }
                else if (firstPunchInWave.CardNumber != 0 && firstPunchInWave.CardNumber == currentPunch.CardNumber) // Same card number
                {
                    result = false;
                }
                
            }
            return result;
        }

        internal static void SprinterRecalc(DataTransaction transaction, ControlMaster sprinterMaster, NonDownloadPunch callingPunch)
        {
            // Deleted punches are included, so each one forms its own pair with no sprinter time
            // and any earlier sprinter time is cleared.
            var allSprinterTimes = GetAllSprinterTimes(sprinterMaster, true, callingPunch);
            foreach (var sprinterPunch in allSprinterTimes)
            {
                // Pairs with only a sprinter wave write nothing, so trigger punches keep their
                // values. A participant wave with no partner gets null.
                if (sprinterPunch.PunchTime != null)
                {
                    PunchDateTime punchTimeToSave;
                    if (sprinterPunch.SprinterTime != null)
                    {
                        punchTimeToSave = sprinterPunch.SprinterTime.PunchesInWave[0].PunchDateTime;
                    }
                    else
                    {
                        punchTimeToSave = null;
                    }
                    foreach (var punch in sprinterPunch.PunchTime.PunchesInWave)
                    {
                        SaveSprinterOrBeaconPunchAndRecalc(transaction, punch, sprinterPunch.PunchTime.GetSiCardNonDownloadPunch(punch), punchTimeToSave);
                    }
                }
            }
        }

        public static PunchWave[] GetBeaconMiniMassStartWaves(ControlMaster beaconMmsMaster, bool includeDeleted, NonDownloadPunch callingPunch)
        {
            // Without a window no waves exist, and nothing is read from the database.
            if (beaconMmsMaster.BeaconMiniMassStartWindow == null)
            {
                return new PunchWave[0];
            }

            var allMmsPunches = GetAllAtControlMaster(beaconMmsMaster);
            // A punch opens a new wave once its time of day is strictly later than the wave's
            // first punch plus the window. Example: with a 10 s window, punches at 0, 5, 10 and 11
            // s give the waves [0, 5, 10] and [11].
            return GetSprinterOrBeaconInternal(allMmsPunches, includeDeleted, callingPunch, (currentPunch, firstPunchInWave) => currentPunch.CalculatedTimeOfDay.Value > firstPunchInWave.CalculatedTimeOfDay.Value + beaconMmsMaster.BeaconMiniMassStartWindow.Value);
        }

        internal static void BeaconMiniMassStartRecalc(DataTransaction transaction, ControlMaster beaconMmsMaster, NonDownloadPunch callingPunch)
        {
            // Only waves of two or more punches share a start, and each member gets the first
            // punch's time. A lone punch gets null, and so does each deleted punch, because
            // deleted punches form single-punch waves.
            var waves = GetBeaconMiniMassStartWaves(beaconMmsMaster, true, callingPunch);
            foreach (var wave in waves)
            {
                PunchDateTime punchTimeToSave = null;
                if (wave.PunchesInWave.Length >= 2)
                {
                    punchTimeToSave = wave.PunchesInWave[0].PunchDateTime;
                }
                foreach (var punch in wave.PunchesInWave)
                {
                    SaveSprinterOrBeaconPunchAndRecalc(transaction, punch, wave.GetSiCardNonDownloadPunch(punch), punchTimeToSave);
                }
            }
        }

        /// <summary>
        /// Decides whether currentPunch closes the open wave whose first punch is firstPunchInWave.
        /// </summary>
        private delegate bool NeedNewSprinterOrBeaconWave(NonDownloadPunch currentPunch, NonDownloadPunch firstPunchInWave);

        /// <summary>
        /// Sorts allPunches in place by CompareTimeOrder and cuts the result into consecutive waves
        /// using the supplied rule. Punches with any error code are left out altogether.
        /// </summary>
        private static PunchWave[] GetSprinterOrBeaconInternal(NonDownloadPunch[] allPunches, bool includeDeleted, NonDownloadPunch callingPunch, NeedNewSprinterOrBeaconWave needNewSprinterOrBeaconWave)
        {
            // Sort punches
            Array.Sort(allPunches, CompareTimeOrder);

            var allWavePunches = new List<PunchWave>();
            var wavePunches = new List<NonDownloadPunch>();

            foreach (var punch in allPunches)
            {
                NonDownloadPunch punchToUse;
                // When a loaded punch compares equal to callingPunch, the caller's instance is
                // placed in the wave in its place.
                if (punch == callingPunch)
                {
                    punchToUse = callingPunch;
                }
                else
                {
                    punchToUse = punch;
                }

                if (String.IsNullOrEmpty(punchToUse.ErrorCode))
                {
                    // Deleted punches never join or close the open wave. With includeDeleted, each
                    // one becomes a single-punch wave that is appended at once, ahead of the wave
                    // that is still open.
                    if (punchToUse.PunchStatus == PunchDataStatus.Deleted)
                    {
                        if (includeDeleted)
                        {
                            allWavePunches.Add(new PunchWave(new[] { punchToUse }));
                        }
                        continue;
                    }
					if (wavePunches.Count > 0 && needNewSprinterOrBeaconWave(punchToUse, wavePunches[0]))
                    {
                        allWavePunches.Add(new PunchWave(wavePunches.ToArray()));
                        wavePunches.Clear();
                    }

                    wavePunches.Add(punchToUse);
                }
            }

            // Flushes the last open wave. Input with no usable punches adds nothing here.
            if (wavePunches.Count > 0)
            {
                allWavePunches.Add(new PunchWave(wavePunches.ToArray()));
            }

            return allWavePunches.ToArray();
        }

        private static void SaveSprinterOrBeaconPunchAndRecalc(DataTransaction transaction, NonDownloadPunch punch, SiCardNonDownloadPunch siCardNonDownloadPunch, PunchDateTime punchTimeToSave)
        {
            // Both saves are skipped when the stored sprinter time already matches by
            // PunchDateTime's != operator, so a recalc that changes nothing writes nothing. The
            // link row is saved after the punch, in the same transaction.
            if (punch.SprinterPunchDateTime != punchTimeToSave)
            {
                punch.sprinterPunchDateTime.Value = punchTimeToSave;
                punch.Save(transaction, false, true);

                // Save siCardNonDownloadPunch as well
                if (siCardNonDownloadPunch != null)
                {
                    siCardNonDownloadPunch.Save(transaction, false, false);
                }
            }
        }

        /// <summary>
        /// Imports the entries in index order, each in its own transaction. A failure is counted
        /// and recorded in the result, and the remaining entries are still saved.
        /// </summary>
        public static ProcessingResultWithCount SaveBackupMemory(Application application, Event eventObj, ConfigBase stationConfig, IPunchData[] punchDatas)
        {
            ProcessingResultWithCount result = new ProcessingResultWithCount(application, "Save Punches", ProcessingResultWithCount.CountType.Added, ProcessingResultWithCount.CountType.Error);
            // Created on the first iteration and reused for every transaction. Both delegates
            // capture result.
            Database.TransactionSuccessDelegate onTransactionSuccess = null;
            Database.TransactionFailDelegate onTransactionError = null;

            for (int index = 0; index < punchDatas.Length; index++)
            {
                NonDownloadPunch punch = new NonDownloadPunch(eventObj, punchDatas[index]);

                // For an entry with no time, the nearest neighbour that has a time supplies the
                // approximate time. The search goes index+1, index+2 and so on to the end, then
                // index-1, index-2 and so on down to 0. Example with five entries and a time only
                // at index 0, for index 2: indexes 3 and 4 have none, the search turns at 5, index
                // 1 has none and index 0 supplies the time. If no entry has a time, the
                // approximate time stays null.
                if ((punch).PunchDateTime == null)
                {
                    bool ascending = false;
                    int searchSize = 0;
                    bool endReached = false;
                    while (!endReached && punch.ApproxPunchDateTime == null)
                    {
                        searchSize++;
                        int otherIndex = index;
                        if (ascending)
                        {
                            otherIndex -= searchSize;
                        }
                        else
                        {
                            otherIndex += searchSize;
                        }
                        if (otherIndex >= punchDatas.Length)
                        {
                            ascending = true;

                            searchSize = 1; // We already know that otherIndex-1 is not valid for this punch, hence 1. Other search directions symmetric.
                            otherIndex = index - 1;
                        }
                        if (otherIndex < 0)
                        {
                            endReached = true;
                        }
                        else
                        {
                            punch.ApproxPunchDateTime = punchDatas[otherIndex].PunchDateTime;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(punch.ErrorCode) && punch.ErrorCode == "A" && stationConfig != null && stationConfig is BS789Config && stationConfig.SoftwareVersion > 580)
                {
                    // The number in memory is only trusted if a valid punch with the same card number
                    // follows within a 120 second ApproxTime interval.
                    bool unreliableNumber = true;
                    // Without an approximate time there is no window to search, so the number
                    // stays flagged.
                    if (punch.ApproxPunchDateTime != null)
                    {
                        bool endReached = false;
                        int searchSize = 0;
                        // Scans forward only. Entries without a time don't end the scan. The first
                        // timed entry more than 120 s after this punch's approximate time ends the
                        // scan before its card number is checked. Example: with an approximate
                        // time of 10:00:00, a valid entry for the same card at 10:01:30 clears the
                        // flag, but one at 10:02:10 does not.
                        while (unreliableNumber && !endReached)
                        {
                            searchSize++;
                            int otherIndex = index + searchSize;
                            if (otherIndex >= punchDatas.Length)
                            {
                                endReached = true;
                            }
                            else
                            {
                                if (punchDatas[otherIndex].PunchDateTime != null)
                                {
                                    if ((punchDatas[otherIndex].PunchDateTime.ComparisonTime(false) - punch.ApproxPunchDateTime.ComparisonTime(false)).TotalSeconds > 120)
                                    {
                                        endReached = true;
                                        continue;
                                    }
                                }
                                if (punchDatas[otherIndex].CardNumber == punch.CardNumber && punchDatas[otherIndex].ErrorCode != "A")
                                {
                                    unreliableNumber = false;
                                }
                            }
                        }
                    }
                    if (unreliableNumber)
                    {
                        punch.Notes = "ErrA - possible unreliable SI-Card number";
                    }
                }

                var siTimingDatabase = punch.Database;
                // The punch row is saved first, and a card link is added only when SiCardShouldBe
                // finds a card. Both writes run inside the same transaction.
                Database.TransactionDataChangesDelegate doInTransaction = (transaction) =>
                {
                    punch.Save(transaction);
                    var siCard = SiCardNonDownloadPunch.SiCardShouldBe(punch);
                    if (siCard != null)
                    {
                        var siCardNdp = new SiCardNonDownloadPunch(siCard, punch);
                        siCardNdp.Save(transaction);
                    }
                };
                if (onTransactionSuccess == null)
                {
                    onTransactionSuccess = delegate
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Added);
                    };
                }
                if (onTransactionError == null)
                {
                    onTransactionError = delegate(Exception exc)
                    {
                        result.AddProcessed(ProcessingResultWithCount.CountType.Error);
                        result.AddError(exc);
                    };
                }

                siTimingDatabase.RunTransaction(doInTransaction, onTransactionSuccess, onTransactionError);
            }

            return result;
        }

        internal static NonDownloadPunch CreateWithSiCardForRestoreOldBackup(SiCard siCard)
        {
            // Builds an empty punch for the card's event and remembers the card.
            // RetiredFields.ConvertOldFieldsPostSave writes the link row after the first save.
            var result = new NonDownloadPunch(siCard.EntryEvent.Event);
            result.siCardOldBackup = siCard;
            return result;
        }

        internal NonDownloadPunch(Event eventObj) : base(eventObj.Database, "NonDownloadPunch", eventObj, 322)
        {
            // eventObj must be assigned before RetiredFields is built, because that constructor
            // reads the event through this punch. The other constructor and every prototype chain
            // through here.
            this.eventObj = eventObj;
            SetOldTableName("Punch", 173);
            retiredFields = new RetiredFields(this);

            eventId = new DataFieldGuid(this, "EventID", eventObj);
            eventId.SetOldName("StageID", 175);
            eventId.Value = eventObj.ID;

            approxPunchDateTime = new PunchDateTimeFields(this, "Approx", false, 323);
            sprinterPunchDateTime = new PunchDateTimeFields(this, "Sprinter", true, 324);

            index1 = new DataIndex(this, 1, true, eventId);
            // index5 and index6 combine eventId with base-class columns; index6 matches the event
            // and card filter in GetAllForCardNumber.
            index5 = new DataIndex(this, 5, true, eventId, stationMode, controlCode);
            index6 = new DataIndex(this, 6, true, eventId, cardNumber);
        }

        public NonDownloadPunch(Event eventObj, IPunchData punchData) : this(eventObj)
        {
            // Copies the punch data into a new row for the event. The row is not saved here.
            PunchDataHelper.CopyPunch(punchData, this);
        }

        public override DataCollection[] Collections
        {
            get { return null; }
        }

        protected override bool ShouldRestoreRecord()
        {
            // A skeleton restore of the combined event skips punch rows. Otherwise the base class
            // decides.
            if (Event.CombinedEvent.SkeletonRestore)
            {
                return false;
            }

            return base.ShouldRestoreRecord();
        }

        protected override DataTable ParentObject
        {
            get { return eventObj; }
        }

        public Event Event
        {
            get { return eventObj; }
        }

        public override IDownloadData DownloadData
        {
            get { return null; }
        }

        public PunchDateTime ApproxPunchDateTime
        {
            get { return approxPunchDateTime.Value; }
            set { approxPunchDateTime.Value = value; }
        }

        public PunchDateTime SprinterPunchDateTime
        {
            get { return sprinterPunchDateTime.Value; }
        }

        public override TimeSpan? CalculatedTimeOfDayApproxIfNull
        {
            get
            {
                // When the base class has no time, falls back to the approximate time, so an entry
                // without its own time still gets one from a neighbouring entry.
                TimeSpan? result = base.CalculatedTimeOfDayApproxIfNull;
                if (result == null)
                {
                    result = approxPunchDateTime.CalculatedTimeOfDayField.Value;
                }
                return result;
            }
        }

        public TimeSpan? SprinterCalculatedTimeOfDay
        {
            get { return sprinterPunchDateTime.CalculatedTimeOfDayField.Value; }
        }

        protected override bool? ShouldReplicate
        {
            get
            {
                // When the event replicates punches and downloads, punches always replicate. Their
                // inserts then use the FindSiCard action, which
                // AfterRestoredCollectionsReplication handles.
                return Event.IsReplicatePunchesAndDownloads ? true : base.ShouldReplicate;
            }
        }

        protected override string ReplicationActionInsert()
        {
            return Event.IsReplicatePunchesAndDownloads ? "FindSiCard" : base.ReplicationActionInsert();
        }

        protected override void AfterRestoredCollectionsReplication(DataTransaction transaction, string action)
        {
            base.AfterRestoredCollectionsReplication(transaction, action);
            // Only for FindSiCard: after the row is restored, the card link is rebuilt locally
            // with SiCardShouldBe.
            if (action == "FindSiCard")
            {
                var siCard = SiCardNonDownloadPunch.SiCardShouldBe(this);
                if (siCard != null)
                {
                    var siCardNdp = new SiCardNonDownloadPunch(siCard, this);
                    siCardNdp.Save(transaction);
                }
            }
        }

        /// <summary>
        /// How a punch's sprinter time is derived, chosen from the punch's control master.
        /// </summary>
        private enum SprinterTimeType
        {
            None,
            Sprinter,
            BeaconMms
        }

        private ControlMaster GetControlMasterForPunch()
        {
            return Event.GetControlMasterForStation(PunchDataHelper.GetStationConfigCourse(this));
        }

        private SprinterTimeType GetSprinterTimeType(ControlMaster controlMaster)
        {
            // Sprinter stations take precedence, so a master with both sprinter stations and a
            // beacon window counts as Sprinter. No master, or a master with neither, gives None.
            if (controlMaster == null)
            {
                return SprinterTimeType.None;
            }
            if (controlMaster.SprinterStations.Length > 0)
            {
                return SprinterTimeType.Sprinter;
            }
            if (controlMaster.BeaconMiniMassStartWindow != null)
            {
                return SprinterTimeType.BeaconMms;
            }

            return SprinterTimeType.None; // ControlMaster exists but not relevant to timing
        }

        protected override void RecalculateFields()
        {
            base.RecalculateFields();
            approxPunchDateTime.Recalc();

            // The sprinter time is only cleared here, for punches whose master uses neither mode.
            // In the other modes ActionRecalculations sets it, and Recalc runs for every punch
            // afterwards.
            switch (GetSprinterTimeType(GetControlMasterForPunch()))
            {
                case SprinterTimeType.None:
                    sprinterPunchDateTime.Value = null;
                    break;
            }

            sprinterPunchDateTime.Recalc();
        }

        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);
            approxPunchDateTime.ConvertOldFieldsPreSave();
            sprinterPunchDateTime.ConvertOldFieldsPreSave();
        }

        protected override void ConvertOldFieldsPostSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPostSave(transaction);
            retiredFields.ConvertOldFieldsPostSave(transaction);
        }

        protected override void ActionRecalculations(DataTransaction transaction, ActionRecalculationsType type)
        {
            base.ActionRecalculations(transaction, type);
            // After the base actions, recomputes every wave at this punch's master and saves any
            // changed sprinter times in the same transaction. This punch is passed as
            // callingPunch.
            var controlMaster = GetControlMasterForPunch();
            switch (GetSprinterTimeType(controlMaster))
            {
                case SprinterTimeType.None:
                    break;
                case SprinterTimeType.Sprinter:
                    SprinterRecalc(transaction, controlMaster, this);
                    break;
                case SprinterTimeType.BeaconMms:
                    BeaconMiniMassStartRecalc(transaction, controlMaster, this);
                    break;
            }
        }

        protected override Database.Patch[] GetPatches()
        {
            // Collects the patches of the base class, the retired fields and each time field set
            // into one array.
            List<Database.Patch> allPatches = new List<Database.Patch>(base.GetPatches());
            allPatches.AddRange(retiredFields.GetPatches());
            allPatches.AddRange(punchDateTime.GetPatches());
            allPatches.AddRange(approxPunchDateTime.GetPatches());
            allPatches.AddRange(sprinterPunchDateTime.GetPatches());
            return allPatches.ToArray();
        }

        /// <summary>
        /// Exposes the private eventId and status fields of a throwaway instance so other classes
        /// can build SQL against this table.
        /// </summary>
        internal class NonDownloadPunchPrototype
        {
            public NonDownloadPunchPrototype(Event eventObj)
            {
                proto = new NonDownloadPunch(eventObj);
            }

            public NonDownloadPunch Prototype
            {
                get { return proto; }
            }

            public DataField EventId
            {
                get { return proto.eventId; }
            }

            public DataField Status
            {
                get { return proto.status; }
            }

            private NonDownloadPunch proto;
        }

        /// <summary>
        /// One pairing of a trigger wave with a participant wave, either of which may be null,
        /// together with the neighbouring sprinter times and punch waves.
        /// </summary>
        public class SprinterPunch
        {
            /// <summary>
            /// This may be expected to be a finish type station rather than a sprinter type station
            /// </summary>
            public static bool IsFinish(ControlMaster controlMaster)
            {
                // Only the first sprinter station's mode decides. A master with no sprinter
                // stations counts as a finish.
                foreach (var stationConfig in controlMaster.SprinterStations)
                {
                    return stationConfig.StationMode.Value == StationMode.FinishTrigger;
                }
                return true;
            }

            public SprinterPunch(ControlMaster controlMaster, PunchWave sprinterTime, PunchWave punchTime, TimeSpan priorSprinterTime, TimeSpan nextSprinterTime, PunchWave priorPunch, PunchWave nextPunch)
            {
                this.controlMaster = controlMaster;
                this.sprinterTime = sprinterTime;
                this.punchTime = punchTime;
                this.priorSprinterTime = priorSprinterTime;
                this.nextSprinterTime = nextSprinterTime;
                this.priorPunch = priorPunch;
                this.nextPunch = nextPunch;
            }

            public PunchWave SprinterTime
            {
                get { return sprinterTime; }
            }

            public PunchWave PunchTime
            {
                get { return punchTime; }
            }

            public EntryEvent Entry
            {
                get
                {
                    // The entry is found through the card link of the participant wave's first
                    // punch. The result is null when there is no wave, when that punch has card
                    // number 0 or when no link exists.
                    if (PunchTime == null)
                    {
                        return null;
                    }
                    var siCardPunch = PunchTime.GetSiCardNonDownloadPunch(PunchTime.PunchesInWave[0]);
                    if (siCardPunch == null)
                    {
                        return null;
                    }
                    return siCardPunch.SiCard.EntryEvent;
                }
            }

            public TimeSpan PriorSprinterTime
            {
                get { return priorSprinterTime; }
            }

            public TimeSpan NextSprinterTime
            {
                get { return nextSprinterTime; }
            }

            public PunchWave PriorPunch
            {
                get { return priorPunch; }
            }

            public PunchWave NextPunch
            {
                get { return nextPunch; }
            }

            public string CombinedIDs
            {
                get
                {
                    // Concatenates the first punch IDs of both waves with no separator, so the
                    // value changes when either side of the pair changes.
                    string result = "";
                    if (sprinterTime != null)
                    {
                        result += sprinterTime.PunchesInWave[0].ID.ToString();
                    }
                    if (punchTime != null)
                    {
                        result += punchTime.PunchesInWave[0].ID.ToString();
                    }
                    return result;
                }
            }

            public bool OutOfSynch
            {
                get
                {
                    // At a finish, a timed participant punch that is not deleted is out of synch
                    // when no timed trigger wave is paired with it or when the trigger is later
                    // than the punch. At other stations the roles swap. Example at a finish: a
                    // trigger at 12:00:05 paired with a punch at 12:00:03 is out of synch.
                    bool result = false;
                    if (IsFinish(controlMaster))
                    {
                        if (PunchTime != null && PunchTime.PunchesInWave[0].CalculatedTimeOfDay != null
                            && PunchTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted)
                        {
                            if (SprinterTime != null && SprinterTime.PunchesInWave[0].CalculatedTimeOfDay != null)
                            {
                                result = SprinterTime.PunchesInWave[0].CalculatedTimeOfDay.Value > PunchTime.PunchesInWave[0].CalculatedTimeOfDay.Value;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        if (SprinterTime != null && SprinterTime.PunchesInWave[0].CalculatedTimeOfDay != null
                            && SprinterTime.PunchesInWave[0].PunchStatus != PunchDataStatus.Deleted)
                        {
                            if (PunchTime != null && PunchTime.PunchesInWave[0].CalculatedTimeOfDay != null)
                            {
                                result = PunchTime.PunchesInWave[0].CalculatedTimeOfDay.Value > SprinterTime.PunchesInWave[0].CalculatedTimeOfDay.Value;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }

                    return result;
                }
            }

            private ControlMaster controlMaster;
            private PunchWave sprinterTime;
            private PunchWave punchTime;
            private TimeSpan priorSprinterTime;
            private TimeSpan nextSprinterTime;
            private PunchWave priorPunch;
            private PunchWave nextPunch;
        }

        /// <summary>
        /// Punches grouped as one sprinter or beacon wave, with a per-wave cache of their card link
        /// rows.
        /// </summary>
        public class PunchWave
        {
            public PunchWave(params NonDownloadPunch[] punchesInWave)
            {
                this.punchesInWave = punchesInWave;
            }

            public NonDownloadPunch[] PunchesInWave
            {
                get { return punchesInWave; }
            }

            public SiCardNonDownloadPunch GetSiCardNonDownloadPunch(NonDownloadPunch punch)
            {
                // Card number 0 returns null without a lookup. Any other punch is looked up once
                // per wave, and a missing link is cached as null too, so later calls do not query
                // again.
                if (punch.CardNumber == 0)
                {
                    return null;
                }
                if (!siCardNonDownloadPunchLookup.ContainsKey(punch))
                {
                    siCardNonDownloadPunchLookup.Add(punch, SiCardNonDownloadPunch.GetForNonDownloadPunch(punch));
                }
                return siCardNonDownloadPunchLookup[punch];
            }

            NonDownloadPunch[] punchesInWave;
            Dictionary<NonDownloadPunch, SiCardNonDownloadPunch> siCardNonDownloadPunchLookup = new Dictionary<NonDownloadPunch, SiCardNonDownloadPunch>();
        }

        /// <summary>
        /// Columns that are retired but still needed, both to run the patches that drop them and to
        /// convert rows from older databases or backups.
        /// </summary>
        private class RetiredFields
        {
            public RetiredFields(NonDownloadPunch nonDownloadPunch)
            {
                this.nonDownloadPunch = nonDownloadPunch;
                siCardId = new DataFieldGuidNullable(this.nonDownloadPunch, "SiCardID", new SiCard(new EntryEvent(nonDownloadPunch.eventObj)));
                // Each retired field records the patch that drops it, and GetPatches below drops
                // it in that same patch.
                siCardId.PatchNumberRetired = 228;
                weekCounter = new DataFieldIntNullable(this.nonDownloadPunch, "WeekCounter");
                weekCounter.PatchNumberRetired = 276;
                approxWeekCounter = new DataFieldIntNullable(this.nonDownloadPunch, "ApproxWeekCounter");
                approxWeekCounter.PatchNumberRetired = 276;
                sprinterWeekCounter = new DataFieldIntNullable(this.nonDownloadPunch, "SprinterWeekCounter", true);
                sprinterWeekCounter.PatchNumberRetired = 276;
                miniMassStartId = new DataFieldGuidNullable(this.nonDownloadPunch, "MiniMassStartID", this.nonDownloadPunch.Event.RetiredFields.GetOldMiniMassStartPrototype());
                miniMassStartId.PatchNumberRetired = 282;
            }

            public Database.Patch[] GetPatches()
            {
                // Patch 281 reads the mini mass start column, so it must run before patch 282
                // drops that column along with index 3. Patch 276 drops all three week counters in
                // one step.
                return new List<Database.Patch>
                {
                    nonDownloadPunch.CreatePatch(227, FixIndexesSql),
                    nonDownloadPunch.CreatePatch(228, siCardId.DropField),
                    nonDownloadPunch.CreatePatch(276, x =>
                    {
                        weekCounter.DropField(x);
                        approxWeekCounter.DropField(x);
                        sprinterWeekCounter.DropField(x);
                    }),
                    nonDownloadPunch.CreatePatch(281, MoveMiniMassStartTimesToManual),
                    nonDownloadPunch.CreatePatch(282, x =>
                    {
                        nonDownloadPunch.DoDropIndex(x, DataIndex.CreateIndexName(nonDownloadPunch.TableName, 3));
                        miniMassStartId.DropField(x);
                    })
                }.ToArray();
            }

            private string FixIndexesSql()
            {
                StringBuilder sql = new StringBuilder();
                // Builds T-SQL that checks whether the old IXPunch1 index still exists. If it
                // does, the SQL drops old index 4 and renames the remaining indexes and both
                // foreign keys to names based on the current table. Otherwise it drops index 4
                // under the current table's name.
                sql.Append("IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'IXPunch1') BEGIN DROP INDEX ");
                sql.Append(nonDownloadPunch.TableName);
                sql.Append(".");
                sql.Append(DataIndex.CreateIndexName("Punch", 4));
                sql.Append(" EXECUTE ");
                sql.Append(nonDownloadPunch.index1.RenameSql());
                sql.Append(" EXECUTE ");
                sql.Append("sp_rename '");
                sql.Append(nonDownloadPunch.TableName);
                sql.Append(".");
                sql.Append(DataIndex.CreateIndexName("Punch", 3));
                sql.Append("', ");
                sql.Append(DataIndex.CreateIndexName(nonDownloadPunch.TableName, 3));
                sql.Append(" EXECUTE ");
                sql.Append(nonDownloadPunch.index5.RenameSql());
                sql.Append(" EXECUTE ");
                sql.Append(nonDownloadPunch.index6.RenameSql());
                sql.Append(" EXECUTE ");
                sql.Append(siCardId.RenameFkSql());
                sql.Append(" EXECUTE ");
                sql.Append(miniMassStartId.RenameFkSql());
                sql.Append(" END ELSE DROP INDEX ");
                sql.Append(nonDownloadPunch.TableName);
                sql.Append(".");
                sql.Append(DataIndex.CreateIndexName(nonDownloadPunch.TableName, 4));
                return sql.ToString();
            }

            private void MoveMiniMassStartTimesToManual(DataTransaction transaction)
            {
                // Runs across every event of every combined event in the database and selects
                // punches by the retired column. Punches with no card link are skipped.
                foreach (var combinedEvent in CombinedEvent.GetAllFast(nonDownloadPunch.Database))
                {
                    foreach (var eventObj in combinedEvent.Events)
                    {
                        foreach (var miniMassStart in eventObj.RetiredFields.LoadMiniMassStartsFromDatabase())
                        {
                            var sql = new SqlBuilder();
                            var proto = new NonDownloadPunch(eventObj);
                            sql.AddSimpleSelect(proto);
                            sql.Append(" WHERE ");
                            sql.AddWhereEquals(proto.retiredFields.miniMassStartId, miniMassStart.ID);
                            foreach (var punch in GetDataSet(nonDownloadPunch.Database, sql, delegate { return new NonDownloadPunch(eventObj); }))
                            {
                                var siCardNonDownloadPunch = SiCardNonDownloadPunch.GetForNonDownloadPunch(punch);
                                if (siCardNonDownloadPunch != null)
                                {
                                    eventObj.RetiredFields.MoveMiniMassStartTimeToManual(transaction, siCardNonDownloadPunch, miniMassStart.ID);
                                }
                            }
                        }
                    }
                }
            }

            public void ConvertOldFieldsPostSave(DataTransaction transaction)
            {
                // Old mini mass start references are registered with the event only once the
                // database has reached patch 283. A pending old-backup card is linked once patch
                // 228 is in place and then cleared, so a later save does not link it again.
                if (miniMassStartId.Value != null && nonDownloadPunch.Database.DatabasePatchNumber >= 283)
                {
                    nonDownloadPunch.Event.RetiredFields.RegisterOldMiniMassStartPunch(nonDownloadPunch, miniMassStartId.Value.Value);
                }
                if (nonDownloadPunch.siCardOldBackup != null && nonDownloadPunch.Database.DatabasePatchNumber >= 228)
                {
                    var siCardNdp = new SiCardNonDownloadPunch(nonDownloadPunch.siCardOldBackup, nonDownloadPunch);
                    siCardNdp.Save(transaction);
                    nonDownloadPunch.siCardOldBackup = null;
                }
            }

            private readonly NonDownloadPunch nonDownloadPunch;
            private DataFieldGuidNullable siCardId;
            private DataFieldIntNullable weekCounter;
            private DataFieldIntNullable approxWeekCounter;
            private DataFieldIntNullable sprinterWeekCounter;
            private DataFieldGuidNullable miniMassStartId;
        }
    }
}
