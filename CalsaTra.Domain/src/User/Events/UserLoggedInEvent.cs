using System;

namespace CalsaTra.Domain.User.Events
{
    /// <summary>
    /// Carries the organisation the user logged in to and whether the login went online.
    /// </summary>
    public class UserLoggedInEvent
    {
        public UserLoggedInEvent(string organizationId, bool isLoginOnline)
        {
            OrganizationId = organizationId ?? throw new ArgumentNullException(nameof(organizationId));
            IsLoginOnline = isLoginOnline;
        }

        public string OrganizationId { get; }

        /// <summary>
        /// False when the session was restored from storage without the network.
        /// </summary>
        public bool IsLoginOnline { get; }
    }
}
