/*
 * Exposes the OpenVPN operations as a WCF service. Connect, Disconnect and GetCurrentConnection
 * are forwarded to IOpenVpnConnection, each wrapped in LogException. The service behavior sets one
 * shared instance and single concurrency, so WCF runs one call at a time on that instance.
 * Exception details are included in the faults sent to clients. On dispose the connection is
 * disconnected.
 */
using System;
using System.ServiceModel;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.Vpn.OpenVpn;
using CalsaTra.ServiceContracts;
using CalsaTra.ServiceContracts.Vpn.Models;
using CalsaTra.ServiceContracts.Vpn.OpenVpn;

namespace CalsaTra.Service.Communication.Vpn.OpenVpn
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single, 
        ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class OpenVpnConnectionService : ExceptionLoggingServiceWithCallbackBase<IOpenVpnEventsCallback>, IOpenVpnService
    {
        private readonly IOpenVpnConnection _openVpnConnection;

        /// <summary>
        /// Takes the concrete OpenVpnEventsCallback, so that class is built and subscribes to
        /// connection events as soon as the service is built.
        /// </summary>
        public OpenVpnConnectionService(IOpenVpnConnection openVpnConnection,
            OpenVpnEventsCallback openVpnEventsCallback, ILog log) : base(openVpnEventsCallback, log)
        {
            _openVpnConnection = openVpnConnection;
        }

        public void Connect(OpenVpnConnectionConfig connection, string initiatorWindowsUsername)
        {
            LogException(() => _openVpnConnection.Connect(connection, initiatorWindowsUsername));
        }

        public void Disconnect(string initiatorWindowsUsername)
        {
            LogException(() => _openVpnConnection.Disconnect(initiatorWindowsUsername));
        }

        public (VpnConnection, string) GetCurrentConnection()
        {
            return LogException(() => _openVpnConnection.GetCurrentConnection());
        }

        protected override void UnsafeDispose()
        {
            // No client is involved here, so the fixed string literal is passed as the initiator
            // name. It becomes the recorded last initiator.
            _openVpnConnection.Disconnect("MockedWindowsUserForDispose");
        }
    }
}
