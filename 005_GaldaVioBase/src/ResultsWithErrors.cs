/*
 * Pairs result and error-message arrays, both stored as given, without copying or null checks.
 */
namespace GaldaVio.Base
{
    public class ResultsWithErrors<T>
    {
        public ResultsWithErrors(T[] results, string[] errors)
        {
            this.Results = results;
            this.Errors = errors;
        }

        public T[] Results { get; private set; }
        public string[] Errors { get; private set; }
    }
}
