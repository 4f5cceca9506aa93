/*
 * Plain event payloads about the user: a changed e-mail, VPN service status, MFA configuration
 * items with a fetched-online flag, forced-MFA status, and a command that requires MFA setup.
 */
using System.Collections.Generic;
using CalsaTra.Domain2.MfaShared;

namespace CalsaTra.Domain2.User
{
    public class UserInfoEmailChangedEvent
    {
        public UserInfoEmailChangedEvent(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }

    /// <summary>
    /// Tells whether the user's VPN service is active, as the service reckons it.
    /// </summary>
    public class UserServicesChangedEvent
    {
        public UserServicesChangedEvent(bool isVpnServiceActive)
        {
            IsVpnServiceActive = isVpnServiceActive;
        }

        public bool IsVpnServiceActive { get; }
    }

    public class MfaConfigurationChangedEvent
    {
        /// <summary>
        /// The list passed in is stored by reference, not copied, so later changes the publisher
        /// makes to it are visible here.
        /// </summary>
        public List<MfaConfigurationItem> MfaConfigurationItems { get; }

        public MfaConfigurationChangedEvent(List<MfaConfigurationItem> mfaConfigurationItems, bool isFetchedOnline)
        {
            MfaConfigurationItems = mfaConfigurationItems;
            IsFetchedOnline = isFetchedOnline;
        }

        public bool IsFetchedOnline { get; }
    }

    /// <summary>
    /// Tells whether the organisation forces MFA on the user.
    /// </summary>
    public class MfaForcedUserRemoteSettingChangedEvent
    {
        public MfaForcedUserRemoteSettingChangedEvent(bool isForced)
        {
            IsForced = isForced;
        }

        public bool IsForced { get; }
    }

    /// <summary>
    /// Carries no data; it only signals that MFA setup is required.
    /// </summary>
    public class MustSetupMfaCmd
    {
    }
}
