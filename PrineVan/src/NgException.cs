using System;

namespace PrineVan
{
    /// <summary>
    /// A failed engine call. Result is Fail when the failure carries no engine code.
    /// </summary>
    public class NgException : Exception
    {
        public Result Result { get; }

        public NgException(string message) : this(message, Result.Fail)
        {
        }

        public NgException(string message, Result result) : base(message)
        {
            Result = result;
        }
    }
}
