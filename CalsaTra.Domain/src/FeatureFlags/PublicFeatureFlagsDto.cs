/*
 * Flags starts as an empty list rather than null until someone assigns it.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.FeatureFlags;

namespace CalsaTra.Domain.FeatureFlags
{
    public class PublicFeatureFlagsDto : IFeatureFlagsDto
    {
        public List<FeatureFlag> Flags { get; set; } = new List<FeatureFlag>();
    }
}
