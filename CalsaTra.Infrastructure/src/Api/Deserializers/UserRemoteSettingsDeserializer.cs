/*
 * Reads a response holding a list of typed settings, with its expiry, into UserRemoteSettings.
 * ExpiringDataDeserializer supplies the list and the lifetime. Each property is then looked up by
 * identifier through FindSetting. A missing, duplicated or mistyped setting falls back to a fixed
 * default instead of failing the whole response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api.Deserializers
{
    public class UserRemoteSettingsDeserializer : IDeserializer<Expiring<UserRemoteSettings>>
    {
        private readonly IDeserializer<Expiring<List<Setting>>> _baseDeserializer;
        private readonly ILog _log;

        public UserRemoteSettingsDeserializer(ILog log, IDateTime dateTime)
        {
            _log = log;
            _baseDeserializer = new ExpiringDataDeserializer<List<Setting>>(_log, dateTime);
        }

        public async Task<Expiring<UserRemoteSettings>> Deserialize(HttpResponseMessage response)
        {
            var expiringSettings = await _baseDeserializer.Deserialize(response);

            return new Expiring<UserRemoteSettings>
            {
                ExpiresIn = expiringSettings.ExpiresIn,
                LocalExpiresAt = expiringSettings.LocalExpiresAt,
                Data = new UserRemoteSettings
                {
                    AutoUpdatesEnabled = FindSetting("client_auto_updates_enabled", expiringSettings.Data, true),
                    ForceAutoUpdates = FindSetting("client_force_auto_updates", expiringSettings.Data, false),
                    ForceMfa = FindSetting("force_two_factor_auth", expiringSettings.Data, false),
                    ForceThreatBlock = FindSetting("force_cyber_sec", expiringSettings.Data, false),
                    DeviceSecurityPosture = FindSetting("device_security_posture", expiringSettings.Data, false),
                    IsSmartAccessEnabled = FindSetting("smart_access", expiringSettings.Data, false),
                    ForceAlwaysOnVpn = FindSetting("force_always_on_vpn", expiringSettings.Data, false),
                    ForceThreatProtect = FindSetting("threat_protection_download_protection_enabled", expiringSettings.Data, false),
                    ForceLanAccessAllowed = FindSetting("lan_central_access", expiringSettings.Data, true),
                }
            };
        }


        private T FindSetting<T>(string identifier, List<Setting> settings, T fallback)
        {
            try
            {
                // A match needs both the identifier and the type name of T, each compared ignoring
                // case, so a bool setting must have Type "Boolean". Single throws
                // InvalidOperationException when there are zero or several matches. The cast
                // throws InvalidCastException when Value is boxed as another type, such as a long.
                return (T) settings
                    .Single(s => identifier.Equals(s.Identifier, StringComparison.InvariantCultureIgnoreCase) &&
                            typeof(T).Name.Equals(s.Type, StringComparison.InvariantCultureIgnoreCase))
                    .Value;
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is InvalidOperationException)
            {
                // The warning lists every setting, one per line, so the mismatch can be traced.
                // The caller then gets the fallback value.
                _log.Warn($"Couldn't find single setting '{identifier}' of type '{typeof(T).Name}' in the settings list:" +
                          string.Join("\r\n", settings.Select(s => s.ToString())), ex);
                return fallback;
            }
        }
    }
}
