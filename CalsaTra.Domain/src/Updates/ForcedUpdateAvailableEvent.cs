/*
 * Update notice for a mandatory update. It carries the time left before the update is forced and
 * whether this is the final reminder; the title check comes from the base class.
 */
using System;

namespace CalsaTra.Domain.Updates
{
    public class ForcedUpdateAvailableEvent : UpdateAvailableEventBase
    {
        public ForcedUpdateAvailableEvent(string title, bool isInitiatedByUser, TimeSpan leftUntilForced, bool isLastCall)
            : base(title, isInitiatedByUser)
        {
            LeftUntilForced = leftUntilForced;
            IsLastCall = isLastCall;
        }

        public TimeSpan LeftUntilForced { get; }
        public bool IsLastCall { get; }
    }
}
