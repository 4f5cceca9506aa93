/*
 * Binds the Wi-Fi auto-connect flag to SettingsModel.IsWiFiAutoConnectEnabled and lets the
 * AutoConnect part of centrally managed user settings force it. The overrides give
 * ForceableSettingBase the enforcement test, the forced value and the change event to publish.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.WiFiAutoConnect
{
    public class IsWiFiAutoConnectEnabledSetting : ForceableSettingBase<bool>, IIsWiFiAutoConnectEnabledSetting
    {
        public IsWiFiAutoConnectEnabledSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }
        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression => sm => sm.IsWiFiAutoConnectEnabled;

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue, bool isForced,
            bool isFetchedOnline)
        {
            return new IsWiFiAutoConnectEnabledChangedEvent(newValue, isForced, isFetchedOnline);
        }
        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e)
        {
            // The AutoConnect section's IsEnforced decides forcing, and it is read without a null
            // check.
            return e.UserCentralizedSettings.AutoConnect.IsEnforced;
        }
        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            // The forced value is specifically the untrusted Wi-Fi auto-connect flag, not a
            // general auto-connect switch.
            return Task.FromResult(e.UserCentralizedSettings.AutoConnect.AutoConnectOnUntrustedWifiEnabled);
        }
    }
}
