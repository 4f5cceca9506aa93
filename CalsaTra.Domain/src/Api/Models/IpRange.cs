/*
 * An IPv4 network that tests membership by masking both addresses to the prefix length and
 * comparing the network parts.
 */
using System;
using System.Net;

namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// An IPv4 network given as address and prefix length.
    /// </summary>
    public class IpRange
    {
        public IPAddress Address { get; set; }
        public byte MaskLength { get; set; }

        public bool Contains(IPAddress ip)
        {
            // A null address on either side, or IPv4 against IPv6, is never inside the range.
            if (ip == null || Address == null || ip.AddressFamily != Address.AddressFamily)
                return false;

            // Zero is handled apart because C# masks a 32-bit shift to 0, which would keep all
            // ones. For example, /24 gives 0xFFFFFF00.
            var mask = MaskLength == 0 ? 0u : uint.MaxValue << (32 - MaskLength);
            return (ToUInt(ip) & mask) == (ToUInt(Address) & mask);
        }

        private static uint ToUInt(IPAddress ip)
        {
            var bytes = ip.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        public override bool Equals(object obj)
        {
            return obj is IpRange other && Equals(Address, other.Address) && MaskLength == other.MaskLength;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Address, MaskLength);
        }

        public override string ToString()
        {
            return $"{Address}/{MaskLength}";
        }
    }
}
