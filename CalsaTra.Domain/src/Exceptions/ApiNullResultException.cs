/*
 * Prefixes the caller's message as "Got NULL from api (message)" and passes it, with the log
 * action, to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class ApiNullResultException : DomainException
    {
        public ApiNullResultException(string message, Action<string, Exception> logAction)
            : base($"Got NULL from api ({message})", logAction)
        {
        }
    }
}
