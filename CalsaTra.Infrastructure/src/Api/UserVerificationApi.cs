/*
 * A single POST asks for the code. The reply is not mapped to any model, and no logger or clock is
 * needed, unlike the other API classes.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Domain.Api;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// Asks the server to e-mail the signed-in user a verification code, which then confirms a
    /// sensitive change such as turning a second factor off.
    /// </summary>
    public class UserVerificationApi : ManagerBase<TokensWith2Fa>, IUserVerificationApi
    {
        public UserVerificationApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        /// <summary>
        /// Completes with no value, so a caller only learns whether the request went through.
        /// </summary>
        public Task SendVerificationCode()
        {
            // The POST has no body, and EmptyResponseDeserializer means the reply body is never
            // read into a model.
            return Send(new HttpRequestMessage(HttpMethod.Post, "/v1/users/current/verification-code"), new EmptyResponseDeserializer());
        }
    }
}
