/*
 * Fetches the user's remote settings from the "/v1/settings" endpoint through the SDK manager base
 * class, which receives the configured base address plus the token storage, token refresh,
 * exception mapping and custom handler extensions. The response comes back wrapped in Expiring and
 * is built by a deserializer that uses the injected log and clock.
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
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class UserRemoteSettingsApi : ManagerBase<TokensWith2Fa>, IUserRemoteSettingsApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;
        
        /// <summary>
        /// The base address is parsed from configuration.BaseApiUrl with new Uri, so a null or
        /// malformed value throws here, during construction.
        /// </summary>
        public UserRemoteSettingsApi(Configuration configuration, ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension, TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension, ExceptionMapExtension exceptionMapExtension, ICustomHandlersFactory customHandlersFactory, ILog log, IDateTime dateTime) 
            
            :
                base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }
        
        
        /// <summary>
        /// A fresh deserializer is created on every call; it shares only the log and clock set in
        /// the constructor.
        /// </summary>
        public Task<Expiring<UserRemoteSettings>> GetUserRemoteSettings( CancellationToken cancellationToken = default ) => Get<Expiring<UserRemoteSettings>>("/v1/settings", null, new UserRemoteSettingsDeserializer(_log, _dateTime), cancellationToken);
    }
}
