/*
 * Domain exception for IP insight lookups that hands its message and log callback to
 * DomainException.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.IpInsights
{
    public class GetIpInsightException : DomainException
    {
        public GetIpInsightException(string message, Action<string, Exception> logAction) : base(message, logAction)
        {
        }
    }
}
