/*
 * Event payload holding a feature flag sequence and whether it came from an online fetch. It
 * stores the reference it was given without copying it.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.FeatureFlags;

namespace CalsaTra.Domain.FeatureFlags
{
    public class FeatureFlagsChangedEvent
    {
        public FeatureFlagsChangedEvent(IEnumerable<FeatureFlag> flags, bool isFetchedOnline)
        {
            Flags = flags;
            IsFetchedOnline = isFetchedOnline;
        }

        public IEnumerable<FeatureFlag> Flags { get; }

        public bool IsFetchedOnline { get; }
    }
}
