using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.Protocol;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    /// <summary>
    /// Turns app requests about the VPN protocol setting into calls on the domain setting, run on
    /// the main thread.
    /// </summary>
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

        /// <summary>
        /// Answers the app's query about what would conflict if the given protocol selection were
        /// applied; the lookup runs on the main thread.
        /// </summary>
        public Task<ServiceContracts.Settings.ProtocolChangeConflict> GetVpnProtocolChangeConflict(GetVpnProtocolChangeConflictQuery qry)
        {
            // The domain call is synchronous, so its mapped result is wrapped in a completed task
            // to fit the main-thread runner.
            return RunOnMainThread(() => 
                Task.FromResult(Map(_vpnProtocolSetting.GetConflict(Map(qry.VpnProtocolSettingSelection)))),
                nameof(GetVpnProtocolChangeConflict));
        }

        /// <summary>
        /// Applies the protocol the app chose, passing back the conflict the app was shown so the
        /// domain can act on it.
        /// </summary>
        public Task SetVpnProtocol(SetVpnProtocolSettingCmd cmd)
        {
            // The final false argument is passed unchanged on every command from this listener.
            return RunOnMainThread(() => _vpnProtocolSetting.SetVpnProtocol(Map(cmd.NewValue), Map(cmd.ProtocolChangeConflict), false),
                nameof(SetVpnProtocol));
        }

        /// <summary>
        /// Registers the query with a typed reply and the command with no reply; each message type
        /// is bound to one handler here.
        /// </summary>
        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<GetVpnProtocolChangeConflictQuery, ServiceContracts.Settings.ProtocolChangeConflict>(GetVpnProtocolChangeConflict);
            messaging.Subscribe<SetVpnProtocolSettingCmd>(SetVpnProtocol);
        }

        /// <summary>
        /// Maps the contract selection to the domain selection one to one. Any value outside the
        /// five named cases throws, so a value added to the contract enum must also be added here.
        /// </summary>
        private VpnProtocolSettingSelection Map(ServiceContracts.Settings.VpnProtocolSettingSelection newVpnProtocolSetting)
        {
            switch (newVpnProtocolSetting)
            {
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Unknown:
                    return VpnProtocolSettingSelection.Unknown;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Stable:
                    return VpnProtocolSettingSelection.Stable;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Closed:
                    return VpnProtocolSettingSelection.Closed;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Fast:
                    return VpnProtocolSettingSelection.Fast;
                case ServiceContracts.Settings.VpnProtocolSettingSelection.Automatic:
                    return VpnProtocolSettingSelection.Automatic;
                default:
                    throw new NotImplementedException($"Got unknown {newVpnProtocolSetting.GetType()} {newVpnProtocolSetting}.");
            }
        }
        
        /// <summary>
        /// Maps a domain conflict to its contract form for the reply. A value with no case throws,
        /// so a new conflict kind must be added here and in the reverse mapping.
        /// </summary>
        private ServiceContracts.Settings.ProtocolChangeConflict Map(Domain.Settings.Protocol.ProtocolChangeConflict protocolChangeConflict)
        {
            switch(protocolChangeConflict)
            {
                case Domain.Settings.Protocol.ProtocolChangeConflict.NoConflict:
                    return ServiceContracts.Settings.ProtocolChangeConflict.NoConflict;
                case Domain.Settings.Protocol.ProtocolChangeConflict.BecomingInactive:
                    return ServiceContracts.Settings.ProtocolChangeConflict.BecomingInactive;
                case Domain.Settings.Protocol.ProtocolChangeConflict.BecomingStealthy:
                    return ServiceContracts.Settings.ProtocolChangeConflict.BecomingStealthy;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }

        /// <summary>
        /// Reverse of the mapping above, used for the conflict that arrives with a set command.
        /// Both mappings must keep the same three cases.
        /// </summary>
        private Domain.Settings.Protocol.ProtocolChangeConflict Map(ServiceContracts.Settings.ProtocolChangeConflict protocolChangeConflict)
        {
            switch(protocolChangeConflict)
            {
                case ServiceContracts.Settings.ProtocolChangeConflict.NoConflict:
                    return Domain.Settings.Protocol.ProtocolChangeConflict.NoConflict;
                case ServiceContracts.Settings.ProtocolChangeConflict.BecomingInactive:
                    return Domain.Settings.Protocol.ProtocolChangeConflict.BecomingInactive;
                case ServiceContracts.Settings.ProtocolChangeConflict.BecomingStealthy:
                    return Domain.Settings.Protocol.ProtocolChangeConflict.BecomingStealthy;
                default:
                    throw new NotImplementedException($"Got unknown {protocolChangeConflict.GetType()} {protocolChangeConflict}.");
            }
        }
    }
}
