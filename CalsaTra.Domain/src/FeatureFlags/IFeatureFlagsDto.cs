using System.Collections.Generic;
using CalsaTra.Common.Domain.FeatureFlags;

namespace CalsaTra.Domain.FeatureFlags
{
    /// <summary>
    /// Feature flags as deserialized from the API.
    /// </summary>
    public interface IFeatureFlagsDto
    {
        List<FeatureFlag> Flags { get; }
    }
}
