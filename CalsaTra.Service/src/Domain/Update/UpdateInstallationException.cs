/*
 * Domain exception for update installation failures. Both constructors pass the message, the log
 * callback and, optionally, the inner exception straight to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Service.Domain.Update
{
    public class UpdateInstallationException : DomainException
    {
        public UpdateInstallationException(string message, Action<string, Exception> logAction) 
            : base(message, logAction)
        {
        }

        public UpdateInstallationException(string message, Exception innerException, Action<string, Exception> logAction) 
            : base(message, innerException, logAction)
        {
        }
    }
}
