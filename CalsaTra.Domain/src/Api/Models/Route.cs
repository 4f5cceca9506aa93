/*
 * A route given as destination address and prefix length, compared by value.
 */
using System;
using System.Net;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// A route as destination address and prefix length.
    /// </summary>
    public class Route
    {
        /// <summary>
        /// Lets a route be created empty and filled in through its settable properties.
        /// </summary>
        public Route()
        {
        }

        public Route(IPAddress destination, byte netMaskLength)
        {
            Destination = destination;
            NetMaskLength = netMaskLength;
        }

        public IPAddress Destination { get; set; }
        public byte NetMaskLength { get; set; }

        public override bool Equals(object obj)
        {
            // Destinations compare with object Equals, so two separate IPAddress objects holding
            // the same address still match.
            return obj is Route route &&
                   Equals(Destination, route.Destination) &&
                   NetMaskLength == route.NetMaskLength;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares.
            return HashCode.Combine(Destination, NetMaskLength);
        }
    }
}
