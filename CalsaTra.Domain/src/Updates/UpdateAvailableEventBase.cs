/*
 * Base for update notices. It holds a required title and whether the user asked for the notice,
 * and it fails at construction when the title is blank.
 */
using System;

namespace CalsaTra.Domain.Updates
{
    public abstract class UpdateAvailableEventBase
    {
        protected UpdateAvailableEventBase(string title, bool isInitiatedByUser)
        {
            // Null, empty or whitespace-only titles throw ArgumentException; for example, "  " is
            // rejected.
            if (string.IsNullOrWhiteSpace(title))
                throw new ArgumentException("title must be not empty");

            Title = title;
            IsInitiatedByUser = isInitiatedByUser;
        }

        public string Title { get; }
        public bool IsInitiatedByUser { get; }
    }
}
