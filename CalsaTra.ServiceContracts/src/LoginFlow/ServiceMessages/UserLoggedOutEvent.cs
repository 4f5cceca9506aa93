using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    /// <summary>
    /// This event has no payload.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserLoggedOutEvent : IServiceMessage
    {
    }
}
