/*
 * Posts one connection's details to the server. The smart-access flag goes in the query string,
 * while the server IP, private IP, protocol name, device name and device identifier go as form
 * fields. The response body is discarded.
 */
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Domain.Api;
using System;
using System.Collections.Generic;
using System.Net.Http;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using Melranex.DependencyInjection.Attributes;

namespace CalsaTra.Infrastructure.Api
{
    public class ConnectionsApi : ManagerBase<TokensWith2Fa>, IConnectionsApi
    {
        /// <summary>
        /// Like the other API classes, it throws at construction if configuration.BaseApiUrl is not
        /// a valid absolute URI.
        /// </summary>
        public ConnectionsApi(
            [NotNull] Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
        }

        public async Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default)
        {
            // Interpolating the bool gives True or False (for example ?sa_enabled=True), not lower
            // case. A null connectionInfo or null IP throws NullReferenceException while the
            // request is built, before anything is sent. The protocol's wire name comes from
            // ToConnectionsInfoString.
            await Send<EmptyResponse>(new HttpRequestMessage(HttpMethod.Post, $"/v1/connections?sa_enabled={connectionInfo.IsSmartAccessServer}")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "server_ip", connectionInfo.ServerIp.ToString() },
                    { "private_ip", connectionInfo.PrivateIp.ToString() },
                    { "protocol", connectionInfo.Protocol.ToConnectionsInfoString() },
                    { "device_name", connectionInfo.DeviceName },
                    { "device_identifier", connectionInfo.DeviceIdentifier }
                })
            }, new EmptyResponseDeserializer(), cancellation);
        }
    }
}
