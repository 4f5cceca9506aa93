/*
 * Immutable snapshot of locally trusted SSIDs, the remotely supplied networks and whether remote
 * enforcement is on. Null inputs become empty sequences, so consumers never enumerate null.
 * Equality ignores element order: both sides are sorted by their string form and then compared
 * element by element. This lets setting-change checks treat a reordered list as unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Domain.Api.Models;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    public class TrustedNetworksInfo
    {
        public TrustedNetworksInfo(
            IEnumerable<string> localNetworks,
            IEnumerable<RemoteWiFiInfo> remoteNetworks,
            bool isForcedRemotely)
        {
            LocalNetworks = localNetworks ?? Array.Empty<string>();
            RemoteNetworks = remoteNetworks ?? Array.Empty<RemoteWiFiInfo>();
            IsForcedRemotely = isForcedRemotely;
        }

        public IEnumerable<string> LocalNetworks { get; }

        public IEnumerable<RemoteWiFiInfo> RemoteNetworks { get; }

        public bool IsForcedRemotely { get; }

        public override bool Equals(object obj)
        {
            if (!(obj is TrustedNetworksInfo other))
            {
                return false;
            }

            // Example: local ["b","a"] equals local ["a","b"] when the other fields match, because
            // both are sorted before SequenceEqual.
            return IsForcedRemotely == other.IsForcedRemotely &&
                   Sorted(LocalNetworks).SequenceEqual(Sorted(other.LocalNetworks)) &&
                   Sorted(RemoteNetworks).SequenceEqual(Sorted(other.RemoteNetworks));
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(
                IsForcedRemotely,
                LocalNetworks.GetIEnumerableHashCode(),
                RemoteNetworks.GetIEnumerableHashCode());
        }

        private static IEnumerable<T> Sorted<T>(IEnumerable<T> values)
        {
            // Ordinal sort by ToString; null elements have a null key and sort first, and the
            // order of RemoteWiFiInfo items depends on its ToString.
            return values.OrderBy(value => value?.ToString(), StringComparer.Ordinal);
        }
    }
}
