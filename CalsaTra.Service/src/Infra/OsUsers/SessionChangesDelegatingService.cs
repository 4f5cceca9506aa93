/*
 * Windows service with delegated start and stop that turns session connects, logons and logoffs
 * into Changed, raised without details; other reasons, such as disconnects or locks, are only
 * logged.
 */
using System;
using System.ServiceProcess;
using CalsaTra.Common.Domain.Log;
using CommonILog = CalsaTra.Common.Domain.Log.ILog;

namespace CalsaTra.Service.Infra.OsUsers;

public class SessionChangesDelegatingService : DelegatingService,
    Domain.OsUsers.OsUsersLogin.ISessionChanges
{
    /// <summary>
    /// Fetched at each notification; a null logger skips the log line.
    /// </summary>
    private readonly Func<CommonILog> _log;
        
    public SessionChangesDelegatingService(Action startAction, Action stopAction, Func<CommonILog> log) : base(startAction, stopAction)
    {
        _log = log;
        // Without this flag the service control manager sends no session notifications and
        // OnSessionChange is never called.
        CanHandleSessionChangeEvent = true;
    }

    public event EventHandler Changed;
        
    protected override void OnSessionChange(SessionChangeDescription changeDescription)
    {
        base.OnSessionChange(changeDescription);
        _log.Invoke()?.Info($"SessionChange {changeDescription.SessionId} | {changeDescription.Reason}");
        switch (changeDescription.Reason)
        {
            case SessionChangeReason.ConsoleConnect:
            case SessionChangeReason.RemoteConnect:
            case SessionChangeReason.SessionLogon:
            case SessionChangeReason.SessionLogoff:
                Changed?.Invoke(this, EventArgs.Empty);
                break;
        }
    }
}
