using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    /// <summary>
    /// This event has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PrivacyPolicyRequestedEvent : IServiceMessage
    {
    }
}
