/*
 * Abstract base for VPN error events, holding an optional connection attempt that is exposed under
 * the name Server.
 */
using CalsaTra.Domain.Vpn.Models;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Vpn.Events
{
    public abstract class VpnErrorOccurredEvent
    {
        protected VpnErrorOccurredEvent(Option<ConnectionAttemptInfo> connectionAttemptInfo)
        {
            Server = connectionAttemptInfo;
        }

        public Option<ConnectionAttemptInfo> Server { get; }
    }
}
