/*
 * Requests the push-notification tokens for one app user from the client API.
 * GetNotificationTokens posts the user id and a fixed platform id as form fields. It decodes the
 * reply into NotificationTokens through the inherited Send, using a
 * DefaultExceptionMapDeserializer that gets the injected log.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;

namespace CalsaTra.Infrastructure.Api
{
    public class NotificationsApi : ManagerBase<TokensWith2Fa>, INotificationsApi
    {
        private readonly Common.Domain.Log.ILog _log;

        public NotificationsApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            Common.Domain.Log.ILog log)
            : base(
                configuration,
                new Uri(configuration.BaseApiUrl),
                tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension,
                customHandlersFactory)
        {
            _log = log;
        }

        /// <summary>
        /// A null appUserUid throws ArgumentNullException while the form content is being built, so
        /// nothing is sent. An empty string is not rejected and is posted as is.
        /// </summary>
        public async Task<NotificationTokens> GetNotificationTokens(string appUserUid, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(
                HttpMethod.Post,
                "/v1/notifications/tokens")
            {
                Content = new FormUrlEncodedContent(
                    new Dictionary<string, string>
                    {
                        { "app_user_uid", appUserUid ?? throw new ArgumentNullException(nameof(appUserUid)) },
                        { "platform_id", "200" },
                    }),
            };

            // The deserializer is named with its full CalsaTra namespace, which fixes which
            // DefaultExceptionMapDeserializer type is used.
            return await base.Send<NotificationTokens>(
                request,
                new CalsaTra.Infrastructure.Api.Deserializers.DefaultExceptionMapDeserializer<NotificationTokens>(_log),
                cancellationToken);
        }
    }
}
