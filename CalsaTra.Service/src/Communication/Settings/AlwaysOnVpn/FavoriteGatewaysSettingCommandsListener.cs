/*
 * Takes OverwriteFavoriteGatewaysSettingCmd messages and replaces the favorite gateways setting
 * with the value they carry, doing the write through RunOnMainThread from the base class.
 */
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Settings.FavoriteGateways;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.Settings.AppMessages;
using System.Threading.Tasks;

namespace CalsaTra.Service.Communication.Settings.AlwaysOnVpn
{
    public class FavoriteGatewaysSettingCommandsListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IFavoriteGatewaysSetting _favoriteGatewaysSetting;
        public FavoriteGatewaysSettingCommandsListener(
            IFavoriteGatewaysSetting favoriteGatewaysSetting, 
            IMainThread mainThread,
            ILog log, 
            IMessagingServer messagingServer)
            : base(mainThread, log, messagingServer)
        {
            _favoriteGatewaysSetting = favoriteGatewaysSetting;
        }

        public Task FavoriteGatewaysOverwrite(OverwriteFavoriteGatewaysSettingCmd cmd)
        {
            // The whole stored value is replaced by cmd.NewValue in one Overwrite. This class
            // offers no per-gateway add or remove, so a sender must send the complete value it
            // wants kept.
            return RunOnMainThread(() => _favoriteGatewaysSetting.Overwrite(cmd.NewValue), "FavoriteGatewaysOverwrite");
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<OverwriteFavoriteGatewaysSettingCmd>(FavoriteGatewaysOverwrite);
        }
    }
}
