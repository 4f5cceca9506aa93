/*
 * Domain exception that carries an inner exception plus a public IsKillSwitchFileNotFound flag,
 * set from the constructor's fileNotFound argument.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class KillSwitchException: DomainException
    {
        public bool IsKillSwitchFileNotFound;

        public KillSwitchException(string message, Exception innerException, bool fileNotFound, Action<string, Exception> logAction) : base(message, innerException, logAction){
            IsKillSwitchFileNotFound = fileNotFound;
        }
    }
}
