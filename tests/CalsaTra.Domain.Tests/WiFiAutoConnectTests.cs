/*
 * Checks that a Wi-Fi change starts the VPN only on an untrusted network. It subscribes the
 * trusted-networks setting, the Wi-Fi auto-connect setting, the trust tracker and the
 * auto-connector to one broker. It then publishes organisation settings, a user-added network, a
 * login and services, and finally the Wi-Fi change. Cases: "Office" reported as WpaOrEnterprise
 * matches the organisation's WPA2Enterprise entry and does not connect. "Office" with no security
 * fails that match and connects once. "Cafe" is untrusted and connects. "Home" is user-trusted and
 * does not. No network gives 0 connects.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AutoConnect;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Settings.TrustedNetworks;
using CalsaTra.Domain.Settings.WiFiAutoConnect;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.WiFi;
using CalsaTra.Domain.WiFi.TrustEvaluation;

namespace CalsaTra.Domain.Tests
{
    public class WiFiAutoConnectTests
    {
        /// <summary>
        /// The organisation trusts "Office" only with enterprise security (its own vocabulary); the
        /// device reports security in the device vocabulary.
        /// </summary>
        [Theory]
        [InlineData("Office", WiFiSecurityType.WpaOrEnterprise, false)]
        [InlineData("Office", WiFiSecurityType.None, true)]
        [InlineData("Cafe", WiFiSecurityType.WpaOrPsk, true)]
        [InlineData("Home", WiFiSecurityType.WpaOrPsk, false)]
        [InlineData(null, WiFiSecurityType.Unknown, false)]
        public async Task Untrusted_wifi_connects_the_vpn_trusted_or_no_wifi_does_not(string ssid, WiFiSecurityType security, bool connects)
        {
            var events = Broker.Create();
            var userRepository = new UserSettingsAndCacheRepository(new MemoryRepository(), new NullLog());
            userRepository.SetUser("user-1");
            var trustedNetworks = new TrustedNetworksSetting(events, userRepository, new NullLog());
            var connection = new Connection();
            events.Subscribe(trustedNetworks);
            events.Subscribe(new IsWiFiAutoConnectEnabledSetting(events, userRepository, new NullLog()));
            events.Subscribe(new CurrentWiFiTrustTracker(events, new WifiTrustEvaluator(new NullLog()),
                new IpConfigurationSettleGuard(new ManualTimer())));
            // The auto-connector works against the same connection whose Ensured count is checked
            // at the end.
            events.Subscribe(new WiFiAutoConnect(connection));

            // Turns on auto-connect on untrusted Wi-Fi and trusts "Office" only with
            // WPA2Enterprise security.
            await events.Publish(new UserCentralizedSettingsChangedEvent(new UserCentralizedSettings
            {
                AutoConnect = new AutoConnectSetting { AutoConnectOnUntrustedWifiEnabled = true },
                TrustedWifiNetworks = new WiFiSetting
                {
                    Networks = new List<RemoteWiFiInfo> { new() { Ssid = "Office", SecurityType = WiFiSecurityType.WPA2Enterprise } }
                },
            }, true));
            // "Home" is trusted by the user, with no security requirement attached here.
            await trustedNetworks.Add("Home");
            await events.Publish(new UserLoggedInEvent("org-1", true));
            await events.Publish(new UserServicesChangedEvent(new List<UserService> { new() { IgnoreExpiresAt = true } },
                new Common.Domain.DateTime.CurrentDateTime()));

            // A null SSID stands for no Wi-Fi at all. Otherwise the SSID fills both name
            // arguments, alongside fixed addresses.
            Option<WiFiNetwork> network = ssid == null
                ? Option<WiFiNetwork>.None
                : (Option<WiFiNetwork>)new WiFiNetwork(ssid, ssid, "aabbccddeeff", security, IPAddress.Parse("192.168.1.20"),
                    IPAddress.Parse("192.168.1.1"), null);
            // The Wi-Fi change is published last, after every setting and login event above has
            // been handled.
            await events.Publish(new WiFiChangedEvent(network));

            Assert.Equal(connects ? 1 : 0, connection.Ensured);
        }
    }
}
