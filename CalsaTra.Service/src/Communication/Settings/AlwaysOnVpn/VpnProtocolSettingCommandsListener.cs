/*
 * Serves two app requests about the VPN protocol setting: a query for the conflict a proposed
 * protocol would cause, and a command that sets the protocol. Subscribe registers both on the
 * messaging server. Each handler maps contract enums to domain enums and calls IVpnProtocolSetting
 * inside the base class's RunOnMainThread, and the query maps the domain conflict back for its
 * reply. Three private Map overloads, chosen by argument type, do the conversions, each throwing
 * NotImplementedException for a value without a case.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class VpnProtocolSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IVpnProtocolSetting _vpnProtocolSetting;

        public VpnProtocolSettingCommandsListener(
            IVpnProtocolSetting vpnProtocolSetting,
            IMainThread mainThread,
            ILog log,
            IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _vpnProtocolSetting = vpnProtocolSetting;
        }

        public Task<ServiceContracts.Settings.ProtocolChangeConflict> GetVpnProtocolChangeConflict(GetVpnProtocolChangeConflictQuery qry)
        {
            // Inside out: the query's selection is mapped to the domain enum, GetConflict returns
            // a domain conflict, and that is mapped back to the contract enum. GetConflict returns
            // a plain value, so Task.FromResult wraps it. Example: Auto in, domain
            // CurrentlyConnected out, reply CurrentlyConnected.
            return RunOnMainThread(() => 
                Task.FromResult(Map(_vpnProtocolSetting.GetConflict(Map(qry.VpnProtocolSettingSelection)))),
                nameof(GetVpnProtocolChangeConflict));
        }

        public Task SetVpnProtocol(SetVpnProtocolSettingCmd cmd)
        {
            // The client's conflict value travels back into the domain with the new protocol; the
            // third argument is always false on this path.
            return RunOnMainThread(() => _vpnProtocolSetting.SetVpnProtocol(Map(cmd.NewValue), Map(cmd.ProtocolChangeConflict), false),
                nameof(SetVpnProtocol));
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            // The two-type-argument overload is used so the conflict is returned as the query's
            // reply; the command overload carries no result.
            messaging.Subscribe<GetVpnProtocolChangeConflictQuery, ServiceContracts.Settings.ProtocolChangeConflict>(GetVpnProtocolChangeConflict);
            messaging.Subscribe<SetVpnProtocolSettingCmd>(SetVpnProtocol);
        }

        /// <summary>
        /// Maps member by member by name rather than by cast, so the two enums need not share
        /// numeric values.
        /// </summary>
        private VpnProtocolSettingSelection Map(ServiceContracts.Settings.VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            switch (newVpnProtocolSetting)
            {
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Unknown:
                    return VpnProtocolSettingSelection.Unknown;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Auto:
                    return VpnProtocolSettingSelection.Auto;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnUdp:
                    return VpnProtocolSettingSelection.OpenVpnUdp;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.OpenVpnTcp:
                    return VpnProtocolSettingSelection.OpenVpnTcp;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.ValsaLia:
                    return VpnProtocolSettingSelection.ValsaLia;
                default:
                    // Reached by a value with no case above, such as an out-of-range number cast
                    // to the enum; the request then fails instead of picking a setting.
                    throw new NotImplementedException($"Got unknown {newVpnProtocolSetting.GetType()} {newVpnProtocolSetting}.");
            }
        }
        
        /// <summary>
        /// Domain-to-contract conflict mapping, used only for the query's reply.
        /// </summary>
        private ServiceContracts.Settings.ProtocolChangeConflict Map(CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict protocolChangeConflict)
        {
            switch(protocolChangeConflict)
            {
                case CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.None:
                    return ServiceContracts.Settings.ProtocolChangeConflict.None;
                case CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.CurrentlyConnected:
                    return ServiceContracts.Settings.ProtocolChangeConflict.CurrentlyConnected;
                case CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected:
                    return ServiceContracts.Settings.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }

        /// <summary>
        /// Contract-to-domain conflict mapping, used for the conflict sent with
        /// SetVpnProtocolSettingCmd.
        /// </summary>
        private CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict Map(ServiceContracts.Settings.ProtocolChangeConflict protocolChangeConflict)
        {
            switch(protocolChangeConflict)
            {
                case ServiceContracts.Settings.ProtocolChangeConflict.None:
                    return CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.None;
                case ServiceContracts.Settings.ProtocolChangeConflict.CurrentlyConnected:
                    return CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.CurrentlyConnected;
                case ServiceContracts.Settings.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected:
                    return CalsaTra.Domain.Settings.Protocol.ProtocolChangeConflict.NoProtocolOnCurrentlyConnected;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }
    }
}
