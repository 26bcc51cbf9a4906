/*
 * Stores one control, identified by its published code within an event, as a database row with
 * description, map position, results options and an XML list of stations, each a station mode
 * and/or an electronic code. Property setters compare the new value with the old one and tell the
 * owning Event to recalculate results or times only when something changes. Each non-prototype
 * instance registers itself with its Event when it is constructed or loaded, and the Event is then
 * used for lookups such as the published-code uniqueness check. Saving or deleting a stop control
 * resaves every SI card of the event, after the row itself has been written or removed. A nested
 * class keeps retired columns alive so schema patches can move their values into the current
 * fields and then drop them.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.ControlMasterConfig;
using System.Xml.Serialization;
using GaldaVio.Constants;
using System.Web;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Its parent record is the owning Event, it sorts by published code through
    /// ComparePublishedCodes, and it appears on maps through LonLat, MapFeatureType and MapLabel.
    /// </summary>
    public class ControlMaster : DataTable<SiTimingDatabase>, IComparable<ControlMaster>, IMapFeature
    {
        /// <summary>
        /// These lengths are passed to the string field constructors below as the column sizes for
        /// each text field.
        /// </summary>
        public const int PublishedCodeLength = 3;
        public const int DescriptionLength = 50;
        public const int ShortDescriptionLength = 20;
        public const int LabelLength = 30;
        public const int StationFittingNotesLength = 100;  // Ideally this should be shared with SiCard.Notes - so if that increases this should too!
        /// <summary>
        /// Question text built once when the type initialises, from the formatted names of the
        /// OMeter and RdoMaster modes.
        /// </summary>
        public static readonly string IncludingRdoLabel = "Including RDO (" + CommonFunctions.FormatEnumName(StationMode.OMeter.ToString()) + "/" + CommonFunctions.FormatEnumName(StationMode.RdoMaster.ToString()) + ") and Clear or Check control masters?";

        /// <summary>
        /// Owning event; every read of Event, every recalc flag and every registration goes through
        /// this reference.
        /// </summary>
        private Event eventObj;
        /// <summary>
        /// Wrapper for the retired columns; it is created first in the constructor and receives
        /// this instance so it can reach the current fields.
        /// </summary>
        private RetiredFields retiredFields;

        /// <summary>
        /// Foreign key to the owning event, and the first column of index1.
        /// </summary>
        private DataFieldGuid eventId;
        private DataFieldString publishedCode;
        private DataFieldStringNullable description;
        private DataFieldStringNullable shortDescription;
        private DataFieldBoolean interimResults;
        private DataFieldDoubleNullable xPos;
        private DataFieldDoubleNullable yPos;
        private DataFieldBoolean stopControl;
        private DataFieldStringNullable label;
        private DataFieldStringNullable threeLetterWord;
        private DataFieldInt numberStations;
        private DataFieldStringNullable stationFittingNotes;
        private DataFieldBoolean suppressSplit;
        private DataFieldBooleanNullable useMinTimesOverride;
        /// <summary>
        /// Holds the station list as XML; it is null when no stations are configured, and
        /// StationsConfig hides that null from callers.
        /// </summary>
        private DataFieldXml<ControlMasterConfig.ControlMasterConfig> config;
        private DataFieldTimeNullable punchWindow;
        private DataFieldTimeNullable beaconMiniMassStart;

        /// <summary>
        /// Index number 1 over EventID and PublishedCode.
        /// </summary>
        private DataIndex index1;

        #region Static Methods
        /// <summary>
        /// Loads every saved control master of the event with a single SELECT; an event that has
        /// never been saved has no rows, so no query is made for it.
        /// </summary>
        internal static void GetAllControlsForEvent(Event eventObj)
        {
            if (!eventObj.IsNewRecord)
            {
                SqlBuilder s = new SqlBuilder();
                // A prototype instance is used only to supply the column list and the field for
                // the WHERE clause, so it is neither added to the event nor triggers a recalc.
                ControlMaster cm = new ControlMaster(eventObj, true);
                s.AddSimpleSelect(cm);
                s.Append(" WHERE ");
                // There should be a control master for every station, but not a station for every control master
                s.AddWhereEquals(cm.eventId, eventObj.ID);
                // Each row is materialised into a prototype instance, and AfterLoadRecord then
                // adds it to the event's collection; the method returns nothing, so callers read
                // the loaded masters from the event.
                GetDataSet<ControlMaster>(eventObj.Database, s, new CreateInstance<ControlMaster>(() => { return new ControlMaster(eventObj, true); }), null, null);
            }
        }

        /// <summary>
        /// Returns the event's existing master for the code, or else a new unsaved one; the new one
        /// is added to the event and flags results for recalculation in its constructor, before its
        /// code is assigned.
        /// </summary>
        public static ControlMaster FindOrCreate(Event eventObj, string publishedCode)
        {
            ControlMaster result = eventObj.GetControlMasterByPublishedCode(publishedCode);
            if (result == null)
            {
                result = new ControlMaster(eventObj, false);
                result.PublishedCode = publishedCode;
            }
            return result;
        }

        /// <summary>
        /// Converts a configured station to a course station, choosing the constructor by which
        /// values are present: a mode and a code give a full station, a mode alone or a code alone
        /// give a partial one, and neither gives null.
        /// </summary>
        public static StationConfigCourse StationConfigToStationConfigCourse(Station station)
        {
            if (station.StationMode.HasValue && station.ElectronicCode.HasValue)
            {
                return new StationConfigCourse(station.StationMode.Value, station.ElectronicCode.Value);
            }
            else if (station.StationMode.HasValue)
            {
                return new StationConfigCourse(station.StationMode.Value);
            }
            else if (station.ElectronicCode.HasValue)
            {
                return new StationConfigCourse(station.ElectronicCode.Value);
            }
            else
            {
                return null;  // neither set
            }
        }

        public static int Compare(ControlMaster x, ControlMaster y)
        {
            return ComparePublishedCodes(x.PublishedCode, y.PublishedCode);
        }

        /// <summary>
        /// When both codes parse as integers they are compared numerically, so "9" sorts before
        /// "10"; otherwise the plain string comparison is used, so "31" against "FIN" is compared
        /// as text.
        /// </summary>
        public static int ComparePublishedCodes(string x, string y)
        {
            int xInt;
            int yInt;
            if (int.TryParse(x, out xInt) && int.TryParse(y, out yInt))
            {
                return xInt.CompareTo(yInt);
            }
            else
            {
                return x.CompareTo(y);
            }
        }

        /// <summary>
        /// Resaves every SI card of every entry on the event within the caller's transaction, so
        /// the card data is saved again against the control set as it now stands.
        /// </summary>
        private static void ChangeStopControl(DataTransaction transaction, Event eventObj)
        {
            foreach (EntryEvent ee in EntryEvent.GetAllEntriesOnEventSiCardJoin(eventObj))
            {
                foreach (SiCard sc in ee.SiCards)
                {
                    sc.Save(transaction, false, false);
                }
            }
        }
        #endregion

        /// <summary>
        /// isPrototype is true for query templates and for rows being loaded; when it is false, the
        /// new record is added to the event and results are flagged for recalculation.
        /// </summary>
        public ControlMaster(Event eventObj, bool isPrototype = false)
            : base(eventObj.Database, "ControlMaster", true)
        {
            this.eventObj = eventObj;

            this.retiredFields = new RetiredFields(this);

            this.eventId = new DataFieldGuid(this, "EventID", eventObj);
            // SetOldName links this column to its earlier name StageID for patch 157.
            this.eventId.SetOldName("StageID", 157);
            // The foreign key is fixed to the owning event at construction.
            this.eventId.Value = eventObj.ID;

            this.publishedCode = new DataFieldString(this, "PublishedCode", PublishedCodeLength);

            this.description = new DataFieldStringNullable(this, "Description", DescriptionLength);

            this.shortDescription = new DataFieldStringNullable(this, "ShortDescription", ShortDescriptionLength);

            this.interimResults = new DataFieldBoolean(this, "InterimResults", false);
            // The column was earlier named RadioControl; patch 263 in GetPatches renames it.
            this.interimResults.SetOldName("RadioControl", 263);

            this.xPos = new DataFieldDoubleNullable(this, "xPos");

            this.yPos = new DataFieldDoubleNullable(this, "yPos");

            this.stopControl = new DataFieldBoolean(this, "StopControl", false);

            this.label = new DataFieldStringNullable(this, "Label", LabelLength);

            this.threeLetterWord = new DataFieldStringNullable(this, "ThreeLetterWord", 3);

            // A new control master starts with one station.
            this.numberStations = new DataFieldInt(this, "NumberStations", 1);

            this.stationFittingNotes = new DataFieldStringNullable(this, "StationFittingNotes", StationFittingNotesLength);

            this.suppressSplit = new DataFieldBoolean(this, "SuppressSplit", false);

            this.useMinTimesOverride = new DataFieldBooleanNullable(this, "UseMinTimesOverride");

            this.config = new DataFieldXml<ControlMasterConfig.ControlMasterConfig>(this, "Config", "ControlMasterConfig.xsd", null, null);
            // Marks this column as added by patch 239, the same patch that GetPatches registers to
            // create it.
            this.config.PatchNumberCreated = 239;

            this.punchWindow = new DataFieldTimeNullable(this, "PunchWindow");  // previously TeamPunchingWindow - this is new name as event now wide.
            // This column and beaconMiniMassStart are created in patch 327 of RetiredFields, which
            // fills them from the retired columns.
            this.punchWindow.PatchNumberCreated = 327;

            // Note that no patch uses 228, as we released this field before we made the database and knew we'd have to do this patch
            this.beaconMiniMassStart = new DataFieldTimeNullable(this, "BeaconMiniMassStart");
            this.beaconMiniMassStart.PatchNumberCreated = 327;

            // Index number 1 over the event and the published code.
            this.index1 = new DataIndex(this, 1, true, this.eventId, this.publishedCode);

            // Prototypes stay out of the event's collection, so queries and loads neither
            // duplicate entries nor trigger a recalc.
            if (!isPrototype)
            {
                this.Event.AddControlMaster(this);
                this.Event.NeedsRecalcResults();
            }
        }

        /// <summary>
        /// This record has no child collections.
        /// </summary>
        public override DataCollection[] Collections
        {
            get { return null; }
        }
        /// <summary>
        /// The owning event is reported as the parent record.
        /// </summary>
        protected override DataTable ParentObject
        {
            get { return this.eventObj; }
        }

        /// <summary>
        /// Loaded rows were built as prototypes, so they are registered with the event here,
        /// without a results recalc flag.
        /// </summary>
        protected override void AfterLoadRecord()
        {
            base.AfterLoadRecord();
            this.Event.AddControlMaster(this);
        }

        #region Public Properties
        public Event Event
        {
            get { return this.eventObj; }
        }

        /// <summary>
        /// For example, Description "Bridge" with code "31" gives "Bridge (31)", and an empty or
        /// null description gives just "31".
        /// </summary>
        public override string RecordRepresentation
        {
            get
            {
                if (string.IsNullOrEmpty(this.Description))
                {
                    return this.PublishedCode;
                }
                else
                {
                    return this.Description + " (" + this.PublishedCode + ")";
                }
            }
        }

        public string PublishedCode
        {
            get { return this.publishedCode.Value; }
            // Unlike Description, changing the code does not flag a recalc.
            set 
            {
                this.publishedCode.Value = value;
            }
        }

        public string Description
        {
            get { return this.description.Value; }
            // The comparison runs before the assignment so that a recalc is flagged only on a real
            // change; the value is assigned in both cases.
            set 
            {
                if (value != this.Description)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.description.Value = value; 
            }
        }

        public string ShortDescription
        {
            get { return this.shortDescription.Value; }
            set 
            {
                if (value != this.ShortDescription)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.shortDescription.Value = value; 
            }
        }

        public bool InterimResults
        {
            get { return this.interimResults.Value; }
            set 
            {
                if (value != this.InterimResults)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.interimResults.Value = value; 
            }
        }

        /// <summary>
        /// X is stored in xPos and Y in yPos; the point is null unless both are set.
        /// </summary>
        public PointDouble LonLat
        {
            get
            {
                if (this.xPos.Value.HasValue && this.yPos.Value.HasValue)
                {
                    return new PointDouble(this.xPos.Value.Value, this.yPos.Value.Value);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Assigning null clears both coordinates together, so a half-set position is never
                // written here.
                if (value != null)
                {
                    this.xPos.Value = value.X;
                    this.yPos.Value = value.Y;
                }
                else
                {
                    this.xPos.Value = null;
                    this.yPos.Value = null;
                }
            }
        }

        /// <summary>
        /// Try to estimate the sort of control it is from the control master code structure.
        /// </summary>
        public MapFeatureType MapFeatureType
        {
            // The matches are exact and case-sensitive, so "sta" or "S2" count as ordinary
            // controls.
            get
            {
                if (this.PublishedCode == "STA" || this.PublishedCode == "S1")
                {
                    return MapFeatureType.Start;
                }
                else if (this.PublishedCode == "FIN" || this.PublishedCode == "F1")
                {
                    return MapFeatureType.Finish;
                }
                else
                {
                    return MapFeatureType.Control;
                }
            }
        }

        public string MapLabel
        {
            get
            {
                // The name comes from the event's control naming model.
                string label = this.eventObj.ControlNamingModel.ControlMasterNameLong(this);
                if (string.IsNullOrEmpty(label))
                {
                    label = this.PublishedCode;  // If no name is available fall back to the code: we should always have the code to show
                }
                return label;
            }
        }

        // Published Controls - Stop/Start
        public bool StopControl
        {
            // The setter only stores the flag; the card resave happens when the record is saved
            // through SaveAndCheckStopControl.
            get { return this.stopControl.Value; }
            set { this.stopControl.Value = value; }
        }

        public TimeSpan? PunchWindow
        {
            get
            {
                return this.punchWindow.Value;
            }
            // A null window is treated as a value like any other, so changing from null to a time,
            // or back, also flags a recalc.
            set
            {
                if (value != this.PunchWindow)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.punchWindow.Value = value;
            }
        }

        #region Show On Map
        public string Label
        {
            get { return this.label.Value; }
            set { this.label.Value = value; }
        }

        public string ThreeLetterWord
        {
            get { return this.threeLetterWord.Value; }
            set { this.threeLetterWord.Value = value; }
        }

        /// <summary>
        /// Defaults to 1 when a record is created.
        /// </summary>
        public int NumberStations
        {
            get { return this.numberStations.Value; }
            set { this.numberStations.Value = value; }
        }

        public string StationFittingNotes
        {
            get { return this.stationFittingNotes.Value; }
            set { this.stationFittingNotes.Value = value; }
        }
        #endregion Show On Map

        #region Results
        public bool SuppressSplit
        {
            get { return this.suppressSplit.Value; }
            set 
            {
                if (value != this.SuppressSplit)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.suppressSplit.Value = value; 
            }
        }

        /// <summary>
        /// Three states: null, true and false, so a change from null to false counts as a change
        /// and flags a recalc.
        /// </summary>
        public bool? UseMinTimesOverride
        {
            get { return this.useMinTimesOverride.Value; }
            set
            {
                if(value != this.UseMinTimesOverride)
                {
                    this.Event.NeedsRecalcResults();
                }
                this.useMinTimesOverride.Value = value;  
                
            }
        }
        #endregion Results

        public TimeSpan? BeaconMiniMassStartWindow
        {
            get
            {
                return this.beaconMiniMassStart.Value;
            }
            // This window affects times rather than results, so it flags a recalc of times;
            // SaveValidate rejects it on a control that also has sprinter stations.
            set
            {
                if (value != this.BeaconMiniMassStartWindow)
                {
                    this.Event.NeedsRecalcTimes();
                }
                this.beaconMiniMassStart.Value = value;
            }
        }
        #endregion

        #region Config
        public Station[] StationsConfig
        {
            // Never returns null: a missing config or a config without stations gives an empty
            // array.
            get
            {
                if (this.config.Value == null)
                {
                    return new Station[0];
                }
                else if (this.config.Value.Station == null)
                {
                    return new Station[0];
                }
                else
                {
                    return this.config.Value.Station;
                }
            }
            set
            {
                // Collects the sprinter stations of the incoming array, which are compared below
                // with the sprinter stations currently stored.
                List<StationConfigCourse> oldStationsForRecalc = new List<StationConfigCourse>();
                if(value != null)
                {
                    foreach(Station s in value)
                    {
                        if(s.StationMode != null && (s.StationMode.Value == StationMode.Sprinter || s.StationMode.Value == StationMode.Sprinter2))
                        {
                            oldStationsForRecalc.Add(ControlMaster.StationConfigToStationConfigCourse(s));
                        }
                    }
                }
                StationConfigCourse[] newStationsForRecalc = this.SprinterStations;
                // Times are recalculated when the number of sprinter stations differs, or when a
                // stored one is not found in the incoming list by List.Contains, which uses the
                // equality defined for StationConfigCourse.
                if (newStationsForRecalc.Length != oldStationsForRecalc.Count)
                {
                    this.Event.NeedsRecalcTimes();
                }
                else
                {
                    foreach(StationConfigCourse sc in newStationsForRecalc)
                    {
                        if(!oldStationsForRecalc.Contains(sc))
                        {
                            this.Event.NeedsRecalcTimes();
                            break;
                        }
                    }
                }

                // The serialized XML is captured before the change so that any difference,
                // sprinter-related or not, can flag a results recalc. For example, stored
                // [Sprinter 31] and incoming [Sprinter 31, Card5Template 44] give counts of 1 and
                // 1 with 31 found, so no times recalc, but the XML differs, so results are
                // recalculated.
                string oldconfig = this.config.RawValue;

                // An empty array is stored as a null config, which the getter turns back into an
                // empty array.
                if (value == null || value.Length == 0)
                {
                    this.config.Value = null;
                }
                else
                {
                    this.config.Value = new ControlMasterConfig.ControlMasterConfig();
                    this.config.Value.Station = value;
                }

                if (this.config.RawValue != oldconfig)
                {
                    this.Event.NeedsRecalcResults();
                }
            }
        }

        /// <summary>
        /// Station list converted for course matching, in config order, one element per configured
        /// station.
        /// </summary>
        public StationConfigCourse[] Stations
        {
            get
            {
                List<StationConfigCourse> result = new List<StationConfigCourse>();
                foreach (Station s in this.StationsConfig)
                {
                    result.Add(ControlMaster.StationConfigToStationConfigCourse(s));
                }
                return result.ToArray();
            }
            // No setter - use StationsConfig
        }

        /// <summary>
        /// Keeps only stations whose mode is Sprinter or Sprinter2; stations without a mode are
        /// skipped.
        /// </summary>
        public StationConfigCourse[] SprinterStations
        {
            get
            {
                List<StationConfigCourse> result = new List<StationConfigCourse>();
                foreach (StationConfigCourse station in this.Stations)
                {
                    if (station.StationMode.HasValue && (station.StationMode.Value == StationMode.Sprinter || station.StationMode.Value == StationMode.Sprinter2))
                    {
                        result.Add(station);
                    }
                }
                return result.ToArray();
            }
            // No setter - use StationsConfig
        }

        /// <summary>
        /// True as soon as any station has one of the four modes listed; stations without a mode
        /// are ignored.
        /// </summary>
        public bool IncludingRdoMaster
        {
            get
            {
                foreach (StationConfigCourse stationCourse in this.Stations)
                {
                    if (stationCourse.StationMode.HasValue)
                    {
                        switch (stationCourse.StationMode.Value)
                        {
                            case StationMode.OMeter:
                            case StationMode.RdoMaster:
                            case StationMode.BeaconMasterOMeter:
                            case StationMode.RdoOMeter:
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        

        /// <summary>
        /// Each AddStation call rewrites the whole config through StationsConfig, and stations that
        /// already exist are skipped, so calling this twice with the same code adds nothing new.
        /// </summary>
        public void AddControlAllowForCard5(int controlCode)
        {
            // Need to add both the controlCode and controlCode - 256
            AddStation(new StationConfigCourse(StationMode.Card5Template, controlCode));
            // Stations are added as Card5Template. When SiCard5 cards are allowed and the code is
            // above 255, the code minus 256 is also added, for example 300 adds both 300 and 44.
            if (this.Event.CardTypesAllowed.HasFlag(CardType.SiCard5) && controlCode > 0xFF)
            {
                AddStation(new StationConfigCourse(StationMode.Card5Template, controlCode - 256));
            }
        }

        /// <summary>
        /// The stored config is an array, so the station is appended to a copy, which is assigned
        /// back through StationsConfig so that the change checks and recalc flags run.
        /// </summary>
        public void AddStation(StationConfigCourse station)
        {
            if (!this.ContainsStationExact(station))
            {
                // Can't add like a list :((
                Station st = new Station();
                st.StationMode = station.StationMode;
                // The course station's ControlCode is stored in the config's ElectronicCode.
                st.ElectronicCode = station.ControlCode;
                List<Station> stationsList = new List<Station>();
                stationsList.AddRange(this.StationsConfig);
                stationsList.Add(st);
                this.StationsConfig = stationsList.ToArray();
            }
        }

        /// <summary>
        /// Returns the stations' text forms joined by ", ", or an empty string when there are none.
        /// </summary>
        public string StationsToString()
        {
            List<string> stationList = new List<string>();
            foreach (StationConfigCourse station in this.Stations)
            {
                stationList.Add(station.ToString());
            }
            return String.Join(", ", stationList.ToArray());
        }

        /// <summary>
        /// Compares with the == operator of StationConfigCourse, whereas ContainsStationCourseMatch
        /// uses EqualsCourseMatch.
        /// </summary>
        public bool ContainsStationExact(StationConfigCourse station)
        {
            foreach (StationConfigCourse s in this.Stations)
            {
                if (s == station)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null station never matches; otherwise the argument's EqualsCourseMatch is called
        /// against each stored station with true as its second argument.
        /// </summary>
        public bool ContainsStationCourseMatch(StationConfigCourse station)
        {
            if (station == null)
            {
                return false;
            }
            foreach (StationConfigCourse s in this.Stations)
            {
                if (station.EqualsCourseMatch(s, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For example, with stations [Sprinter 31, no mode 44, Card5Template 45], passing Sprinter
        /// and Card5Template returns the first and third, while a station without a mode is never
        /// returned.
        /// </summary>
        public StationConfigCourse[] StationsFilterAllowed(params StationMode[] allowedModes)
        {
            if (allowedModes.Length == 0)
            {
                // An empty mode list would always return nothing, so it is rejected with an
                // exception.
                throw new ArgumentException("Allowed modes cannot be zero length.");
            }
            List<StationConfigCourse> sl = new List<StationConfigCourse>();
            // Loop over all stations:
            foreach (StationConfigCourse station in this.Stations)
            {
                // if the station has a mode:
                if (station.StationMode != null)
                {
                    foreach (StationMode mode in allowedModes)
                    {
                        // if the station mode is in the allowed list
                        if (station.StationMode.Value == mode)
                        {
                            // add it to the result:
                            sl.Add(station);
                            // don't need to check other modes:
                            break;
                        }
                    }
                }
            }
            return sl.ToArray();
        }
        #endregion
        

        #region Save and Delete
        public void SaveAndCheckStopControl(DataTransaction transaction)
        {
            bool changeStopFlag;
            // A new record changes stop-control status only if it is saved as a stop control; an
            // existing one does so only when the flag differs from the value last loaded or saved.
            if (this.IsNewRecord)
            {
                changeStopFlag = this.StopControl;
            }
            else
            {
                changeStopFlag = this.StopControl != this.stopControl.OldValue;
            }

            // The change test is made before this save, while OldValue still reflects the
            // previously stored state.
            base.Save(transaction, false, false);

            // Need to make sure we don't change the stop control flag until all other stuff has been saved. This allows us to map back all cards based on saved config
            if (changeStopFlag)
            {
                ChangeStopControl(transaction, this.Event);
            }
        }

        /// <summary>
        /// Rejects an empty code, a control that has both sprinter stations and a beacon mini mass
        /// start window, and a code already used by another master of the same event.
        /// </summary>
        protected override void SaveValidate()
        {
            base.SaveValidate();

            if (this.PublishedCode == string.Empty)
            {
                throw new InvalidOperationException("Cannot save Control Master with blank Published Code.");
            }

            if (this.SprinterStations.Length > 0 && this.BeaconMiniMassStartWindow.HasValue)
            {
                throw new InvalidOperationException("Cannot be both a Sprinter and a Beacon MMS.");
            }

            // make sure PublishedCode is unique on current event.
            ControlMaster alreadyPresent = this.Event.GetControlMasterByPublishedCode(this.PublishedCode);
            // The lookup returns instances registered with the event, and a non-prototype
            // registers itself when constructed, so finding this same instance is not a conflict.
            if (alreadyPresent != null && alreadyPresent != this)
            {
                throw new InvalidOperationException("Control Master with code " + this.PublishedCode + " already exists.");
            }
        }

        /// <summary>
        /// Moves values from the retired columns into the current fields before each save.
        /// </summary>
        protected override void ConvertOldFieldsPreSave(DataTransaction transaction)
        {
            base.ConvertOldFieldsPreSave(transaction);

            this.retiredFields.ConvertOldFieldsPreSave();
        }

        public void DeleteAndCheckStopControl(DataTransaction transaction)
        {
            // StopControl is read after the delete, from the in-memory value.
            base.Delete(transaction, false);
            if (this.StopControl)
            {
                // Have to wait until all pieces are gone before we change StopControl cards.
                ChangeStopControl(transaction, this.Event);
            }
        }

        /// <summary>
        /// Removing a master always changes results; times are recalculated too only if it carried
        /// a beacon window or sprinter stations.
        /// </summary>
        protected override void RemoveFromCollections()
        {
            base.RemoveFromCollections();
            this.Event.RemoveControlMaster(this);
            this.Event.NeedsRecalcResults();
            if(this.BeaconMiniMassStartWindow.HasValue || this.SprinterStations.Length > 0)
            {
                this.Event.NeedsRecalcTimes();
            }
        }

        #endregion

        #region IComparable Implementation
        /// <summary>
        /// Orders masters by published code, numerically when both codes are numbers.
        /// </summary>
        public int CompareTo(ControlMaster other)
        {
            return ControlMaster.Compare(this, other);
        }
        #endregion
    
        /// <summary>
        /// Combines the base patches, the patches for the retired columns, and two of its own: 239
        /// creates the Config column and 263 renames the InterimResults column.
        /// </summary>
        protected override Database.Patch[] GetPatches()
        {
            List<Database.Patch> patches = new List<Database.Patch>();
            patches.AddRange(base.GetPatches());
            patches.AddRange(this.retiredFields.GetPatches());
            patches.Add(this.CreatePatch(239, this.config.CreateField));
            patches.Add(this.CreatePatch(263, this.interimResults.RenameSql));
            return patches.ToArray();
        }

        #region Inner Class -  Data Fields Retired
        /// <summary>
        /// Keeps the retired columns defined, so patches can create, read, convert and drop them,
        /// and so values still held in them can be copied into the current fields before a save.
        /// </summary>
        private class RetiredFields
        {
            // For patches:
            private const int MaxStations = 5;

            private ControlMaster controlMaster;

            private DataFieldTimeOldNullable teamPunchingWindow;

            // Both name  and usage has changed...
            private DataFieldTimeOldNullable beaconMiniMassStartWindow;

            /// <summary>
            /// One field per retired slot: StationMode1 to StationMode5 and ElectronicCode1 to
            /// ElectronicCode5.
            /// </summary>
            private DataFieldIntNullable[] stationModes = new DataFieldIntNullable[MaxStations];
            private DataFieldIntNullable[] electronicCodes = new DataFieldIntNullable[MaxStations];

            public RetiredFields(ControlMaster controlMaster)
            {
                this.controlMaster = controlMaster;

                

                // Now the one liners:
                for (int i = 0; i < MaxStations; i++)
                {
                    // Column names are numbered from 1, so index 0 maps to StationMode1 and
                    // ElectronicCode1; patch 241 retires all ten.
                    stationModes[i] = new DataFieldIntNullable(this.controlMaster, "StationMode" + (i + 1).ToString());
                    stationModes[i].PatchNumberRetired = 241;
                    electronicCodes[i] = new DataFieldIntNullable(this.controlMaster, "ElectronicCode" + (i + 1).ToString());
                    electronicCodes[i].PatchNumberRetired = 241;

                }

                // Patch 327 moves this column into the current PunchWindow column.
                this.teamPunchingWindow = new DataFieldTimeOldNullable(this.controlMaster, "TeamPunchingWindow", 327);  // now on Event object

                // Retired at 327 with the created patch set to 230 below, which GetPatches uses to
                // create the column.
                this.beaconMiniMassStartWindow = new DataFieldTimeOldNullable(this.controlMaster, "BeaconMiniMassStartWindow", 327);
                this.beaconMiniMassStartWindow.PatchNumberCreated = 230; // 230 was used by this field, but it was not added to the database!
                // So field was never released and has been redfined...
            }
            /// <summary>
            /// Patch 240 resaves every control master, which runs ConvertOldFieldsPreSave and moves
            /// the five station pairs into Config, after 239 has created that column; 241 then
            /// drops the old pairs.
            /// </summary>
            public Database.Patch[] GetPatches()
            {
                List<Database.Patch> patches = new List<Database.Patch>();

                patches.Add(this.controlMaster.CreatePatch(230, this.beaconMiniMassStartWindow.CreateField));
                patches.Add(this.controlMaster.CreatePatch(240, ResaveAll));

                patches.Add(this.controlMaster.CreatePatch(241, delegate(DataTransaction transaction)
                    {
                        for (int i = 0; i < MaxStations; i++)
                        {
                            stationModes[i].DropField(transaction);
                            electronicCodes[i].DropField(transaction);
                        }
                    }));

                // Reuse TeamPunchingWindow when db > 325 in new patch 327
                patches.Add(this.controlMaster.CreatePatch(327, delegate(DataTransaction transaction)
                    {
                        // Each new time column is created and filled from the retired column's SQL
                        // conversion before the retired column is dropped, so the stored values
                        // are carried across.
                        controlMaster.punchWindow.CreateField(transaction, delegate() { return teamPunchingWindow.SqlToNewTimeField(controlMaster.punchWindow); });
                        teamPunchingWindow.DropField(transaction);

                        controlMaster.beaconMiniMassStart.CreateField(transaction, delegate() { return this.beaconMiniMassStartWindow.SqlToNewTimeField(controlMaster.beaconMiniMassStart); });
                        beaconMiniMassStartWindow.DropField(transaction);
                    }));

                return patches.ToArray();
            }

            /// <summary>
            /// Walks every combined event in the database, every event in each of them, and every
            /// control master in each event, saving each one inside the patch transaction.
            /// </summary>
            private void ResaveAll(DataTransaction transaction)
            {
                foreach (CombinedEvent ce in CombinedEvent.GetAllFast(controlMaster.Database))
                {
                    foreach (Event e in ce.Events)
                    {
                        foreach (ControlMaster cm in e.ControlMasters)
                        {
                            cm.Save(transaction, false, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the station list only when the Config column exists (patch 239 or later) and
            /// no stations are configured yet, so masters that already have stations are never
            /// overwritten.
            /// </summary>
            public void ConvertOldFieldsPreSave()
            {
                if (this.controlMaster.Database.DatabasePatchNumber >= 239 && this.controlMaster.Stations.Length == 0)
                {
                    List<Station> configStations = new List<Station>();
                    for (int i = 0; i < MaxStations; i++)  // 5
                    {
                        // Slots with neither a mode nor a code are skipped; for example, slot 1
                        // with only code 31 and slot 2 with only a mode give two stations, one
                        // code-only and one mode-only.
                        if (this.stationModes[i].Value.HasValue == false && this.electronicCodes[i].Value.HasValue == false)
                        {
                            continue;
                        }

                        Station station = new Station();

                        if (this.stationModes[i].Value.HasValue)
                        {
                            station.StationMode = (StationMode)this.stationModes[i].Value.Value;
                        }
                        station.ElectronicCode = electronicCodes[i].Value;
                        configStations.Add(station);
                    }
                    // Assigned through StationsConfig so the recalc checks run; if all five slots
                    // are empty, an empty array is assigned and Config is stored as null.
                    this.controlMaster.StationsConfig = configStations.ToArray();
                }

                // The old window is copied only when the new column is unset and exists, from
                // patch 327 on, so a value already in the new column is never overwritten.
                if (this.teamPunchingWindow.Value != null)
                {
                    if (this.controlMaster.punchWindow.Value == null && this.controlMaster.Database.DatabasePatchNumber >= 327)
                    {
                        // Use old value if new value not set - this will not happen in new DBs (create version 327+)
                        this.controlMaster.punchWindow.Value = this.teamPunchingWindow.Value;
                    }
                }

                // The same rule applies to the beacon window: the old value is used only if the
                // new one is null and patch 327 has been applied.
                if (this.beaconMiniMassStartWindow.Value != null)
                {
                    if (this.controlMaster.beaconMiniMassStart.Value == null && this.controlMaster.Database.DatabasePatchNumber >= 327)
                    {
                        // Use old value if new value not set
                        this.controlMaster.beaconMiniMassStart.Value = this.beaconMiniMassStartWindow.Value;
                    }
                }
            }
        }
        #endregion
    }
}
