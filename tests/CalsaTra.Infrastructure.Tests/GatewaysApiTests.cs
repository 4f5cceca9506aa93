/*
 * Feeds a canned bundle tree to the gateways client and checks how it is turned into gateways. The
 * request must carry the caller's coordinates, the lifetime must come from the reply headers, and
 * gateways or servers that cannot be used must be dropped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api;

namespace CalsaTra.Infrastructure.Tests
{
    public class GatewaysApiTests
    {
        /// <summary>
        /// The first group holds a country with an openvpn_udp server and a valsalia server lacking
        /// a key and local ip, plus a country with no technologies. The second holds one valsalia
        /// server with a key, a local ip and two tunnel routes, the second of which has no address.
        /// </summary>
        private const string BundleTree = @"[
 {""identifier"":""shared"",""bundles"":[{""identifier"":""countries"",""bundles"":[
   {""id"":1,""identifier"":""de"",""name"":""Germany"",""type"":""connection"",""technologies"":[
     {""identifier"":""openvpn_udp"",""ips"":[{""address"":""192.0.2.10"",""hostname"":""de1.test"",""location"":{""latitude"":52.5,""longitude"":13.4}}]},
     {""identifier"":""valsalia"",""ips"":[{""address"":""192.0.2.11"",""hostname"":""de2.test""}]}]},
   {""id"":2,""identifier"":""empty"",""name"":""Empty"",""type"":""connection"",""technologies"":[]}]}]},
 {""identifier"":""acme"",""bundles"":[{""identifier"":""private"",""bundles"":[
   {""id"":3,""identifier"":""office"",""name"":""Office"",""type"":""connection"",""smart_access_enabled"":true,""technologies"":[
     {""identifier"":""valsalia"",""ips"":[{""address"":""192.0.2.20"",""hostname"":""o.test"",""server_key"":""K"",""valsalia_local_ip"":""10.5.0.1"",
       ""technology_tunnel_cidrs"":[{""address"":{""byte_1"":10,""byte_2"":2,""byte_3"":0,""byte_4"":0},""mask_length"":16},{""mask_length"":8}]}]}]}]}]}
]";

        [Fact]
        public async Task The_bundle_tree_becomes_shared_and_private_gateways_without_unusable_servers()
        {
            var h = new Harness();
            h.Backend.Reply(BundleTree);

            var gateways = await h.Make<GatewaysApi>().Get(GeoCoordinate.Create(52.5, 13.4).Value);

            Assert.Equal(("GET", "https://api.test/v1/servers/bundles?latitude=52.5&longitude=13.4"), (h.Last.Method, h.Last.Uri));
            // One hour, from the Backend's Expires header set one hour after its Date.
            Assert.Equal(TimeSpan.FromHours(1), gateways.ExpiresIn);
            Assert.Equal(new[] { ("de", GatewayType.Shared), ("office", GatewayType.Private) }, gateways.Data.Select(g => (g.Identifier, g.Type)));
            var shared = gateways.Data[0].Servers.Single();
            Assert.Equal((VpnTechnology.OpenUdp, "192.0.2.10", 13.4), (shared.Technology, shared.Ip.ToString(), shared.GeoCoordinate.Value.Longitude));
            var office = gateways.Data[1];
            var server = office.Servers.Single();
            Assert.True(office.IsSmartAccessEnabled);
            Assert.Equal((VpnTechnology.ValsaLia, "K", "10.5.0.1"), (server.Technology, server.PublicKey, server.ClientVpnLocalIp.Value.ToString()));
            // Only the route that has an address survives; its four byte fields give the
            // destination, and mask_length 16 gives the prefix length.
            Assert.Equal(new[] { ("10.2.0.0", (byte)16) }, server.SplitTunnelRoutesThroughVpn.Select(r => (r.Destination.ToString(), r.NetMaskLength)));
        }
    }
}
