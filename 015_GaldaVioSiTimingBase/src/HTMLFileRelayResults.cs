/*
 * Defines the relay results page's course/class helper and its column layout. The helper reports
 * that there are no classes, and the column class sets the order of the team-level columns around
 * a block that repeats once per leg.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using System.Web;

namespace GaldaVio.SiTimingBase
{
    public partial class HTMLExport
    {
        private partial class HTMLFileRelayResults : HTMLFileEvent
        {
            private partial class CourseClassHelperRelay : CourseClassHelperBase
            {
                public override bool AnyClasses
                {
                    get
                    {
                        // Always false, whatever the course data holds.
                        return false; // dont need it
                    }
                }
            }

            private class HTMLFileRelayResultsColumns : ColumnsBase
            {
                public Column Position { get; private set; }
                public Column Time { get; private set; }
                public Column TeamNumber { get; private set; }
                public Column TeamName { get; private set; }
                public Column Category { get; private set; }
                public Column Club { get; private set; }
                public Column Country { get; private set; }
                public RepeatingColumnPattern Legs { get; private set; }
                public Column EntryNames { get; private set; }
                public Column Courses { get; private set; }

                /// <summary>
                /// Legs is a pattern of two columns per leg (leg and time), placed between Country
                /// and EntryNames. For 3 legs that makes 6 columns.
                /// </summary>
                public HTMLFileRelayResultsColumns(int numLegs) : base(false)
                {
                    Position = new Column(columns);
                    Time = new Column(columns);
                    TeamNumber = new Column(columns);
                    TeamName = new Column(columns);
                    Category = new Column(columns);
                    Club = new Column(columns);
                    Country = new Column(columns);
                    Legs = new RepeatingColumnPattern(columns, numLegs, 2/*leg, time*/);
                    EntryNames = new Column(columns);
                    Courses = new Column(columns);
                }
            }
        }
    }
}
