/*
 * Exposes OpenVPN connect, disconnect and status operations as a WCF service with one shared
 * instance that handles calls one at a time. It translates between the service contract models and
 * the OpenVPN SDK types. Connect and Disconnect store the caller's Windows username in the shared
 * ActionsInitiatorContext before driving _openVpnManager. The constructor subscribes to the
 * manager's state and error events and raises this class's Connecting and Disconnecting events. It
 * also forwards mapped states and errors, with the stored username, to clients registered through
 * RegisterCallback.
 */
using System;
using System.Linq;
using System.Net;
using DalnoTro.OpenVPNNetworkSdk;
using DalnoTro.OpenVPNNetworkSdk.Advanced;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.OpenVpn;
using OpenVpnConnectionConfig = CalsaTra.ServiceContracts.Vpn.Models.OpenVpnConnectionConfig;
using OpenVpnState = DalnoTro.OpenVPNNetworkSdk.OpenVpnState;
using TransportProtocol = CalsaTra.ServiceContracts.Vpn.Models.TransportProtocol;
using VpnConnection = CalsaTra.ServiceContracts.Vpn.Models.VpnConnection;
using VpnError = CalsaTra.ServiceContracts.Vpn.Models.VpnError;

namespace CalsaTra.Service.Vpn.OpenVpn
{
    [System.ServiceModel.ServiceBehavior( InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true )]
    public class OpenVpnConnection : ExceptionLoggingServiceBase, IOpenVpnService, IServiceWithCallback, IVpnEvents
    {
        private readonly OpenVpnManager<ConnectionAttemptInfo> _openVpnManager;
        private readonly OpenVpnEventsCallback _openVpnEventsCallback;
        private readonly ActionsInitiatorContext _actionsInitiatorContext;

        public OpenVpnConnection( OpenVpnManager<ConnectionAttemptInfo> openVpnManager, 
            OpenVpnEventsCallback openVpnEventsCallback, 
            ActionsInitiatorContext actionsInitiatorContext, 
            ILog log ) : base( log )
        {
            _openVpnManager = openVpnManager;
            _openVpnEventsCallback = openVpnEventsCallback;
            _actionsInitiatorContext = actionsInitiatorContext;

            // Disconnected raises Disconnecting, and every other state, including intermediate
            // ones, raises Connecting. Connecting can therefore fire several times for one
            // attempt, on top of the one raised in Connect.
            _openVpnManager.VpnStateChanged += ( _, vpnStateChanged ) =>
            {
                if ( vpnStateChanged.Item1.ConnectionState == OpenVpnState.State.Disconnected )
                {
                    Disconnecting?.Invoke( this, EventArgs.Empty );
                }
                else
                {
                    Connecting?.Invoke( this, (ConnectionAttemptInfo)vpnStateChanged.Item2 );
                }

                // The username is the one stored by the latest Connect or Disconnect, even when
                // this state change did not follow a request.
                _openVpnEventsCallback.CallOnStateChanged(Map(vpnStateChanged), _actionsInitiatorContext.LastInitiatorWindowsUsername);
            };

            // The tuple holds error type, message and attempt. Map turns it into an OpenVpnError,
            // mapping unknown error types to Other.
            _openVpnManager.ErrorOccured += ( _, vpnStateChanged ) =>
            {
                _openVpnEventsCallback.CallOnErrorOccurred( Map( vpnStateChanged ), _actionsInitiatorContext.LastInitiatorWindowsUsername );
            };
        }

        public event EventHandler<ConnectionAttemptInfo> Connecting;
        public event EventHandler Disconnecting;

        public void Connect( OpenVpnConnectionConfig connection, string initiatorWindowsUsername )
        {
            LogException( () =>
            {
                // Stored before the manager is called, so state events raised during the connect
                // already carry this username.
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;

                // Raised with the requested attempt before the manager starts connecting.
                Connecting?.Invoke( this, connection.ConnectionAttempt );

                _openVpnManager.Connect( Map( connection ) );
            }, nameof( Connect ) );
        }

        public void Disconnect( string initiatorWindowsUsername )
        {
            LogException( () =>
            {
                _actionsInitiatorContext.LastInitiatorWindowsUsername = initiatorWindowsUsername;
                
                Disconnecting?.Invoke( this, EventArgs.Empty );

                _openVpnManager.Disconnect();
            }, nameof( Disconnect ) );
        }

