/*
 * Stores the always-on VPN flag in the user settings model's IsAlwaysOnVpnEnabled field and lets
 * centralized user settings enforce it. ForceableSettingBase drives the flow. These overrides name
 * the stored property, build the change event, and read the enforced flag and value from the
 * AlwaysOnVpn section of a UserCentralizedSettingsChangedEvent.
 */
using System;
using System.Linq.Expressions;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Settings.AlwaysOnVpn
{
    public class AlwaysOnVpnSetting : ForceableSettingBase<bool>, IAlwaysOnVpnSetting
    {
        public AlwaysOnVpnSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) : base(events,
            repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression
        {
            get { return sm => sm.IsAlwaysOnVpnEnabled; }
        }

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue, bool isForced,
            bool isFetchedOnline) =>
            new AlwaysOnVpnEnabledChangedEvent(newValue, isForced, isFetchedOnline);

        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e) =>
            e.UserCentralizedSettings.AlwaysOnVpn.IsEnforced;

        /// <summary>
        /// The forced value is already in the event, so it is returned as a completed task without
        /// awaiting anything.
        /// </summary>
        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            return Task.FromResult(e.UserCentralizedSettings.AlwaysOnVpn.Enabled);
        }
    }
}
