/*
 * Domain exception for update installation failures; both constructors pass a log action to
 * DomainException, and Updates.ExecuteUpdate skips its own error log for DomainException types.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;


namespace CalsaTra.Service.Update
{
    public class UpdateInstallationException : DomainException
    {
        public UpdateInstallationException(string message, Action<string, Exception> logAction) :
            base(message, logAction)
        {
        }

        public UpdateInstallationException(string message, Exception innerException, Action<string, Exception> logAction) :
            base(message, innerException, logAction)
        {
        }
    }
}
