/*
 * Immutable event carrying the current gateway set as two orderings and a lookup dictionary, plus
 * whether the data was fetched online.
 */
using System;
using System.Collections.Generic;
using CalsaTra.Common.Domain.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Gateways
{
    public class GatewaysChangedEvent
    {
        /// <summary>
        /// Each collection argument must be non-null or the constructor throws
        /// ArgumentNullException. The lists and dictionary are stored as passed, not copied.
        /// </summary>
        public GatewaysChangedEvent(List<Gateway> gatewaysOrderedByName, List<Gateway> gatewaysOrderedByDistance,
            DictionaryWithFallback<Gateway> gatewaysDictionary, bool isFetchedOnline)
        {
            GatewaysOrderedByName = gatewaysOrderedByName ?? throw new ArgumentNullException(nameof(gatewaysOrderedByName));
            GatewaysOrderedByDistance = gatewaysOrderedByDistance ?? throw new ArgumentNullException(nameof(gatewaysOrderedByDistance));
            GatewaysDictionary = gatewaysDictionary ?? throw new ArgumentNullException(nameof(gatewaysDictionary));
            IsFetchedOnline = isFetchedOnline;
        }

        public List<Gateway> GatewaysOrderedByName { get; }
        public List<Gateway> GatewaysOrderedByDistance { get; }
        public DictionaryWithFallback<Gateway> GatewaysDictionary { get; }
        public bool IsFetchedOnline { get; }
    }
}
