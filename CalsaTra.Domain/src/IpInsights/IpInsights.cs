using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;
using ITimer = CalsaTra.Domain.Timer.ITimer;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.VpnStatus;

namespace CalsaTra.Domain.IpInsights
{
    /// <summary>
    /// Keeps the current public IP insight cached and refreshed, and waits for the VPN's local IP
    /// before asking for the connected insight.
    /// </summary>
    public class IpInsights : ExpiringAppContextDataRefresh<IpInsight>, IListen<UserRepositoryReadyEvent>,
        IListen<UserLoggedOutEvent>, IListen<LocalVpnIpChangedEvent>, IListen<VpnStateChangedEvent>
    {
        private readonly IInsightsApi _ipApi;
        private readonly ICurrentConnection _currentConnection;
        private readonly IDateTime _dateTime;

        private readonly Retry _apiCallWhenVpnOnRetry;
        private Option<VpnConnectionInfo> _vpnConnectionInfo;
        private TaskCompletionSource<bool> _waitingForVpnConnectionInfo;

        public IpInsights(IEvents events, IInsightsApi ipApi, ITimer timer,
            IAppContextRepository appContextRepository, ICurrentConnection currentConnection, IDateTime dateTime,
            ILog log) : base(appContextRepository, events, timer, log, dateTime)
        {
            _ipApi = ipApi;
            _currentConnection = currentConnection;
            _dateTime = dateTime;

            // Up to three retries five minutes apart, only while the backend lacks connection data
            // for this session.
            _apiCallWhenVpnOnRetry = new Retry()
                .SetNumOfRetries(3)
                .SetSleepInBetween(TimeSpan.FromMinutes(5))
                .RetryOn(ex => ex is ConnectionDataNotFoundException)
                .WithLog((msg, ex) => log.Warn(msg));
        }

        public async Task Handle(UserRepositoryReadyEvent a)
        {
            // If nothing valid is stored, the data is expired at once so a fresh fetch starts.
            if (!await LoadFromRepository(true))
            {
                await Handle(new ExpireDataCmd<IpInsight>());
            }
        }

        public Task Handle(UserLoggedOutEvent a) => SyncTask.Run(() =>
        {
            StopRefreshing();
        });

        public Task Handle(LocalVpnIpChangedEvent e) => SyncTask.Run(() =>
        {
            // Stored even when empty, so a later wait sees that connection info was cleared.
            _vpnConnectionInfo = e.VpnConnectionInfo;
            if (e.VpnConnectionInfo.HasValue)
            {
                // Releases a wait in GetIpInsightFromVpnConnectionInfo once connection info
                // arrives.
                _waitingForVpnConnectionInfo?.TrySetResult(true);
            }
        });

        public Task Handle(VpnStateChangedEvent e) => SyncTask.Run(() =>
        {
            // As vpnConnection cleared, we don't want to wait
            // another second for apiIpRefreshTimer if user is forced to disconnect from VPN.
            if (e.State == VpnState.Disconnected)
            {
                // Ends the wait with false; the waiter then finds no connection info and returns
                // None.
                _waitingForVpnConnectionInfo?.TrySetResult(false);
            }
        });

        /// <summary>
        /// Value equality decides whether a change event is raised.
        /// </summary>
        protected override bool HasChanged(IpInsight lastKnown, IpInsight newData)
        {
            return !Equals(lastKnown, newData);
        }

        protected override object CreateDataChangedEvent(IpInsight data, bool isFetchedOnline)
        {
            return isFetchedOnline
                ? new IpInsightsChangedOnlineEvent(data)
                : new IpInsightsChangedOfflineEvent(data);
        }

        /// <summary>
        /// Asks about the VPN connection while one is active, else about the plain public IP. A
        /// dropped result is not cached: the refresh is cancelled and tried again shortly.
        /// </summary>
        protected override async Task<Expiring<IpInsight>> Get(CancellationToken cancellationToken)
        {
            var result = _currentConnection.IsActive
                ? await GetIpInsightFromVpnConnectionInfo(cancellationToken)
                : await GetIpInsight(cancellationToken);

            return result.HasValue
                ? result.Value
                : throw new OperationCanceledException("No IP insight for the current connection state.");
        }

        // VPN state is determined from VpnStateChangedEvent only and may not occur due to technical reasons
        // This method can be called for timer eventually when VPN is off
        private async Task<Option<Expiring<IpInsight>>> GetIpInsight(CancellationToken cancellationToken)
        {
            var ipInsightExpiring = await _ipApi.GetIpInsight(cancellationToken);

            // A protected result here means the VPN is on without a known connection, so this
            // result is dropped and nothing is cached.
            if (ipInsightExpiring.Data.IsProtected)
            {
                Log.Info($"Got is protected (for {ipInsightExpiring.Data.Ip.GetHashCode()}) while no active vpn connection.");
                return Option<Expiring<IpInsight>>.None;
            }

            return ipInsightExpiring;
        }

        // We expect VPN to be connected here because Local IP always goes after VPN connected
        // To be sure that we have IP Insight for same VPN connection we pass VPN Server IP and Local IP to request
        private async Task<Option<Expiring<IpInsight>>> GetIpInsightFromVpnConnectionInfo(CancellationToken cancellationToken)
        {
            if (!_vpnConnectionInfo.HasValue)
            {
                // Only one waiter is held; a second overlapping call would replace it and leave
                // the first waiting.
                _waitingForVpnConnectionInfo = new TaskCompletionSource<bool>();
                await _waitingForVpnConnectionInfo.Task;
                _waitingForVpnConnectionInfo = null;

                // user is forced to disconnect from VPN
                if (!_vpnConnectionInfo.HasValue)
                {
                    Log.Info("Was waiting for connection info but got disconnected.");
                    return Option<Expiring<IpInsight>>.None;
                }
            }

            // The info is copied so retries keep asking about this connection even if a new one
            // arrives meanwhile.
            var vpnConnectionInfoCopy = _vpnConnectionInfo.Value;
            var firstApiCallTime = _dateTime.Now;

            // retry if VPN connection data is absent in BE 
            return await _apiCallWhenVpnOnRetry.ThrowIfAllFail<Option<Expiring<IpInsight>>>(async () =>
            {
                // With three retries at five minutes apart this limit is reached only if calls
                // themselves stall; past one hour the result is None.
                if (_dateTime.Now - firstApiCallTime > TimeSpan.FromHours(1))
                {
                    Log.Info("Last try to call GetIpInsightFromVpnConnectionInfo was performed more than an hour ago, connection info already absent in BE.");
                    return Option<Expiring<IpInsight>>.None;
                }

                return await _ipApi.GetIpInsightFromVpnConnectionInfo(
                    vpnConnectionInfoCopy.ServerIp,
                    vpnConnectionInfoCopy.LocalIp,
                    vpnConnectionInfoCopy.VpnProtocol,
                    cancellationToken);
            });
        }
    }
}
