using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Organizations
{
    /// <summary>
    /// Gives the sign-in methods an organisation offers.
    /// </summary>
    public interface IOrganizations
    {
        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default);
    }
}
