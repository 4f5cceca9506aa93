/*
 * Authentication contract covering password login, OAuth info lookup and login, 2FA configuration,
 * SMS code sending, code verification and sign-out.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;
using System.Security;

namespace CalsaTra.Domain.Api
{
    public interface IAuthenticationApi
    {
        Task Login(string organizationId, string email, SecureString password, CancellationToken cancellationToken = default);

        /// <summary>
        /// The OAuth info call takes a hash of the secret, while LoginWithOAuth takes the raw
        /// secret bytes.
        /// </summary>
        Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider, byte[] secretHash, CancellationToken cancellationToken = default);
        Task LoginWithOAuth(string exchangeToken, byte[] secret, CancellationToken cancellationToken = default);

        Task<List<MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken = default);
        Task SendMfaSms(CancellationToken cancellationToken = default);
        Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default);
        /// <summary>
        /// The only member without a cancellation token; its flag defaults to false.
        /// </summary>
        Task SignOut(bool isRemoteInitiated = false);
    }
}
