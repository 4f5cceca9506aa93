using System;
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.AlwaysOnVpn.ServiceMessages;

namespace CalsaTra.ServiceContracts.AlwaysOnVpn.State
{
    [ExcludeFromCodeCoverage]
    public abstract class TimedAlwaysOnVpnStateBase : ServiceMessages.AlwaysOnVpnStateBase
    {
        public DateTime EndsAtUtc { get; set; }

        /// <summary>
        /// <para>Calculates the time left until the auto reset action to the state.</para>
        /// </summary>
        /// <param name="nowUtc">Current UTC time.</param>
        /// <returns>
        /// Time left until the auto reset action if <see cref="EndsAtUtc"/> is in the future; otherwise,
        /// returns <see cref="TimeSpan.Zero"/> if the auto reset time has already passed.
        /// </returns>
        public TimeSpan TimeLeftAt(DateTime nowUtc)
        {
            // If EndsAtUtc is 12:05 and now is 12:00, this returns 5 minutes. If now is 12:10, it
            // returns zero and never a negative value. The DateTime comparison ignores Kind, so
            // both values must be UTC.
            return EndsAtUtc > nowUtc ? (EndsAtUtc - nowUtc) : TimeSpan.Zero;
        }
    }
}
