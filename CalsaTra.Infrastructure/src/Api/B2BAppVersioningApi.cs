/*
 * Fetches the app-version supportability status from the client API and returns it wrapped in
 * Expiring, so callers also learn how long the answer stays valid. The class relies on the SDK
 * manager base for authenticated requests, token storage and refresh, and error mapping. Its only
 * state is the logger and clock, which it passes to the deserializer.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class B2BAppVersioningApi : ManagerBase<TokensWith2Fa>, IB2BAppVersioningApi
    {
        /// <summary>
        /// Kept only to hand to the deserializer created on each call; the class itself never logs.
        /// </summary>
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public B2BAppVersioningApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ILog log, IDateTime dateTime, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<SupportabilityLevelInfo>> GetStatus(CancellationToken cancellationToken = default)
        {
            return await Get<Expiring<SupportabilityLevelInfo>>("/v1/app-versions/status", null, new SupportabilityLevelInfoDeserializer(_log, _dateTime), cancellationToken);
        }
    }
}
