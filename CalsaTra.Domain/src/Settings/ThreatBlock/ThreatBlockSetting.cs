/*
 * Binds the threat-block flag to SettingsModel.IsThreatBlockEnabled and lets the WebProtect part
 * of centrally managed user settings force it. The overrides give ForceableSettingBase the
 * enforcement test, the forced value and the change event to publish.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.ThreatBlock
{
    public class ThreatBlockSetting : ForceableSettingBase<bool>, IThreatBlockSetting
    {
        public ThreatBlockSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, bool?>> PropertyExpression => sm => sm.IsThreatBlockEnabled;

        protected override ForceableSettingChangedEvent<bool> GetRemoteSettingChangedEvent(Option<bool> newValue,
            bool isForced,
            bool isFetchedOnline)
        {
            return new ThreatBlockSettingChangedEvent(newValue, isForced, isFetchedOnline);
        }

        protected override bool IsForcedFromRemoteSettingsEvent(UserCentralizedSettingsChangedEvent e)
        {
            // Reads the WebProtect section directly, so the event must always carry one.
            return e.UserCentralizedSettings.WebProtect.IsEnforced;
        }

        protected override Task<bool> GetForcedValue(UserCentralizedSettingsChangedEvent e)
        {
            // The forced value is WebProtect.Enabled, taken as it is with no async work.
            return Task.FromResult(e.UserCentralizedSettings.WebProtect.Enabled);
        }
    }
}
