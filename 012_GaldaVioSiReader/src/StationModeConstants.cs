/*
 * Maps each station mode to display data: a fixed listing order, a colour, a full name and a short
 * label. All members are static and keep no state. Each lookup switches on the enum value, so
 * every alias of a mode resolves the same way as the mode itself. Modes without a case fall
 * through to a default, which is black or the enum's ToString.
 */
using System.Drawing;

namespace GaldaVio.Base
{
    public static class StationModeConstants
    {
        /// <summary>
        /// Builds a new array on every access, so a caller that sorts or edits it changes only its
        /// own copy. The order is not by value: ReadSiCards (5) comes after Check (10), Siac (1) is
        /// last, and Unknown is absent.
        /// </summary>
        public static StationMode[] StandardOrder => new[]
        {
            StationMode.Control,
            StationMode.Start,
            StationMode.Finish,
            StationMode.Clear,
            StationMode.Check,
            StationMode.ReadSiCards,
            StationMode.Printout,
            StationMode.StartTrigger,
            StationMode.FinishTrigger,
            StationMode.Siac
        };

        /// <summary>
        /// ReadSiCards, Printout and Unknown have no case here and get Black, as does any
        /// out-of-range value; start and finish modes share a colour with their trigger modes.
        /// </summary>
        public static Color GetStationModeColour(StationMode mode)
        {
            switch (mode)
            {
                case StationMode.Control:
                    return Color.Green;
                case StationMode.Start:
                case StationMode.StartTrigger:
                    return Color.Blue;
                case StationMode.Finish:
                case StationMode.FinishTrigger:
                    return Color.Purple;
                case StationMode.Clear:
                    return Color.Yellow;
                case StationMode.Check:
                    return Color.Orange;
                case StationMode.Siac:
                    return Color.Turquoise;
                default:
                    return Color.Black;
            }
        }

        /// <summary>
        /// The mode's own name. The callers' other names for a mode share its value, so ToString
        /// may give any of them; this gives the name of the mode itself.
        /// </summary>
        public static string GetStationModeName(StationMode mode)
        {
            switch (mode)
            {
                case StationMode.Siac: return nameof(StationMode.Siac);
                case StationMode.Control: return nameof(StationMode.Control);
                case StationMode.Start: return nameof(StationMode.Start);
                case StationMode.Finish: return nameof(StationMode.Finish);
                case StationMode.ReadSiCards: return nameof(StationMode.ReadSiCards);
                case StationMode.Clear: return nameof(StationMode.Clear);
                case StationMode.Check: return nameof(StationMode.Check);
                case StationMode.Printout: return nameof(StationMode.Printout);
                case StationMode.StartTrigger: return nameof(StationMode.StartTrigger);
                case StationMode.FinishTrigger: return nameof(StationMode.FinishTrigger);
                // Reached for Unknown, the only name with value 14, so ToString gives "Unknown";
                // an undefined value such as 20 gives "20".
                default: return mode.ToString();
            }
        }

        /// <summary>
        /// Every station mode has a label here, so the default is reached only for Unknown and for
        /// values outside the enum, whose ToString gives the bare number.
        /// </summary>
        public static string GetStationModeShort(StationMode mode)
        {
            switch (mode)
            {
                case StationMode.Siac:
                    return "AC";
                case StationMode.Control:
                    return "CN";
                case StationMode.Start:
                    return "STA";
                case StationMode.Finish:
                    return "FIN";
                // Case labels match by value, so an alias such as Readout takes this branch and
                // yields "RDO".
                case StationMode.ReadSiCards:
                    return "RDO";
                case StationMode.Clear:
                    return "CLR";
                case StationMode.Check:
                    return "CHK";
                case StationMode.Printout:
                    return "PRINT";
                case StationMode.StartTrigger:
                    return "SIT";
                case StationMode.FinishTrigger:
                    return "FIT";
                default:
                    return mode.ToString();
            }
        }
    }
}
