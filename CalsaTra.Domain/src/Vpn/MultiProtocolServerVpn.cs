/*
 * Presents several per-protocol adapters as one VPN. Connect disconnects every adapter that cannot
 * handle the requested protocol, asks the DNS orchestrator for DNS servers, and hands off to the
 * one adapter that can. State and error events from every adapter are re-raised unchanged. Connect
 * waits for service credentials when none are known, and a credentials event completes that wait.
 * While a connection is active, a credential reset, a credential change, or an urgent DNS change
 * that yields different servers raises a synthetic Disconnected state so listeners reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Vpn.Models;
using CalsaTra.Domain.VpnStatus;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using Void = DalnoTro.Utils.Void;

namespace CalsaTra.Domain.Vpn
{
    public class MultiProtocolServerVpn : Vpn.IServerVpn, IListen<ServiceCredentialsChangedEvent>
    {
        public interface IVpnProtocolAdapter : IVpnStateChangePublisher
        {
            event EventHandler<VpnErrorEventArgs> ErrorOccurred;
            
            bool CanConnect(VpnTechnology vpnProtocol);
            Task Connect(
                ServerDetails server, 
                ServiceCredentials serviceCredentials, 
                DnsServers dnsServers);
            Task Disconnect();
            Task<VpnStateEventArgs> GetCurrentState();
        }
        
        /// <summary>
        /// Connect uses Single on these, so exactly one adapter must accept a given protocol. Zero
        /// or several matches throw InvalidOperationException.
        /// </summary>
        private readonly IEnumerable<IVpnProtocolAdapter> _vpnProtocolAdapters;
        
        private readonly ICurrentConnection _currentConnection;

        private readonly IDnsOrchestrator _dnsOrchestrator;
        
        private readonly ILog _log;

        private Option<ServiceCredentials> _serviceCredentials;

        /// <summary>
        /// Holds the DNS servers handed to the adapter on the last Connect. They are compared with
        /// fresh ones when DNS changes urgently.
        /// </summary>
        private DnsServers _lastUsedDnsServers;
        
        /// <summary>
        /// One waiter is shared by every Connect call that arrives while credentials are missing.
        /// </summary>
        private TaskCompletionSource<Void> _waitingForServiceCredentials;
        
        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public MultiProtocolServerVpn(
            IEnumerable<IVpnProtocolAdapter> vpnProtocolAdapters, 
            ICurrentConnection currentConnection,
            IDnsOrchestrator dnsOrchestrator,
            ILog log)
        {
            _vpnProtocolAdapters = vpnProtocolAdapters;
            _currentConnection = currentConnection;
            _dnsOrchestrator = dnsOrchestrator;
            _log = log;

            _dnsOrchestrator.ChangedUrgently += OnDnsChangedUrgently;
            
            _vpnProtocolAdapters.Apply(vpnService =>
            {
                vpnService.StateChanged += OnStateChanged;
                vpnService.ErrorOccurred += OnErrorOccurred;
            });
        }

        public async Task Connect(ServerDetails server)
        {
            if(server == null) throw new ArgumentNullException(nameof(server));

            if (!_serviceCredentials.HasValue)
            {
                // A pending waiter is reused so concurrent callers all resume together. A
                // completed one is replaced, otherwise a new caller would pass straight through.
                if (_waitingForServiceCredentials == null || _waitingForServiceCredentials.Task.IsCompleted)
                {
                    _waitingForServiceCredentials = new TaskCompletionSource<Void>();
                }
                
                // Waits with no timeout until Handle receives non-null credentials.
                await _waitingForServiceCredentials.Task;
            }
            
            // Credentials may have been reset again by the time the waiter resumes, which ends up
            // here.
            if (!_serviceCredentials.HasValue)
            {
                throw new InvalidOperationException(
                    "Service credentials was null when calling Connect()");
            }

            var serviceCredentials = _serviceCredentials.Value;

            if (serviceCredentials.Username == null)
            {
                throw new InvalidOperationException(
                    "Service credentials username was null when calling Connect()");
            }
                
            if (serviceCredentials.Password == null)
            {
                throw new InvalidOperationException(
                    "Service credentials password was null when calling Connect()");
            }
            
            // Disconnects the non-matching adapters first, so an earlier session on another
            // protocol is not left running beside the new one.
            await Task.WhenAll(_vpnProtocolAdapters
                .Where(a => !a.CanConnect(server.ConnectionAttempt.VpnProtocol))
                .Select(a => a.Disconnect()));
                
            // Stored before connecting so OnDnsChangedUrgently can tell whether the DNS servers
            // for the active connection have actually changed.
            _lastUsedDnsServers = _dnsOrchestrator.GetDnsForServer(server.ConnectionAttempt);

            await _vpnProtocolAdapters
                .Single(a => a.CanConnect(server.ConnectionAttempt.VpnProtocol))
                .Connect(server, serviceCredentials, _lastUsedDnsServers);
        }

        public Task Disconnect() => Task.WhenAll(_vpnProtocolAdapters.Select(a => a.Disconnect()));

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            // Queries all adapters. The first one not in Unknown is taken; if all are Unknown, the
            // first is taken. First throws if there are no adapters.
            var allStates = await Task.WhenAll(_vpnProtocolAdapters.Select(a => a.GetCurrentState()));
            
            // We need the first one with valid ConnectionState, not just any
            return allStates.FirstOrDefault(vpnState => vpnState.ConnectionState != VpnState.Unknown) 
                   ?? allStates.First();
        }

        public Task Handle(ServiceCredentialsChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                if (e.NewValue == null)
                {
                    // A reset does not touch the waiter, so a Connect already waiting keeps
                    // waiting for new credentials.
                    _serviceCredentials = Option<ServiceCredentials>.None;
                    
                    if (_currentConnection.IsActive)
                    {
                        InitiateReconnect("VPN service credentials have been reset.");
                    }
                }
                else
                {
                    _serviceCredentials = e.NewValue;
                    // TrySetResult tolerates a waiter that is already completed when credentials
                    // arrive repeatedly.
                    _waitingForServiceCredentials?.TrySetResult(new Void());
                    
                    // A reconnect happens only when earlier credentials existed and the new ones
                    // differ by VpnEquals. Credentials arriving for the first time never force
                    // one.
                    if (_currentConnection.IsActive && 
                        e.OldValue != null && 
                        !e.NewValue.VpnEquals(e.OldValue))
                    {
                        InitiateReconnect("VPN service credentials have changed.");
                    }
                }
            });
        }

        private void InitiateReconnect(string reason)
        {
            _log.Info($"{reason} Emulation of a disconnect event is being performed to reconnect");
            
            // Raised with this as sender, carrying the active connection info, exactly as if an
            // adapter had reported a disconnect.
            OnStateChanged(this,
                new VpnStateEventArgs(VpnState.Disconnected, _currentConnection.ActiveInfo, null));
        }

        private void OnDnsChangedUrgently(object a, EventArgs e)
        {
            _log.Info($"Got Dns change event (VPN is active = {_currentConnection.IsActive})");
            
            if(!_currentConnection.IsActive) return;

            // Asks again for the active connection's DNS servers. Nothing happens when they equal
            // the ones last used.
            if (Equals(_lastUsedDnsServers, _dnsOrchestrator.GetDnsForServer(_currentConnection.ActiveInfo))) return;
            
            InitiateReconnect("DNS servers have been changed.");
        }

        private void OnErrorOccurred(object sender, VpnErrorEventArgs e)
        {
            ErrorOccurred?.Invoke(sender, e);
        }

        private void OnStateChanged(object sender, VpnStateEventArgs e)
        {
            StateChanged?.Invoke(sender, e);
        }
    }
}
