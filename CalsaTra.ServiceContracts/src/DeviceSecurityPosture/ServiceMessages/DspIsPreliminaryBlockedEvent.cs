using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.DeviceSecurityPosture.ServiceMessages
{
    /// <summary>
    /// Notifies about a preliminary DSP status change: either blocking or unblocking
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DspIsPreliminaryBlockedEvent : IServiceMessage
    {
        /// <summary>
        /// True means preliminarily blocked and false means unblocked. This event can be superseded
        /// by DspIsBlockedChangedEvent.
        /// </summary>
        public bool NewValue { get; set; }
    }
}
