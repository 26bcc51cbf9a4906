namespace GaldaVio.WinBase
{
    /// <summary>
    /// Set-only: implementers take a font size but expose none.
    /// </summary>
    public interface IFontSizeSettable
    {
        int FontSize { set; }
    }

    public interface IClearView
    {
        void ClearCriteria();
    }

    /// <summary>
    /// Set-only, so callers can change visibility and enabling but cannot read them back.
    /// </summary>
    public interface IControl
    {
        bool Visible { set; }
        bool Enabled { set; }
    }

    /// <summary>
    /// Deletion is delegated to the view returned by DeleteView.
    /// </summary>
    public interface IDeleteSubView
    {
        bool DeleteEnabled { get; }
        View DeleteView { get; }
    }

    public interface IDeleteView
    {
        void Delete();
        MultipleQuestion[] DeleteQuestions { get; }
        bool DeleteEnabled { get; }
    }

    public interface IHomeView
    {
        string HomeName { get; }
    }

    public interface IPrintView
    {
        void DoPrint();
    }

    public interface IReadFileView
    {
        void ReadFile();
    }

    public interface IRefreshView
    {
        void Refresh();
        bool RefreshEnabled { get; }
    }

    /// <summary>
    /// CanSave is a method, separate from the SaveEnabled property.
    /// </summary>
    public interface ISaveView
    {
        void Save();
        bool CanSave();
        MultipleQuestion[] SaveQuestions { get; }
        bool SaveEnabled { get; }
    }

    public interface ISearchView
    {
        void Search();
    }

    public interface IWriteFileView
    {
        void WriteFile();
    }

    /// <summary>
    /// Marks a view that a data application opens while no database is connected.
    /// </summary>
    public interface INoDatabaseConnectionRequiredView
    {
    }

    /// <summary>
    /// Marks a view that has no page of its own in the help.
    /// </summary>
    public interface INoViewHelpView
    {
    }
}
