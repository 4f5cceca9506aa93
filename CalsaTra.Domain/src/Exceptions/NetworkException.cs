/*
 * Domain exception that always takes an inner exception and forwards message, inner exception and
 * log action unchanged.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class NetworkException : DomainException
    {
        public NetworkException(string message, Exception innerException, Action<string, Exception> logAction)
            : base(message, innerException, logAction)
        {
        }
    }
}
