/*
 * Event carrying the new B2BTokens value, readable through NewValue, after the tokens change.
 */
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User.Events
{
    public class TokensChangedEvent
    {
        public TokensChangedEvent(B2BTokens newValue)
        {
            NewValue = newValue;
        }

        public B2BTokens NewValue { get; }
    }
}
