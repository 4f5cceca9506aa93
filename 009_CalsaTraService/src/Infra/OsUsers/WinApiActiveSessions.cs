using CalsaTra.Common.Domain.Log;
using CalsaTra.Service.Domain.OsUsers.OsUsersLogin;
using CalsaTra.Service.Infra.SharedNativeMethods;

namespace CalsaTra.Service.Infra.OsUsers;

/// <summary>
/// This holds only a logger. Session enumeration itself lives in NativeMethods.GetOsUsersSessions.
/// </summary>
public class WinApiActiveSessions : ILoggedInSessions
{
    private readonly ILog _log;

    public WinApiActiveSessions(ILog log)
    {
        _log = log;
    }
}
