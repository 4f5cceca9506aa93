using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.DeviceSecurityPosture.ServiceMessages
{
    /// <summary>
    /// Notifies about a DSP status change: either blocking or unblocking
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DspIsBlockedChangedEvent : IServiceMessage, ISupersedeResendable
    {
        public bool NewValue { get; set; }

        /// <summary>
        /// Only preliminary events are superseded, so an earlier DspIsBlockedChangedEvent is not
        /// replaced by a newer one.
        /// </summary>
        public bool IsSuperseding(IServiceMessage message) => message is DspIsPreliminaryBlockedEvent;
    }
}
