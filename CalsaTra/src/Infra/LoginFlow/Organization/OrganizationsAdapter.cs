/*
 * Queries the service for the authentication methods an organization offers and translates each
 * service contract value into the app's own AuthenticationMethodType. The query is awaited first
 * and the results are then mapped into a concrete list, so a mapping error surfaces from the
 * awaited task rather than later, when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Infra.ServiceCommunication;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;

namespace CalsaTra.Infra.LoginFlow.Organization
{
    /// <summary>
    /// Asks the service which sign-in methods an organization offers.
    /// </summary>
    public class OrganizationsAdapter : IOrganizations
    {
        private readonly IMessagingClient _messagingClient;

        public OrganizationsAdapter(IMessagingClient messagingClient)
        {
            _messagingClient = messagingClient;
        }

        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default)
        {
            var methods = await _messagingClient.Query<GetAuthenticationMethodsQuery, ServiceContracts.LoginFlow.AuthenticationMethodType[]>(
                new GetAuthenticationMethodsQuery { OrganizationId = organizationId }, cancellationToken);

            // An empty array from the service gives an empty list.
            return methods.Select(Map).ToList();
        }

        /// <summary>
        /// Unknown is mapped like the other members, so it reaches callers as a value. Only values
        /// outside the seven listed throw NotImplementedException, and the whole call then fails
        /// rather than skipping that one method.
        /// </summary>
        private static AuthenticationMethodType Map(ServiceContracts.LoginFlow.AuthenticationMethodType method)
        {
            return method switch
            {
                ServiceContracts.LoginFlow.AuthenticationMethodType.Unknown => AuthenticationMethodType.Unknown,
                ServiceContracts.LoginFlow.AuthenticationMethodType.Google => AuthenticationMethodType.Google,
                ServiceContracts.LoginFlow.AuthenticationMethodType.EmailPassword => AuthenticationMethodType.EmailPassword,
                ServiceContracts.LoginFlow.AuthenticationMethodType.AzureAd => AuthenticationMethodType.AzureAd,
                ServiceContracts.LoginFlow.AuthenticationMethodType.Okta => AuthenticationMethodType.Okta,
                ServiceContracts.LoginFlow.AuthenticationMethodType.OneLogin => AuthenticationMethodType.OneLogin,
                ServiceContracts.LoginFlow.AuthenticationMethodType.Jumpcloud => AuthenticationMethodType.Jumpcloud,
                _ => throw new NotImplementedException($"Could not map {method}.")
            };
        }
    }
}
