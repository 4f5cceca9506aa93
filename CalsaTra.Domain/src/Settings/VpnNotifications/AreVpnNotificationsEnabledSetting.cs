/*
 * Stores whether VPN notifications are enabled as a purely local setting and publishes
 * AreVpnNotificationsEnabledChangedEvent on each change.
 */
using System;
using System.Linq.Expressions;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.VpnNotifications
{
    public class AreVpnNotificationsEnabledSetting : LocalSettingBase<bool>, IAreVpnNotificationsEnabledSetting
    {
        public AreVpnNotificationsEnabledSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }
        /// <summary>
        /// The model property is a non-nullable bool that defaults to true, so an unset value reads
        /// as enabled.
        /// </summary>
        protected override Expression<Func<SettingsModel, bool>> PropertyExpression =>
            sm => sm.AreVpnNotificationsEnabled;
        /// <summary>
        /// Always creates an event, including for an empty value.
        /// </summary>
        protected override Option<SettingChangedEventBase<bool>> CreateChangedEvent(Option<bool> value,
            bool isForcedLocally)
            => new AreVpnNotificationsEnabledChangedEvent(value, isForcedLocally);
    }
}
