/*
 * Client for a B2B authentication API built on the SDK's AuthenticationManager: it lists an
 * organization's sign-in methods, starts password, MFA-code and OAuth-exchange logins, fetches
 * OAuth start data and MFA configuration, requests an MFA SMS, and signs out. Each of the three
 * login variants builds a form-encoded POST and hands it to LoginInternal, while the other
 * requests go through the inherited Get and Send with a matching deserializer. The MFA code login
 * and the SMS request both read the _mfaToken field, which has to be set before either is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.ApiFormats;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Managers.Authentication;
using Newtonsoft.Json;
using CalsaTra.Common.Domain.Exceptions;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Exceptions;
using CalsaTra.Infrastructure.Api.Mappers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public partial class B2BAuthenticationApi : AuthenticationManager<TokensWith2Fa>, IB2BAuthenticationApi
    {
        /// <summary>
        /// Passed to each DefaultExceptionMapDeserializer and used for the warning when token
        /// revocation fails.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Token for the second login step; LoginMfa and SendMfaSms throw InvalidOperationException
        /// while it is null.
        /// </summary>
        private string _mfaToken;

        public B2BAuthenticationApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory, ILog log) : base(configuration, tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
        }

        public async Task<IEnumerable<AuthenticationMethodType>> GetAuthenticationMethods(string organizationId, CancellationToken cancellationToken = default)
        {
            // A null organizationId throws ArgumentNullException while the query dictionary is
            // built, so no request is sent.
            var response = await Get<IEnumerable<AuthenticationMethod>>("/v1/authentication-methods", new Dictionary<string, string>
            {
                { "organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId)) },
            }, new DefaultExceptionMapDeserializer<IEnumerable<AuthenticationMethod>>(_log), cancellationToken);

            // Keeps only the method type of each returned entry and copies them into an array, so
            // the result is not re-evaluated on later enumeration.
            return response.Select(am => am.Method).ToArray();
        }

        public Task Login(string organizationId, string email, SecureString password, CancellationToken cancellationToken = default)
        {
            // The password stays a SecureString in its own dictionary, apart from the plain
            // fields; the arguments are null-checked password first, then organization and email,
            // before anything is sent.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContentWithSecureString(new Dictionary<string, SecureString>
                {
                    { "password", password ?? throw new ArgumentNullException(nameof(password)) },
                }, new Dictionary<string, string>
                {
                    { "organization", organizationId ?? throw new ArgumentNullException(nameof(organizationId)) },
                    { "email", email ?? throw new ArgumentNullException(nameof(email)) }
                })
            };
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public Task LoginMfa(string verificationCode, MfaType mfaType, CancellationToken cancellationToken = default)
        {
            // Posts to the same token endpoint as Login but with the stored MFA token, the code
            // and the lowercased MfaType member name as method; a missing MFA token is reported
            // before a null code.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v1/tokens")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "2fa_token", _mfaToken ?? throw new InvalidOperationException("Mfa token is not set") },
                    { "code", verificationCode ?? throw new ArgumentNullException(nameof(verificationCode)) },
                    { "method", mfaType.ToString().ToLower() }
                })
            };
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public Task LoginWithOAuth(string exchangeToken, byte[] secret, CancellationToken cancellationToken = default)
        {
            // exchangeToken is sent as given without a null check, and the secret is
            // Base64-encoded as the verifier; a null secret makes Convert.ToBase64String throw
            // ArgumentNullException.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v2/oauth/exchange")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "exchange_token", exchangeToken },
                    { "verifier", Convert.ToBase64String(secret) }
                })
            };
            return LoginInternal(httpRequestMessage, cancellationToken);
        }

        public Task<OAuthInfo> GetOAuthInfo(string organizationId, AuthenticationProvider authenticationProvider, byte[] secretHash, CancellationToken cancellationToken = default)
        {
            // The provider enum is rendered with the client's JSON settings; when that yields a
            // JSON string such as "x" with its quotes, Trim strips them so the bare value x goes
            // into the form.
            var providerString = JsonConvert.SerializeObject(authenticationProvider, ClientApiFormats.JsonSettings).Trim('"');
            
            // platform and target are fixed values; secretHash goes Base64-encoded as challenge,
            // while LoginWithOAuth sends the raw secret as verifier.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/v2/oauth")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "method", providerString },
                    { "platform", "windows" },
                    { "organization_identifier", organizationId ?? throw new ArgumentNullException(nameof(organizationId)) },
                    { "target", "platform" },
                    { "challenge", Convert.ToBase64String(secretHash) }
                })
            };
            
            // Unlike the login requests, the response is returned to the caller as OAuthInfo
            // rather than passed to LoginInternal.
            return Send<OAuthInfo>(httpRequestMessage, new DefaultExceptionMapDeserializer<OAuthInfo>(_log), cancellationToken);
        }

        public async Task<List<Domain.Api.Models.MfaConfigurationItem>> GetMfaConfiguration(string mfaToken, CancellationToken cancellationToken = default)
        {
            // The token is part of the path and no query parameters are sent; the SDK model list
            // is then converted to domain models by MfaConfigurationMapper.
            var response = await Get<List<Models.MfaConfigurationItem>>($"/v1/2fa/configuration/{mfaToken}", null, new DefaultExceptionMapDeserializer<List<Models.MfaConfigurationItem>>(_log), cancellationToken);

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

            // Nothing from the response is returned to the caller; EmptyResponseDeserializer
            // stands in for a model deserializer.
            return Send<EmptyResponse>(httpRequestMessage, new EmptyResponseDeserializer(), cancellationToken);
        }

        public async Task SignOut()
        {
            // The revocation is sent with the stored tokens before they are deleted; they are
            // deleted even when it fails.
            try
            {
                await InvalidateTokens();
            }
            finally
            {
                await Logout();
            }
        }

        private async Task InvalidateTokens()
        {
            try
            {
                // SignOut takes no cancellation token, so the revocation request is sent with the
                // default one and cannot be cancelled.
                await Send<EmptyResponse>(new HttpRequestMessage(HttpMethod.Delete, "/v1/tokens"),
                    new EmptyResponseDeserializer(), default);
            }
            catch (DomainException e)
            {
                // Only DomainException is swallowed and logged; any other exception still
                // propagates to SignOut, whose finally block runs Logout regardless.
                _log.Warn("Exception while invalidating tokens during logout", e);
            }
        }
    }
}
