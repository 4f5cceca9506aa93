/*
 * Tracks which OS users are logged in and raises events when the first user logs in, when the last
 * logs out, or when a new user appears. Init subscribes to session-change notifications and runs a
 * first refresh; Act unsubscribes at shutdown. Each refresh is serialized by an async lock. It
 * reads the session map on a worker thread through _getOsUsersSessionsRetry, then applies it on
 * the main thread, so the stored map changes and events fire only there. Apply compares the new
 * map with the stored one and raises events only when they differ.
 */
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.MainThread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalsaTra.Service.Domain.OsUsers
{
    public class OsUsersLogin : IOsUsersLogin, IInitAsync, IActOnShutDown
    {
        public interface ILoggedInSessions
        {
            IReadOnlyDictionary<string, bool> Get();
        }

        public interface ISessionChanges
        {
            event EventHandler Changed;
        }

        private readonly ILoggedInSessions _loggedInOsSessions;
        private readonly IMainThread _mainThread;
        private readonly ISessionChanges _sessionChanges;
        private readonly Retry _getOsUsersSessionsRetry;
        private readonly AsyncLock _refreshLock;
        /// <summary>
        /// The last applied map of user name to flag. It starts empty, so the first non-empty
        /// refresh counts as a first login.
        /// </summary>
        private IReadOnlyDictionary<string, bool> _loggedInUsers;

        public OsUsersLogin(ILoggedInSessions loggedInOsSessions, ISessionChanges sessionChanges, IMainThread mainThread, ILog log)
        {
            _loggedInOsSessions = loggedInOsSessions;
            _sessionChanges = sessionChanges;
            _mainThread = mainThread;
            _getOsUsersSessionsRetry = new Retry().SetNumOfRetries(3).SetSleepInBetween(TimeSpan.FromSeconds(1)).WithLog(log.Warn);
            _refreshLock = new AsyncLock();
            _loggedInUsers = new Dictionary<string, bool>();
        }

        public bool InitMustBeAwaitedBeforeAppStart => true;
        public event EventHandler FirstUserLoggedIn;
        public event EventHandler LastUserLoggedOut;
        public event EventHandler<string> NewUserLoggedIn;

        public Task Init()
        {
            _sessionChanges.Changed += OnSessionChanged;
            return RefreshHasLoggedInUsersAsync();
        }

        public Task Act()
        {
            return SyncTask.Run(() => _sessionChanges.Changed -= OnSessionChanged);
        }

        private void OnSessionChanged(object sender, EventArgs e)
        {
            // Fire-and-forget: the handler does not wait, and the lock keeps overlapping refreshes
            // from running concurrently.
            _ = RefreshHasLoggedInUsersAsync();
        }

        private async Task RefreshHasLoggedInUsersAsync()
        {
            using (await _refreshLock.LockAsync())
            {
                var sessions = await Task.Run(GetSessionsWithRetry);
                // sessions stays null when no call to Get completed; the refresh is then skipped
                // and the previous state is kept.
                if (sessions == null) return;

                try
                {
                    await _mainThread.InvokeAsync(() => Apply(sessions));
                }
                catch (MainThreadNotRunningException)
                {
                    // Avoid crash during restart: sometimes this._SessionChanged is invoked later.
                    // Before invokation MainThread may be stopped, because process is exiting.
                }
            }
        }

        private IReadOnlyDictionary<string, bool> GetSessionsWithRetry()
        {
            IReadOnlyDictionary<string, bool> sessions = null;
            _getOsUsersSessionsRetry.IgnoreIfAllFail(() => sessions = _loggedInOsSessions.Get());
            return sessions;
        }

        private void Apply(IReadOnlyDictionary<string, bool> localLoggedInUsers)
        {
            var equalCount = _loggedInUsers.Count == localLoggedInUsers.Count;
            // If the counts match and every old entry has an equal value in the new map, the maps
            // are identical and no event fires.
            var equalAll = equalCount && _loggedInUsers.All(kvp =>
                localLoggedInUsers.TryGetValue(kvp.Key, out var value) && value == kvp.Value);
            if (equalAll) return;

            // Picks the first user whose flag is true now but was absent or false before; for
            // example, old {a:true} and new {a:true, b:true} give b. The result is null if there
            // is none.
            var firstNewUsername = localLoggedInUsers
                .Where(kvp => kvp.Value && !(_loggedInUsers.TryGetValue(kvp.Key, out var old) && old))
                .Select(kvp => kvp.Key).FirstOrDefault();
            var oldCount = _loggedInUsers.Count;
            _loggedInUsers = localLoggedInUsers;

            // Counts entries, not true flags, so a map whose entries are all false still counts as
            // logged in for the first and last events.
            switch (_loggedInUsers.Count)
            {
                // Reached only when the previous map was non-empty, because two empty maps return
                // early; LastUserLoggedOut therefore fires once per drop to zero.
                case 0:
                    LastUserLoggedOut?.Invoke(this, EventArgs.Empty);
                    break;

                case 1:
                    if (oldCount == 0) FirstUserLoggedIn?.Invoke(this, EventArgs.Empty);
                    InvokeIfNew(firstNewUsername);
                    break;

                default:
                    if (oldCount == 0) FirstUserLoggedIn?.Invoke(this, EventArgs.Empty);
                    InvokeIfNew(firstNewUsername);
                    break;
            }
        }

        private void InvokeIfNew(string newUser)
        {
            if (newUser != null) NewUserLoggedIn?.Invoke(this, newUser);
        }
    }
}
