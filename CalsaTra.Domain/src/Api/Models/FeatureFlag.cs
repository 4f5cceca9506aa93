/*
 * Feature flag values; None is zero, so it is the enum default.
 */
namespace CalsaTra.Domain.Api.Models
{
    public enum FeatureFlag
    {
        None,
        F6R9T2JW8M3C1P7B,
        E2M6G9S4B1Y7Q3X5N,
        F8J1L5P7Z2K4W9T6R,
        GD4ZHMT4PP741GFM,
    }
}
