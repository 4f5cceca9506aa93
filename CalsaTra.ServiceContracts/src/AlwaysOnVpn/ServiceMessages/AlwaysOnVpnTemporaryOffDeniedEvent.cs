/*
 * State event whose only data is the inherited EndsAtUtc time, read through TimeLeftAt in the
 * timed base.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.AlwaysOnVpn.State;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class AlwaysOnVpnTemporaryOffDeniedEvent : TimedAlwaysOnVpnStateBase
    {
    }
}
