namespace GaldaVio.Base
{
    /// <summary>
    /// Marks the options a result list is ranked under; each ranking (class, category, stage…)
    /// has its own options, which the result uses to pick where its position is kept.
    /// </summary>
    public interface IResultsOptions
    {
    }
}
