/*
 * Builds the list of networks to match: only the remote networks when enforcement is on, otherwise
 * the remote networks followed by the local SSIDs.
 */
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Domain.Api.Models;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings.TrustedNetworks
{
    public static class TrustedNetworksInfoExtensions
    {
        public static List<RemoteWiFiInfo> ToMatchList(this TrustedNetworksInfo info)
        {
            var remoteNetworks = info.RemoteNetworks.ToList();

            if (info.IsForcedRemotely)
            {
                return remoteNetworks;
            }

            var matchList = new List<RemoteWiFiInfo>();

            matchList.AddRange(remoteNetworks);
            // Local SSIDs become RemoteWiFiInfo with only Ssid set; for example, remote [A] and
            // local ["home"] give [A, {Ssid="home"}].
            matchList.AddRange(info.LocalNetworks.Select(ssid => new RemoteWiFiInfo { Ssid = ssid }));

            return matchList;
        }
    }
}
