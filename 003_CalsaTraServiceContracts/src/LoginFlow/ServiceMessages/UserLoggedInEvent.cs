using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    [ExcludeFromCodeCoverage]
    public class UserLoggedInEvent : IServiceMessage
    {
        public string OrganizationId { get; set; }
        public bool IsLoginOnline { get; set; }
    }
}
