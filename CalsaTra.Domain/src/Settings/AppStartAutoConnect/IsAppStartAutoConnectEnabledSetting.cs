/*
 * Stores whether the app auto-connects on launch in the user settings model's
 * IsAppAutoConnectEnabled field and lets centralized user settings enforce it.
 * ForceableSettingBase runs the read, write and event flow. These overrides name the property,
 * build the change event, and read enforcement from the centralized AutoConnect section.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.Settings.AppStartAutoConnect
{
    public class IsAppStartAutoConnectEnabledSetting : ForceableSettingBase<bool>,
        IIsAppStartAutoConnectEnabledSetting
    {
        public IsAppStartAutoConnectEnabledSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) :
            base(events, repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression
        {
            get { return sm => sm.IsAppAutoConnectEnabled; }
        }

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue,
            bool isForced,
            bool isFetchedOnline) =>
            new IsAppStartAutoConnectEnabledChangedEvent(newValue, isForced, isFetchedOnline);

        /// <summary>
        /// Enforcement is read from the whole AutoConnect section, while the value comes from its
        /// AutoConnectWhenAppLaunchesEnabled field.
        /// </summary>
        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e) =>
            e.UserCentralizedSettings.AutoConnect.IsEnforced;

        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            return Task.FromResult(e.UserCentralizedSettings.AutoConnect.AutoConnectWhenAppLaunchesEnabled);
        }
    }
}
