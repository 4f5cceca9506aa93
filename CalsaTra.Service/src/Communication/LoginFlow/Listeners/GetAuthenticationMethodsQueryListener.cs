/*
 * Answers the app's GetAuthenticationMethodsQuery with the organization's authentication methods.
 * Subscribe registers the handler as a query that returns a reply. The handler fetches domain
 * method types from IOrganizations through the inherited RunOnMainThread, then maps each one to
 * the contract enum before returning the array.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.MainThread;
using CalsaTra.Domain.Organizations;
using CalsaTra.Service.Communication.AppMessagesHandling;
using CalsaTra.ServiceContracts.LoginFlow;
using CalsaTra.ServiceContracts.LoginFlow.AppMessages;
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.Service.Communication.LoginFlow.Listeners
{
    public class GetAuthenticationMethodsQueryListener : ExceptionLoggingContextualNcpListenerBase
    {
        private readonly IOrganizations _organizations;

        public GetAuthenticationMethodsQueryListener(IOrganizations organizations, IMainThread mainThread, 
            ILog log, IMessagingServer messagingServer) : base(mainThread, log, messagingServer)
        {
            _organizations = organizations;
        }

        /// <summary>
        /// The mapping runs after the awaited call, not inside the delegate passed to
        /// RunOnMainThread. The result keeps the order that IOrganizations returns, with one entry
        /// per element.
        /// </summary>
        public async Task<AuthenticationMethodType[]> GetAuthenticationMethods(GetAuthenticationMethodsQuery query)
        {
            // Because it uses CancellationToken.None, this lookup cannot be cancelled from here.
            var methods = await RunOnMainThread(() => _organizations.GetAuthenticationMethods(query.OrganizationId, CancellationToken.None),
                nameof(GetAuthenticationMethods));

            return methods.Select(t => Map(t)).ToArray();
        }

        protected override void Subscribe(IMessagingServer messaging)
        {
            messaging.Subscribe<GetAuthenticationMethodsQuery, AuthenticationMethodType[]>(GetAuthenticationMethods);
        }

        /// <summary>
        /// Maps one enum onto the other by member name; for example, the domain Okta becomes the
        /// contract Okta.
        /// </summary>
        private AuthenticationMethodType Map(CalsaTra.Domain.Api.Models.AuthenticationMethodType t)
        {
            switch (t)
            {
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.Unknown: 
                    return AuthenticationMethodType.Unknown;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.Google: 
                    return AuthenticationMethodType.Google;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.EmailPassword:
                    return AuthenticationMethodType.EmailPassword;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.AzureAd:
                    return AuthenticationMethodType.AzureAd;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.Okta: 
                    return AuthenticationMethodType.Okta;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.OneLogin:
                    return AuthenticationMethodType.OneLogin;
                case CalsaTra.Domain.Api.Models.AuthenticationMethodType.Jumpcloud:
                    return AuthenticationMethodType.Jumpcloud;
                // A domain value with no case here throws NotImplementedException. That fails the
                // whole query rather than dropping the one value.
                default:
                    throw new System.NotImplementedException($"Can't map {t} to {typeof(AuthenticationMethodType)}.");
            }
        }
    }
}
