using System;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// A domain error the service hands to the app. Only the simple type name and the message
    /// cross the pipe, so the app matches it by name.
    /// </summary>
    public abstract class ServerHandledException : Exception
    {
        protected ServerHandledException()
        {
        }

        protected ServerHandledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
