using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    /// <summary>
    /// Tells the app the signed-in user's email address.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserInfoEmailChangedEvent : IServiceMessage
    {
        public string Email { get; set; }
    }
}
