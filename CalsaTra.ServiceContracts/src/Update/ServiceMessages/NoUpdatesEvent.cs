using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.Update.ServiceMessages
{
    /// <summary>
    /// This event has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NoUpdatesEvent : IServiceMessage
    {
    }
}
