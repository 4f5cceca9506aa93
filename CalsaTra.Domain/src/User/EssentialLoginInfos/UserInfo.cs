/*
 * Loads the signed-in user's profile either from the API or from the app-context repository. In
 * both paths it first points the per-user settings repository at the user's identifier, then
 * announces readiness and the email, identifier and ToS flag as separate events. Logging out
 * clears the user from the settings repository and deletes the stored profile.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Api;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.User.EssentialLoginInfos
{
    public class UserInfo : IEssentialLoginInfo, IListen<UserLoggedOutEvent>
    {
        private readonly IEvents _events;
        private readonly IUserInfoApi _userInfoApi;
        private readonly IUserSettingsAndCacheRepository _userRepository;
        private readonly IAppContextRepository _appContextRepository;

        public UserInfo(IEvents events,
            IUserInfoApi userInfoApi,
            IUserSettingsAndCacheRepository userRepository,
            IAppContextRepository appContextRepository)
        {
            _events = events;
            _userInfoApi = userInfoApi;
            _userRepository = userRepository;
            _appContextRepository = appContextRepository;
        }

        /// <summary>
        /// High priority puts this in User's first loading wave, so the per-user repository is set
        /// to this user before the second wave starts; UserServices and UserCentralizedSettings
        /// take that same repository type.
        /// </summary>
        public bool IsHighPriority => true;

        public async Task LoadFromApi(System.Threading.CancellationToken cancelToken)
        {
            var userInfo = await _userInfoApi.GetCurrentUser(cancelToken);
            // SetUser runs before the store and the events, so listeners to
            // UserRepositoryReadyEvent find the settings repository already switched to this user.
            _userRepository.SetUser(userInfo.Identifier);

            await _appContextRepository.Overwrite(userInfo.ToOption());
            _events.PublishAndForget(new UserRepositoryReadyEvent(isLoginOnline: true));
            _events.PublishAndForget(new UserInfoEmailChangedEvent(userInfo.Email));
            _events.PublishAndForget(new UserInfoIdentifierChangedEvent(userInfo.Identifier));
            _events.PublishAndForget(new UserInfoShowTosChangedEvent(userInfo.ShowTos));
        }

        public async Task<bool> LoadFromRepository()
        {
            var userInfo = await _appContextRepository.Get<Api.Models.UserInfo>();

            // An empty or whitespace identifier counts as no stored user. This check also keeps a
            // null identifier away from UserInfoIdentifierChangedEvent, whose constructor throws
            // on null.
            if (!userInfo.HasValue || string.IsNullOrWhiteSpace(userInfo.Value.Identifier))
                return false;

            _userRepository.SetUser(userInfo.Value.Identifier);
            _events.PublishAndForget(new UserRepositoryReadyEvent(isLoginOnline: false));
            _events.PublishAndForget(new UserInfoEmailChangedEvent(userInfo.Value.Email));
            _events.PublishAndForget(new UserInfoIdentifierChangedEvent(userInfo.Value.Identifier));
            _events.PublishAndForget(new UserInfoShowTosChangedEvent(userInfo.Value.ShowTos));

            return true;
        }

        /// <summary>
        /// Unlike ServiceCredentials, no change event is published here; the repository is only
        /// detached and the stored profile removed.
        /// </summary>
        public async Task Handle(UserLoggedOutEvent a)
        {
            _userRepository.SetUser(null);
            await _appContextRepository.Delete<Api.Models.UserInfo>();
        }
    }
}
