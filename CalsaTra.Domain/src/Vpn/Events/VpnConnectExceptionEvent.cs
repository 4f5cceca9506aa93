/*
 * Immutable event pairing a gateway with the domain exception raised while connecting to it.
 */
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Exceptions;
using System;

namespace CalsaTra.Domain.Vpn.Events
{
    public class VpnConnectExceptionEvent
    {
        public VpnConnectExceptionEvent(Gateway gateway, DomainException exception)
        {
            // Both arguments are required, and the gateway is checked first, so a null gateway
            // throws before the exception is examined.
            Gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        public Gateway Gateway { get; }
        public DomainException Exception { get; }
    }
}