        public (VpnConnection CurrentVpnServer, string LastInitiatorWindowsUsername) GetCurrentConnection()
        {
            // The name is whatever the latest Connect or Disconnect stored, or null if neither has
            // run on this context.
            return LogException( () =>
                ( Map( _openVpnManager.GetCurrentConnection() ), _actionsInitiatorContext.LastInitiatorWindowsUsername )
            , nameof( GetCurrentConnection ) );
        }
        
        public void RegisterCallback()
        {
            // Must be invoked by a client over its duplex channel, because Register reads the
            // callback channel from the current operation context.
            LogException( () => _openVpnEventsCallback.Register(), nameof( RegisterCallback ) );
        }

        /// <summary>
        /// The server IP and DNS hosts are taken from ConnectionAttempt, which is also handed to
        /// the SDK as the typed attempt payload.
        /// </summary>
        private DalnoTro.OpenVPNNetworkSdk.OpenVpnConnectionConfig<ConnectionAttemptInfo> Map(OpenVpnConnectionConfig config) =>
            new DalnoTro.OpenVPNNetworkSdk.OpenVpnConnectionConfig<ConnectionAttemptInfo>(
                config.Username,
                config.Password,
                config.ConnectionAttempt.Ip.ToString(),
                Map( config.Protocol ),
                config.ConnectionAttempt,
                config.ConnectionAttempt.DnsHost,
                config.ConnectionAttempt.AlternativeDnsHost,
                Map( config.ConnectionAttempt.Routes ),
                false );

        /// <summary>
        /// A null route list becomes an empty array rather than null.
        /// </summary>
        private static (IPAddress destination, byte netMaskLength)[] Map( System.Collections.Generic.IEnumerable<Route> routes ) =>
            routes?.Select( r => ( r.Destination, r.NetMaskLength ) ).ToArray() ??
            Array.Empty<(IPAddress destination, byte netMaskLength)>();

        private VpnConnection Map( (OpenVpnState, Option<ConnectionAttemptInfo>) result ) =>
            new VpnConnection
            {
                ConnectionState = Map( result.Item1 ),
                InternalStateName = result.Item1.InternalStateName,
                Server = (ConnectionAttemptInfo)result.Item2
            };

        /// <summary>
        /// An unknown protocol throws, unlike an unknown error type below, which falls back to
        /// Other.
        /// </summary>
        private DalnoTro.OpenVPNNetworkSdk.TransportProtocol Map( TransportProtocol protocol ) =>
            protocol switch
            {
                TransportProtocol.Udp => DalnoTro.OpenVPNNetworkSdk.TransportProtocol.Udp,
                TransportProtocol.Tcp => DalnoTro.OpenVPNNetworkSdk.TransportProtocol.Tcp,
                _ => throw new NotImplementedException( $"Got unknown {nameof( TransportProtocol )} {protocol}." )
            };
        
        /// <summary>
        /// An unexpected error type is logged and reported as Other, so forwarding the error does
        /// not fail.
        /// </summary>
        private VpnError Map( OpenVpnErrorType type )
        {
            switch ( type )
            {
                case OpenVpnErrorType.Other:
                    return VpnError.Other;
                case OpenVpnErrorType.TransportProtocolBlocked:
                    return VpnError.TransportProtocolBlocked;
                default:
                    Log.Info( $"Got error of unexpected {nameof( OpenVpnErrorType )} {type}. Maping to Other." );
                    return VpnError.Other;
            }
        }

        /// <summary>
        /// The SDK's Connection state becomes the contract's Connected; any unlisted value throws.
        /// </summary>
        private VpnConnection.State Map( OpenVpnState state ) =>
            state.ConnectionState switch
            {
                OpenVpnState.State.Connection => VpnConnection.State.Connected,
                OpenVpnState.State.Intermediate => VpnConnection.State.Intermediate,
                OpenVpnState.State.Disconnected => VpnConnection.State.Disconnected,
                _ => throw new NotImplementedException( $"Got unknown {nameof( VpnConnection )} {state}." )
            };
        
        private OpenVpnError Map( (OpenVpnErrorType errorType, string errorMessage, Option<ConnectionAttemptInfo> connectionAttemptInfo) errorTuple ) =>
            new OpenVpnError
            {
                VpnError = Map( errorTuple.errorType ),
                ErrorMsg = errorTuple.errorMessage,
                Server = (ConnectionAttemptInfo)errorTuple.connectionAttemptInfo
            };
    }
}
