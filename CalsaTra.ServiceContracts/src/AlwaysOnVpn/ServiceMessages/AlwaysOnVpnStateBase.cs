/*
 * Base for the always-on VPN state events, each carrying an IsForced flag.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public abstract class AlwaysOnVpnStateBase : IServiceMessage, ISupersedeResendable
    {
        public bool IsForced { get; set; }

        /// <summary>
        /// Returns true for any event derived from this base, including the timed ones, so a newer
        /// state replaces an older one.
        /// </summary>
        public bool IsSuperseding(IServiceMessage message) => message is AlwaysOnVpnStateBase;
    }
}
