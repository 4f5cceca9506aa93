/*
 * Turns off one second-factor method for the current user by sending an HTTP DELETE to the API
 * base address. A verification code and its type go in request headers to prove identity. The
 * response body is read with EmptyResponseDeserializer, and the returned Task completes when Send
 * does.
 */
using System;
using System.Net.Http;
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
    public class MfaDisableApi : ManagerBase<TokensWith2Fa>, IMfaDisableApi
    {
        public MfaDisableApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory) : base(configuration, new Uri(configuration.BaseApiUrl),
            tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        public System.Threading.Tasks.Task DisableMfaMethod(MfaType mfaType, string verificationCode, VerificationType verificationType)
        {
            // The MFA enum member's name, lowercased, becomes the last path segment. ToLower uses
            // the current culture's casing rules.
            var req = new HttpRequestMessage(System.Net.Http.HttpMethod.Delete, $"/v2/users/current/2fa/{mfaType.ToString().ToLower()}");
            // VerificationTypeToString runs before anything is sent, so an unmapped
            // VerificationType throws NotImplementedException and no request goes out.
            req.Headers.Add("X-Verification-Type", VerificationTypeToString(verificationType));
            req.Headers.Add("X-Verification-Code", verificationCode);
            
            return Send(req, new EmptyResponseDeserializer());
        }
        
        private string VerificationTypeToString(VerificationType vt) {
            return vt switch {
                VerificationType.EmailCode => "email_code",
                VerificationType.Password => "password",
                _ => throw new NotImplementedException($"Got unknown VerificationType: {vt}.")
            };
        }
    }
}
