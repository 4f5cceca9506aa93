/*
 * Declares asynchronous sign-in operations: password login for an organization, a separate MFA
 * verification step, OAuth info lookup and OAuth login, sign-out, and queries for the available
 * authentication methods and MFA configuration.
 */
using CalsaTra.Domain.Api.Models;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Domain.Api
{
    public interface IB2BAuthenticationApi
    {
        Task Login(string organizationId, string email, SecureString password,
            CancellationToken cancellationToken = default);

        Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default);

        /// <summary>
        /// SignOut is the only member here that takes no cancellation token.
        /// </summary>
        Task SignOut();

        Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider,
            byte[] secretHash, CancellationToken cancellationToken = default);

        Task LoginWithOAuth(string exchangeToken, byte[] secret, CancellationToken cancellationToken = default);

        Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the parameterless GetMfaConfiguration in IB2BUserApi, this one needs an MFA token
        /// and returns a plain list, not one wrapped in Expiring.
        /// </summary>
        Task<List<MfaConfigurationItem>> GetMfaConfiguration(string mfaToken,
            CancellationToken cancellationToken = default);

        Task SendMfaSms(CancellationToken cancellationToken = default);
    }
}
