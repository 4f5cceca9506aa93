using System;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// An error the backend returned to the service, carrying its error code.
    /// </summary>
    public class RemoteErrorException : ServerHandledException
    {
        /// <summary>
        /// The message is "ErrorCode &lt;code&gt;": the app reads the code back from it.
        /// </summary>
        public RemoteErrorException(int? errorCode, Exception innerException) : base($"{nameof(ErrorCode)} {errorCode}", innerException)
        {
            ErrorCode = errorCode;
        }

        public int? ErrorCode { get; set; }
    }
}
