/*
 * Per-user migration that rewrites stored gateway references from numeric Id to string Identifier,
 * using the cached gateway list to map one to the other. It does nothing when settings are missing
 * or the cached list is missing or empty. It rewrites the favorites and the auto-connect gateway,
 * then sets the cache entry's LocalExpiresAt to default.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using DalnoTro.Utils;

using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Settings.AutoConnectToGateway;
using CalsaTra.Domain.Settings;

namespace CalsaTra.Domain.Repository.Migrations
{
    public class GatewaysMigration : IUserContextDbMigration
    {
        public string Id => "3.9.0_GatewaysMigration";

        public DateTime Timestamp => new DateTime(2026, 6, 5, 9, 17, 13);

        public async Task Migrate(IUserSettingsAndCacheRepository repository)
        {
            var settings = await repository.Get<SettingsModel>();

            if (!settings.HasValue)
            {
                return;
            }

            var gateways = await repository.Get<Expiring<System.Collections.Generic.List<Gateway>>>();

            if (!gateways.HasValue || gateways.Value.Data.Count == 0)
            {
                return;
            }

            // The nested AutoConnectToGateway Id is used first; the flat AutoConnectToGatewayId is
            // read only when the nested object is null.
            var autoConnectGatewayId = settings.Value.AutoConnectToGateway?.Id ?? settings.Value.AutoConnectToGatewayId;

            await repository.Modify<SettingsModel>(s =>
            {
                var setting = s.IfNull(new SettingsModel());

                // Keeps only favorite Ids that match a cached gateway, then drops empty
                // identifiers and duplicates. For example, favorites [1, 2, 9] with gateways 1→"a"
                // and 2→"a" give ["a"]. Null favorites give an empty list.
                setting.FavoriteGatewaysIdentifiers = setting.FavoriteGatewaysIds?
                    .Join(gateways.Value.Data, x => (int?)x, x => x.Id, (_, i) => i.Identifier)
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Distinct()
                    .ToList() ?? new System.Collections.Generic.List<string>();
                
                // If the Id matches no cached gateway, Identifier is set to null; a missing
                // AutoConnectToGateway object is created first.
                if (autoConnectGatewayId.HasValue)
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    (setting.AutoConnectToGateway ??= new GatewayData()).Identifier = gateways.Value.Data.FirstOrDefault(x => x.Id == autoConnectGatewayId.Value)?.Identifier;
                }

                // Always returns updated = true once the list has been rebuilt.
                return (setting, true);
            });

            await repository.Modify<Expiring<System.Collections.Generic.List<Gateway>>>(cached =>
            {
                // With no cached entry there is nothing to change, so no update is reported.
                if (!cached.HasValue)
                {
                    return (cached, false);
                }

                // ReSharper disable once PossibleInvalidOperationException
                cached.Value!.LocalExpiresAt = default;

                return (cached, true);
            });
        }
    }
}
