/*
 * A boolean LAN access setting stored in SettingsModel.IsLanAccessEnabled that central settings
 * can force. On a centralized settings event, the LanAccess section decides whether the setting is
 * enforced and which value it takes. Storing, reading and deciding when to use the forced value
 * are left to ForceableSettingBase. Changes are published as LanAccessSettingChangedEvent.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.User.Events;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.LanAccess
{
    public class LanAccessSetting : ForceableSettingBase<bool>, ILanAccessSetting
    {
        public LanAccessSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression =>
            sm => sm.IsLanAccessEnabled;

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(
            Option<bool> newValue,
            bool isForced,
            bool isFetchedOnline)
        {
            // A LAN-specific subclass is created so listeners can subscribe to this setting's
            // changes by event type.
            return new LanAccessSettingChangedEvent(newValue, isForced, isFetchedOnline);
        }

        protected override bool IsForcedFromRemoteSettingsEvent(
            UserCentralizedSettingsChangedEvent e)
        {
            // A missing LanAccess section means the setting is not enforced.
            return e.UserCentralizedSettings.LanAccess?.IsEnforced ?? false;
        }

        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            // With no LanAccess section the forced value is false, matching the not-enforced
            // result above.
            return Task.FromResult(e.UserCentralizedSettings.LanAccess?.Enabled ?? false);
        }
    }
}
