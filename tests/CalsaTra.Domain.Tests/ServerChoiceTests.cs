/*
 * Pins how a connection picks protocols and servers. It covers the protocol chooser, driven by the
 * user's setting and per-network history; the retry queue that walks through attempts for one
 * gateway; the distance-based server rating; and the gateway list, which is sorted by distance and
 * filtered by usable and enabled protocols. Walk is the shared driver: it seeds history, applies
 * the setting and an optional location, resets a retry queue for the gateway, and records attempts
 * until the queue throws or ten are collected. The expected strings list one protocol@ip per
 * attempt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.IpInsights;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Vpn;

namespace CalsaTra.Domain.Tests
{
    public class ServerChoiceTests
    {
        /// <summary>
        /// Berlin serves as the device location; Warsaw lies nearer to it than Madrid, which fixes
        /// the expected orders below.
        /// </summary>
        private static readonly GeoCoordinate Berlin = GeoCoordinate.Create(52.52, 13.40).Value;
        private static readonly GeoCoordinate Madrid = GeoCoordinate.Create(40.42, -3.70).Value;
        private static readonly GeoCoordinate Warsaw = GeoCoordinate.Create(52.23, 21.01).Value;

        /// <summary>
        /// Hostname reuses the IP so attempts are easy to tell apart; the location may be null, and
        /// such a server is still listed.
        /// </summary>
        private static Server ServerOf(VpnTechnology t, string ip, GeoCoordinate at = null)
            => new() { Technology = t, Ip = IPAddress.Parse(ip), PublicKey = "key", Hostname = ip, GeoCoordinate = at, SplitTunnelRoutesThroughVpn = new Route[0] };

        private static Gateway GatewayOf(string id, params Server[] servers) => new() { Identifier = id, Name = id, Servers = servers };

        private static async Task<List<string>> Walk(VpnProtocolSettingSelection setting, VpnTechnology[] history, Gateway gateway,
            IpInsight here = null)
        {
            var historyStore = new VpnTechnologyHistoryByNetwork(new MemoryRepository());
            foreach (var t in history)
                await historyStore.AddToHistory(t, 10);

            var chooser = new VpnProtocolChooser(new NullLog(), historyStore);
            // The chooser learns the setting through its event handler, not a setter.
            await chooser.Handle(new VpnProtocolSettingChangedEvent(setting));
            var picker = new DistanceServerRatingCalculator();
            // Without a location the rating calculator receives no insight event.
            if (here != null)
                await picker.Handle(new IpInsightsChangedOnlineEvent(here));

            // Reset is called after the chooser and rating calculator have their inputs, so the
            // queue is built from them.
            var queue = await new VpnRetryQueue(new NullLog(), picker, chooser).Reset(gateway);
            var tried = new List<string>();
            try
            {
                // The ten-attempt cap ends a queue that cycles; every expected list is shorter, so
                // in those cases the walk ends when the queue throws.
                while (tried.Count < 10)
                {
                    // Each MoveNext advances to the next attempt; the walk stops when
                    // FailedToChooseServerException is thrown.
                    var attempt = queue.MoveNext().Current.ConnectionAttempt;
                    tried.Add($"{attempt.VpnProtocol}@{attempt.Ip}");
                }
            }
            catch (FailedToChooseServerException)
            {
            }

            return tried;
        }

        /// <summary>
        /// One server per protocol on distinct addresses, so each attempt string names both
        /// protocol and server.
        /// </summary>
        private static readonly Gateway AllThree = GatewayOf("de", ServerOf(VpnTechnology.ValsaLia, "10.0.0.1"), ServerOf(VpnTechnology.OpenUdp, "10.0.0.2"),
            ServerOf(VpnTechnology.OpenTcp, "10.0.0.3"));

        public static IEnumerable<object[]> Walks => new[]
        {
            // Auto with too little history: ValsaLia leads, then UDP, TCP and ValsaLia again.
            new object[] { VpnProtocolSettingSelection.Auto, new VpnTechnology[0], AllThree,
                "ValsaLia@10.0.0.1 OpenUdp@10.0.0.2 OpenTcp@10.0.0.3 ValsaLia@10.0.0.1" },
            // Auto where UDP always succeeded on this network.
            new object[] { VpnProtocolSettingSelection.Auto, Enumerable.Repeat(VpnTechnology.OpenUdp, 5).ToArray(), AllThree,
                "OpenUdp@10.0.0.2 OpenUdp@10.0.0.2 OpenTcp@10.0.0.3 ValsaLia@10.0.0.1 OpenUdp@10.0.0.2" },
            // A chosen protocol is tried twice, then the others, then once more.
            new object[] { VpnProtocolSettingSelection.OpenVpnTcp, new VpnTechnology[0], AllThree,
                "OpenTcp@10.0.0.3 OpenTcp@10.0.0.3 OpenUdp@10.0.0.2 ValsaLia@10.0.0.1 OpenTcp@10.0.0.3" },
            // The chosen protocol is missing from the gateway: the others are the fallback.
            new object[] { VpnProtocolSettingSelection.OpenVpnTcp, new VpnTechnology[0],
                GatewayOf("pl", ServerOf(VpnTechnology.ValsaLia, "10.0.0.1"), ServerOf(VpnTechnology.OpenUdp, "10.0.0.2")),
                "OpenUdp@10.0.0.2 ValsaLia@10.0.0.1" },
        };

        [Theory]
        [MemberData(nameof(Walks))]
        public async Task Protocols_are_tried_in_rotation_order_and_fall_back_to_what_the_gateway_offers(
            VpnProtocolSettingSelection setting, VpnTechnology[] history, Gateway gateway, string expected)
        {
            // Attempts are joined with spaces to compare against one expected string.
            Assert.Equal(expected, string.Join(" ", await Walk(setting, history, gateway)));
        }

        [Fact]
        public async Task Gateway_update_keeps_the_current_attempt_while_its_server_stays_and_moves_on_when_it_goes()
        {
            var chooser = new VpnProtocolChooser(new NullLog(), new VpnTechnologyHistoryByNetwork(new MemoryRepository()));
            await chooser.Handle(new VpnProtocolSettingChangedEvent(VpnProtocolSettingSelection.Auto));
            var queue = await new VpnRetryQueue(new NullLog(), new DistanceServerRatingCalculator(), chooser).Reset(AllThree);
            // Auto with no history leads with ValsaLia, so that server becomes the current
            // attempt.
            queue.MoveNext();

            // The same servers in a new gateway object need no reconnect, so the result is None.
            Assert.False(queue.UpdateAndCheckReconnectRequired(GatewayOf("de", AllThree.Servers.ToArray())).HasValue);

            // Dropping the ValsaLia server removes the current attempt's server, so an attempt is
            // returned: the next in rotation, OpenUdp.
            var next = queue.UpdateAndCheckReconnectRequired(GatewayOf("de", ServerOf(VpnTechnology.OpenUdp, "10.0.0.2"), ServerOf(VpnTechnology.OpenTcp, "10.0.0.3")));
            Assert.Equal(VpnTechnology.OpenUdp, next.Value.ConnectionAttempt.VpnProtocol);
        }

        [Fact]
        public async Task Nearest_server_of_the_protocol_is_tried_first_then_the_next_untried_one()
        {
            // Madrid is listed first, so listing order cannot explain the result.
            var gateway = GatewayOf("eu", ServerOf(VpnTechnology.OpenUdp, "10.0.0.9", Madrid), ServerOf(VpnTechnology.OpenUdp, "10.0.0.8", Warsaw));

            var tried = await Walk(VpnProtocolSettingSelection.OpenVpnUdp, new VpnTechnology[0], gateway,
                new IpInsight { Coordinates = Berlin });

            // Only the first two attempts are compared; what follows is not fixed here.
            Assert.Equal(new[] { "OpenUdp@10.0.0.8", "OpenUdp@10.0.0.9" }, tried.Take(2));
        }

        private class GatewaysApi : IGatewaysApi
        {
            /// <summary>
            /// Records the location that the gateways were requested with.
            /// </summary>
            public GeoCoordinate AskedWith;

            /// <summary>
            /// The overload without a location forwards null, so AskedWith shows which overload was
            /// used.
            /// </summary>
            public Task<Expiring<List<Gateway>>> Get(CancellationToken ct = default) => Get(null, ct);

            public Task<Expiring<List<Gateway>>> Get(GeoCoordinate location, CancellationToken ct = default)
            {
                AskedWith = location;
                // Four gateways: two with a location, one without, and one whose only server has
                // an Unknown technology and is expected to be dropped even though it sits in
                // Berlin.
                return Task.FromResult(new Expiring<List<Gateway>>
                {
                    Data = new List<Gateway>
                    {
                        GatewayOf("es", ServerOf(VpnTechnology.OpenUdp, "10.0.1.1", Madrid)),
                        GatewayOf("pl", ServerOf(VpnTechnology.OpenUdp, "10.0.2.1", Warsaw)),
                        GatewayOf("xx", ServerOf(VpnTechnology.OpenUdp, "10.0.3.1")),
                        GatewayOf("gone", ServerOf(VpnTechnology.Unknown, "10.0.4.1", Berlin)),
                    }
                });
            }

            public Task<List<CustomDns>> GetCustomDns(CancellationToken ct = default) => Task.FromResult(new List<CustomDns>());
        }

        [Fact]
        public async Task Gateways_are_ordered_by_distance_from_the_device_and_those_without_usable_servers_dropped()
        {
            var events = Broker.Create();
            var api = new GatewaysApi();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            // The manual timer is never fired here, so the fetch comes from ForceRefresh.
            var gateways = new Gateways.Gateways(events, new ManualTimer(), userRepository, api,
                new CustomDnses(api, userRepository, new DnsOrchestrator(new NullLog())), new NullLog(),
                new Common.Domain.DateTime.CurrentDateTime());
            var changed = new Recorder<GatewaysChangedEvent>(events);

            // The offline insight event supplies the device location before the refresh.
            await gateways.Handle(new IpInsightsChangedOfflineEvent(new IpInsight { Coordinates = Berlin }));
            await gateways.ForceRefresh();

            // The coordinate object from the insight is passed to the API as is.
            Assert.Same(Berlin, api.AskedWith);
            var last = changed.Got.Last();
            // Warsaw is nearer to Berlin than Madrid, "xx" without a location comes last, and
            // "gone" is absent.
            Assert.Equal(new[] { "pl", "es", "xx" }, last.GatewaysOrderedByDistance.Select(g => g.Identifier));
            // The name order matches alphabetical order and also leaves out "gone".
            Assert.Equal(new[] { "es", "pl", "xx" }, last.GatewaysOrderedByName.Select(g => g.Identifier));
        }

        [Fact]
        public async Task Servers_of_a_disabled_protocol_come_back_when_it_is_enabled_again()
        {
            var events = Broker.Create();
            var api = new GatewaysApi();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            var gateways = new Gateways.Gateways(events, new ManualTimer(), userRepository, api,
                new CustomDnses(api, userRepository, new DnsOrchestrator(new NullLog())), new NullLog(),
                new Common.Domain.DateTime.CurrentDateTime());
            var changed = new Recorder<GatewaysChangedEvent>(events);

            // The first refresh fills the list before any protocol is disabled.
            await gateways.ForceRefresh();
            // Every usable server here is OpenUdp, so disabling it leaves no gateway at all.
            await gateways.Handle(new VpnProtocolDisabling.DisabledVpnProtocolsChangedEvent(new[] { VpnTechnology.OpenUdp }));
            Assert.Empty(changed.Got.Last().GatewaysOrderedByName);

            // An empty disabled list brings all three usable gateways back from this handler call
            // alone, with no ForceRefresh.
            await gateways.Handle(new VpnProtocolDisabling.DisabledVpnProtocolsChangedEvent(new VpnTechnology[0]));
            Assert.Equal(new[] { "es", "pl", "xx" }, changed.Got.Last().GatewaysOrderedByName.Select(g => g.Identifier));
        }
    }
}
