using System;
using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// The physical stations to program for an event: each station of each control master, in
    /// published code order, once for every station the control master needs (NumberStations, at
    /// least one). A station with a code but no mode is a normal control. Error lists the control
    /// masters whose normal control station has no code. Used by the control
    /// programming list and the combined event control summary.
    /// </summary>
    public class ControlMasterStationsForProgramming
    {
        private readonly List<Station> stations = new List<Station>();
        private readonly List<string> errors = new List<string>();

        public ControlMasterStationsForProgramming(Event eventObj)
        {
            foreach (ControlMaster controlMaster in eventObj.ControlMasters)
            {
                foreach (StationConfigCourse stationConfig in controlMaster.Stations)
                {
                    StationMode mode = stationConfig.StationMode ?? StationMode.Control;
                    if (mode == StationMode.Control && stationConfig.ControlCode == null)
                    {
                        errors.Add("Control " + controlMaster.PublishedCode + " has a control station with no code.");
                    }
                    for (int i = 0; i < Math.Max(1, controlMaster.NumberStations); i++)
                    {
                        stations.Add(new Station(controlMaster, stationConfig, mode));
                    }
                }
            }
        }

        public Station[] Stations
        {
            get { return stations.ToArray(); }
        }

        /// <summary>
        /// The problems found, one per line, or null when there are none.
        /// </summary>
        public string Error
        {
            get { return errors.Count == 0 ? null : string.Join(Environment.NewLine, errors.ToArray()); }
        }

        public class Station
        {
            private readonly ControlMaster controlMaster;
            private readonly StationConfigCourse stationConfig;
            private readonly StationMode mode;

            public Station(ControlMaster controlMaster, StationConfigCourse stationConfig, StationMode mode)
            {
                this.controlMaster = controlMaster;
                this.stationConfig = stationConfig;
                this.mode = mode;
            }

            public StationMode Mode
            {
                get { return mode; }
            }

            /// <summary>
            /// The code to program; 0 for a station with none (such as a start or finish).
            /// </summary>
            public int Code
            {
                get { return stationConfig.ControlCode ?? 0; }
            }

            /// <summary>
            /// Mode and code as shown elsewhere, e.g. "Control (31)" or "Start".
            /// </summary>
            public string ModeCodeLabel
            {
                get { return stationConfig.ToString(true); }
            }

            public string PublishedCode
            {
                get { return controlMaster.PublishedCode; }
            }

            public string Label
            {
                get { return controlMaster.Label ?? string.Empty; }
            }

            public string ThreeLetterWord
            {
                get { return controlMaster.ThreeLetterWord; }
            }

            public string StationFittingNotes
            {
                get { return controlMaster.StationFittingNotes; }
            }
        }
    }
}
