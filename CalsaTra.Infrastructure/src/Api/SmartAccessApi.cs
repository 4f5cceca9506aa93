/*
 * Reads, sets and deletes a device's smart-access DNS name. All three use the same client API
 * path, /v1/devices/{deviceId}/smartaccess, and differ only in the HTTP method. Get and set return
 * the decoded SmartAccessInfo and pass no deserializer, so the inherited Get and Send use their
 * own default handling. Delete reads the body with EmptyResponseDeserializer and returns nothing.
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
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class SmartAccessApi : ManagerBase<TokensWith2Fa>, ISmartAccessApi
    {
        public SmartAccessApi(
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
        /// Returns the base Get task directly instead of awaiting it. deviceId is inserted into the
        /// path as given, e.g. abc gives /v1/devices/abc/smartaccess.
        /// </summary>
        public Task<SmartAccessInfo> GetSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default)
        {
            return this.Get<SmartAccessInfo>(
                $"/v1/devices/{deviceId}/smartaccess",
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Posts the new name as the form field smart_access_name and decodes the server's reply
        /// into SmartAccessInfo.
        /// </summary>
        public async Task<SmartAccessInfo> SetSmartAccessDnsName(
            string deviceId,
            string deviceName,
            CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                $"/v1/devices/{deviceId}/smartaccess")
            {
                Content = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        { "smart_access_name", deviceName },
                    }),
            };

            return await this.Send<SmartAccessInfo>(
                    request,
                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Sends a DELETE to the same path. The finished task is the only result, and the response
        /// body is not returned.
        /// </summary>
        public async Task DeleteSmartAccessDnsName(string deviceId, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Delete,
                $"/v1/devices/{deviceId}/smartaccess");

            await this.Send<EmptyResponse>(
                    request,
                    new CalsaTra.Infrastructure.Api.Deserializers.EmptyResponseDeserializer(),
                    cancellationToken);
        }
    }
}
