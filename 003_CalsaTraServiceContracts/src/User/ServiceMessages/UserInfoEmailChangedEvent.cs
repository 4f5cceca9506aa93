using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.User.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class UserInfoEmailChangedEvent : IServiceMessage
    {
        public string Email { get; set; }
    }
}
