/*
 * Announces the user's identifier; the constructor rejects null with ArgumentNullException but
 * accepts empty or whitespace strings.
 */
using System;

namespace CalsaTra.Domain.User.Events
{
    public class UserInfoIdentifierChangedEvent
    {
        public UserInfoIdentifierChangedEvent(string identifier)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }

        public string Identifier { get; }
    }
}
