using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Api
{
    /// <summary>
    /// Fetches the sign-in methods an organisation offers.
    /// </summary>
    public interface IOrganizationsApi
    {
        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default);
    }
}
