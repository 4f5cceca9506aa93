/*
 * Event holding the gateways in distance order, a name-sorted copy built at construction, and a
 * fallback dictionary; both arguments are required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.Utils;

namespace CalsaTra.Domain2.Gateways;

public class GatewaysChangedEvent
{
    public GatewaysChangedEvent(
        List<Gateway> gatewaysOrderedByDistance,
        DictionaryWithFallback<Gateway> gatewaysDictionary)
    {
        GatewaysOrderedByDistance = gatewaysOrderedByDistance ?? throw new ArgumentNullException(nameof(gatewaysOrderedByDistance));
        // OrderBy is stable, so gateways with the same name keep their distance order.
        GatewaysOrderedByName = gatewaysOrderedByDistance.OrderBy(g => g.Name).ToList();
        GatewaysDictionary = gatewaysDictionary ?? throw new ArgumentNullException(nameof(gatewaysDictionary));
    }
        
    public List<Gateway> GatewaysOrderedByDistance { get; }
    public List<Gateway> GatewaysOrderedByName { get; }

    public DictionaryWithFallback<Gateway> GatewaysDictionary { get; }
}
