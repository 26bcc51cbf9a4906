namespace GaldaVio.Base
{
    /// <summary>
    /// A calculation's values together with the error messages met on the way: ResultsWithErrors
    /// under the name its callers use, the values read as ReturnValue.
    /// </summary>
    public class ReturnValueWithErrors<T> : ResultsWithErrors<T>
    {
        public ReturnValueWithErrors(T[] returnValue, string[] errors)
            : base(returnValue, errors)
        {
        }

        public T[] ReturnValue
        {
            get { return this.Results; }
        }
    }
}
