/*
 * Service message carrying a FeatureFlag array and an IsFetchedOnline flag; Flags has no
 * initializer, so it stays null until it is set.
 */
using System.Diagnostics.CodeAnalysis;
using CalsaTra.ServiceContracts.Messaging;

namespace CalsaTra.ServiceContracts.FeatureFlags
{
    [ExcludeFromCodeCoverage]
    public class FeatureFlagsChangedEvent : IServiceMessage
    {
        public FeatureFlag[] Flags { get; set; }
        public bool IsFetchedOnline { get; set; }
    }
}
