/*
 * Event carrying the domain exception raised during a VPN disconnect. The constructor throws
 * ArgumentNullException when the exception is null.
 */
using System;
using CalsaTra.Common.Domain.Exceptions;

namespace CalsaTra.Domain.Vpn.Events
{
    public class VpnDisconnectExceptionEvent
    {
        public VpnDisconnectExceptionEvent(DomainException exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }
        
        public DomainException Exception { get; }
    }
}
