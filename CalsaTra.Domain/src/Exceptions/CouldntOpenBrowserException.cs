/*
 * Domain exception for a failure to open a browser. It only passes the message, inner exception
 * and log callback on to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class CouldntOpenBrowserException : DomainException
    {
        public CouldntOpenBrowserException(string message, Exception innerException, Action<string, Exception> logAction) 
            : base(message, innerException, logAction)
        {
        }
    }
}
