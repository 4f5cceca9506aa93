/*
 * Service message carrying a list of Gateway entries; the property has no initializer, so it is
 * null until it is assigned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Gateways
{
    [ExcludeFromCodeCoverage]
    public class GatewaysChangedEvent : IServiceMessage
    {
        public List<Gateway> GatewaysOrderedByDistance { get; set; }
    }
}
