namespace GaldaVio.Base
{
    /// <summary>
    /// A calculation's values together with the error messages met on the way.
    /// </summary>
    public class ReturnValueWithErrors<T>
    {
        public ReturnValueWithErrors(T[] returnValue, string[] errors)
        {
            this.ReturnValue = returnValue;
            this.Errors = errors;
        }

        public T[] ReturnValue { get; private set; }
        public string[] Errors { get; private set; }
    }
}
