/*
 * Announces the user's email address; null throws ArgumentNullException, while an empty string is
 * accepted.
 */
using System;

namespace CalsaTra.Domain.User.Events
{
    public class UserInfoEmailChangedEvent
    {
        public UserInfoEmailChangedEvent(string email)
        {
            Email = email ?? throw new ArgumentNullException(nameof(email));
        }

        public string Email { get; }
    }
}
