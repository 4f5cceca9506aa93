/*
 * Domain exception that passes its message and log action unchanged to DomainException and adds
 * nothing.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class FailedToChooseServerException : DomainException
    {
        public FailedToChooseServerException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }
    }
}
