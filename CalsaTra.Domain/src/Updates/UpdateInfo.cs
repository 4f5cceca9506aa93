/*
 * Plain data reported by the update adapter: the update title and an optional delay, relative to
 * the report, after which the update is forced. A null delay marks an optional update.
 */
using System;

namespace CalsaTra.Domain.Updates
{
    public class UpdateInfo
    {
        public UpdateInfo(string title, TimeSpan? willBeForcedIn)
        {
            Title = title;
            WillBeForcedIn = willBeForcedIn;
        }

        public string Title { get; }
        public TimeSpan? WillBeForcedIn { get; }
    }
}
