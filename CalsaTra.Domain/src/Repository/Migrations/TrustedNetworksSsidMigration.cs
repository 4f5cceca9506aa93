/*
 * Per-user migration that rewrites Wi-Fi profile names to SSIDs, both in the trusted-networks
 * setting and in the keys of VPN technology history records. The profile-to-SSID map is read once
 * from IWiFiProfiles and then reused. Migrate does nothing when the user has no stored settings or
 * when the map is empty. Trusted networks change through repository.Modify, and history records
 * change by id through the injected repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Domain.Repository.Migrations.Helpers;
using CalsaTra.Domain.Settings;
using CalsaTra.Domain.Vpn;

namespace CalsaTra.Domain.Repository.Migrations
{
    public class TrustedNetworksSsidMigration : IUserContextDbMigration
    {
        private readonly IWiFiProfiles _wiFiProfiles;
        private readonly Common.Domain.Repository.IRepository _repository;
        private readonly Common.Domain.Repository.IIdRepository _idRepository;
        
        // Cached across invocations so that the profile-name → SSID lookup
        // runs at most once per migrator pass, not once per user.
        private IReadOnlyDictionary<string, string> _ssidsByProfileName;

        public TrustedNetworksSsidMigration(IWiFiProfiles wiFiProfiles, Common.Domain.Repository.IRepository repository,
            Common.Domain.Repository.IIdRepository idRepository)
        {
            _wiFiProfiles = wiFiProfiles;
            _repository = repository;
            _idRepository = idRepository;
        }

        public string Id => "4.1.0_TrustedNetworksSsidMigration";
        /// <summary>
        /// The migrator uses this to order this migration among the others.
        /// </summary>
        public DateTime Timestamp => new DateTime(2026, 9, 2, 12, 0, 0);

        public async Task Migrate(IUserSettingsAndCacheRepository repository)
        {
            if (!(await repository.Get<SettingsModel>()).HasValue) return;

            var ssidsByProfileName = GetSsidsByProfileName();
            if (ssidsByProfileName.Count == 0) return;

            await repository.Modify<SettingsModel>(settingsOption =>
            {
                var settings = settingsOption.IfNull(new SettingsModel());

                var migrated = MigrateTrustedNetworks(settings.TrustedNetworks, ssidsByProfileName);
                // An unchanged list returns false, reporting no change to Modify. A null list
                // never matches, so it is replaced by an empty one.
                if (settings.TrustedNetworks != null && migrated.SequenceEqual(settings.TrustedNetworks, StringComparer.Ordinal))
                    return (settings, false);

                settings.TrustedNetworks = migrated;
                return (settings, true);
            });

            await MigrateTechnologyHistory(ssidsByProfileName);
        }

        private static List<string> MigrateTrustedNetworks(List<string> trustedNetworks,
            IReadOnlyDictionary<string, string> ssidsByProfileName)
        {
            // Duplicates are dropped after mapping, keeping the first position: with A→X and B→X,
            // [A, B, C] becomes [X, C].
            var result = trustedNetworks?
                .Select(profileName => ResolveSsid(ssidsByProfileName, profileName))
                .Distinct(StringComparer.Ordinal)
                .ToList();

            return result ?? new List<string>();
        }

        private IReadOnlyDictionary<string, string> GetSsidsByProfileName()
        {
            // A null map from the profiles is cached as an empty one, so the profiles are not
            // asked again.
            return _ssidsByProfileName ??= _wiFiProfiles.GetSsidsByProfileName()
                ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        private static string ResolveSsid(IReadOnlyDictionary<string, string> ssidsByProfileName, string profileName)
        {
            // Null, empty or unknown names pass through unchanged.
            return string.IsNullOrEmpty(profileName) || !ssidsByProfileName.TryGetValue(profileName, out var ssid)
                ? profileName
                : ssid;
        }

        private async Task MigrateTechnologyHistory(IReadOnlyDictionary<string, string> ssidsByProfileName)
        {
            var ids = await _idRepository.GetIds<VpnTechnologyHistoryRecord>()
                      ?? new List<string>();

            foreach (var id in ids)
            {
                // Only ids that are known profile names mapping to a different SSID are moved.
                if (!ssidsByProfileName.TryGetValue(id, out var ssid)) continue;
                if (ssid == id) continue;

                var record = await _repository.Get<VpnTechnologyHistoryRecord>(id);
                // An existing record under the SSID wins and is kept. The profile-named record is
                // deleted in every case that reaches this point.
                if (record.HasValue && !(await _repository.Get<VpnTechnologyHistoryRecord>(ssid)).HasValue)
                    await _repository.Overwrite<VpnTechnologyHistoryRecord>(ssid, record.Value);

                await _repository.Delete<VpnTechnologyHistoryRecord>(id);
            }
        }
    }
}
