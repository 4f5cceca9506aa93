/*
 * GetMfaConfiguration reads the wire list through an expiring deserializer. It then builds a new
 * Expiring value that keeps the server's expiry and holds the items mapped to the domain model.
 */
using System;
using System.Collections.Generic;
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
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Mappers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// Fetches the signed-in user's second-factor methods; same shape as the configuration read
    /// during sign-in, but for the current user instead of an MFA token.
    /// </summary>
    public class MfaConfigurationApi : ManagerBase<TokensWith2Fa>, IMfaConfigurationApi
    {
        /// <summary>
        /// Both fields exist only to construct the deserializer in GetMfaConfiguration.
        /// </summary>
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public MfaConfigurationApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory, ILog log, IDateTime dateTime)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension,
                tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        /// <summary>
        /// If the response holds no item list, MfaConfigurationMapper returns an empty list rather
        /// than null.
        /// </summary>
        public async Task<Expiring<List<CalsaTra.Domain.Api.Models.MfaConfigurationItem>>> GetMfaConfiguration(CancellationToken cancellationToken = default)
        {
            // The deserializer yields the wire item type, so the result has to be rebuilt before
            // it leaves this class.
            var response = await Get("/v1/users/current/2fa/configuration",
                deserializer: new ExpiringDataDeserializer<List<Api.Models.MfaConfigurationItem>>(_log, _dateTime),
                cancellationToken: cancellationToken);
            // ExpiresIn and LocalExpiresAt are copied unchanged, so whoever caches the result sees
            // the same expiry as the raw response.
            return new Expiring<List<CalsaTra.Domain.Api.Models.MfaConfigurationItem>>
            {
                ExpiresIn = response.ExpiresIn,
                LocalExpiresAt = response.LocalExpiresAt,
                Data = MfaConfigurationMapper.Map(response.Data)
            };
        }
    }
}
