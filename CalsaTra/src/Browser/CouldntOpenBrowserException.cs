/*
 * Exception raised when a browser cannot be opened; both constructors pass their message, any
 * inner exception and the logging callback unchanged to the DomainException base.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Browser
{
    public class CouldntOpenBrowserException : DomainException
    {
        public CouldntOpenBrowserException(string message, Action<string, Exception> logAction) : base(message, logAction)
        {
        }

        public CouldntOpenBrowserException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
        }
    }
}
