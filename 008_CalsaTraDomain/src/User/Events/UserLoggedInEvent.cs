using System;

namespace CalsaTra.Domain.User.Events
{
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
