/*
 * Turns the API's server-bundle response into an expiring list of gateways with their servers. The
 * expiring-data deserializer reads the raw bundle tree, and this class keeps its expiry values as
 * they are. It walks the tree in three levels: top-level groups, then "private" or "countries"
 * children, then "connection" nodes, which become gateways. Each technology IP under a connection
 * becomes one server. Servers and CIDRs that fail validation are logged and dropped, and gateways
 * left with no servers are removed.
 */
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class ServerBundlesDeserializer : IDeserializer<Expiring<List<Gateway>>>
    {
        /// <summary>
        /// Does the HTTP and expiry work; this class only reshapes its Data.
        /// </summary>
        private readonly IDeserializer<Expiring<List<ServersBundle>>> _baseDeserializer;
        private readonly ILog _log;

        public ServerBundlesDeserializer(ILog log, IDateTime dateTime)
        {
            // The assignment inside the argument stores the log in _log, so the validation logging
            // here uses the same log as the base deserializer.
            _baseDeserializer = new ExpiringDataDeserializer<List<ServersBundle>>(_log = log, dateTime);
        }

        public async  Task<Expiring<List<Gateway>>> Deserialize(HttpResponseMessage response)
        {
            var serverBundles = await _baseDeserializer.Deserialize(response);

            return new Expiring<List<Gateway>>
            {
                ExpiresIn = serverBundles.ExpiresIn,
                LocalExpiresAt = serverBundles.LocalExpiresAt,
                Data = serverBundles.Data
                    .SelectMany(b => b.Identifier == "shared" ? ParseShared(b.Bundles) : ParsePrivate(b.Bundles))
                    .Where(g => g.Servers.Any())
                    .ToList()
            };
        }

        /// <summary>
        /// Only children named "private" are kept here, and their connection nodes are tagged
        /// Private.
        /// </summary>
        private IEnumerable<Gateway> ParsePrivate(IEnumerable<ServersBundle> bundles) =>
            bundles.Where(IsPrivate)
                .SelectMany(x => ParseWithConnections(x.Bundles))
                .Modify(x => x.Type = GatewayType.Private);

        /// <summary>
        /// The shared path keeps children named "countries", not "shared", and tags their
        /// connection nodes Shared.
        /// </summary>
        private IEnumerable<Gateway> ParseShared(IEnumerable<ServersBundle> bundles) =>
            bundles.Where(IsShared)
                .SelectMany(x => ParseWithConnections(x.Bundles))
                .Modify(x => x.Type = GatewayType.Shared);

        private IEnumerable<Gateway> ParseWithConnections(IEnumerable<ServersBundle> bundles) =>
            bundles.Where(b => IsConnection(b) && IsValidGateway(b))
                .Select(b => new Gateway
                {
                    Id = b.Id.Value,
                    Identifier = b.Identifier,
                    Name = b.Name,
                    IsSmartAccessEnabled = b.SmartAccessEnabled,
                    Servers = Map(b.Technologies ?? Array.Empty<Technology>())
                });

        private IEnumerable<Server> Map(IEnumerable<Technology> technologies) =>
            technologies.SelectMany(t => t.Ips, (t, s) => (Map(t.Identifier), s))
                .Where(FilterInvalidServers)
                .Select(x => new Server
                {
                    Technology = x.Item1,
                    Ip = x.s.AddressParsed.Value,
                    GeoCoordinate = x.s.Location.LocationParsed,
                    Hostname = x.s.Hostname,
                    PublicKey = x.s.ServerKey,
                    ClientVpnLocalIp = x.s.ValsaliaLocalIpParsed,
                    SplitTunnelRoutesThroughVpn = x.s.TechnologyTunnelCidrs?.Where(FilterInvalidCidrs).Select(Map)?.ToArray() ?? Array.Empty<Route>()
                });

        /// <summary>
        /// Checks run in order and the first failure is the one logged; the key is required only
        /// for ValsaLia.
        /// </summary>
        private bool FilterInvalidServers((VpnTechnology, Ip) arg)
        {
            if (arg.Item1 == VpnTechnology.Unknown)
            {
                return LogInvalidServerAndReturnFalse(arg, "this technology is not supported");
            }

            // Without this check, Map would throw when it reads AddressParsed.Value for this
            // server.
            if (!arg.Item2.AddressParsed.HasValue)
            {
                return LogInvalidServerAndReturnFalse(arg, "couldn't parse IP from address property");
            }

            if (arg.Item1 == VpnTechnology.ValsaLia && string.IsNullOrWhiteSpace(arg.Item2.ServerKey))
            {
                return LogInvalidServerAndReturnFalse(arg, "ValsaLia servers must contain ServerKey");
            }

            // Applies to every technology. An OpenvpnUdp server with an IP but a blank hostname is
            // still dropped here.
            if (string.IsNullOrWhiteSpace(arg.Item2.Hostname))
            {
                return LogInvalidServerAndReturnFalse(arg, "servers must contain hostname as far as we know");
            }

            return true;
        }

        private bool LogInvalidServerAndReturnFalse((VpnTechnology, Ip) arg, string reason)
        {
            _log.Error($"Filtering server that got from API because {reason}. Technology = {arg.Item1}, " +
                       $"ServerKey = {arg.Item2.ServerKey}, Hostname = {arg.Item2.Hostname}");
            return false;
        }

        private bool FilterInvalidCidrs(Cidr cidr)
        {
            // Null is checked first because the later checks dereference cidr. The log helper uses
            // null-conditional access, so it can format a null CIDR.
            if (cidr == null)
            {
                return LogInvalidCidrsAndReturnFalse(cidr, "the CIDR is null");
            }

            if (cidr.Address == null)
            {
                return LogInvalidCidrsAndReturnFalse(cidr, "the Address is null");
            }

            // Only prefixes from 1 to 32 are kept. A /0 route is rejected, and so is 33.
            if (cidr.MaskLength < 1 || cidr.MaskLength > 32)
            {
                return LogInvalidCidrsAndReturnFalse(cidr, "MaskLength is invalid");
            }

            return true;
        }

        private bool LogInvalidCidrsAndReturnFalse(Cidr cidr, string reason)
        {
            _log.Error($"Filtering CIDR that got from API because {reason}. " +
                       $"Address = [{cidr?.Address?.Byte_1}, {cidr?.Address?.Byte_2}, {cidr?.Address?.Byte_3}, {cidr?.Address?.Byte_4}], " +
                       $"MaskLength = {cidr?.MaskLength}");
            return false;
        }

        private static bool IsPrivate(ServersBundle b) => b.Identifier == "private";

        private static bool IsShared(ServersBundle b) => b.Identifier == "countries";

        private static bool IsConnection(ServersBundle b) => b.Type == "connection";

        private static bool IsValidGateway(ServersBundle b) => b.Id != null
                                                               && !string.IsNullOrEmpty(b.Identifier)
                                                               && !string.IsNullOrEmpty(b.Name);

        private static Route Map(Cidr cidr) => 
            new Route(new IPAddress(new[] { cidr.Address.Byte_1, cidr.Address.Byte_2, cidr.Address.Byte_3, cidr.Address.Byte_4 }), cidr.MaskLength);

        private static VpnTechnology Map(VpnProtocol protocol)
        {
            switch (protocol)
            {
                case VpnProtocol.OpenvpnTcp: return VpnTechnology.OpenTcp;
                case VpnProtocol.OpenvpnUdp: return VpnTechnology.OpenUdp;
                case VpnProtocol.Valsalia: return VpnTechnology.ValsaLia;
                // Protocols not listed map to Unknown, which FilterInvalidServers then drops.
                default: return VpnTechnology.Unknown;
            }
        }
    }
}
