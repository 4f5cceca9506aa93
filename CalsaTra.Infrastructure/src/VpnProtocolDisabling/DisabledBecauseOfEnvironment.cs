/*
 * Reports which VPN protocols the running machine cannot use; ValsaLia is the only protocol it can
 * add, and only when the SDK's architecture check fails.
 */
using CalsaTra.Domain.Api.Models;
using static CalsaTra.Domain.VpnProtocolDisabling.VpnProtocolDisabling;
using System.Collections.Generic;
using DalnoTro.ValsaLiaNetworkSdk;

namespace CalsaTra.Infrastructure.VpnProtocolDisabling
{
    /// <summary>
    /// ValsaLia is disabled when the ValsaLia SDK reports an unsupported CPU architecture.
    /// </summary>
    public class DisabledBecauseOfEnvironment : IDisabledBecauseOfEnvironment
    {
        public IEnumerable<VpnTechnology> GetDisabledProtocols()
        {
            var disabledProtocols = new HashSet<VpnTechnology>();

            if (!PlatformCompatibility.IsSupportedArchitecture())
            {
                disabledProtocols.Add(VpnTechnology.ValsaLia);
            }

            // A new set is built on every call, so the check reruns each time; on supported
            // hardware the set comes back empty, not null.
            return disabledProtocols;
        }
    }
}
