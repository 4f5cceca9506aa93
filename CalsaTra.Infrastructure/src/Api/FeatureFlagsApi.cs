/*
 * Fetches the enabled feature flags through two endpoints, one private and one public, and returns
 * each result wrapped in Expiring. Both calls use the base manager's Get with no query parameters
 * and rely on the token storage, token refresh and exception-map extensions passed to the base
 * constructor. Each call builds a new FeatureFlagsDeserializer and hands it the log and the clock.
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
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// One class serves both the public and the private feature-flag interfaces. The two calls
    /// differ only in endpoint path and DTO type.
    /// </summary>
    public class FeatureFlagsApi : ManagerBase<TokensWith2Fa>,
        Domain.FeatureFlags.FeatureFlagsPublic.IFeatureFlagsApi,
        Domain.FeatureFlags.FeatureFlagsPrivate.IFeatureFlagsApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        /// <summary>
        /// The base address is built from configuration.BaseApiUrl, so a malformed URL makes the
        /// Uri constructor throw during construction.
        /// </summary>
        public FeatureFlagsApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            ILog log,
            IDateTime dateTime) : base(configuration, new Uri(configuration.BaseApiUrl),
            tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        public async Task<Expiring<PrivateFeatureFlagsDto>> GetPrivate(CancellationToken cancellationToken = default)
        {
            // The null argument means no query-string parameters. The clock goes to the
            // deserializer, which builds the Expiring wrapper from the response.
            return await Get<Expiring<PrivateFeatureFlagsDto>>("/v1/enabled-features/private", null,
                new FeatureFlagsDeserializer<PrivateFeatureFlagsDto>(_log, _dateTime), cancellationToken);
        }

        public async Task<Expiring<PublicFeatureFlagsDto>> GetPublic(CancellationToken cancellationToken = default)
        {
            return await Get<Expiring<PublicFeatureFlagsDto>>("/v1/enabled-features/public", null,
                new FeatureFlagsDeserializer<PublicFeatureFlagsDto>(_log, _dateTime), cancellationToken);
        }
    }
}
