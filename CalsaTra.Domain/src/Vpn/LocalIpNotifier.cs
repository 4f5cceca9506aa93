/*
 * Answers each VPN state change by publishing a LocalVpnIpChangedEvent. A connected session with
 * connection info gets the VPN-local IP that network information returns for it, and any other
 * state gets None. A newer state change cancels a lookup that is still running, so a late result
 * from an earlier session is dropped. Repeats are suppressed by comparing each new value with the
 * one last published.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Vpn
{
    public class LocalIpNotifier : IListen<VpnStateChangedEvent>
    {
        private readonly INetworkInformation _networkInformation;
        private readonly IEvents _events;
        private readonly ILog _log;
        
        /// <summary>
        /// Holds the value last published, and is used only to skip publishing the same value twice
        /// in a row.
        /// </summary>
        private Option<VpnConnectionInfo> _lastVpnConnectionInfo;
        
        /// <summary>
        /// Belongs to the lookup in flight, if any, so the next state change can cancel it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public LocalIpNotifier(
            INetworkInformation networkInformation, 
            IEvents events, 
            ILog log)
        {
            _networkInformation = networkInformation;
            _events = events;
            _log = log;
        }
        
        public async Task Handle(VpnStateChangedEvent e)
        {
            // Cancels the previous lookup before deciding anything, because that lookup belongs to
            // a state that no longer holds.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
            
            if (e.ConnectionInfo.HasValue && e.State == VpnState.Connected)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                var serverLocalIp = await TryGetLocalVpnIp(e.ConnectionInfo.Value, _cancellationTokenSource.Token);
                
                // A failed or cancelled lookup publishes nothing, so listeners keep the last value
                // they received.
                if (serverLocalIp.HasValue)
                {
                    SendLocalVpnIpChangedEvent(new VpnConnectionInfo(
                            serverLocalIp.Value, 
                            e.ConnectionInfo.Value.Ip, 
                            e.ConnectionInfo.Value.VpnProtocol));
                }
            }
            else
            {
                SendLocalVpnIpChangedEvent(Option<VpnConnectionInfo>.None);
            }
        }

        private async Task<Option<IPAddress>> TryGetLocalVpnIp(ConnectionAttemptInfo connectionAttemptInfo, CancellationToken cancelToken)
        {
            try
            {
                var myServerIp = await _networkInformation.GetVpnLocalIp(connectionAttemptInfo, cancelToken);
                
                // Checked after the await because the lookup can finish without throwing after
                // cancellation was requested. Its result would then belong to a superseded state.
                if (cancelToken.IsCancellationRequested)
                {
                    return Option<IPAddress>.None;
                }

                if (!myServerIp.HasValue)
                {
                    // The empty result is logged but still returned, so the caller publishes
                    // nothing.
                    _log.Error($"Retrieved empty local IP for server: {connectionAttemptInfo}");
                }
                
                return myServerIp;
            }
            catch (OperationCanceledException)
            {
                return Option<IPAddress>.None;
            }
        }

        private void SendLocalVpnIpChangedEvent(Option<VpnConnectionInfo> newVpnConnectionInfo)
        {
            if (_lastVpnConnectionInfo.Equals(newVpnConnectionInfo))
            {
                return;
            }
            
            // The stored value is updated only after publishing. An equal value passed in next
            // time returns early.
            _events.PublishAndForget(new LocalVpnIpChangedEvent(newVpnConnectionInfo));
            _lastVpnConnectionInfo = newVpnConnectionInfo;
        }
    }
}
