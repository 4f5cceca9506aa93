/*
 * A boolean threat protection setting stored in SettingsModel.IsThreatProtectEnabled and driven by
 * central settings. Every centralized settings event counts as forcing it. Its value comes from
 * the DownloadProtection section of that event. Changes are published as
 * ThreatProtectSettingChangedEvent, and the rest of the behavior is left to ForceableSettingBase.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.ThreatProtection
{
    public class ThreatProtectSetting : ForceableSettingBase<bool>
    {
        public ThreatProtectSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression => sm =>
            sm.IsThreatProtectEnabled;

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(
            Option<bool> newValue,
            bool isForced,
            bool isFetchedOnline)
        {
            return new ThreatProtectSettingChangedEvent(newValue, isForced, isFetchedOnline);
        }

        protected override bool IsForcedFromRemoteSettingsEvent(
            Domain.User.Events.UserCentralizedSettingsChangedEvent e)
        {
            // No enforcement flag is read here, unlike LAN access: any centralized settings event
            // marks this setting as forced.
            return true;
        }

        protected override Task<bool> GetForcedValue(Domain.User.Events.UserCentralizedSettingsChangedEvent e)
        {
            // A missing DownloadProtection section means the protection is off.
            return Task.FromResult(e.UserCentralizedSettings.DownloadProtection?.Enabled ?? false);
        }
    }
}
