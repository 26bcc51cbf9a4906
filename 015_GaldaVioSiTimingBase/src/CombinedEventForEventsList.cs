/*
 * Bundles a combined event's id, name, date, single-event flag and three arrays, all set once by
 * the constructor and read back through get-only properties; nothing in this class changes them
 * afterward.
 */
using System;
using GaldaVio.Constants;

namespace GaldaVio.SiTimingBase
{

    public class CombinedEventForEventsList
    {
        private Guid id;
        private string name;
        private Date date;
        private bool isSingleEvent;
        private string[] seriesNames;
        private string[] statusMessages;
        private int[] entryCounts;

        public CombinedEventForEventsList(Guid id, string name, Date date, bool isSingleEvent, string[] seriesNames, string[] statusMessages, int[] entryCounts)
        {
            this.id = id;
            this.name = name;
            this.date = date;
            this.isSingleEvent = isSingleEvent;
            // The arrays are stored by reference, not copied, so later changes made by the caller,
            // or by anyone reading the properties, show through here.
            this.seriesNames = seriesNames;
            this.statusMessages = statusMessages;
            this.entryCounts = entryCounts;
        }

        public Guid ID { get { return id; } }

        public string Name { get { return name; } }

        public Date Date { get { return date; } }

        public bool IsSingleEvent { get { return isSingleEvent; } }

        public string[] SeriesNames { get { return seriesNames; } }

        public string[] StatusMessages { get { return statusMessages; } }

        public int[] EntryCounts { get { return entryCounts; } }

    }
}
