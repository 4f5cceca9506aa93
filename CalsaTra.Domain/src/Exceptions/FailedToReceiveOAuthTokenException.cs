/*
 * Domain exception for failing to receive an OAuth token. It forwards the message, inner exception
 * and log callback to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class FailedToReceiveOAuthTokenException : DomainException
    {
        public FailedToReceiveOAuthTokenException(string message, Exception innerException, Action<string, Exception> logAction) 
            : base(message, innerException, logAction)
        {
        }
    }
}
