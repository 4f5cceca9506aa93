/*
 * Decides whether the trust verdict should wait because the device's IP settings have not settled.
 * Each ShouldDefer call compares the network with the last snapshot. A new snapshot without a
 * usable address opens a three-second timer window, while a settled or absent one closes it.
 * Deferral holds only while the window is open and a same-SSID trusted entry checks IP, gateway or
 * DNS. If the timer fires while deferring, TimedOut lets the owner re-evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Timer;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    /// <summary>
    /// Holds off the trust verdict while the device holds a pre-DHCP network.
    /// </summary>
    public class IpConfigurationSettleGuard : IIpConfigurationSettleGuard
    {
        private static readonly TimeSpan SettleWindowDuration = TimeSpan.FromSeconds(3);

        private readonly ITimer _timer;
        private WiFiNetwork _lastSnapshot;
        private bool _isSettleWindowOpen;
        private bool _isDeferring;

        public event Func<Task> TimedOut;

        public IpConfigurationSettleGuard(ITimer timer)
        {
            _timer = timer;
        }

        public bool ShouldDefer(Option<WiFiNetwork> network, List<RemoteWiFiInfo> trustedNetworks)
        {
            WiFiNetwork snapshot = (WiFiNetwork)network;
            if (!IsSameSnapshot(snapshot, _lastSnapshot))
            {
                TrackSnapshot(snapshot);
            }

            // Stored so the timer callback knows whether a verdict is being held back; for
            // example, an open window plus a same-SSID entry with a gateway criterion returns
            // true.
            _isDeferring = _isSettleWindowOpen && snapshot != null && trustedNetworks != null && DependsOnIpConfiguration(snapshot, trustedNetworks);
            return _isDeferring;
        }

        private void TrackSnapshot(WiFiNetwork snapshot)
        {
            _lastSnapshot = snapshot;

            if (snapshot != null && !IsIpConfigurationSettled(snapshot))
            {
                OpenSettleWindow();
            }
            else
            {
                CloseSettleWindow();
            }
        }

        private void OpenSettleWindow()
        {
            // A second unsettled snapshot keeps the first deadline rather than extending the
            // window.
            if (_isSettleWindowOpen)
            {
                return;
            }

            _isSettleWindowOpen = true;
            _timer.ScheduleOnce(SettleWindowDuration, OnSettleWindowClosed);
        }

        private void CloseSettleWindow()
        {
            if (!_isSettleWindowOpen)
            {
                return;
            }

            _isSettleWindowOpen = false;
            _timer.Stop();
        }

        private async Task OnSettleWindowClosed()
        {
            _isSettleWindowOpen = false;
            // Only a held-back verdict needs re-evaluation; otherwise the window just closes
            // without raising TimedOut.
            if (!_isDeferring)
            {
                return;
            }

            _isDeferring = false;
            Func<Task> handler = TimedOut;
            if (handler != null)
            {
                await handler();
            }
        }

        private static bool IsIpConfigurationSettled(WiFiNetwork network)
        {
            return network.DeviceIp != null && !IsLinkLocal(network.DeviceIp);
        }

        private static bool IsLinkLocal(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return bytes.Length == 4 && bytes[0] == 169 && bytes[1] == 254;
        }

        private static bool DependsOnIpConfiguration(WiFiNetwork network, List<RemoteWiFiInfo> trustedNetworks)
        {
            return network.Ssid.HasValue && trustedNetworks.Where(trusted => string.Equals(network.Ssid.Value, trusted.Ssid, StringComparison.Ordinal))
                .Any(DependsOnIpConfiguration);
        }

        private static bool DependsOnIpConfiguration(RemoteWiFiInfo trusted)
        {
            // An entry needs settled IP data if it sets a device range, a gateway, or at least one
            // DNS server; a null DNS list counts as empty.
            return trusted.DeviceIpRange.HasValue
                || trusted.DefaultGatewayIp.HasValue
                || trusted.DnsServers.IfNull(new List<IPAddress>()).Count > 0;
        }

        private static bool IsSameSnapshot(WiFiNetwork a, WiFiNetwork b)
        {
            // Compares SSID, device IP, gateway and DNS in order; BSSID, security type and profile
            // name are ignored, so they never start a new snapshot.
            if (a == null)
            {
                return b == null;
            }

            return b != null
                && a.Ssid.Equals(b.Ssid)
                && Equals(a.DeviceIp, b.DeviceIp)
                && Equals(a.DefaultGateway, b.DefaultGateway)
                && a.DnsServers.SequenceEqual(b.DnsServers);
        }
    }
}
