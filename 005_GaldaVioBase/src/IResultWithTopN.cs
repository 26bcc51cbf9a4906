namespace GaldaVio.Base
{
    /// <summary>
    /// A ranked result that gives back its position, so the top N can be picked.
    /// </summary>
    public interface IResultWithTopN<TOptions> : IResult<TOptions> where TOptions : IResultsOptions
    {
        Position GetPosition(TOptions resultsOptions);
    }
}
