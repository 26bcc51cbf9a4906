namespace GaldaVio.Base
{
    /// <summary>
    /// The outcome of a job, as text for the log window.
    /// </summary>
    public interface IReportable
    {
        string Report();
    }
}
