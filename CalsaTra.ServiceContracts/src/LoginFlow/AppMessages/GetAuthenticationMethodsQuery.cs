using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.LoginFlow.AppMessages
{
    /// <summary>
    /// Returns the sign-in methods the organization offers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GetAuthenticationMethodsQuery : IAppQueryRequest<AuthenticationMethodType[]>
    {
        public string OrganizationId { get; set; }
    }
}
