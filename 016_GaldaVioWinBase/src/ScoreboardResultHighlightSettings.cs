/*
 * Describes the optional result highlight area: its name, one descriptor and default font size per
 * row, a delegate saying which rows are visible, and a delegate producing the background image.
 * ScoreboardControl builds its font size spin boxes from the rows, and each panel calls the
 * background delegate once when its window is created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.WinBase
{
    public class ScoreboardResultHighlightSettings
    {
        private String name;
        private KeyValuePair<String, Int32>[] rowDescriptorsWithDefaultFontSizes;
        public delegate Boolean RowVisibleDelegate(Int32 rowNumber);
        private RowVisibleDelegate rowVisible;
        public delegate System.Drawing.Image BackgroundImageDelegate();
        private BackgroundImageDelegate getBackgroundImage;

        public ScoreboardResultHighlightSettings(
            String name,
            KeyValuePair<String, Int32>[] rowDescriptorsWithDefaultFontSizes,
            RowVisibleDelegate rowVisible,
            BackgroundImageDelegate getBackgroundImage)
        {
            this.name = name;
            this.rowDescriptorsWithDefaultFontSizes = rowDescriptorsWithDefaultFontSizes;
            this.rowVisible = rowVisible;
            this.getBackgroundImage = getBackgroundImage;
        }

        public String Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// The row count is the length of the descriptor array; rows are indexed 0..NumberRows-1 in
        /// RowDescriptor and DefaultFontSize.
        /// </summary>
        public Int32 NumberRows
        {
            get
            {
                return rowDescriptorsWithDefaultFontSizes.Length;
            }
        }

        public String RowDescriptor(Int32 rowNo)
        {
            return rowDescriptorsWithDefaultFontSizes[rowNo].Key;
        }

        public Int32 DefaultFontSize(Int32 rowNo)
        {
            return rowDescriptorsWithDefaultFontSizes[rowNo].Value;
        }

        /// <summary>
        /// Returns the delegate itself, so callers invoke it as RowVisible(row).
        /// </summary>
        public RowVisibleDelegate RowVisible
        {
            get
            {
                return rowVisible;
            }
        }

        public BackgroundImageDelegate GetBackgroundImage
        {
            get
            {
                return getBackgroundImage;
            }
        }
    }
}
