using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User.Events
{
    /// <summary>
    /// Carries the user's services and whether the VPN service is active.
    /// </summary>
    public class UserServicesChangedEvent
    {
        /// <summary>
        /// The VPN service counts as active while any service of the user has not expired, or
        /// ignores its expiry.
        /// </summary>
        public UserServicesChangedEvent(List<UserService> services, IDateTime dateTime)
        {
            Services = services ?? new List<UserService>();
            IsVpnServiceActive = Services.Any(s => s.IgnoreExpiresAt == true || s.ExpiresAt > dateTime.Now);
        }

        public List<UserService> Services { get; }

        public bool IsVpnServiceActive { get; }
    }
}
