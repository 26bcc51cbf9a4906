/*
 * Groups one or more export columns under a single published column whose settings come from a
 * scoring configuration entry. Title and alignment take the config's override when it is set and
 * otherwise fall back to the first column, so the array must hold at least one column. Values,
 * rank legends and positions are read column by column. The static helpers decide whether a config
 * column applies to an export type, and whether a group's column titles match a list of config
 * columns in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTimingBase
{
    public class ExportColumnForPublishing
    {
        private ComplexScoringConfig.ExportColumnForPublishing configColumn;
        private ExportColumn[] columns;

        public static bool IncludeColumnExportType(ExportColumnForPublishingExportColumn exportColumn, ExportTypes type)
        {
            // A null ExportTypes means every type; otherwise any flag bit shared with type
            // includes the column.
            return (exportColumn.ExportTypes == null) || ((exportColumn.ExportTypes & type) > 0);
        }

        public static bool ColumnsMatch(ExportColumnForPublishing exportColumnForPublishing, ExportColumnForPublishingExportColumn[] columns)
        {
            bool match = false;
            // Arrays of different lengths never match. Equal lengths match only if every title is
            // equal at the same index, using ordinal string equality.
            if (exportColumnForPublishing.columns.Length == columns.Length)
            {
                match = true;
                for (int i = 0; i < columns.Length; i++)
                {
                    if (exportColumnForPublishing.columns[i].Title(false) != columns[i].Title)
                        match = false;
                }
            }
            return match;
        }

        public ExportColumnForPublishing(ComplexScoringConfig.ExportColumnForPublishing configColumn, ExportColumn[] columns)
        {
            this.configColumn = configColumn;
            this.columns = columns;
        }

        public string Title
        {
            get
            {
                if (!String.IsNullOrEmpty(configColumn.TitleOverride))
                    return configColumn.TitleOverride;
                return columns[0].Title(false);
            }
        }

        public int? PrintMaxWidth
        {
            get { return configColumn.PrintMaxWidth; }
        }

        public Alignment Alignment
        {
            get
            {
                if (configColumn.AlignmentOverride != null)
                    return configColumn.AlignmentOverride.Value;
                return columns[0].Alignment;
            }
        }

        public string[] RankLegends
        {
            get
            {
                // Columns with no legend are skipped, so this array can be shorter than Values.
                var retVal = new List<string>();
                foreach (var column in columns)
                {
                    if (column.RankLegend != null)
                        retVal.Add(column.RankLegend);
                }
                return retVal.ToArray();
            }
        }

        public string[] Values
        {
            get
            {
                var retVal = new string[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                    retVal[i] = columns[i].Value(TimeFormatType.Display, false);
                return retVal;
            }
        }

        public Position[] Positions
        {
            get
            {
                // Entries stay null for columns without a rank legend, so the result lines up
                // index by index with Values.
                var retVal = new Position[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    if (columns[i].RankLegend != null)
                        retVal[i] = columns[i].Position;
                }
                return retVal;
            }
        }
    }
}
