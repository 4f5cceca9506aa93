/*
 * Domain exception that forwards only a message and log action to DomainException, with no extra
 * data.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class NotImplementedDomainException : DomainException
    {
        public NotImplementedDomainException(string message, Action<string, Exception> logAction) : base(message, logAction){}
    }
}
