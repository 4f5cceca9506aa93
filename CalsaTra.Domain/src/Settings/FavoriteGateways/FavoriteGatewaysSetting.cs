/*
 * Holds the user's favorite gateway identifiers as a local setting. The setting is bound through
 * the expression to SettingsModel.FavoriteGatewaysIdentifiers and raises
 * FavoriteGatewaysSettingChangedEvent when the value changes. Storage, loading and event
 * publishing are left to LocalSettingBase.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.FavoriteGateways
{
    public class FavoriteGatewaysSetting : LocalSettingBase<List<string>>, IFavoriteGatewaysSetting
    {
        public FavoriteGatewaysSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        protected override Expression<Func<SettingsModel, List<string>>> PropertyExpression =>
            sm => sm.FavoriteGatewaysIdentifiers;

        public Task Overwrite(List<string> newValue)
        {
            // The public single-argument overload always passes false for the forced flag, so
            // callers through the interface cannot mark the list as forced.
            return Overwrite(newValue, false);
        }

        protected override Option<SettingChangedEventBase<List<string>>> CreateChangedEvent(
            Option<List<string>> value,
            bool isForcedLocally)
        {
            return new FavoriteGatewaysSettingChangedEvent(value, isForcedLocally);
        }
    }
}
