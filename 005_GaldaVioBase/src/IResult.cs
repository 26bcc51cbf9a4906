namespace GaldaVio.Base
{
    /// <summary>
    /// A result that ResultHelper can rank: it says whether it competes and has a result under the
    /// options, and takes the position it is given.
    /// </summary>
    public interface IResult<TOptions> where TOptions : IResultsOptions
    {
        void SetPosition(Position position, TOptions resultsOptions);
        bool AreNonCompetitive(TOptions resultsOptions);
        bool NoResult(TOptions resultsOptions);
    }
}
