/*
 * Adapts an external ValsaLia SDK manager to the app's VPN protocol adapter and key generator
 * interfaces. The constructor builds the manager and re-raises its state and error events on the
 * main thread's event queue, after mapping them to domain event args. After construction, every
 * call into the SDK goes through one shared queue (_sdkCalls), and the adapter awaits its result.
 * Client keys arrive only through Handle(ValsaLiaKeysChangedEvent), and Connect needs the private
 * key. If the manager cannot be created, the adapter stays usable but reports Disconnected and
 * returns empty keys.
 */
using static CalsaTra.Domain.Vpn.MultiProtocolServerVpn;
using DalnoTro.ValsaLiaNetworkSdk;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Log;
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Vpn.Models;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Domain.Vpn;
using CalsaTra.Infrastructure.Vpn;
using CalsaTra.Common.Domain.Events;
using static DalnoTro.Utils.SyncTask;

using ConnectionAttemptInfo = CalsaTra.Domain.Vpn.Models.ConnectionAttemptInfo;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Common.Domain.Utils;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Encryption;

namespace CalsaTra.Service.Infra.Vpn.ValsaLia
{
	public class ValsaLiaConnectionAdapter : IVpnProtocolAdapter, IValsaLiaKeyGenerator, IListen<ValsaLiaKeysChangedEvent>
	{
        /// <summary>
        /// Bundles the constructor settings that are handed unchanged to the SDK manager; null log
        /// actions and a null poll timeout are passed through as they are.
        /// </summary>
        public class Options
        {
            public Options(
                string adapterName,
                Action<string> debugLogAction = null,
                Action<string, Exception> errorLogAction = null,
                TimeSpan? serverPollTimeout = null,
                bool enableDebugLog = false)
            {
                AdapterName = adapterName;
                DebugLogAction = debugLogAction;
                ErrorLogAction = errorLogAction;
                ServerPollTimeout = serverPollTimeout;
                EnableDebugLog = enableDebugLog;
            }

            public string AdapterName { get; }
            public Action<string> DebugLogAction { get; }
            public Action<string, Exception> ErrorLogAction { get; }
            public TimeSpan? ServerPollTimeout { get; }
            public bool EnableDebugLog { get; }
        }

        private readonly ValsaLiaManager<ConnectionAttemptInfo> _valsaLiaSdk;
        private readonly ILog _log;
        private readonly AwaitableBlockingTaskRunQueue _sdkCalls = new AwaitableBlockingTaskRunQueue();

        /// <summary>
        /// Makes the DNS search-order failure reach the log at most once per adapter instance.
        /// </summary>
        private bool _isDnsSetFailureReported = false;
        /// <summary>
        /// Set only when the SDK constructor throws; the public operations then return early,
        /// because _valsaLiaSdk stays null.
        /// </summary>
        private bool _isSdkFailed = false;
        /// <summary>
        /// Stays empty until a ValsaLiaKeysChangedEvent arrives. Connect refuses to run without a
        /// private key.
        /// </summary>
        private Option<B2BSecureString> _clientPrivateKey;
        /// <summary>
        /// Optional; when it is absent, Connect sends an empty string as the client public key.
        /// </summary>
        private Option<B2BSecureString> _clientPublicKey;

        public ValsaLiaConnectionAdapter(Options valsaLiaSdkOptions, IMainThread mainThread, ILog log)
		{
            _log = log;
            try
            {
                _valsaLiaSdk = new ValsaLiaManager<ConnectionAttemptInfo>(
                                                    valsaLiaSdkOptions.AdapterName,
                                                    valsaLiaSdkOptions.DebugLogAction,
                                                    valsaLiaSdkOptions.ErrorLogAction,
                                                    valsaLiaSdkOptions.ServerPollTimeout,
                                                    valsaLiaSdkOptions.EnableDebugLog);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to create an instance of ValsaLia SDK.", ex);
                _isSdkFailed = true;
                // Returning here skips the event wiring below, since there is no manager to
                // subscribe to.
                return;
            }

            // SDK callbacks are rescheduled onto the main thread's event queue, so StateChanged
            // and ErrorOccurred subscribers run there rather than on the thread that raised the
            // SDK event.
            _valsaLiaSdk.VpnStateChanged += (_, e) =>
            {
                mainThread.ScheduleInEventQueue(() =>
                {
                    StateChanged?.Invoke(this, Map(e));
                });
            };
            _valsaLiaSdk.ErrorOccurred += (_, e) => mainThread.ScheduleInEventQueue(() =>
            {
                OnErrorOccurred(this, e);
            });
        }

