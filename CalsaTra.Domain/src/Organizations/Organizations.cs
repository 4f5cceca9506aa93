/*
 * Fetches an organization's authentication methods from the API and drops every Unknown entry
 * before returning them.
 */
using System.Threading;
using System.Threading.Tasks;

using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using System.Collections.Generic;
using System.Linq;

namespace CalsaTra.Domain.Organizations
{
    public class Organizations : IOrganizations
    {
        private readonly IOrganizationsApi _organizationsApi;
        
        public Organizations(IOrganizationsApi organizationsApi)
        {
            _organizationsApi = organizationsApi;
        }
        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default)
        {
            var authenticationMethods = await _organizationsApi.GetAuthenticationMethods(organizationId, cancellationToken);
            // The filter is deferred and reruns each time the caller enumerates the result; for
            // example, three methods with one Unknown yield two.
            return authenticationMethods.Where(am => am != AuthenticationMethodType.Unknown);
        }
    }
}
