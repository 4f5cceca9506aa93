/*
 * Watches the current Wi-Fi connection and publishes WiFiChangedEvent when it differs from the
 * last one reported. A check runs in Init and on each network address change. Each check reads a
 * snapshot, compares and stores it under a lock, then publishes outside the lock.
 */
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.WiFi;
using System;
using System.Linq;
using System.Threading.Tasks;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.WiFi
{
    public class WiFiMonitoring : IInitAsync
    {
        private readonly IEvents _events;
        private readonly ILog _log;
        private readonly IWifiSnapshotReader _snapshotReader;
        /// <summary>
        /// Keeps the read, compare and store steps together so that overlapping checks cannot both
        /// publish one change.
        /// </summary>
        private readonly object _checkGate = new object();

        private WiFiNetwork? _lastReportedNetwork;
        private bool _hasReported;

        public WiFiMonitoring(
            IEvents events,
            ILog log,
            IWifiSnapshotReader snapshotReader,
            INetworkAddressChangeNotifier networkAddressChangeNotifier)
        {
            _events = events;
            _log = log;
            _snapshotReader = snapshotReader;

            networkAddressChangeNotifier.NetworkAddressChanged += (sender, e) => CheckForWiFiChange();
        }

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public Task Init()
        {
            return SyncTask.Run(CheckForWiFiChange);
        }

        private void CheckForWiFiChange()
        {
            try
            {
                WiFiNetwork? network;
                lock (_checkGate)
                {
                    network = _snapshotReader.Read();
                    // The first check always publishes, even with no network, which gives
                    // listeners an initial state.
                    if (_hasReported && IsSameNetwork(_lastReportedNetwork, network))
                    {
                        return;
                    }

                    _hasReported = true;
                    _lastReportedNetwork = network;
                }

                _events.PublishAndForget(new WiFiChangedEvent(network.ToOption()));
            }
            catch (Exception e)
            {
                // Logged rather than rethrown, because the check also runs from an event handler.
                _log.Warn("Unexpected exception while checking for Wi-Fi change", e);
            }
        }

        /// <summary>
        /// Two nulls are equal and one null is a change. Profile name is ignored and DNS order
        /// matters, so [a, b] versus [b, a] is a change.
        /// </summary>
        private static bool IsSameNetwork(WiFiNetwork? a, WiFiNetwork? b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            return a.Ssid.Equals(b.Ssid)
                   && string.Equals(a.Bssid, b.Bssid, StringComparison.Ordinal)
                   && a.SecurityType == b.SecurityType
                   && Equals(a.DeviceIp, b.DeviceIp)
                   && Equals(a.DefaultGateway, b.DefaultGateway)
                   && a.DnsServers.SequenceEqual(b.DnsServers);
        }
    }
}
