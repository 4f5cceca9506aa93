/*
 * Simulates OS user sessions for debugging: one user is reported as logged on at first, and a
 * background loop flips that state every loginLogoutInterval and raises Changed. Get returns an
 * empty dictionary while nobody is logged on, otherwise a single fixed user name mapped to true.
 * The loop has no exit condition, and its task is discarded.
 */
using CalsaTra.Service.Domain.OsUsers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalsaTra.Service.DebugMocks
{
    public class OsUsersLoginDebugMock : OsUsersLogin.ISessionChanges, OsUsersLogin.ILoggedInSessions
    {
        private const string MockWindowsUserName = "DebugMockWindowsUser";

        public OsUsersLoginDebugMock(TimeSpan loginLogoutInterval)
        {
            _isAnyUserLoggedOn = true;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(loginLogoutInterval);
                    _isAnyUserLoggedOn = !_isAnyUserLoggedOn;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public event EventHandler Changed;

        private bool _isAnyUserLoggedOn;

        public IReadOnlyDictionary<string, bool> Get()
        {
            if (!_isAnyUserLoggedOn)
            {
                return new Dictionary<string, bool>();
            }

            return new Dictionary<string, bool> {{MockWindowsUserName, true}};
        }
    }
}
