/*
 * Tracks whether a user is logged in or logging in. The flag starts false, turns true on
 * UserRepositoryReadyEvent and turns false on UserLoggedOutEvent.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.User.Events;

namespace CalsaTra.Domain.AppContext
{
    public class AppContext : IAppContext, IListen<UserRepositoryReadyEvent>, IListen<UserLoggedOutEvent>
    {
        public bool IsUserLoggedOrLoggingIn { get; private set; }

        public Task Handle(UserRepositoryReadyEvent e)
        {
            return SyncTask.Run(() => IsUserLoggedOrLoggingIn = true);
        }

        public Task Handle(UserLoggedOutEvent e)
        {
            return SyncTask.Run(() => IsUserLoggedOrLoggingIn = false);
        }
    }
}
