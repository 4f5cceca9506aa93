/*
 * Domain exception for Threat Protection failures. Both constructors pass the message, the
 * optional inner exception and a logging callback straight to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Service.Domain.ThreatProtection
{
    public class ThreatProtectException : DomainException
    {
        public ThreatProtectException(string message, Action<string, Exception> logAction)
            : base(message, logAction) { }

        public ThreatProtectException(string message, Exception innerException, Action<string, Exception> logAction)
            : base(message, innerException, logAction) { }
    }
}
