/*
 * Handles sign-in and sign-out against the server's token and OAuth endpoints. Password sign-in,
 * OAuth exchange and second-factor sign-in all run through LoginInternal. When the server demands
 * a second factor, LoginInternal stores the token from MustEnterMfaException in _mfaToken and
 * rethrows it. The caller must catch it and then call SendMfaSms or LoginMfa, which read that
 * stored token. _mfaToken is never cleared here, so later MFA calls reuse the last token captured.
 * GetMfaConfiguration instead takes its token as an argument. SignOut revokes the tokens remotely
 * unless told otherwise, then always logs out locally.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Authentication;
using Newtonsoft.Json;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Domain.Exceptions.RemoteError;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Mappers;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Common.Domain.Log;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Melranex.DependencyInjection.Attributes;
using DalnoTro.ClientApiSdk.Extensions.Custom;

namespace CalsaTra.Infrastructure.Api
{
    public class AuthenticationApi : AuthenticationManager<TokensWith2Fa>, IAuthenticationApi
    {
        private readonly ILog _log;
        /// <summary>
        /// The token of the last sign-in that asked for a second factor; SendMfaSms and LoginMfa
        /// throw InvalidOperationException while it is still null.
        /// </summary>
        private string _mfaToken;

        public AuthenticationApi([NotNull] Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            ILog log)
            : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        public Task Login(
            [NotNull] string organizationId,
            [NotNull] string email,
            [NotNull] SecureString password,
            CancellationToken cancellationToken = default)
        {
            // Login is not async, so a null argument throws ArgumentNullException directly to the
            // caller while the request is built, rather than as a faulted Task. The password
            // travels in its own SecureString dictionary, kept apart from the plain organization
            // and email fields.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContentWithSecureString(
                    new Dictionary<string, SecureString>
                    {
                        { "password", password ?? throw new ArgumentNullException(nameof(password)) }
                    },
                    new Dictionary<string, string>
                    {
                        { "organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId)) },
                        { "email", email ?? throw new ArgumentNullException(nameof(email)) }
                    })
            };
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public Task<OAuthInfo> GetOAuthInfo(
            [NotNull] string organizationId,
            AuthenticationProvider authenticationProvider,
            byte[] secretHash,
            CancellationToken cancellationToken = default)
        {
            // Turns the enum into its wire name using the client's JSON settings and strips the
            // surrounding quotes. For example, a serialized "\"abc\"" becomes abc. If the settings
            // write the enum as a number, Trim finds no quotes and leaves the digits.
            var method = JsonConvert.SerializeObject(authenticationProvider, ClientApiFormats.JsonSettings).Trim('"');
            // Convert.ToBase64String throws ArgumentNullException when secretHash is null, and a
            // null organizationId throws here too, both before sending.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v2/oauth")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "method", method },
                    { "platform", "windows" },
                    { "organization_identifier", organizationId ?? throw new ArgumentNullException(nameof(organizationId)) },
                    { "target", "platform" },
                    { "challenge", Convert.ToBase64String(secretHash) }
                })
            };
            // This goes through Send rather than LoginInternal, so it fetches OAuth info without
            // signing in or capturing any MFA token.
            return Send(httpRequestMessage,
                new DefaultExceptionMapDeserializer<OAuthInfo>(_log),
                cancellationToken);
        }

        public Task LoginWithOAuth(string exchangeToken,
            byte[] secret,
            CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v2/oauth/exchange")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "exchange_token",  exchangeToken},
                    { "verifier", Convert.ToBase64String(secret) }
                })
            };
            // Because this goes through LoginInternal, a second-factor demand after an OAuth
            // exchange also sets _mfaToken.
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public async Task<List<CalsaTra.Domain.Api.Models.MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken = default)
        {
            List<Api.Models.MfaConfigurationItem> response = await Get<List<Api.Models.MfaConfigurationItem>>(
                $"/v1/2fa/configuration/{mfaToken}",
                deserializer: new DefaultExceptionMapDeserializer<List<Api.Models.MfaConfigurationItem>>(_log),
                cancellationToken: cancellationToken);
            // MfaConfigurationMapper converts the infrastructure models into the domain
            // MfaConfigurationItem list that callers receive.
            return MfaConfigurationMapper.Map(response);
        }

        public Task SendMfaSms(CancellationToken cancellationToken = default)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/2fa/sms")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "2fa_token", _mfaToken ?? throw new InvalidOperationException("Mfa token is not set") }
                })
            };
            // The response body is ignored; only success or a mapped exception matters.
            return Send(httpRequestMessage, new EmptyResponseDeserializer(), cancellationToken);
        }

        public Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default)
        {
            // This posts to the same /v1/tokens endpoint as Login. The method field is the
            // lower-cased enum member name, so a member named AbcDef would be sent as abcdef.
            // Since it also uses LoginInternal, a further MFA demand overwrites _mfaToken with the
            // new token.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "2fa_token", _mfaToken ?? throw new InvalidOperationException("Mfa token is not set") },
                    { "code", verificationCode ??  throw new ArgumentNullException(nameof(verificationCode)) },
                    { "method", mfaType.ToString().ToLower() }
                })
            };
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public async Task SignOut(bool isRemoteInitiated = false)
        {
            // The revocation is sent with the stored tokens before they are deleted; they are
            // deleted even when it fails.
            try
            {
                // When the sign-out was started remotely, no revocation request is sent, but
                // Logout in the finally block still runs.
                if (!isRemoteInitiated)
                {
                    await InvalidateTokens();
                }
            }
            finally
            {
                await Logout();
            }
        }

        /// <summary>
        /// Only MustEnterMfaException is intercepted; every other exception passes through
        /// untouched. The bare throw keeps the original stack trace, so callers still see the MFA
        /// demand.
        /// </summary>
        private async Task LoginInternal(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken)
        {
            try
            {
                await Send(httpRequestMessage,
                    new DefaultExceptionMapDeserializer<TokensWith2Fa>(_log),
                    cancellationToken);
            }
            catch (MustEnterMfaException e)
            {
                _mfaToken = e.MfaToken;
                throw;
            }
        }

        /// <summary>
        /// A DomainException is logged as a warning and swallowed so that SignOut continues. Other
        /// exception types propagate, although SignOut's finally still runs Logout. No cancellation
        /// token is passed.
        /// </summary>
        private async Task InvalidateTokens()
        {
            try
            {
                await Send(new HttpRequestMessage(HttpMethod.Delete, "/v1/tokens"), new EmptyResponseDeserializer());
            }
            catch (DomainException e)
            {
                _log.Warn("Exception while invalidating tokens during logout", e);
            }
        }
    }
}
