namespace ListBoxWithToolTip {
    /// <summary>
    /// ListBox Element could be ToolTipDisplayed
    /// </summary>
    #region Tool Tip Displaying Classes

    interface IToolTipDisplayer {
        /// <summary>
        /// Text shown as the tooltip for an item implementing this.
        /// </summary>
        string GetToolTipText();
    }

    #endregion
}
