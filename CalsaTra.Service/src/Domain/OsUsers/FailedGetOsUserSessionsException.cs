/*
 * Domain exception that forwards its message, inner exception and logging callback unchanged to
 * the DomainException base.
 */
using CalsaTra.Common.Domain.Exceptions;
using System;

namespace CalsaTra.Service.Domain.OsUsers
{
    public class FailedGetOsUserSessionsException : DomainException
    {
        public FailedGetOsUserSessionsException(string message, Exception innerException,
            Action<string, Exception> logAction) : base(message, innerException, logAction)
        {
        }
    }
}
