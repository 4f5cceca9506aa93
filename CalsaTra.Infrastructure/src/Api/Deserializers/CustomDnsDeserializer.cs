/*
 * Turns a response holding a list of hostname and DNS-string records into domain CustomDns
 * entries. The base deserializer reads the raw records, and ParseIps splits each comma-separated
 * DNS string into a primary and a secondary address. An entry is kept only when it has a non-blank
 * hostname and a primary address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class CustomDnsDeserializer : IDeserializer<List<CustomDns>>
    {
        private readonly IDeserializer<List<CustomDnsDto>> _baseDeserializer;

        public CustomDnsDeserializer(ILog log)
        {
            _baseDeserializer = new DefaultExceptionMapDeserializer<List<CustomDnsDto>>(log);
        }

        public async Task<List<CustomDns>> Deserialize(HttpResponseMessage response)
        {
            // The Where filter drops records silently, so the output can be shorter than the
            // input. ToList runs the lazy query once and keeps the input order.
            var servers = (await _baseDeserializer.Deserialize(response))
                .Select(t => new CustomDns
                {
                    ServerHostname = t.Hostname,
                    DnsServers = ParseIps(t.CustomDns)
                })
                .Where(cdns => !string.IsNullOrWhiteSpace(cdns.ServerHostname) && cdns.DnsServers.PrimaryDns.HasValue);

            return servers.ToList();
        }

        private static DnsServers ParseIps(string customDns)
        {
            // A null string gives an empty list. For "a, b, c", each item is trimmed and parsed:
            // the first result becomes primary, the second becomes secondary, and the third is
            // ignored. So an entry survives the filter only when its first item yields a value.
            var parsedIps = customDns?.Split(',').Select(ipString => IpParser.Parse(ipString.Trim())).ToList() ?? new List<Option<System.Net.IPAddress>>();

            return new DnsServers
            {
                PrimaryDns = parsedIps.FirstOrDefault(),
                SecondaryDns = parsedIps.Skip(1).FirstOrDefault()
            };
        }

        private class CustomDnsDto
        {
            public string Hostname { get; set; }
            public string CustomDns { get; set; }
        }
    }
}
