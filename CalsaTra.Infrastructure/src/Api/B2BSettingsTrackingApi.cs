/*
 * Sends changed device settings to the client API, either one setting per PATCH with its
 * identifier in the path, or a whole batch in one POST. Both bodies are anonymous objects built in
 * the method and turned into HTTP content by the base ConvertToHttpContent. Neither call reads a
 * reply body.
 */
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
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class B2BSettingsTrackingApi : ManagerBase<TokensWith2Fa>, IB2BSettingsTrackingApi
    {
        public B2BSettingsTrackingApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        { }

        public async Task SendSingle(SettingChangedTrackingInfo setting, string deviceId, long unixUpdatedAtMs, CancellationToken cancellationToken)
        {
            // The verb is built from its name string. The anonymous object's members take the
            // names deviceId, unixUpdatedAtMs and value before any serializer naming rules apply.
            await Send(new HttpRequestMessage(new HttpMethod("PATCH"), $"/v1/device-settings/{setting.SettingIdentifier}")
            {
                Content = ConvertToHttpContent(new
                {
                    deviceId,
                    unixUpdatedAtMs,
                    value = setting.Value
                })
            }, new EmptyResponseDeserializer(), cancellationToken);
        }

        public async Task SendAll(IEnumerable<SettingChangedTrackingInfo> settings, string deviceId, long unixUpdatedAtMs,
            CancellationToken cancellationToken)
        {
            // One device id and one timestamp cover every setting in the batch, unlike SendSingle,
            // which puts each setting's identifier in its own path.
            await Send(new HttpRequestMessage(HttpMethod.Post, $"/v1/device-settings")
            {
                Content = ConvertToHttpContent(new
                {
                    deviceId,
                    settings,
                    unixUpdatedAtMs
                })
            }, new EmptyResponseDeserializer(), cancellationToken);
        }
    }
}
