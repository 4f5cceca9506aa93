/*
 * Keeps the user's service credentials in the app-context repository in step with the API, and
 * announces every change with a ServiceCredentialsChangedEvent. LoadFromApi fetches the
 * credentials, overwrites the stored copy and publishes them. LoadFromRepository republishes the
 * stored copy, or returns false when nothing is stored. On logout the stored copy is deleted and
 * None is published, and an ExpireDataCmd for the credentials model starts a fresh API load.
 */
using System.Threading;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.User.EssentialLoginInfos
{
    public class ServiceCredentials : IEssentialLoginInfo, IListen<UserLoggedOutEvent>, IListen<ExpireDataCmd<Api.Models.ServiceCredentials>>
    {
        private readonly IEvents _events;
        private readonly IServiceCredentialsApi _serviceCredentialsApi;
        private readonly IAppContextRepository _currentStateRepository;

        public ServiceCredentials(
            IEvents events,
            IServiceCredentialsApi serviceCredentialsApi,
            IAppContextRepository currentStateRepository)
        {
            _events = events;
            _serviceCredentialsApi = serviceCredentialsApi;
            _currentStateRepository = currentStateRepository;
        }

        public bool IsHighPriority => false;

        public async Task LoadFromApi(CancellationToken cancelToken)
        {
            var serviceCredentials =
                await _serviceCredentialsApi.GetServicesCredentials(cancelToken);

            await _currentStateRepository.Overwrite(serviceCredentials.ToOption());

            _events.PublishAndForget(new ServiceCredentialsChangedEvent(serviceCredentials.ToOption()));
        }

        public async Task<bool> LoadFromRepository()
        {
            var credentials = await _currentStateRepository.Get<Api.Models.ServiceCredentials>();

            // Returning false marks stored state as incomplete: User.TryLoginFromStorage needs
            // every essential info to return true, so one missing entry fails the whole storage
            // login.
            if (!credentials.HasValue)
                return false;

            _events.PublishAndForget(new ServiceCredentialsChangedEvent(credentials.Value));

            return true;
        }

        public async Task Handle(UserLoggedOutEvent a)
        {
            await _currentStateRepository.Delete<Api.Models.ServiceCredentials>();
            _events.PublishAndForget(new ServiceCredentialsChangedEvent(Option<Api.Models.ServiceCredentials>.None));
        }

        /// <summary>
        /// Runs with CancellationToken.None because the expire command carries no token, so this
        /// refresh cannot be cancelled from here.
        /// </summary>
        public Task Handle(ExpireDataCmd<Api.Models.ServiceCredentials> e)
            => SyncTask.Run(() => LoadFromApi(CancellationToken.None));
    }
}
