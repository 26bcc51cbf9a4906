namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Marks a view that changes event data while an event is in progress; it is refused once the
    /// licence has expired (SiTiming.CheckViewForShowOrOpen).
    /// </summary>
    public interface IEventInProgressView
    {
    }
}
