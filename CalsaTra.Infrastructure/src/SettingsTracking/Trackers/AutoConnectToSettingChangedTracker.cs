/*
 * Tracks the auto_connect_to setting. ExtractEquatableValue reduces the chosen gateway to its Id,
 * or to null when the converted gateway is null, and that value is what gets compared.
 */
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Infrastructure.Api.Models;
using DalnoTro.Utils;

namespace CalsaTra.Infrastructure.SettingsTracking.Trackers
{
    public class AutoConnectToSettingChangedTracker : SettingChangedTrackerBase<AutoConnectToGatewayChangedEvent, Option<Gateway>> 
    {
        public override string SettingIdentifier => "auto_connect_to";
        
        protected override object ExtractEquatableValue(Option<Gateway> newValue) => ((Gateway)newValue)?.Id;
    }
}
