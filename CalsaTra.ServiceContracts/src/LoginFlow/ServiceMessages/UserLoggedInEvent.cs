using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.ServiceMessages
{
    /// <summary>
    /// Tells the app the user is signed in to the organization, and whether the sign-in was online.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserLoggedInEvent : IServiceMessage
    {
        public string OrganizationId { get; set; }
        public bool IsLoginOnline { get; set; }
    }
}
