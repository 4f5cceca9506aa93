/*
 * Fetches the threat-protection configuration and its expiry from the client API. GetConfiguration
 * makes one inherited Get call against the configuration endpoint. It decodes the body with an
 * ExpiringDataDeserializer for ThreatProtectConfig, built from the injected log and date-time
 * source. The result is returned under the Expiring alias with no further mapping.
 */
using System;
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
using CalsaTra.Domain.ThreatProtection.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using Expiring = CalsaTra.Domain.Api.Models.Expiring<CalsaTra.Domain.ThreatProtection.Models.ThreatProtectConfig>;

namespace CalsaTra.Infrastructure.Api
{
    public class ThreatProtectApi : ManagerBase<TokensWith2Fa>, IThreatProtectConfigurationApi
    {
        private readonly Common.Domain.Log.ILog _log;
        private readonly Common.Domain.DateTime.IDateTime _dateTime;

        /// <summary>
        /// Here the log and date-time parameters come before the exception map and the handler
        /// factory. Positional callers must follow this order, which differs from the other API
        /// classes in this namespace.
        /// </summary>
        public ThreatProtectApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            Common.Domain.Log.ILog log,
            Common.Domain.DateTime.IDateTime dateTime,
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
            _log = log;
            _dateTime = dateTime;
        }

        /// <summary>
        /// Awaits the deserializer's Expiring&lt;ThreatProtectConfig&gt; and returns it unchanged,
        /// so the expiry fields hold whatever the deserializer set.
        /// </summary>
        public async Task<Expiring> GetConfiguration(CancellationToken cancellationToken = default)
        {
            return await this.Get<Expiring>(
                "/v1/threat-protection/configuration",
                deserializer: new ExpiringDataDeserializer<ThreatProtectConfig>(this._log, this._dateTime),
                cancellationToken: cancellationToken
            );
        }
    }
}
