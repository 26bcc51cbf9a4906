/*
 * Shows the most recent processing messages in a one-column grid, newest at the top, with each row
 * coloured by its report level. AddData keeps at most five messages in a queue, dropping the
 * oldest first. Configure empties the queue. Both rebuild every grid row from the queue through
 * Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ProcessedDataDisplayControl
    {
        // The reporting level
        public enum ReportMessageLevel
        {
            None,
            Info,
            Warning,
            Error,
            Disq,
            OK,
        }

        #region Static methods

        /// <summary>
        /// Warning, Error and Disq all map to red; None and any other value fall through to black.
        /// </summary>
        public static Color ReportMessageLevelColour(ReportMessageLevel level)
        {
            switch (level)
            {
                case ReportMessageLevel.Info:
                    return Color.Blue;
                case ReportMessageLevel.Warning:
                case ReportMessageLevel.Error:
                case ReportMessageLevel.Disq:
                    return Color.Red;
                case ReportMessageLevel.OK:
                    return Color.Green;
                default:
                    return Color.Black;
            }
        }

        #endregion

        private Queue<MessageAndLevel> dataProcessed = new Queue<MessageAndLevel>();
        private GridNoData monitor;
        private const int NumberToDisplayOnMonitor = 5;

        #region Constructors

        public ProcessedDataDisplayControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view)
        {
            monitor = new GridNoData(view, 1); 
            monitor.SetHeightAbsolute(130);
            monitor.setColumnWidths(new int[] { 800 });
        }
    
        #endregion

        public void Configure()
        {
            dataProcessed.Clear();
            Refresh();
        }

        public void AddData(MessageAndLevel messageAndLevel)
        {
            // Loops until there is room for one more entry, so after the enqueue the queue holds
            // at most five messages.
            while (dataProcessed.Count >= NumberToDisplayOnMonitor)
            {
                dataProcessed.Dequeue();
            }

            dataProcessed.Enqueue(messageAndLevel);

            Refresh();
        }

        private void Refresh()
        {
            var entries = new List<GridNoData.GridNoDataRow>();
            foreach (var dp in dataProcessed)
            {
                // Line breaks become two spaces, so a multi-line message occupies a single grid
                // row.
                var data = new string[] { dp.Message.Replace(Environment.NewLine, "  ") };
                entries.Add(new GridNoData.GridNoDataRow(data, new Color[] { ReportMessageLevelColour(dp.Level) }, null));
            }

            var data2 = entries.ToArray();       
            // The queue enumerates oldest first, so reversing puts the newest on top; after adding
            // A to F, the queue holds B to F and the grid shows F, E, D, C, B.
            Array.Reverse(data2);
            monitor.SetData(data2);
        }

        /// <summary>
        /// Immutable pairing of a message's text with its level, fixed at construction.
        /// </summary>
        public class MessageAndLevel
        {
            private string message;
            private ReportMessageLevel level;

            public MessageAndLevel(string message, ReportMessageLevel level)
            {
                this.message = message;
                this.level = level;
            }

            public string Message
            {
                get { return message; }
            }

            public ReportMessageLevel Level
            {
                get { return level; }
            }
        }
    }
}
