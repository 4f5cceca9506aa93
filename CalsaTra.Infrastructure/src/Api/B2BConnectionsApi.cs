/*
 * Reports a VPN connection's details to the client API as a form-encoded POST, through the SDK
 * manager base that supplies the base URL, tokens and error mapping. The caller fills a
 * ConnectionInfo, and the one method turns its fields into form pairs and its Smart Access flag
 * into a query parameter. No response body is expected.
 */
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
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class B2BConnectionsApi : ManagerBase<TokensWith2Fa>, IB2BConnectionsApi
    {
        /// <summary>
        /// Holds no state of its own; every dependency goes to the base, and an empty or malformed
        /// BaseApiUrl makes the Uri constructor throw here.
        /// </summary>
        public B2BConnectionsApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        { }

        public async Task SendConnectionInfo(ConnectionInfo connectionInfo, CancellationToken cancellation = default)
        {
            // The bool is interpolated with its default ToString, so the query reads
            // sa_enabled=True or sa_enabled=False, capitalised.
            await Send(new HttpRequestMessage(HttpMethod.Post, $"/v1/connections?sa_enabled={connectionInfo.IsSmartAccessServer}")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["server_ip"] = connectionInfo.ServerIp.ToString(),
                    ["private_ip"] = connectionInfo.PrivateIp.ToString(),
                    ["protocol"] = connectionInfo.Protocol.ToConnectionsInfoString(),
                    ["device_name"] = connectionInfo.DeviceName,
                    ["device_identifier"] = connectionInfo.DeviceIdentifier
                })
            }, new EmptyResponseDeserializer(), cancellation);
        }
    }
}
