/*
 * Uploads the user's public key for ValsaLia to the client API. UploadValsaLiaPublicKey posts the
 * key as a single form field to the user keys endpoint through the inherited Send. The response is
 * read with EmptyResponseDeserializer, so the caller only learns whether the call finished. The
 * class declares no fields of its own; every dependency goes to the base manager.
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
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class ValsaLiaApi : ManagerBase<TokensWith2Fa>, IValsaLiaApi
    {
        public ValsaLiaApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(
                configuration,
                new Uri(configuration.BaseApiUrl),
                tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension,
                customHandlersFactory)
        {
        }

        /// <summary>
        /// Posts the key string as the form field key exactly as given, with no check here on its
        /// format or length. Form encoding escapes characters such as + and = inside it.
        /// </summary>
        public async Task UploadValsaLiaPublicKey(string publicKey, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                "/v1/users/valsalia-keys")
            {
                Content = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        { "key", publicKey },
                    }),
            };

            await Send<EmptyResponse>(
                    request,
                    new EmptyResponseDeserializer(),
                    cancellationToken);
        }
    }
}
