/*
 * Domain exception with two constructors, one with an inner exception and one without, both
 * passing everything straight to DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Exceptions
{
    public class DspRuleCheckException: DomainException
    {
        public DspRuleCheckException(string message, Action<string, Exception> logAction) : base(message, logAction){}
        public DspRuleCheckException(string message, Exception innerException, Action<string, Exception> logAction) : base(message, innerException, logAction){}
    }
}
