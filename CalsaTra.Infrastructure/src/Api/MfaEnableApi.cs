/*
 * Runs two-factor enrollment for the current user over the client API, for both TOTP and SMS. Each
 * flow has two steps. GetTotpSecret fetches a token string and VerifyTotp posts a secret back with
 * the user's code; GetSmsCode posts a phone number and VerifySms posts the code the user received.
 * Both verify methods share VerifyMfaSetup, which picks the endpoint from the MfaType name and
 * returns the list of strings that MfaVerifyResponseDeserializer produces.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// One class implements both enrollment interfaces, so a single instance can serve either flow.
    /// </summary>
    public class MfaEnableApi : ManagerBase<TokensWith2Fa>, IMfaEnableTotpApi, IMfaEnableSmsApi
    {
        private readonly Common.Domain.Log.ILog _log;

        public MfaEnableApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            Common.Domain.Log.ILog log)
            : base(
                configuration,
                new Uri(configuration.BaseApiUrl),
                tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension,
                customHandlersFactory)
        {
            this._log = log;
        }

        /// <summary>
        /// Sends a GET to the TOTP token endpoint and returns only the Token field of the decoded
        /// TotpSetup.
        /// </summary>
        public async Task<string> GetTotpSecret(CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/v1/users/current/2fa/totp/token");

            var response = await Send<TotpSetup>(
                    request,
                    new DefaultExceptionMapDeserializer<TotpSetup>(this._log),
                    cancellationToken);

            return response.Token;
        }

        /// <summary>
        /// Posts the code together with the secret under the form key token. The caller supplies
        /// the secret, because this class keeps no state between GetTotpSecret and this call.
        /// </summary>
        public Task<List<string>> VerifyTotp(
            string totpSecret,
            string verificationCode,
            CancellationToken cancellationToken = default)
        {
            return VerifyMfaSetup(
                MfaType.Totp,
                verificationCode,
                "token",
                totpSecret,
                cancellationToken);
        }

        /// <summary>
        /// Posts the phone number as the form field phone_no. The response is read with
        /// EmptyResponseDeserializer, so the finished task is all the caller gets back.
        /// </summary>
        public async Task GetSmsCode(
            string phoneNumber,
            CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                "/v1/users/current/2fa/sms/verification")
            {
                Content = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        { "phone_no", phoneNumber },
                    }),
            };

            await Send<EmptyResponse>(
                    request,
                    new EmptyResponseDeserializer(),
                    cancellationToken);
        }

        /// <summary>
        /// Sends only the code: the additional key stays null, so no extra form field is added.
        /// </summary>
        public Task<List<string>> VerifySms(
            string verificationCode,
            CancellationToken cancellationToken = default)
        {
            return VerifyMfaSetup(
                MfaType.Sms,
                verificationCode,
                cancellationToken: cancellationToken);
        }

        private async Task<List<string>> VerifyMfaSetup(
            MfaType mfaType,
            string verificationCode,
            string additionalContentKey = null,
            string additionalContentValue = null,
            CancellationToken cancellationToken = default)
        {
            // The path comes from the lower-cased enum name, e.g. MfaType.Totp gives
            // /v1/users/current/2fa/totp and MfaType.Sms gives /v1/users/current/2fa/sms.
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                $"/v1/users/current/2fa/{mfaType.ToString().ToLower()}");

            var content = new Dictionary<string, string>
            {
                { "code", verificationCode },
            };
            // The extra field is added only when a key is given, and its value may still be null.
            // A key of code would make Dictionary.Add throw, since code is already present.
            if (additionalContentKey != null)
            {
                content.Add(additionalContentKey, additionalContentValue);
            }

            request.Content = new FormUrlEncodedContent(content);

            // MfaVerifyResponseDeserializer decodes the response into a list of strings, which is
            // returned as is.
            var response = await Send<List<string>>(
                    request,
                    new MfaVerifyResponseDeserializer(_log),
                    cancellationToken);

            return response;
        }
    }
}
