/*
 * A forceable trusted-networks setting whose stored value is only the list of local SSIDs in
 * SettingsModel.TrustedNetworks. Its external value is a TrustedNetworksInfo that adds the remote
 * networks and the enforcement flag kept in _cache. Centralized settings events refresh the cache
 * through IsForcedFromRemoteSettingsEvent and GetForcedValue. ConvertToExternal rebuilds a full
 * info from a stored list plus the cached remote data. Add and Remove change the local list
 * through the base Modify and are ignored while remote enforcement is on, unless the call is
 * forced locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    public class TrustedNetworksSetting : ForceableSettingBase<TrustedNetworksInfo, List<string>>,
                                          ITrustedNetworksSetting
    {
        /// <summary>
        /// Starts empty and not enforced until a remote event or a conversion fills it.
        /// </summary>
        private TrustedNetworksInfo _cache = new TrustedNetworksInfo(Array.Empty<string>(), Array.Empty<RemoteWiFiInfo>(), false);

        public TrustedNetworksSetting(IEvents events, IUserSettingsAndCacheRepository repository, ILog log)
            : base(events, repository, log)
        {
        }

        public Task Add(string ssid, bool isForcedLocally = false)
        {
            // An unknown IsForcedRemote (null) counts as not enforced; when enforced and not
            // forced locally, the call does nothing.
            if (!(IsForcedRemote ?? false) || isForcedLocally)
            {
                // The second tuple element reports whether the list changed; adding an SSID
                // already present returns (old, false).
                return Modify(old => old.Contains(ssid)
                    ? (old, false)
                    : (old.Append(ssid).ToList(), true), isForcedLocally);
            }

            return Task.CompletedTask;
        }

        public Task Remove(string ssid, bool isForcedLocally = false)
        {
            if (!(IsForcedRemote ?? false) || isForcedLocally)
            {
                // Drops every entry equal to the SSID by ordinal string equality; for example,
                // ["a","b","a"] minus "a" gives ["b"].
                return Modify(old => old.Contains(ssid)
                    ? (old.Where(s => s != ssid).ToList(), true)
                    : (old, false), isForcedLocally);
            }

            return Task.CompletedTask;
        }

        protected override Expression<Func<SettingsModel, List<string>>> PropertyExpression =>
            sm => sm.TrustedNetworks;

        protected override ForceableSettingChangedEvent<TrustedNetworksInfo> GetRemoteSettingChangedEvent(
            Option<TrustedNetworksInfo> newValue,
            bool isForced,
            bool isFetchedOnline)
        {
            // An empty value clears the cache, so stale remote networks or enforcement are not
            // folded into later conversions.
            if (!newValue.HasValue)
            {
                ResetState();
            }

            return new AutoConnectTrustedNetworksChangedEvent(newValue, isForced, isFetchedOnline);
        }

        protected override bool IsForcedFromRemoteSettingsEvent(
            Domain.User.Events.UserCentralizedSettingsChangedEvent e)
        {
            // Updates only the enforcement flag in the cache and keeps the cached networks.
            _cache = new TrustedNetworksInfo(
                _cache.LocalNetworks,
                _cache.RemoteNetworks,
                e.UserCentralizedSettings.TrustedWifiNetworks?.IsEnforced ?? false);

            return _cache.IsForcedRemotely;
        }

        protected override Task<TrustedNetworksInfo> GetForcedValue(
            Domain.User.Events.UserCentralizedSettingsChangedEvent e)
        {
            // IsForcedFromRemoteSettingsEvent runs twice and refreshes the cache each time; when
            // enforced, local SSIDs are dropped. Example: enforced with networks [N1] gives local
            // [], remote [N1], forced true. A missing network list becomes empty in the
            // constructor.
            return Task.FromResult(_cache = new TrustedNetworksInfo(
                IsForcedFromRemoteSettingsEvent(e) ? Array.Empty<string>() : _cache.LocalNetworks,
                ForcedNetworks(e),
                IsForcedFromRemoteSettingsEvent(e)));
        }

        private static IEnumerable<RemoteWiFiInfo> ForcedNetworks(
            Domain.User.Events.UserCentralizedSettingsChangedEvent e)
        {
            return e.UserCentralizedSettings.TrustedWifiNetworks?.Networks;
        }

        protected override List<string> ConvertToInternal(TrustedNetworksInfo externalValue)
        {
            // Only local SSIDs are persisted; remote networks and enforcement live only in _cache.
            return externalValue.LocalNetworks.ToList();
        }

        protected override Task<TrustedNetworksInfo> ConvertToExternal(List<string> internalValue)
        {
            // The result is also written to _cache, so later remote events keep these local
            // networks.
            return Task.FromResult(_cache = new TrustedNetworksInfo(
                internalValue,
                _cache.RemoteNetworks,
                _cache.IsForcedRemotely));
        }

        protected override async Task<Option<List<string>>> GetUserValue()
        {
            return await GetValueFromRepository();
        }

        private void ResetState()
        {
            _cache = new TrustedNetworksInfo(Array.Empty<string>(), Array.Empty<RemoteWiFiInfo>(), false);
        }
    }
}
