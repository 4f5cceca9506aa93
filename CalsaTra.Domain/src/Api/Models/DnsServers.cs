/*
 * A primary and secondary DNS address, each optional, compared by value.
 */
using System.Net;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    public class DnsServers
    {
        /// <summary>
        /// A single shared instance created with the default constructor.
        /// </summary>
        public static DnsServers Empty { get; } = new DnsServers();

        public Option<IPAddress> PrimaryDns { get; set; }

        public Option<IPAddress> SecondaryDns { get; set; }

        /// <summary>
        /// Two instances are equal when both options match; the hash combines the same two values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DnsServers servers &&
                   servers.PrimaryDns.Equals(PrimaryDns) &&
                   servers.SecondaryDns.Equals(SecondaryDns);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(PrimaryDns, SecondaryDns);
        }

        public override string ToString()
        {
            return $"{{{PrimaryDns}, {SecondaryDns}}}";
        }
    }
}
