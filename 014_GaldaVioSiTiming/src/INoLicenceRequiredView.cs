namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Marks a database view that opens without a valid licence (SiTiming.CheckViewForShowOrOpen).
    /// </summary>
    public interface INoLicenceRequiredView
    {
    }
}