        public event EventHandler<VpnStateEventArgs> StateChanged;
        public event EventHandler<VpnErrorEventArgs> ErrorOccurred;

        public bool CanConnect(VpnTechnology vpnProtocol) => vpnProtocol == VpnTechnology.ValsaLia;

        public async Task Connect(ServerDetails server, ServiceCredentials serviceCredentials, DnsServers dnsServers)
        {
            // With no private key or a failed SDK, nothing is sent to the SDK, but a Disconnected
            // event tagged with this attempt is still raised, so the caller gets a state for it.
            if (!_clientPrivateKey.HasValue || _isSdkFailed)
            {
                StateChanged?.Invoke(
                    this,
                    VpnStateEventArgs.EmulateState(CalsaTra.Domain.Vpn.Models.VpnState.Disconnected, server.ConnectionAttempt));
                return;
            }

            var config = Map(
                server ?? throw new ArgumentNullException(nameof(server)),
                _clientPrivateKey.Value,
                _clientPublicKey.HasValue ? _clientPublicKey.Value : string.Empty,
                dnsServers ?? throw new ArgumentNullException(nameof(dnsServers)));

            // Connecting is raised directly on the caller's thread before the SDK connect call is
            // queued.
            StateChanged?.Invoke(
                this,
                VpnStateEventArgs.EmulateState(CalsaTra.Domain.Vpn.Models.VpnState.Connecting, server.ConnectionAttempt));

            await _sdkCalls.Enqueue(() => _valsaLiaSdk.Connect(config));
        }

        public async Task Disconnect()
        {
            if (_isSdkFailed)
            {
                return;
            }
            // Disconnected is raised at once with no attempt tag, before the queued SDK disconnect
            // runs.
            StateChanged?.Invoke(
                this,
                VpnStateEventArgs.EmulateState(CalsaTra.Domain.Vpn.Models.VpnState.Disconnected, null));
            await _sdkCalls.Enqueue(() => _valsaLiaSdk.Disconnect());
        }

        public async Task<VpnStateEventArgs> GetCurrentState()
        {
            if (_isSdkFailed)
            {
                return VpnStateEventArgs.EmulateState(
                    CalsaTra.Domain.Vpn.Models.VpnState.Disconnected,
                    null);
            }

            // The SDK's current connection is mapped with the same state mapping as live events,
            // so an unknown SDK state throws here too.
            return Map(await _sdkCalls.Enqueue(
                () => _valsaLiaSdk.GetCurrentConnection()));
        }

        /// <summary>
        /// Returns ("", "") when the SDK failed; otherwise the key pair comes from the SDK through
        /// the shared call queue.
        /// </summary>
        public async Task<(string privateKey, string publicKey)> GenerateKeys()
        {
            if (_isSdkFailed)
            {
                return ("", "");
            }

            return await _sdkCalls.Enqueue(() => _valsaLiaSdk.GenerateKeys());
        }

        /// <summary>
        /// Replaces both keys on every event; an event with no private key makes Connect emit
        /// Disconnected until a later event supplies one.
        /// </summary>
        public Task Handle(ValsaLiaKeysChangedEvent e) => SyncTask.Run(() =>
        {
            _clientPrivateKey = e.Private;
            _clientPublicKey = e.Public;
        });

        /// <summary>
        /// Every SDK error is forwarded to ErrorOccurred; the DNS check below only adds logging.
        /// </summary>
        private void OnErrorOccurred(object _, (int? errorCode, string errorMessage, Option<ConnectionAttemptInfo> tag) e)
        {
            ErrorOccurred?.Invoke(this, Map(e));

            ReportDnsSetError(e.errorMessage, e.tag);
        }

