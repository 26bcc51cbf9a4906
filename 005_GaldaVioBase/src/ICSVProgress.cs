namespace GaldaVio.Base
{
    /// <summary>
    /// Shows how far a file import has gone: Maximum is the number of rows, Value the row reached.
    /// </summary>
    public interface ICSVProgress
    {
        int Maximum { set; }
        int Value { set; }
    }
}
