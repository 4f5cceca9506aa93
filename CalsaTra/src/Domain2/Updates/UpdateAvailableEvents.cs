using System;

namespace CalsaTra.Domain2.Updates
{
    /// <summary>
    /// Shared shape of optional and forced update announcements.
    /// </summary>
    public abstract class UpdateAvailableEventBase
    {
        protected UpdateAvailableEventBase(string title, bool isInitiatedByUser)
        {
            // Null, empty or whitespace-only titles are rejected, so every announcement has
            // something to show.
            if (string.IsNullOrWhiteSpace(title))
                throw new ArgumentException("title must be not empty");

            Title = title;
            IsInitiatedByUser = isInitiatedByUser;
        }

        public string Title { get; }
        /// <summary>
        /// False for announcements fired by the reminder timer or by update info the user did not
        /// ask for.
        /// </summary>
        public bool IsInitiatedByUser { get; }
    }

    public class OptionalUpdateAvailableEvent : UpdateAvailableEventBase
    {
        public OptionalUpdateAvailableEvent(string title, bool isInitiatedByUser)
            : base(title, isInitiatedByUser)
        {
        }
    }

    /// <summary>
    /// Announces an update that will install on its own once LeftUntilForced runs out.
    /// </summary>
    public class ForcedUpdateAvailableEvent : UpdateAvailableEventBase
    {
        public ForcedUpdateAvailableEvent(string title, bool isInitiatedByUser, TimeSpan leftUntilForced, bool isLastCall)
            : base(title, isInitiatedByUser)
        {
            LeftUntilForced = leftUntilForced;
            IsLastCall = isLastCall;
        }

        /// <summary>
        /// Measured from the moment the event was built, so it goes stale if held onto.
        /// </summary>
        public TimeSpan LeftUntilForced { get; }
        /// <summary>
        /// True once the remaining time is at or below the last-call window, after which no further
        /// reminder is scheduled.
        /// </summary>
        public bool IsLastCall { get; }
    }

    /// <summary>
    /// Published when there is no pending update, which also stops any reminder timer.
    /// </summary>
    public class NoUpdatesEvent
    {
    }

    /// <summary>
    /// Published when the service reports that an update attempt failed.
    /// </summary>
    public class UpdateFailedEvent
    {
    }
}
