/*
 * Publishes the current Wi-Fi's trust status whenever the network, the trusted-network list, or
 * the settle guard's timeout could change it. Every path ends in PublishIfChanged. That method
 * waits until a trusted list has arrived and lets the guard hold back the verdict while IP
 * settings are unsettled. It then evaluates trust and publishes only when the result differs from
 * the last published event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.TrustedNetworks;

namespace CalsaTra.Domain.WiFi.TrustEvaluation
{
    public class CurrentWiFiTrustTracker : IListen<WiFiChangedEvent>, IListen<AutoConnectTrustedNetworksChangedEvent>
    {
        private readonly IEvents _events;
        private readonly IWifiTrustEvaluator _trustEvaluator;
        private readonly IIpConfigurationSettleGuard _ipSettleGuard;
        private Option<WiFiNetwork> _currentWiFiNetwork;
        private List<RemoteWiFiInfo> _trustedNetworks;
        private CurrentWiFiStatusChangedEvent _lastPublished;

        public CurrentWiFiTrustTracker(
            IEvents events,
            IWifiTrustEvaluator trustEvaluator,
            IIpConfigurationSettleGuard ipSettleGuard)
        {
            _events = events;
            _trustEvaluator = trustEvaluator;
            _ipSettleGuard = ipSettleGuard;
            // The guard raises this when its settle window ends while it is deferring, so a
            // held-back verdict gets published then.
            _ipSettleGuard.TimedOut += PublishIfChanged;
        }

        public Task Handle(WiFiChangedEvent e)
        {
            _currentWiFiNetwork = e.Network;
            return PublishIfChanged();
        }

        public Task Handle(AutoConnectTrustedNetworksChangedEvent e)
        {
            // An unset list stops publishing and forgets the last event, so the first status after
            // a new list is published even if unchanged.
            if (!e.NewValue.HasValue)
            {
                Reset();
                return Task.CompletedTask;
            }

            _trustedNetworks = e.NewValue.Value.ToMatchList();
            return PublishIfChanged();
        }

        private Task PublishIfChanged()
        {
            if (_trustedNetworks == null)
            {
                return Task.CompletedTask;
            }

            if (_ipSettleGuard.ShouldDefer(_currentWiFiNetwork, _trustedNetworks))
            {
                return Task.CompletedTask;
            }

            // No current network counts as trusted; for example, a disconnected device with any
            // list publishes (None, true).
            bool isTrusted = !_currentWiFiNetwork.HasValue || _trustEvaluator.IsTrusted(_currentWiFiNetwork.Value, _trustedNetworks);
            var next = new CurrentWiFiStatusChangedEvent(
                _currentWiFiNetwork.HasValue ? _currentWiFiNetwork.Value.Ssid : Option<string>.None,
                isTrusted);

            if (next.Equals(_lastPublished))
            {
                return Task.CompletedTask;
            }

            _lastPublished = next;
            _events.PublishAndForget(next);
            return Task.CompletedTask;
        }

        private void Reset()
        {
            _trustedNetworks = null;
            _lastPublished = null;
        }
    }
}
