/*
 * Represents a relay class stored as a database row tied to one event, holding its name, start
 * time, sort order and an XML legs configuration, and derives entry counts and bib numbers from
 * that configuration. Static queries build rows through a factory bound to the event, and
 * GetClassesForEvent orders them by SortIndex then Name. Every leg-derived member reads the config
 * through GetLegConfig, so a class needs its legs set with SetLegsConfig before it is saved or
 * asked for counts. The nested RetiredFields keeps retired columns readable long enough for
 * patches to copy their values forward and then drop them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaVio.Data;
using GaldaVio.SiTimingBase.RelayClassConfig;

namespace GaldaVio.SiTimingBase
{
    public class RelayClass : DataTable<SiTimingDatabase>, ISortIndex, INamedItem
    {
        /// <summary>
        /// Identifies one runner slot in a team: a leg and, within it, which of that leg's parallel
        /// runners. Equality, hashing and ordering all use both numbers, so it works as a
        /// dictionary key and sorts by leg first.
        /// </summary>
        public class LegAndParallelNumber : IComparable<LegAndParallelNumber>
        {
            public static bool operator ==(LegAndParallelNumber x, LegAndParallelNumber y)
            {
                // The reference check covers both arguments being null; the casts to object below
                // keep the null tests from calling this operator again.
                if (object.ReferenceEquals(x, y))
                {
                    return true;
                }

                if ((object)x == null || (object)y == null)
                {
                    return false;
                }

                return x.Equals(y);
            }

            public static bool operator !=(LegAndParallelNumber x, LegAndParallelNumber y)
            {
                return !(x == y);
            }

            public LegAndParallelNumber(int legNumber, int parallelNumber)
            {
                LegNumber = legNumber;
                ParallelNumber = parallelNumber;
            }

            public int LegNumber { get; private set; }

            public int ParallelNumber { get; private set; }

            /// <summary>
            /// Builds the leg part of a bib number: just the leg when the leg has one runner,
            /// otherwise the leg plus an ASCII letter where parallel 1 is A and 2 is B. For
            /// example, leg 3, parallel 2 of a two-runner leg gives 3-B. Throws through
            /// GetLegConfig when relayClass has no such leg.
            /// </summary>
            public string Legend(RelayClass relayClass)
            {
                string legend = LegNumber.ToString();

                RelayLegConfig legConfig = relayClass.GetLegConfig(LegNumber);

                if (legConfig.Parallel > 1)
                {
                    legend += "-" + Encoding.ASCII.GetString(new byte[] { (byte)(ParallelNumber + 64) }, 0, 1);
                }

                return legend;
            }

            public override bool Equals(object obj)
            {
                if (obj is LegAndParallelNumber)
                {
                    return this.Equals(obj as LegAndParallelNumber);
                }
                else
                {
                    return base.Equals(obj);
                }
            }

            public bool Equals(LegAndParallelNumber other)
            {
                return LegNumber == other.LegNumber &&
                       ParallelNumber == other.ParallelNumber;
            }

            /// <summary>
            /// XOR of the two numbers, so (1,2) and (2,1) share a hash; Equals still tells them
            /// apart.
            /// </summary>
            public override int GetHashCode()
            {
                int code = LegNumber.GetHashCode();

                code ^= ParallelNumber.GetHashCode();

                return code;
            }

            /// <summary>
            /// Orders by leg, then by parallel number within the leg.
            /// </summary>
            public int CompareTo(LegAndParallelNumber other)
            {
                int comp = LegNumber.CompareTo(other.LegNumber);

                if (comp == 0)
                {
                    comp = ParallelNumber.CompareTo(other.ParallelNumber);
                }

                return comp;
            }
        }

		/// <summary>
		/// Joins team, leg and parallel letter in bib numbers; ParseBibNumber splits on each of its
		/// characters.
		/// </summary>
		private const string BibNumberSeparator = "-";

        /// <summary>
        /// Keeps columns that are no longer part of the class, so their old values can be read,
        /// moved into current fields before a save, and then dropped by patch.
        /// </summary>
        private class RetiredFields
        {
            private RelayClass relayClass;

            // Version 1
            private DataFieldTimeOldNullable massStartTime;

            // Version 4
            private DataFieldInt numLaps;

            public RetiredFields(RelayClass relayClass)
            {
                this.relayClass = relayClass;

                // MassStartTime is dropped by patch 295; NumLaps has no default and is marked
                // retired at patch 365.
                massStartTime = new DataFieldTimeOldNullable(this.relayClass, "MassStartTime", 295, false);
                numLaps = new DataFieldInt(this.relayClass, "NumLaps", null, false);
                numLaps.PatchNumberRetired = 365;
            }

            /// <summary>
            /// Copies retired values into current fields, each only once the database has reached
            /// the patch that created the target. The mass start goes into startTime only while
            /// startTime is still empty, and NumLaps becomes a legs config.
            /// </summary>
            public void ConvertOldFieldsPreSave()
            {
                // MassStartTime

                TimeSpan? massStartTime = this.massStartTime.Value;

                if (massStartTime != null && relayClass.Database.DatabasePatchNumber >= 293)
                {
                    if (relayClass.startTime.Value == null)
                    {
                        relayClass.startTime.Value = this.massStartTime.Value;
                    }
                }

                // NumLaps

                if (this.numLaps.IsInitialised && relayClass.Database.DatabasePatchNumber >= 363)
                {
                    // The array is sized by the old lap count; existing leg configs go in at
                    // LegNumber - 1, so leg 1 lands at index 0.
                    RelayLegConfig[] numLegsConfig = new RelayLegConfig[this.numLaps.Value];

                    if (relayClass.config.Value != null)
                    {
                        foreach (RelayLegConfig legConfig in relayClass.config.Value.RelayLegConfig)
                        {
                            numLegsConfig[legConfig.LegNumber - 1] = legConfig;
                        }
                    }

                    // Default for any missing legs

                    for (int leg = 1; leg <= this.numLaps.Value; ++leg)
                    {
                        // A leg with no stored config gets a default numbered for its position.
                        // For example, with NumLaps 3 and only leg 2 configured, legs 1 and 3
                        // become defaults.
                        if (numLegsConfig[leg - 1] == null)
                        {
                            numLegsConfig[leg - 1] = new RelayLegConfig();
                            numLegsConfig[leg - 1].LegNumber = leg;
                        }
                    }

                    // Store

                    relayClass.SetLegsConfig(numLegsConfig);
                }
            }

            /// <summary>
            /// Each resave patch comes before the patch that drops the matching field, so every
            /// relay class is saved while the retired column can still be read.
            /// </summary>
            public Database.Patch[] GetPatches()
            {
                return new List<Database.Patch>()
                {
                    relayClass.CreatePatch(294, ResaveAllRelayClasses),
                    relayClass.CreatePatch(295, massStartTime.DropField),

                    relayClass.CreatePatch(364, ResaveAllRelayClasses),
                    relayClass.CreatePatch(365, numLaps.DropField),
                }.ToArray();
            }

            /// <summary>
            /// Walks every combined event and saves every relay class of each relay event inside
            /// the patch transaction.
            /// </summary>
            private void ResaveAllRelayClasses(DataTransaction transaction)
            {
                foreach (CombinedEvent combinedEvent in CombinedEvent.GetAllFast(relayClass.Database))
                {
                    foreach (Event eventObj in combinedEvent.Events)
                    {
                        if (eventObj.IsRelay)
                        {
                            foreach (RelayClass relayClass in RelayClass.GetClassesForEvent(eventObj))
                            {
                                relayClass.Save(transaction);
                            }
                        }
                    }
                }
            }
        }

		private RetiredFields retiredFields;

		// Version 1
        private DataFieldGuid eventId;
        private DataFieldString name;

        // Version 3
        private DataFieldXml<RelayClassConfig.RelayClassConfig> config;

		// Version 4 (patch 293)
		private DataFieldTimeNullable startTime;

        // Version 21 (patch 392)
        private DataFieldInt sortIndex;

		// Version 1
        private DataIndex index1;

        /// <summary>
        /// The owning event, which supplies the database, the EventID value and the parent object.
        /// </summary>
        private Event eventObj;

        /// <summary>
        /// Passes a factory so the loaded row is bound to the given event.
        /// </summary>
        public static RelayClass GetById(Event eventObj, Guid id)
        {
            return GetRowById<RelayClass>(eventObj.Database, id, delegate() { return new RelayClass(eventObj); });
        }

        /// <summary>
        /// Filters on event and name together; returns the first match, or null when there is none.
        /// </summary>
        public static RelayClass GetByName(Event eventObj, string name)
        {
            SqlBuilder sql = new SqlBuilder();

            RelayClass prototype = new RelayClass(eventObj);
            sql.AddSimpleSelect(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.eventId, eventObj.ID);
            sql.Append(" AND ");
            sql.AddWhereEquals(prototype.name, name);

            RelayClass[] dataSet = GetDataSet<RelayClass>(eventObj.Database, sql, delegate() { return new RelayClass(eventObj); });
            if (dataSet.Length > 0)
            {
                return dataSet[0];
            }

            return null;
        }

        public static RelayClass[] GetClassesForEvent(Event eventObj)
        {
            SqlBuilder sql = new SqlBuilder();

            RelayClass prototype = new RelayClass(eventObj);
            sql.AddSimpleSelect(prototype);
            sql.Append(" WHERE ");
            sql.AddWhereEquals(prototype.eventId, eventObj.ID);
            
            RelayClass[] classes = GetDataSet<RelayClass>(eventObj.Database, sql, delegate() { return new RelayClass(eventObj); });

            // Sort the classes

            Array.Sort<RelayClass>(classes, delegate(RelayClass x, RelayClass y)
            {
                // Sorts by SortIndex and breaks ties by Name, so classes that all keep the default
                // SortIndex of 0 fall back to name order.
                int comp = x.SortIndex.CompareTo(y.SortIndex);

                if (comp == 0)
                {
                    comp = x.Name.CompareTo(y.Name);
                }
                return comp;
            });

            return classes;
        }

        /// <summary>
        /// Accepts a bare team number, team-leg or team-leg-letter, for example 12, 12-3 or 12-3-b.
        /// The letter is case-insensitive and maps A..Z to parallel 1..26, so b gives 2. The split
        /// drops empty pieces, so 12--3 reads like 12-3. Any other shape returns false, and
        /// teamNumber may already hold a parsed value when the leg or letter fails.
        /// </summary>
        public static bool ParseBibNumber(string bibNumber, out int teamNumber, out int? legNumber, out int? parallelNumber)
        {
            if (bibNumber.Contains(BibNumberSeparator))
            {
				var parts = bibNumber.Split(BibNumberSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < 2 ||
                    parts.Length > 3 ||
                    !int.TryParse(parts[0], out teamNumber))
                {
                    // teamNumber is -1 when there are too few or too many pieces or the team part
                    // does not parse.
                    teamNumber = -1;
                    legNumber = null;
                    parallelNumber = null;
                    return false;
                }

                int leg;
                if (!int.TryParse(parts[1], out leg))
                {
                    legNumber = null;
                    parallelNumber = null;
                    return false;
                }

                legNumber = leg;

                if (parts.Length == 2)
                {
                    parallelNumber = null;
                    return true;
                }

                if (parts[2].Length != 1)
                {
                    parallelNumber = null;
                    return false;
                }

                // Convert to 1-26 Character Code

				int asASCII = parts[2].Substring(parts[2].Length - 1).ToUpper()[0];
                const int ASCII_A = 65;
                const int ASCII_Z = 90;
                if (asASCII < ASCII_A || asASCII > ASCII_Z)
                {
                    parallelNumber = null;
                    return false;
                }

                // Shifts the code so A (65) becomes 1 and Z (90) becomes 26.
                parallelNumber = asASCII - (ASCII_A - 1);

                return true;
            }
            else
            {
                legNumber = null;
                parallelNumber = null;
                // With no separator only a team number is read, and leg and parallel stay null.
                return int.TryParse(bibNumber, out teamNumber) ? true : false;
            }
        }

        /// <summary>
        /// Builds the field descriptors in version order. Renamed columns are given their earlier
        /// name with a patch number, and newer columns are tied to the patch that creates them.
        /// </summary>
        public RelayClass(Event eventObj) : base(eventObj.Database, "RelayClass", true)
        {
            this.eventObj = eventObj;

            this.retiredFields = new RetiredFields(this);

            // Version 1
			this.eventId = new DataFieldGuid(this, "EventID", eventObj);
            this.eventId.SetOldName("StageID", 177);
            // New rows take the owning event's ID, including the query prototypes used by
            // GetByName and GetClassesForEvent.
            this.eventId.Value = eventObj.ID;
            this.name = new DataFieldString(this, "Name", 30, false);
            this.name.SetOldName("ClassName", 179);

            // Version 3 (patch 248)
            this.config = new DataFieldXml<RelayClassConfig.RelayClassConfig>(this, "Config", "RelayClassConfig.xsd", RelayClassConfigPreDeserialise, null);

            // Version 4 (patch 293)
            startTime = new DataFieldTimeNullable(this, "StartTime", false);
            startTime.PatchNumberCreated = 293;

            // Version 21 (patch 392)
            this.sortIndex = new DataFieldInt(this, "SortIndex", 0, false);
            this.sortIndex.PatchNumberCreated = 392;

            // Version 1 implicit indices
            this.index1 = new DataIndex(this, 1, true, this.eventId, this.name);
        }

        /// <summary>
        /// Rewrites older stored XML before deserialising: every occurrence of Lap becomes Leg, and
        /// MembersPerLeg= becomes Parallel=, so a stored MembersPerLeg of 2 reads as Parallel 2.
        /// </summary>
        private string RelayClassConfigPreDeserialise(string configRaw)
        {
            if (!string.IsNullOrEmpty(configRaw))
            {
                // Old variable on load

                if (configRaw.Contains("Lap"))
                {
                    configRaw = configRaw.Replace("Lap", "Leg");
                }

                if (configRaw.Contains("MembersPerLeg="))
                {
                    configRaw = configRaw.Replace("MembersPerLeg=", "Parallel=");
                }
            }

            return configRaw;
        }

        public override DataCollection[] Collections { get { return null; } }

        protected override DataTable ParentObject { get { return eventObj; } }

        public Event Event { get { return eventObj; } }

        public string Name { get { return this.name.Value; } set { name.Value = value; } }

        /// <summary>
        /// Backed by the StartTime column; older data reaches it from the retired MassStartTime
        /// field.
        /// </summary>
        public TimeSpan? MassStartTime { get { return startTime.Value; } set { startTime.Value = value; } }

        public int SortIndex { get { return sortIndex.Value; } set { sortIndex.Value = value; } }

        /// <summary>
        /// Replaces the whole config object, so nothing else held by the previous config carries
        /// over. SaveValidate requires this to have been called.
        /// </summary>
        public void SetLegsConfig(RelayLegConfig[] legs)
        {
            this.config.Value = new RelayClassConfig.RelayClassConfig();
            this.config.Value.RelayLegConfig = legs;
        }

        /// <summary>
        /// Counts the configured legs; like GetLegConfig, it needs the config to be set.
        /// </summary>
        public int NumLegs { get { return this.config.Value.RelayLegConfig.Length; } }

        /// <summary>
        /// Searches linearly by LegNumber, not by array position, and throws when no leg has that
        /// number.
        /// </summary>
        public RelayLegConfig GetLegConfig(int legNumber)
        {
            foreach (RelayLegConfig legConfig in this.config.Value.RelayLegConfig)
            {
                if (legConfig.LegNumber == legNumber)
                {
                    return legConfig;
                }
            }

            throw new InvalidOperationException("Cannot find relay leg " + legNumber);
        }

        /// <summary>
        /// Counts the entries for one team. Each leg adds its Parallel runners, but legs that share
        /// an EntryNumber count only where that number first appears. For example, leg 1 with
        /// Parallel 1 and legs 2 and 3 with Parallel 2 and EntryNumber 5 give 1 + 2 = 3. Legs must
        /// be numbered 1..NumLegs, or GetLegConfig throws.
        /// </summary>
        public int NumEntryMasters
        {
            get
            {
                List<int> entryMastersFound = new List<int>();

                int entryMasterNumber = 0;

                for (int legNumber = 1; legNumber <= NumLegs; ++legNumber)
                {
                    RelayLegConfig legConfig = GetLegConfig(legNumber);

                    if (legConfig.EntryNumber != null)
                    {
                        if (entryMastersFound.Contains(legConfig.EntryNumber.Value))
                        {
                            continue;
                        }
                    }

                    entryMasterNumber += legConfig.Parallel;

                    if (legConfig.EntryNumber != null)
                    {
                        entryMastersFound.Add(legConfig.EntryNumber.Value);
                    }
                }

                return entryMasterNumber;
            }
        }

        /// <summary>
        /// Counts every runner slot with no sharing, so the example above gives 1 + 2 + 2 = 5.
        /// </summary>
        public int NumEntryEvents
        {
            get
            {
                int entryEventNumber = 0;

                for (int legNumber = 1; legNumber <= NumLegs; ++legNumber)
                {
                    RelayLegConfig legConfig = GetLegConfig(legNumber);

                    entryEventNumber += legConfig.Parallel;
                }

                return entryEventNumber;
            }
        }

        /// <summary>
        /// Produces the team-leg[-letter] format that ParseBibNumber reads. For example, team 12,
        /// leg 3, parallel 2 of a two-runner leg gives 12-3-B.
        /// </summary>
        public string BibNumber(int teamNumber, LegAndParallelNumber legAndParallelNumber)
        {
            return teamNumber + "-" + legAndParallelNumber.Legend(this);
        }

        /// <summary>
        /// Lists the leg and parallel slots covered by one entry. Entries are numbered in leg order,
        /// counting from 1, in the same way as NumEntryMasters. Legs that share an EntryNumber take
        /// their numbers where that EntryNumber first appears and all map to those same entries.
        /// </summary>
        public LegAndParallelNumber[] LegAndParallelNumbersForEntryMaster(int entryNumber)
        {
            List<LegAndParallelNumber> legAndParallelNumbers = new List<LegAndParallelNumber>();
            // Remembers the first entry offset given to each EntryNumber, so later legs with that
            // number reuse it.
            Dictionary<int, int> sharedEntryBases = new Dictionary<int, int>();

            int entryMasterNumber = 0;

            for (int legNumber = 1; legNumber <= NumLegs; ++legNumber)
            {
                RelayLegConfig legConfig = GetLegConfig(legNumber);

                int baseNumber;

                if (legConfig.EntryNumber != null)
                {
                    if (!sharedEntryBases.TryGetValue(legConfig.EntryNumber.Value, out baseNumber))
                    {
                        baseNumber = entryMasterNumber;
                        entryMasterNumber += legConfig.Parallel;
                        sharedEntryBases.Add(legConfig.EntryNumber.Value, baseNumber);
                    }
                }
                else
                {
                    baseNumber = entryMasterNumber;
                    entryMasterNumber += legConfig.Parallel;
                }

                // Entry numbers are the offset plus the parallel number. In the NumEntryMasters
                // example, leg 1 takes entry 1 and legs 2 and 3 both take entries 2 and 3, so
                // entry 2 returns (2,1) and (3,1). An entryNumber with no slot gives an empty
                // array.
                for (int parallelNumber = 1; parallelNumber <= legConfig.Parallel; ++parallelNumber)
                {
                    if (baseNumber + parallelNumber == entryNumber)
                    {
                        legAndParallelNumbers.Add(new LegAndParallelNumber(legNumber, parallelNumber));
                    }
                }
            }

            return legAndParallelNumbers.ToArray();
        }

        public int MaxLegsPerEntryMaster
        {
            get
            {
                // Starts at 1, so the result is never below 1 even with no entries; the example
                // above gives 2.
                int mostLegsPerEntryMaster = 1;

                for (int entryMasterNumber = 1; entryMasterNumber <= NumEntryMasters; ++entryMasterNumber)
                {
                    mostLegsPerEntryMaster = Math.Max(mostLegsPerEntryMaster, LegAndParallelNumbersForEntryMaster(entryMasterNumber).Length);
                }

                return mostLegsPerEntryMaster;
            }
        }
        
        public override string RecordRepresentation
        {
            get { return Name; }
        }

        /// <summary>
        /// Recalculates each entry event of every team in the class in its own transaction, passing
        /// failDelegate to each.
        /// </summary>
        public void Recalc(Database.TransactionFailDelegate failDelegate)
        {
            foreach (RelayTeam team in RelayTeam.GetRelayTeamsWithClassPreloaded(this, null, null))
            {
                foreach (EntryEvent entryEvent in team.AllEntryEvents)
                {
                    Database.RunTransaction(entryEvent.Recalc, null, failDelegate);
                }
            }
        }

        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            // The base conversion runs first, then the retired-field conversion.
            base.ConvertOldFieldsPreSave(transaction);

            retiredFields.ConvertOldFieldsPreSave();
        }

        /// <summary>
        /// Rejects saving a class that has no legs configuration.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();

            if (this.config.Value == null)
            {
                throw new InvalidOperationException("Relay Class must have legs configuration!");
            }
        }

        /// <summary>
        /// Adds the retired-field patches, then the creation patches for Config, StartTime and
        /// SortIndex, to the base list.
        /// </summary>
        protected override Database.Patch[] GetPatches()
        {
            List<Database.Patch> patches = new List<Database.Patch>(base.GetPatches());

            patches.AddRange(retiredFields.GetPatches());

            patches.Add(CreatePatch(248, config.CreateField));

            patches.Add(CreatePatch(293, startTime.CreateField));

            patches.Add(CreatePatch(392, this.sortIndex.CreateField));

            return patches.ToArray();
        }
    }
}
