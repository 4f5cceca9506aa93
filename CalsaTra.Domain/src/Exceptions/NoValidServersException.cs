/*
 * Exception type derived from DomainException that passes a message and a logging callback to its
 * base.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class NoValidServersException : DomainException
    {
        public NoValidServersException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }
    }
}
