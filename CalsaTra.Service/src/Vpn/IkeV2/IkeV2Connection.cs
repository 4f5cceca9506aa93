/*
 * Exposes an IKEv2 VPN manager from the DalnoTro SDK as a service. Client requests are first
 * tagged with the Windows username that made them. They are then announced through the local
 * Connecting and Disconnecting events and passed to the SDK. SDK state changes go back out through
 * the same events and on to registered clients via IkeV2EventsCallback, and SDK errors go to those
 * clients as well. The Map overloads convert between the service contract models and the SDK's
 * config, state and error types. The last initiator username is shared between the request methods
 * and the event handlers, so each request stores it before it touches the SDK.
 */
using System;
using System.ServiceModel;
using DalnoTro.IkeV2NetworkSdk;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.Vpn.IkeV2;
using CalsaTra.ServiceContracts.Vpn.Models;
using IkeV2State = DalnoTro.IkeV2NetworkSdk.IkeV2State;

namespace CalsaTra.Service.Vpn.IkeV2
{
    /// <summary>
    /// WCF uses one instance for every call and lets only one call run on it at a time, and
    /// exception details are included in faults sent back to clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class IkeV2Connection : ExceptionLoggingServiceBase, IIkeV2Service, IServiceWithCallback, IVpnEvents
    {
        /// <summary>
        /// Typed by ConnectionAttemptInfo so the SDK carries the attempt's server along with its
        /// states and errors, which the handlers cast back out.
        /// </summary>
        private readonly IkeV2VpnManager<ConnectionAttemptInfo> _ikeV2VpnSdk;
        private readonly IkeV2EventsCallback _ikeV2EventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public IkeV2Connection(IkeV2VpnManager<ConnectionAttemptInfo> ikeV2VpnSdk, IkeV2EventsCallback ikeV2EventsCallback, ActionsInitiatorContext actionsInitiatorContext, ILog log) : base(log)
        {
            _ikeV2VpnSdk = ikeV2VpnSdk;
            _ikeV2EventsCallback = ikeV2EventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;

            // Disconnected raises Disconnecting, and every other state (Connecting or Connected)
            // raises Connecting with the attempt's server, so local listeners hear of it before
            // clients get the mapped state.
            _ikeV2VpnSdk.VpnStateChanged += (_, e) =>
            {
                if (e.Item1.ConnectionState == IkeV2State.State.Disconnected)
                {
                    Disconnecting?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Connecting?.Invoke(this, (ConnectionAttemptInfo)e.Item2);
                }

                _ikeV2EventsCallback.CallOnStateChanged(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            };
            // SDK errors go only to clients; no local event is raised for them.
            _ikeV2VpnSdk.ErrorOccured += (_, e) => { _ikeV2EventsCallback.CallOnErrorOccurred(Map(e), _actionsInitiatorContext.LastInitiatorWindowsUsername); };
        }

        public event EventHandler<ConnectionAttemptInfo> Connecting;


        public event EventHandler Disconnecting;


        public void Connect(IkeV2VpnConnectionConfig connection, string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                // Stored before the SDK call, so state changes and errors the SDK raises for this
                // attempt report this user as the initiator.
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                // Listeners are told before the SDK is asked, using the attempt from the request
                // rather than one from an SDK event.
                Connecting?.Invoke(this, connection.ConnectionAttempt);
                _ikeV2VpnSdk.Connect(Map(connection));
            }, nameof(Connect));
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                Disconnecting?.Invoke(this, EventArgs.Empty);
                _ikeV2VpnSdk.Disconnect();
            }, nameof(Disconnect));
        }

        public (VpnConnection connection, string initiatorWindowsUsername) GetCurrentConnection()
        {
            return LogException(() =>
            {
                // Pairs the SDK's current state with whoever last issued a request, which may not
                // be the user asking now.
                return (Map(_ikeV2VpnSdk.GetCurrentConnection()), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            }, nameof(GetCurrentConnection));
        }

        public void DeleteConnection(string initiatorWindowsUsername)
        {
            LogException(() =>
            {
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                // Deleting the connection is announced to listeners the same way as a disconnect.
                Disconnecting?.Invoke(this, EventArgs.Empty);
                _ikeV2VpnSdk.DeleteConnection();
            }, nameof(DeleteConnection));
        }

        public void RegisterCallback()
        {
            LogException(() => { _ikeV2EventsCallback.Register(); }, nameof(RegisterCallback));
        }

        /// <summary>
        /// Builds the SDK config from the attempt's IP as text, the credentials and the DNS hosts,
        /// and passes the attempt itself so it comes back in later events.
        /// </summary>
        private IkeV2VpnConnectionConfig<ConnectionAttemptInfo> Map(ServiceContracts.Vpn.Models.IkeV2VpnConnectionConfig config)
        {
            return new IkeV2VpnConnectionConfig<ConnectionAttemptInfo>(config.ConnectionAttempt.Ip.ToString(),
                config.Username,
                config.Password,
                config.ConnectionAttempt,
                config.ConnectionAttempt.DnsHost,
                config.ConnectionAttempt.AlternativeDnsHost);
        }

        private VpnError Map(IkeV2ErrorType type)
        {
            switch (type)
            {
                case IkeV2ErrorType.AuthenticationFailed:
                    return VpnError.AuthenticationFailed;
                case IkeV2ErrorType.Timeout:
                    return VpnError.Timeout;
                case IkeV2ErrorType.Other:
                    return VpnError.Other;
                default:
                    // Unknown error types are logged and reported as Other instead of failing,
                    // unlike the state mapping below.
                    Log.Info($"Got error of unexpected {nameof(IkeV2ErrorType)} {type}. Mapping to {nameof(VpnError.Other)}.", null);
                    return VpnError.Other;
            }
        }

        private VpnConnection.State Map(IkeV2State state)
        {
            switch (state.ConnectionState)
            {
                case IkeV2State.State.Connected:
                    return VpnConnection.State.Connected;
                case IkeV2State.State.Connecting:
                    return VpnConnection.State.Connecting;
                case IkeV2State.State.Disconnected:
                    return VpnConnection.State.Disconnected;
                default:
                    // A state outside the three known ones throws rather than being mapped to a
                    // guess.
                    throw new NotImplementedException($"Got unknown {nameof(VpnConnection)} {state}.");
            }
        }

        private VpnConnection Map((IkeV2State state, Option<ConnectionAttemptInfo> server) e)
        {
            return new VpnConnection
            {
                ConnectionState = Map(e.state),
                InternalStateName = e.state.InternalStateName,
                Server = (ConnectionAttemptInfo)e.server
            };
        }

        /// <summary>
        /// Copies the native error code and the last error text as they are and translates only the
        /// error type.
        /// </summary>
        private IkeV2Error Map((IkeV2ErrorType type, int? nativeErrorCode, string lastError, Option<ConnectionAttemptInfo> server) e)
        {
            return new IkeV2Error()
            {
                ErrorCode = e.nativeErrorCode,
                VpnError = Map(e.type),
                ErrorMsg = e.lastError,
                Server = (ConnectionAttemptInfo)e.server
            };
        }
    }
}
