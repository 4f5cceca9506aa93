using System;

namespace CalsaTra.Domain2.Updates
{
    /// <summary>
    /// Update description as received from the service.
    /// </summary>
    public class UpdateInfo
    {
        public UpdateInfo(string title, TimeSpan? willBeForcedIn)
        {
            Title = title;
            WillBeForcedIn = willBeForcedIn;
        }

        public string Title { get; }
        /// <summary>
        /// Null means optional; otherwise the delay is relative to the moment of receipt.
        /// </summary>
        public TimeSpan? WillBeForcedIn { get; }
    }

    /// <summary>
    /// The service has an update ready that nobody asked for.
    /// </summary>
    public class UpdateReadyEvent
    {
        public UpdateReadyEvent(UpdateInfo updateInfo)
        {
            UpdateInfo = updateInfo;
        }

        public UpdateInfo UpdateInfo { get; }
    }

    /// <summary>
    /// The service has an update ready after a check the user asked for.
    /// </summary>
    public class UpdateReadyOnRequestEvent
    {
        public UpdateReadyOnRequestEvent(UpdateInfo updateInfo)
        {
            UpdateInfo = updateInfo;
        }

        public UpdateInfo UpdateInfo { get; }
    }

    public class UpdateStartedEvent
    {
    }

    public class UpdateCheckFoundNothingEvent
    {
    }

    public class UpdateAttemptFailedEvent
    {
    }

    public class UpdatesUserRemoteSettingChangedEvent
    {
        public UpdatesUserRemoteSettingChangedEvent(bool autoUpdatesEnabled)
        {
            AutoUpdatesEnabled = autoUpdatesEnabled;
        }

        public bool AutoUpdatesEnabled { get; }
    }
}
