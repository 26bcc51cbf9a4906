namespace GaldaVio.Base
{
    /// <summary>
    /// A column layout for an Excel worksheet: the first column is 1, as EPPlus counts cells.
    /// </summary>
    public abstract class ExcelColumnsBase : ColumnsBase
    {
        protected ExcelColumnsBase()
            : base(true)
        {
        }
    }
}
