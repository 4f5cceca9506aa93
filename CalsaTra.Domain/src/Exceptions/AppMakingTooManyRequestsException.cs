/*
 * Domain exception that passes its message and log action unchanged to DomainException and adds no
 * members.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class AppMakingTooManyRequestsException : DomainException
    {
        public AppMakingTooManyRequestsException(string message, Action<string, Exception> logAction) : base(message, logAction)
        {
        }
    }
}
