/*
 * Fetches the app's version-support status from the server as an Expiring record, which pairs the
 * supportability data with expiry fields. GetStatus sends a GET through the inherited Get helper.
 * It parses the answer with a SupportabilityLevelInfoDeserializer built from the injected log and
 * clock.
 */
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Domain.Api;
using System;
using CalsaTra.Common.Domain.DateTime;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Common.Domain.Log;
using Melranex.DependencyInjection.Attributes;

namespace CalsaTra.Infrastructure.Api
{
    public class AppVersioningApi : ManagerBase<TokensWith2Fa>, IAppVersioningApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        /// <summary>
        /// The base receives an absolute Uri built from configuration.BaseApiUrl, so a null or
        /// malformed value makes construction throw (ArgumentNullException or UriFormatException)
        /// before any request is possible.
        /// </summary>
        public AppVersioningApi([NotNull] Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ILog log,
            IDateTime dateTime,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<SupportabilityLevelInfo>> GetStatus(CancellationToken cancellationToken = default)
        {
            // A new deserializer is created on each call, and it is the only consumer of _dateTime
            // in this class.
            return await Get<Expiring<SupportabilityLevelInfo>>("/v1/app-versions/status", deserializer: new SupportabilityLevelInfoDeserializer(_log, _dateTime), cancellationToken: cancellationToken);
        }
    }
}
