/*
 * Four option sets: actions, blank handling for drop-down lists, check-box list layouts, and when
 * serial-port connection controls are enabled. The first member of each is set to zero, and the
 * members after it count up in order.
 */
namespace GaldaVio.WinBase
{
    public enum WinAction
    {
        Home = 0,
        Up,
        Refresh,
        Save,
        Delete,
        Print,
        FullScreen,
        Help,
        Exit,
        Search,
        Clear,
        ReadFile,
        WriteFile
    }

    public enum DropDownListBlankMode
    {
        ClearButNoBlankOption = 0,
        AddBlankOption = 1,
        PickFirstOnClear = 2
    }

    public enum CheckBoxListStyle
    {
        Horizontal = 0,
        Vertical = 1,
        SelectAllExpanded = 2,
        SelectAllCollapsed = 3
    }

    public enum SerialPortConnectionControlEnabledType
    {
        AlwaysEnabled = 0,
        DisableOnConnect = 1,
        EnabledOnConnect = 2,
        AlwaysDisabled = 3
    }
}
