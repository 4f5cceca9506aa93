/*
 * Asks the authentication service which authentication methods an organization allows, sending the
 * organization id as a query parameter and keeping only each record's method type. Unlike the
 * other API managers here, its base address is configuration.BaseAuthUrl. It uses the same token
 * and exception-map extensions as the others.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DomainApi = CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class OrganizationsApi : ManagerBase<TokensWith2Fa>, DomainApi.IOrganizationsApi
    {
        private readonly ILog _log;
        
        public OrganizationsApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            ILog log)
            : base(configuration, new System.Uri(configuration.BaseAuthUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId,
            CancellationToken cancellationToken = default)
        {
            // A null organizationId throws ArgumentNullException while the query dictionary is
            // being built, before any request is sent.
            var methods = await Get<IEnumerable<AuthenticationMethod>>(
                $"/v1/authentication-methods",
                new Dictionary<string, string>
                {
                    { "organization", organizationId ?? throw new System.ArgumentNullException(nameof(organizationId)) }
                },
                new DefaultExceptionMapDeserializer<IEnumerable<AuthenticationMethod>>(_log),
                cancellationToken);

            // ToArray runs the projection once, so the caller gets a concrete array. Enumerating
            // it again does not repeat the Select over the response records.
            return methods.Select(am => am.Method).ToArray();
        }
    }
}
