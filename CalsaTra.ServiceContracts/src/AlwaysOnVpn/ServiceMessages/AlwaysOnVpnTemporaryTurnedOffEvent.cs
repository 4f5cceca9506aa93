/*
 * State event with no fields of its own; it uses the inherited EndsAtUtc and TimeLeftAt from the
 * timed base.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class AlwaysOnVpnTemporaryTurnedOffEvent : TimedAlwaysOnVpnStateBase
    {
    }
}
