/*
 * Tracks whether any OS user session is active and raises FirstUserLoggedIn or LastUserLoggedOut
 * only when that state flips. Each session change notification, and Init once at startup, re-query
 * IActiveSessions and compare the answer with a cached flag under a lock. The flag starts false,
 * so if sessions already exist when Init runs, FirstUserLoggedIn fires then.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Boot;


namespace CalsaTra.Service.OsUsers;

public class OsUsersLogin : IOsUsersLogin, IInitAsync
{
    public interface ISessionChanges
    {
        event EventHandler Changed;
    }

    public interface IActiveSessions
    {
        bool Any();
    }


    private readonly IActiveSessions _activeSessions;

    private bool _isAnyOsUserLoggedIn;
    private readonly object _lockObj = new();


    public OsUsersLogin(
        ISessionChanges sessionChanges,
        IActiveSessions activeSessions)
    {
        _activeSessions = activeSessions;

        // Every Changed notification triggers a re-query, but notifications that leave the answer
        // unchanged raise nothing because of the comparison in RefreshHasLoggedInUsers.
        sessionChanges.Changed += (_, _) => RefreshHasLoggedInUsers();
    }


    public event EventHandler FirstUserLoggedIn;
    public event EventHandler LastUserLoggedOut;


    public bool InitMustBeAwaitedBeforeAppStart => true;
    public Task Init()
    {
        return SyncTask.Run(RefreshHasLoggedInUsers);
    }


    private void RefreshHasLoggedInUsers()
    {
        lock (_lockObj)
        {
            var isAnyOsUserLoggedIn = _activeSessions.Any();

            if (_isAnyOsUserLoggedIn == isAnyOsUserLoggedIn)
            {
                return;
            }

            _isAnyOsUserLoggedIn = isAnyOsUserLoggedIn;

            if (_isAnyOsUserLoggedIn)
            {
                // Handlers run while _lockObj is held, so a refresh on another thread waits until
                // the handler returns.
                FirstUserLoggedIn?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                LastUserLoggedOut?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
