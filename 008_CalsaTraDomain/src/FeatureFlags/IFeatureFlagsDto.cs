using System.Collections.Generic;
using CalsaTra.Common.Domain.FeatureFlags;

namespace CalsaTra.Domain.FeatureFlags
{
    public interface IFeatureFlagsDto
    {
        List<FeatureFlag> Flags { get; }
    }
}
