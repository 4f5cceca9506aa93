/*
 * Always-on VPN state event with no fields of its own; it supersedes any earlier state event.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class AlwaysOnVpnTemporaryOffAllowedEvent : AlwaysOnVpnStateBase
    {
    }
}
