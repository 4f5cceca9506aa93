/*
 * Domain exception for failures while setting auto-start. It has one constructor with an inner
 * exception and one without, and both hand the log callback to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class SettingAutoStartException : DomainException
    {
        public SettingAutoStartException(string message, Action<string, Exception> logAction)
            : base(message, logAction)
        {
        }

        public SettingAutoStartException(string message, Exception innerException, Action<string, Exception> logAction)
            : base(message, innerException, logAction)
        {
        }
    }
}
