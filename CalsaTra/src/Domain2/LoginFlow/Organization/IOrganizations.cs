/*
 * Asynchronously looks up the authentication methods an organization ID supports, returned as
 * AuthenticationMethodType values, with optional cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain2.LoginFlow.Organization
{
    public interface IOrganizations
    {
        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default);
    }
}
