/*
 * GetUserServices passes one path and a UserServicesDeserializer to the base class Get, which
 * returns the list with its expiry. Token storage, refresh and exception mapping reach the base
 * class through the constructor.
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
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    /// <summary>
    /// Fetches the services the user subscribes to, with their expiry dates.
    /// </summary>
    public class UserServicesApi : ManagerBase<TokensWith2Fa>, IUserServicesApi
    {
        /// <summary>
        /// Kept only to build a UserServicesDeserializer on each call, together with _dateTime.
        /// </summary>
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public UserServicesApi(Configuration configuration,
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

        public Task<Expiring<List<UserService>>> GetUserServices(CancellationToken cancellationToken = default)
        {
            // A new deserializer is made for each call, so calls share no deserializer state.
            return Get("/v1/users/services", deserializer: new UserServicesDeserializer(_log, _dateTime), cancellationToken: cancellationToken);
        }
    }
}
