/*
 * Fetches the current user's service credentials through the client SDK's users manager. The one
 * public method forwards to the inherited generic GetServicesCredentials. It fixes the result type
 * to ServiceCredentials and supplies a DefaultExceptionMapDeserializer built with the injected
 * log. The constructor passes every other dependency straight to the base.
 */
using DalnoTro.ClientApiSdk;
using DalnoTro.ClientApiSdk.Extensions.Authentication;
using DalnoTro.ClientApiSdk.Extensions.Custom;
using DalnoTro.ClientApiSdk.Extensions.Exceptions;
using DalnoTro.ClientApiSdk.Extensions.TokensStorage;
using DalnoTro.ClientApiSdk.Managers.Users;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Infrastructure.Api.Deserializers;
using CalsaTra.Infrastructure.Api.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaTra.Infrastructure.Api
{
    public class ServiceCredentialsApi : UsersManager<TokensWith2Fa>, IServiceCredentialsApi
    {
        private readonly Common.Domain.Log.ILog _log;

        public ServiceCredentialsApi(
            Configuration configuration,
            ITokensStorageExtension<TokensWith2Fa> tokensStorageExtension,
            TokensRefreshExtension<TokensWith2Fa> tokensRefreshExtension,
            ExceptionMapExtension exceptionMapExtension,
            ICustomHandlersFactory customHandlersFactory,
            Common.Domain.Log.ILog log)
            : base(
                configuration,
                tokensStorageExtension,
                tokensRefreshExtension,
                exceptionMapExtension,
                customHandlersFactory)
        {
            _log = log;
        }

        /// <summary>
        /// This method has the same name as the inherited generic one. base. together with the
        /// explicit type argument sends the call to the generic version instead of back into this
        /// method.
        /// </summary>
        public async Task<ServiceCredentials> GetServicesCredentials(CancellationToken cancellationToken = default)
        {
            return await base.GetServicesCredentials<ServiceCredentials>(
                new DefaultExceptionMapDeserializer<ServiceCredentials>(_log),
                cancellationToken);
        }
    }
}