        /// <summary>
        /// Matches only this exact message text. The first match is logged together with its
        /// attempt tag, and later matches are ignored for the rest of this instance's lifetime.
        /// </summary>
        private void ReportDnsSetError(string errorMessage, Option<ConnectionAttemptInfo> tag)
        {
            if (_isDnsSetFailureReported || errorMessage != "SetDNSServerSearchOrder returned 94")
            {
                return;
            }

            _log.Error($"{errorMessage} : {tag}");
            _isDnsSetFailureReported = true;
        }

        /// <summary>
        /// The connection attempt is passed as the tag, and the SDK hands it back as the Option tag
        /// on state and error events. A null split-tunnel mode becomes default(SplitTunnelMode).
        /// </summary>
        private static ValsaLiaConnectionConfig<ConnectionAttemptInfo> Map(
            ServerDetails server,
            string clientPrivateKey,
            string clientPublicKey,
            DnsServers dnsServers)
        {
            return new ValsaLiaConnectionConfig<ConnectionAttemptInfo>(
                 serverIp: server.ConnectionAttempt.Ip.ToString(),
                 serverPublicKey: server.PublicKey,
                 clientPrivateKey: clientPrivateKey,
                 clientPublicKey: clientPublicKey,
                 tag: server.ConnectionAttempt,
                 primaryDns: dnsServers.PrimaryDns,
                 secondaryDns: dnsServers.SecondaryDns,
                 clientVpnIp: server.ConnectionAttempt.ClientVpnLocalIp,
                 splitTunnelRoutes: Map(server.ConnectionAttempt.SplitTunnelRoutesThroughVpn),
                 splitTunnelMode: Map(server.ConnectionAttempt.SplitTunnelingType) ?? default);
        }

        private static IEnumerable<(IPAddress, byte)> Map(IEnumerable<Route> routes)
            => routes?.Select(r => (r.Destination, r.NetMaskLength)).ToArray() ?? Array.Empty<(IPAddress, byte)>();

        /// <summary>
        /// Keeps the SDK's internal state name next to the mapped domain state.
        /// </summary>
        private static VpnStateEventArgs Map((ValsaLiaState state, Option<ConnectionAttemptInfo> tag) e)
            => new VpnStateEventArgs(Map(e.state), e.tag, e.state.InternalStateName);

        /// <summary>
        /// Only the three known SDK states are mapped; any other value throws
        /// NotImplementedException.
        /// </summary>
        private static CalsaTra.Domain.Vpn.Models.VpnState Map(ValsaLiaState state)
        {
            switch (state.ConnectionState)
            {
                case DalnoTro.ValsaLiaNetworkSdk.ValsaLiaState.State.Connected:
                    return CalsaTra.Domain.Vpn.Models.VpnState.Connected;
                case DalnoTro.ValsaLiaNetworkSdk.ValsaLiaState.State.Connecting:
                    return CalsaTra.Domain.Vpn.Models.VpnState.Connecting;
                case DalnoTro.ValsaLiaNetworkSdk.ValsaLiaState.State.Disconnected:
                    return CalsaTra.Domain.Vpn.Models.VpnState.Disconnected;
                default:
                    throw new NotImplementedException($"Got unknown connection state: {state}.");
            }
        }

        /// <summary>
        /// Exclude maps to Inverse and Include maps to Default, null stays null, and any other
        /// value throws.
        /// </summary>
        private static SplitTunnelMode? Map(SplitTunnelingType? splitTunnelMode)
        {
            switch (splitTunnelMode)
            {
                case SplitTunnelingType.Exclude:
                    return SplitTunnelMode.Inverse;
                case SplitTunnelingType.Include:
                    return SplitTunnelMode.Default;
            }

            if (splitTunnelMode == null)
                return null;

            throw new NotImplementedException($"Got unknown SplitTunnelMode {splitTunnelMode}.");
        }

        /// <summary>
        /// Every SDK error maps to UnknownValsaLiaError, keeping the SDK's code, message and
        /// attempt tag.
        /// </summary>
        private static VpnErrorEventArgs Map((int? errorCode, string errorMessage, Option<ConnectionAttemptInfo> tag) e)
            => new VpnErrorEventArgs(VpnError.UnknownValsaLiaError, e.errorCode, e.errorMessage, e.tag);
    }
}
