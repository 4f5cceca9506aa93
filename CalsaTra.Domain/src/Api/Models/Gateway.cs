/*
 * A gateway with its servers and flags, compared by value across all fields. A nested comparer
 * compares gateways by Identifier alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    public class Gateway
    {
        [Obsolete("Use Identifier instead")]
        public int? Id { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// For a non-private gateway this is the text before the first '-' in Identifier, so "DE-3"
        /// gives "DE" and an identifier without '-' is returned whole. A Private gateway gives
        /// None.
        /// </summary>
        public Option<string> CountryCode => Type != GatewayType.Private
            ? Identifier?.Split('-').FirstOrDefault()
            : Option<string>.None;

        public GatewayType Type { get; set; }

        public string Name { get; set; }

        public IEnumerable<Server> Servers { get; set; }
        public bool IsSmartAccessEnabled { get; set; }
        public bool IsSplitTunneling { get; set; }

        /// <summary>
        /// This compares every field, including the obsolete Id, and compares the server sequences
        /// with SequenceEqualsNullProof. GetHashCode combines the same fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Gateway gateway &&
                   Id == gateway.Id &&
                   Identifier == gateway.Identifier &&
                   Type == gateway.Type &&
                   Name == gateway.Name &&
                   Servers.SequenceEqualsNullProof(gateway.Servers) &&
                   IsSmartAccessEnabled == gateway.IsSmartAccessEnabled &&
                   IsSplitTunneling == gateway.IsSplitTunneling;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Id, Identifier, Type, Name, Servers?.GetIEnumerableHashCode(), IsSmartAccessEnabled, IsSplitTunneling);
        }

        /// <summary>
        /// Use this comparer to deduplicate or look up gateways by Identifier alone. Two null
        /// gateways, or two null identifiers, are equal and hash to 0.
        /// </summary>
        public class IdentifierEqualityComparer : IEqualityComparer<Gateway>
        {
            public bool Equals(Gateway x, Gateway y)
            {
                return x?.Identifier == y?.Identifier;
            }

            public int GetHashCode(Gateway obj)
            {
                return obj?.Identifier?.GetHashCode() ?? 0;
            }
        }
    }
}
