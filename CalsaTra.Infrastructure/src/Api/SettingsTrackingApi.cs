/*
 * Reports changes to device settings to the client API, one at a time or all together. SendSingle
 * sends a PATCH for one setting, addressed by its identifier in the path; SendAll posts the whole
 * collection in one request. Both build an anonymous object with snake_case member names and turn
 * it into content with ConvertToHttpContent. Both send through the inherited Send with an
 * EmptyResponseDeserializer, so neither returns data. The device id and the update time go with
 * every request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Settings.Tracking;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using Newtonsoft.Json;

namespace CalsaTra.Infrastructure.Api
{
    public class SettingsTrackingApi : ManagerBase<TokensWith2Fa>, ISettingsTrackingApi
    {
        public SettingsTrackingApi(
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
        { }

        public async Task SendSingle(
            SettingChangedTrackingInfo setting,
            string deviceId,
            long unixUpdatedAtMs,
            CancellationToken cancellationToken)
        {
            // The method object is built from the verb string PATCH, and the identifier goes into
            // the path, e.g. an identifier of dns gives /v1/device-settings/dns.
            var request = new HttpRequestMessage(
                new HttpMethod("PATCH"),
                $"/v1/device-settings/{setting.SettingIdentifier}")
            {
                Content = ConvertToHttpContent(new
                {
                    device_id = deviceId,
                    updated_at = unixUpdatedAtMs,
                    value = (object)setting.Value,
                }),
            };

            await Send<EmptyResponse>(
                    request,
                    new EmptyResponseDeserializer(),
                    cancellationToken);
        }

        /// <summary>
        /// One request carries every setting with a single shared updated_at. The sequence is
        /// placed in the body object as given, and an empty one still produces a request.
        /// </summary>
        public async Task SendAll(
            IEnumerable<SettingChangedTrackingInfo> settings,
            string deviceId,
            long unixUpdatedAtMs,
            CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                "/v1/device-settings")
            {
                Content = ConvertToHttpContent(new
                {
                    device_id = deviceId,
                    settings = settings,
                    updated_at = unixUpdatedAtMs,
                }),
            };

            await Send<EmptyResponse>(
                    request,
                    new EmptyResponseDeserializer(),
                    cancellationToken);
        }
    }
}
