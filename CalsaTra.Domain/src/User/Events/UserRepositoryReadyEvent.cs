/*
 * Signals the per-user repository is ready; UserInfo passes true after an API load, false after
 * storage.
 */
namespace CalsaTra.Domain.User.Events
{
    public class UserRepositoryReadyEvent
    {
        public UserRepositoryReadyEvent(bool isLoginOnline)
        {
            IsLoginOnline = isLoginOnline;
        }

        public bool IsLoginOnline { get; }
    }
}
