/*
 * Event with the current feature flags and whether they came from an online fetch; the sequence is
 * stored by reference, not copied.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.FeatureFlags;

namespace CalsaTra.Domain2.FeatureFlags;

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
