/*
 * Binds the kill-switch flag to SettingsModel.IsKillSwitchEnabled and lets centrally managed user
 * settings force it. The overrides tell ForceableSettingBase whether a
 * UserCentralizedSettingsChangedEvent enforces the flag, which value to force and which change
 * event to publish.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.KillSwitch
{
    public class IsKillSwitchEnabledSetting : ForceableSettingBase<bool>, IIsKillSwitchEnabledSetting
    {
        public IsKillSwitchEnabledSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        /// <summary>
        /// The property name taken from this expression also marks the setting in
        /// SettingsModel.ForcedLocally.
        /// </summary>
        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression => sm => sm.IsKillSwitchEnabled;

        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e)
        {
            // When the event has no KillSwitch section, the setting counts as not enforced.
            return e.UserCentralizedSettings.KillSwitch?.IsEnforced ?? false;
        }

        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            // When the KillSwitch section is missing, the forced value is false.
            return Task.FromResult(e.UserCentralizedSettings.KillSwitch?.Enabled ?? false);
        }

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue,
            bool isForced, bool isFetchedOnline)
        {
            return new IsKillSwitchEnabledChangedEvent(newValue, isForced, isFetchedOnline);
        }
    }
}
