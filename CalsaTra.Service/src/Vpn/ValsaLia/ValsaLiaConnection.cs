/*
 * Exposes a ValsaLia VPN manager from the DalnoTro SDK as a service. Each request records the
 * Windows username of its initiator, raises a local Connecting or Disconnecting event, then calls
 * the SDK. SDK state changes raise the same local events and, like SDK errors, are mapped to
 * contract models and sent to clients through ValsaLiaEventsCallback. Beyond connect and
 * disconnect, it can remove the adapter and generate a key pair. Its configs carry server and
 * client keys, a local client IP and a route list in place of credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using DalnoTro.ValsaLiaNetworkSdk;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.ValsaLia;
using ValsaLiaState = DalnoTro.ValsaLiaNetworkSdk.ValsaLiaState;

namespace CalsaTra.Service.Vpn.ValsaLia
{
    /// <summary>
    /// One shared instance handles every call, one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class ValsaLiaConnection : ExceptionLoggingServiceBase, IValsaLiaService, IServiceWithCallback, IVpnEvents
    {
        private readonly ValsaLiaManager<ConnectionAttemptInfo> _valsaLiaSdk;
        private readonly ValsaLiaEventsCallback _valsaLiaEventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public ValsaLiaConnection(ValsaLiaManager<ConnectionAttemptInfo> valsaLiaSdk, ValsaLiaEventsCallback valsaLiaEventsCallback, ActionsInitiatorContext actionsInitiatorContext, ILog log) : base(log)
        {
            _valsaLiaSdk = valsaLiaSdk;
            _valsaLiaEventsCallback = valsaLiaEventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;

            // Disconnected raises Disconnecting and any other state raises Connecting with the
            // server carried in the event, and only then do clients receive the mapped state with
            // the last initiator.
            _valsaLiaSdk.VpnStateChanged += (_, e) =>
            {
                if (e.Item1.ConnectionState == ValsaLiaState.State.Disconnected)
                {
                    Disconnecting?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Connecting?.Invoke(this, (ConnectionAttemptInfo)e.Item2);
                }

                valsaLiaEventsCallback.CallOnStateChanged(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            };
            // SDK errors reach clients only; local listeners are not told of them.
            _valsaLiaSdk.ErrorOccurred += (_, e) => { valsaLiaEventsCallback.CallOnErrorOccurred(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername); };
        }

        public event EventHandler<ConnectionAttemptInfo> Connecting;

        public event EventHandler Disconnecting;


        public void RemoveAdapter(string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                // Recorded before the SDK acts, so any events it raises are tied to this user.
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                // Removing the adapter is announced to local listeners as a disconnect.
                Disconnecting?.Invoke(this, EventArgs.Empty);
                _valsaLiaSdk.RemoveAdapter();
            }, nameof(RemoveAdapter));
        }

        public void Connect(ValsaLiaConnectionConfig connection, string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                // Listeners learn of the attempt from the request itself before the SDK starts
                // connecting.
                Connecting?.Invoke(this, connection.ConnectionAttempt);
                _valsaLiaSdk.Connect(Map(connection));
            }, nameof(Connect));
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                Disconnecting?.Invoke(this, EventArgs.Empty);
                _valsaLiaSdk.Disconnect();
            }, nameof(Disconnect));
        }

        public (VpnConnection connection, string initiatorWindowsUsername) GetCurrentConnection()
        {
            // Returns the last initiator, not necessarily the caller, beside the SDK's current
            // state.
            return LogException(() => { return (Map(_valsaLiaSdk.GetCurrentConnection()), _actionsInitiatorContext.LastInitiatorWindowsUsername); }, nameof(GetCurrentConnection));
        }

        public (string publicKey, string privateKey) GenerateKeys()
        {
            // Key generation is left wholly to the SDK, and its pair is returned as it comes.
            return LogException(() => { return _valsaLiaSdk.GenerateKeys(); }, nameof(GenerateKeys));
        }

        public void RegisterCallback()
        {
            LogException(() => { _valsaLiaEventsCallback.Register(); }, nameof(RegisterCallback));
        }

        /// <summary>
        /// Uses only its argument, hence static, and passes the attempt into the SDK config so it
        /// comes back with later events.
        /// </summary>
        private static ValsaLiaConnectionConfig<ConnectionAttemptInfo> Map(ServiceContracts.Vpn.Models.ValsaLiaConnectionConfig config)
        {
            return new ValsaLiaConnectionConfig<ConnectionAttemptInfo>(config.ConnectionAttempt.Ip.ToString(),
                config.ServerPublicKey,
                config.ClientPrivateKey,
                config.ConnectionAttempt,
                config.ConnectionAttempt.DnsHost,
                config.ConnectionAttempt.AlternativeDnsHost,
                config.ConnectionAttempt.ClientVpnLocalIp,
                Map(config.ConnectionAttempt.Routes)
            );
        }

        private static IEnumerable<(IPAddress address, byte netMask)> Map(IEnumerable<Route> routes)
        {
            return routes?.Select(r => (r.Destination, r.NetMaskLength)).ToArray() ?? Array.Empty<(IPAddress, byte)>();
        }

        private static VpnConnection Map((ValsaLiaState state, Option<ConnectionAttemptInfo> server) e)
        {
            return new VpnConnection
            {
                ConnectionState = Map(e.state),
                InternalStateName = e.state.InternalStateName,
                Server = (ConnectionAttemptInfo)e.server
            };
        }

        private static VpnConnection.State Map(ValsaLiaState state)
        {
            switch (state.ConnectionState)
            {
                case ValsaLiaState.State.Connected:
                    return VpnConnection.State.Connected;
                case ValsaLiaState.State.Connecting:
                    return VpnConnection.State.Connecting;
                case ValsaLiaState.State.Disconnected:
                    return VpnConnection.State.Disconnected;
                default:
                    // Any state other than Connected, Connecting and Disconnected throws rather
                    // than being guessed.
                    throw new NotImplementedException($"Got unknown {nameof(VpnConnection)} {state}.");
            }
        }

        /// <summary>
        /// Only the message and the server are carried into the contract error.
        /// </summary>
        private static ValsaLiaError Map((int? errorCode, string errorMsg, Option<ConnectionAttemptInfo> server) e)
        {
            return new ValsaLiaError
            {
                ErrorMsg = e.errorMsg,
                Server = (ConnectionAttemptInfo)e.server
            };
        }
    }
}
