using System.Collections.Generic;
using GaldaVio.Base;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// The event's control masters that have a station in one of the given modes (and, when asked,
    /// that are or are not stop controls).
    /// </summary>
    public class ControlMasterSet
    {
        private List<ControlMaster> controlMasters = new List<ControlMaster>();
        private bool needNoCodeError;

        public ControlMasterSet(Event eventObj, StationMode[] stationModes, bool? stopControl = null)
        {
            List<StationMode> modes = new List<StationMode>(stationModes);

            foreach (ControlMaster controlMaster in eventObj.ControlMasters)
            {
                if (stopControl != null && controlMaster.StopControl != stopControl.Value)
                    continue;

                bool found = false;
                foreach (StationConfigCourse station in controlMaster.Stations)
                {
                    if (station.StationMode != null && modes.Contains(station.StationMode.Value))
                    {
                        found = true;
                        // A station without a code cannot tell its data apart from other stations'.
                        if (station.ControlCode == null)
                            needNoCodeError = true;
                    }
                }

                if (found)
                    controlMasters.Add(controlMaster);
            }
        }

        public ControlMaster[] ControlMasters
        {
            get { return controlMasters.ToArray(); }
        }

        /// <summary>
        /// True when one of the control masters has a station in these modes with no code.
        /// </summary>
        public bool NeedNoCodeError
        {
            get { return needNoCodeError; }
        }
    }
}
