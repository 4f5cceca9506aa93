/*
 * Announces whether the terms of service should be shown to the user.
 */
namespace CalsaTra.Domain.User.Events
{
    public class UserInfoShowTosChangedEvent
    {
        public UserInfoShowTosChangedEvent(bool showTos)
        {
            ShowTos = showTos;
        }

        public bool ShowTos { get; }
    }
}
