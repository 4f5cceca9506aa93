using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.OsUsers;
using static CalsaTra.Service.Domain.OsUsers.OsUsersLogin;
using CalsaTra.Service.Infra.SharedNativeMethods;

namespace CalsaTra.Service.Infra.OsUsers;

/// <summary>
/// Reads the logged-in OS users from NativeMethods.GetOsUsersSessions; a user with several
/// sessions counts as active when any of them is active.
/// </summary>
public class WinApiActiveSessions : ILoggedInSessions
{
    private readonly ILog _log;

    public WinApiActiveSessions(ILog log)
    {
        _log = log;
    }

    public IReadOnlyDictionary<string, bool> Get()
    {
        try
        {
            return NativeMethods.GetOsUsersSessions()
                .GroupBy(s => s.ConnectedUserName)
                .ToDictionary(g => g.Key, g => g.Any(s => s.IsActive));
        }
        catch (Win32Exception e)
        {
            throw new FailedGetOsUserSessionsException("Failed to get OS users sessions", e, _log.Error);
        }
    }
}
