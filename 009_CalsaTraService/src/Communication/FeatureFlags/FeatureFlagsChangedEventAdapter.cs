using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.FeatureFlags;
using CalsaTra.Service.Communication.ServiceEvents;
using ServiceContracts = CalsaTra.ServiceContracts;

namespace CalsaTra.Service.Communication.FeatureFlags
{
    /// <summary>
    /// Sends the full set of active feature flags each time they change.
    /// </summary>
    public class FeatureFlagsChangedEventAdapter : ServiceMessageAdapterBase, IListen<FeatureFlagsChangedEvent>
    {
        public FeatureFlagsChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        public Task Handle(FeatureFlagsChangedEvent e)
        {
            // The flags are mapped into a fresh array, so the message is separate from the domain
            // collection.
            return Send(new ServiceContracts.FeatureFlags.FeatureFlagsChangedEvent
            {
                Flags = e.Flags.Select(Map).ToArray()
            });
        }

        /// <summary>
        /// Maps each known domain flag to its contract flag. A flag with no case throws and the
        /// message is not sent, so every new flag needs a case here.
        /// </summary>
        private ServiceContracts.FeatureFlags.FeatureFlag Map(Common.Domain.FeatureFlags.FeatureFlag flag)
        {
            switch (flag)
            {
                case Common.Domain.FeatureFlags.FeatureFlag.NcpValsaLia:
                    return ServiceContracts.FeatureFlags.FeatureFlag.NcpValsaLia;
                case Common.Domain.FeatureFlags.FeatureFlag.ShowNewMeshnetFeatures:
                    return ServiceContracts.FeatureFlags.FeatureFlag.ShowNewMeshnetFeatures;
                case Common.Domain.FeatureFlags.FeatureFlag.ShowNewApplicationUi:
                    return ServiceContracts.FeatureFlags.FeatureFlag.ShowNewApplicationUi;
                case Common.Domain.FeatureFlags.FeatureFlag.ShowScannerInNewApplicationUi:
                    return ServiceContracts.FeatureFlags.FeatureFlag.ShowScannerInNewApplicationUi;
                case Common.Domain.FeatureFlags.FeatureFlag.ProfiledThreatProtection:
                    return ServiceContracts.FeatureFlags.FeatureFlag.ProfiledThreatProtection;
                default:
                    throw new System.NotImplementedException($"Got unknown VpnState {flag}.");
            }
        }
    }
}
