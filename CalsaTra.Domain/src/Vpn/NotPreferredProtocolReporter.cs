/*
 * Logs an error whenever a connection reaches Connected with connection info that is marked as not
 * using the preferred protocol. The message names the protocol used, the cached preferred-protocol
 * setting and the gateway. The setting is cached from setting change events; until one arrives,
 * the message says "unknown".
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Domain.Vpn.Events;
using CalsaTra.Domain.Vpn.Models;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Domain.Vpn
{
    /// <summary>
    /// Reports if connected gateway does not support preferred protocol.
    /// </summary>
    public class NotPreferredProtocolReporter : IListen<VpnStateChangedEvent>, IListen<VpnProtocolSettingChangedEvent>
    {
        private readonly ILog _log;
        
        /// <summary>
        /// Used only to fill in the log message. It does not decide whether a connection counts as
        /// preferred; IsPreferredProtocol on the connection info does.
        /// </summary>
        private Option<VpnProtocolSettingSelection> _preferredProtocol;
        
        public NotPreferredProtocolReporter(ILog log)
        {
            _log = log;
        }
        
        public Task Handle(VpnStateChangedEvent e)
        {
            return SyncTask.Run(() =>
            {
                if (e.State == VpnState.Connected)
                {
                    if (e.ConnectionInfo.HasValue)
                    {
                        if (!e.ConnectionInfo.Value.IsPreferredProtocol)
                        {
                            // The exception is created only to carry the message to the log and is
                            // never thrown.
                            _log.Error(null,
                                new ApplicationException(
                                    $"Connected with not preferred protocol ({e.ConnectionInfo.Value.VpnProtocol} instead of {(_preferredProtocol.HasValue ? _preferredProtocol.Value.ToString() : "unknown")}) for {e.ConnectionInfo.Value.GatewayId}"));
                        }
                    }
                }
            });
        }

        public Task Handle(VpnProtocolSettingChangedEvent e) => SyncTask.Run(() => _preferredProtocol = e.NewValue);
    }
}
