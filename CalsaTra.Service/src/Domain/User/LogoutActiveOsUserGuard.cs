/*
 * Logs the app user out when a different OS user logs in than the one recorded at the last online
 * app login. Init loads the recorded OS user name. It is replaced when the user repository becomes
 * ready after an online login and cleared on logout. OS login notifications wait for Init to
 * finish before they are compared with it.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User;
using CalsaTra.Domain.User.Events;
using CalsaTra.Service.Domain.OsUsers;

namespace CalsaTra.Service.Domain.User
{
    // If there are two or more users logged in Windows, but credentials stored by NL agent are of one user, and another user
    // arrives, user should be logged off.
    public class LogoutActiveOsUserGuard : IInitAsync, IListen<UserRepositoryReadyEvent>, IListen<UserLoggedOutEvent>
    {
        /// <summary>
        /// Persisted record. A null UserName means no app login is currently tied to an OS user.
        /// </summary>
        public class LastLoginInfo
        {
            public string UserName { get; set; }
        }

        private readonly IAppContextRepository _appContextRepository;
        private readonly IUser _user;
        private readonly ILog _log;
        /// <summary>
        /// Completed by Init, so OS login notifications that arrive earlier wait for the stored
        /// name to load.
        /// </summary>
        private readonly TaskCompletionSource<bool> _initFinished = new TaskCompletionSource<bool>();
        /// <summary>
        /// Null disables the logout check.
        /// </summary>
        private string _lastKnownLoggedInOsUser;
        /// <summary>
        /// The latest non-empty OS user reported. It stays null until the first report.
        /// </summary>
        private string _currentOsUser;

        public LogoutActiveOsUserGuard(IAppContextRepository appContextRepository, IOsUsersLogin osUsersLogin, IUser user, ILog log)
        {
            _appContextRepository = appContextRepository;
            _user = user;
            _log = log;
            // Subscribed before Init. Early notifications are held back by _initFinished.
            osUsersLogin.NewUserLoggedIn += OnNewOsUserLoggedIn;
        }

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public async Task Init()
        {
            _log.Info("Starting Init().");
            
            var lastLoginInfoOption = await _appContextRepository.Get<LastLoginInfo>();
            _lastKnownLoggedInOsUser = lastLoginInfoOption.IfNull(new LastLoginInfo()).UserName;
            _log.Info("Got OS user from db: " + UsernameFormatter.MaskUsername(_lastKnownLoggedInOsUser));
            
            // Completing the source a second time would throw, so Init must run once.
            _initFinished.SetResult(true);
        }

        

        public Task Handle(UserRepositoryReadyEvent e)
        {
            // Only online logins tie the app login to an OS user, and only once an OS user has
            // been reported.
            if (!e.IsLoginOnline || _currentOsUser == null)
                return Task.CompletedTask;

            _lastKnownLoggedInOsUser = _currentOsUser;
            return _appContextRepository.Overwrite<LastLoginInfo>(new LastLoginInfo { UserName = _lastKnownLoggedInOsUser });
        }

        public Task Handle(UserLoggedOutEvent _)
        {
            // Clearing the record means later OS user switches trigger no logout until the next
            // online login.
            _lastKnownLoggedInOsUser = null;
            return _appContextRepository.Overwrite<LastLoginInfo>(new LastLoginInfo { UserName = null });
        }

        /// <summary>
        /// Exceptions are caught and logged here, because nothing can await an async void handler.
        /// </summary>
        private async void OnNewOsUserLoggedIn(object sender, string user)
        {
            try
            {
                await _initFinished.Task;
                await HandleOsUserChange(user);
            }
            catch (Exception e)
            {
                _log.Error("Failed to handle NewUserLoggedIn", e);
            }
        }

        private async Task HandleOsUserChange(string user)
        {
            if (string.IsNullOrEmpty(user))
                return;

            _currentOsUser = user;
            // Example: with A recorded, a report of B logs the app user out, while a report of A
            // does nothing. With nothing recorded, no report logs anyone out.
            if (_lastKnownLoggedInOsUser != null && _lastKnownLoggedInOsUser != user)
            {
                _log.Info($"CalsaTra was logged in as {UsernameFormatter.MaskUsername(_lastKnownLoggedInOsUser)}, OS user is now {UsernameFormatter.MaskUsername(user)}. Logging out.");
                await _user.Logout(false);
            }
        }
    }
}
