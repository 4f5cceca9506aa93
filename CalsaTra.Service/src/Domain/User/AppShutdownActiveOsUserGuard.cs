/*
 * Turns a change of the logged-in OS user into a request to shut the app down. The constructor
 * subscribes to login and last-logout events, and both handlers share _lastObservedOsUser. A login
 * by a user other than the stored one replaces the stored user and publishes
 * ShutdownAppRequestedEvent, unless nothing was stored yet.
 */
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.OsUsers;
using CalsaTra.Domain.AppLifeCycle;
using System;

namespace CalsaTra.Service.Domain.User
{
    /// <summary>
    /// Ensures shutdown request after observed OS user change do not happen on first initial observation.
    /// </summary>
    public class AppShutdownActiveOsUserGuard : INeedToBeResolved
    {
        private readonly IEvents _events;
        private readonly ILog _log;
        /// <summary>
        /// Null until a first non-empty login is seen, and again after the last user logs out, so
        /// the next login then counts as a first observation.
        /// </summary>
        private string? _lastObservedOsUser = null;

        public AppShutdownActiveOsUserGuard(IOsUsersLogin osUsersLogin, IEvents events, ILog log)
        {
            _events = events;
            _log = log;
            osUsersLogin.NewUserLoggedIn += OnNewOsUserLoggedIn;
            osUsersLogin.LastUserLoggedOut += OnLastOsUserLoggedOut;
        }

        private void OnLastOsUserLoggedOut(object? _, EventArgs __)
        {
            _log.Info("All OS users logged out. Resetting observed OS user.");
            _lastObservedOsUser = null;
        }

        private void OnNewOsUserLoggedIn(object? _, string user)
        {
            _log.Info("New OS user logged in " + Common.Domain.Log.UsernameFormatter.MaskUsername(user));
            if (string.IsNullOrEmpty(user))
            {
                return;
            }

            // A repeated login by the stored user, such as a second session, publishes nothing.
            if (_lastObservedOsUser == user)
            {
                return;
            }

            var previous = _lastObservedOsUser;
            _lastObservedOsUser = user;
            _log.Info($"Active OS user is now {Common.Domain.Log.UsernameFormatter.MaskUsername(user)} (previous observation: {Common.Domain.Log.UsernameFormatter.MaskUsername(previous)}).");

            // Example: null then "A" stores A and returns; a later "B" stores B and publishes.
            if (previous == null)
            {
                return; // first observation, nothing to reset
            }

            _log.Info("Publishing ShutdownAppRequestedEvent.");
            _events.PublishAndForget(new ShutdownAppRequestedEvent());
        }
    }
}
