/*
 * Domain exception for a service that isn't running; the message, inner exception and log callback
 * go unchanged to the base.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class ServiceNotRunningException : DomainException
    {
        public ServiceNotRunningException(string message, Exception innerException, Action<string, Exception> logAction)
            : base(message, innerException, logAction)
        {
        }
    }
}
