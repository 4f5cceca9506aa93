/*
 * Defines two immutable event payloads. One carries changed user remote settings with a flag for
 * whether they were fetched online, and the other carries changed user info. Both constructors
 * reject null data with ArgumentNullException.
 */
using System;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User.Events
{
    public class UserRemoteSettingsChangedEvent
    {
        public UserRemoteSettingsChangedEvent(Api.Models.UserRemoteSettings userRemoteSettings,
            bool isFetchedOnline)
        {
            UserRemoteSettings = userRemoteSettings ?? throw new ArgumentNullException(nameof(userRemoteSettings));
            IsFetchedOnline = isFetchedOnline;
        }

        public Api.Models.UserRemoteSettings UserRemoteSettings { get; }
        public bool IsFetchedOnline { get; }
    }

    public class UserInfoChangedEvent
    {
        public UserInfoChangedEvent(UserInfo userInfo)
        {
            UserInfo = userInfo ?? throw new ArgumentNullException(nameof(userInfo));
        }

        public UserInfo UserInfo { get; }
    }
}
