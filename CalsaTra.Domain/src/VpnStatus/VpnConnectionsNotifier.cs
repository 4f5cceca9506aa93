/*
 * Reports every new local VPN IP to the connections API. The report carries the device id, machine
 * name, server IP, protocol, and whether the gateway serving that server has smart access enabled.
 * The gateway list comes from the latest GatewaysChangedEvent. A new report requests cancellation
 * of the one still in flight. Expected failures are logged or ignored rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.AppContext;
using CalsaTra.Domain.DeviceId;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Domain.Gateways;
using CalsaTra.Domain.Vpn.Events;
using static DalnoTro.Utils.SyncTask;

namespace CalsaTra.Domain.VpnStatus
{
    public class VpnConnectionsNotifier : IListen<LocalVpnIpChangedEvent>, IListen<GatewaysChangedEvent>
    {
        private readonly IConnectionsApi _connectionsApi;
        private readonly IAppContext _appContext;
        private readonly IDeviceId _deviceId;
        private readonly ILog _log;
        private List<Gateway> _gateways;
        private CancellationTokenSource _cts;

        public VpnConnectionsNotifier(IConnectionsApi connectionsApi, IAppContext appContext, IDeviceId deviceId, ILog log)
        {
            _connectionsApi = connectionsApi;
            _appContext = appContext;
            _deviceId = deviceId;
            _log = log;
        }

        public async Task Handle(LocalVpnIpChangedEvent e)
        {
            // Nothing is sent without connection info or when the user is neither logged in nor
            // logging in.
            if (!e.VpnConnectionInfo.HasValue || !_appContext.IsUserLoggedOrLoggingIn)
            {
                return;
            }

            try
            {
                // Cancels the previous send's token so only the newest IP report is kept going.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                await _connectionsApi.SendConnectionInfo(new ConnectionInfo(e.VpnConnectionInfo.Value.LocalIp,
                    _deviceId.Get(),
                    Environment.MachineName,
                    e.VpnConnectionInfo.Value.ServerIp,
                    e.VpnConnectionInfo.Value.VpnProtocol,
                    CheckIfSmartAccessEnabled(e.VpnConnectionInfo.Value.ServerIp,
                        e.VpnConnectionInfo.Value.VpnProtocol)), _cts.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled send is normal when a newer IP arrives, so it is logged at info
                // level.
                _log.Info($"SendConnectionInfo-> cancelled {e.VpnConnectionInfo.Value.LocalIp} ({e.VpnConnectionInfo.Value.VpnProtocol})");
            }
            catch (Exception exception) when (exception is UnauthorizedException || exception is InvalidRenewTokenException)
            {
                // Authorization and token-renewal failures are logged as warnings. A
                // too-many-requests failure is dropped silently. Other domain failures are logged
                // as errors, and any other exception propagates.
                _log.Warn("SendConnectionInfo-> " + exception.Message + ".", exception);
            }
            catch (AppMakingTooManyRequestsException)
            {
            }
            catch (DomainException domainException)
            {
                _log.Error("SendConnectionInfo-> " + domainException.Message + ".", domainException);
            }
        }

        public Task Handle(GatewaysChangedEvent e)
        {
            return Run(() => _gateways = e.GatewaysOrderedByDistance);
        }

        /// <summary>
        /// Takes the first gateway, in distance order, that has a server matching both technology
        /// and IP. It returns false before any gateway list arrives or when nothing matches.
        /// </summary>
        private bool CheckIfSmartAccessEnabled(System.Net.IPAddress serverIp, VpnTechnology vpnTechnology)
        {
            return _gateways?
                .Where(g => g.Servers.Any(s => s.Technology == vpnTechnology && serverIp.Equals(s.Ip)))
                .FirstOrDefault()?.IsSmartAccessEnabled ?? false;
        }
    }
}
