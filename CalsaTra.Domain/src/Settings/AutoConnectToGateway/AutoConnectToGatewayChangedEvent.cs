/*
 * Change event for the auto-connect gateway setting. The outer Option wraps the setting's own
 * Option<Gateway>, and all three arguments pass to the base unchanged.
 */
using CalsaTra.Domain.Api.Models;

using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.AutoConnectToGateway
{
    public class AutoConnectToGatewayChangedEvent : ForceableSettingChangedEvent<Option<Gateway>>
    {
        public AutoConnectToGatewayChangedEvent(Option<Option<Gateway>> newValue, bool isForced, bool isFetchedOnline)
            : base(newValue, isForced, isFetchedOnline)
        {
        }
    }
}
