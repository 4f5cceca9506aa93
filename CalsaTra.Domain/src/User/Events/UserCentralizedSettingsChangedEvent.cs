/*
 * Announces new centralized settings and whether they came from the API or from storage. The
 * constructor throws ArgumentNullException on null settings, so this event cannot express that
 * settings are missing.
 */
using System;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.User.Events
{
    public class UserCentralizedSettingsChangedEvent
    {
        public UserCentralizedSettingsChangedEvent(Api.Models.UserCentralizedSettings userCentralizedSettings, bool isFetchedOnline)
        {
            UserCentralizedSettings = userCentralizedSettings ?? throw new ArgumentNullException(nameof(userCentralizedSettings));
            IsFetchedOnline = isFetchedOnline;
        }

        public Api.Models.UserCentralizedSettings UserCentralizedSettings { get; }
        public bool IsFetchedOnline { get; }
    }
}
