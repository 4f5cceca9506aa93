/*
 * Fetches the user's centralized app settings through the SDK base class's Get and turns the reply
 * into settings wrapped with expiry information. The log and clock given to the constructor are
 * kept only so that each request can build its own deserializer with them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Exceptions.Base;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Exceptions;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Infrastructure.Api.Models;
using CalsaTra.Common.Domain.DateTime;

namespace CalsaTra.Infrastructure.Api
{
    public class UserCentralizedSettingsApi : ManagerBase<TokensWith2Fa>, IUserCentralizedSettingsApi
    {
        private readonly ILog _log;
        private readonly IDateTime _dateTime;

        public UserCentralizedSettingsApi(Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            ILog log,
            IDateTime dateTime)
            : base(configuration, new Uri(configuration.BaseApiUrl), tokensStorageExtension, tokensRefreshExtension, exceptionMapExtension, customHandlersFactory)
        {
            _log = log;
            _dateTime = dateTime;
        }

        /// <summary>
        /// A new UserCentralizedSettingsDeserializer is created for every call. Nothing here
        /// catches exceptions, so any failure from the inherited Get reaches the caller as thrown.
        /// </summary>
        public Task<Expiring<UserCentralizedSettings>> Get(
            CancellationToken cancellationToken = default)
        {
            return base.Get<Expiring<UserCentralizedSettings>>(
                "/v1/app-settings",
                null,
                new UserCentralizedSettingsDeserializer(_log, _dateTime),
                cancellationToken);
        }
    }
}
