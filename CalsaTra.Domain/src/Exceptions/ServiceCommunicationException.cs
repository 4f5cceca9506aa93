/*
 * Domain exception for failed communication with a service; it passes the message, inner exception
 * and log callback straight to the base.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class ServiceCommunicationException : DomainException
    {
        public ServiceCommunicationException(string message, Exception innerException,
            Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
        }
    }
}
