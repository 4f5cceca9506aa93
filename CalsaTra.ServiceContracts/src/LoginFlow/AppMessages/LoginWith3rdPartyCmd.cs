using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// The reply comes once the user has finished signing in on the provider's page.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LoginWith3rdPartyCmd : IAppCommand, IWaitsForUserInteraction
    {
        public string OrganizationId { get; set; }
        public AuthenticationProvider AuthenticationProvider { get; set; }
    }
}
