/*
 * Listens for the domain event raised when feature flags change and forwards it to the app as a
 * service contract message, using the messaging client held by the base adapter. Handle builds the
 * contract event by passing each domain flag through Map and copying the online-fetch indicator,
 * then hands it to Send and returns that task. Map is a stateless one-to-one switch between two
 * enums whose members have the same names, so no state is shared between events.
 */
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
        /// <summary>
        /// The messaging client goes straight to the base class, which performs the actual send;
        /// this adapter keeps no fields of its own.
        /// </summary>
        public FeatureFlagsChangedEventAdapter(IMessagingClient messagingClient) : base(messagingClient)
        {
        }

        /// <summary>
        /// ToArray runs eagerly, so a flag with no mapping throws while the message is being built
        /// and before Send is called; the caller then sees the exception synchronously rather than
        /// as a faulted task.
        /// </summary>
        public Task Handle(FeatureFlagsChangedEvent e)
        {
            // The flags are mapped into a fresh array, so the message is separate from the domain
            // collection.
            return Send(new ServiceContracts.FeatureFlags.FeatureFlagsChangedEvent
            {
                Flags = e.Flags.Select(Map).ToArray(),
                IsFetchedOnline = e.IsFetchedOnline
            });
        }

        /// <summary>
        /// Maps each known domain flag to its contract flag. A flag with no case throws and the
        /// message is not sent, so every new flag needs a case here.
        /// </summary>
        private ServiceContracts.FeatureFlags.FeatureFlag Map(Common.Domain.FeatureFlags.FeatureFlag flag)
        {
            // Each case names its target member explicitly instead of casting, so the mapping does
            // not depend on the two enums having matching numeric values.
            switch (flag)
            {
                // Example: a change event holding NcpValsaLia and PlanEditing yields a two-element
                // contract array with the same two flags in the same order.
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
                case Common.Domain.FeatureFlags.FeatureFlag.TermsOfServicePopup:
                    return ServiceContracts.FeatureFlags.FeatureFlag.TermsOfServicePopup;
                // Flags with coded names map to the contract member of the same name, exactly like
                // the other cases.
                case Common.Domain.FeatureFlags.FeatureFlag.F6R9T2JW8M3C1P7B:
                    return ServiceContracts.FeatureFlags.FeatureFlag.F6R9T2JW8M3C1P7B;
                case Common.Domain.FeatureFlags.FeatureFlag.E2M6G9S4B1Y7Q3X5N:
                    return ServiceContracts.FeatureFlags.FeatureFlag.E2M6G9S4B1Y7Q3X5N;
                case Common.Domain.FeatureFlags.FeatureFlag.F8J1L5P7Z2K4W9T6R:
                    return ServiceContracts.FeatureFlags.FeatureFlag.F8J1L5P7Z2K4W9T6R;
                case Common.Domain.FeatureFlags.FeatureFlag.GD4ZHMT4PP741GFM:
                    return ServiceContracts.FeatureFlags.FeatureFlag.GD4ZHMT4PP741GFM;
                case Common.Domain.FeatureFlags.FeatureFlag.DspFirewallPrecheck:
                    return ServiceContracts.FeatureFlags.FeatureFlag.DspFirewallPrecheck;
                case Common.Domain.FeatureFlags.FeatureFlag.PlanEditing:
                    return ServiceContracts.FeatureFlags.FeatureFlag.PlanEditing;
                case Common.Domain.FeatureFlags.FeatureFlag.SupportLevelBasedOnVersion:
                    return ServiceContracts.FeatureFlags.FeatureFlag.SupportLevelBasedOnVersion;
                case Common.Domain.FeatureFlags.FeatureFlag.TosUpdated:
                    return ServiceContracts.FeatureFlags.FeatureFlag.TosUpdated;
                case Common.Domain.FeatureFlags.FeatureFlag.ValidateCredentialsFirstOnLogin:
                    return ServiceContracts.FeatureFlags.FeatureFlag.ValidateCredentialsFirstOnLogin;
                case Common.Domain.FeatureFlags.FeatureFlag.NoInternetReminder:
                    return ServiceContracts.FeatureFlags.FeatureFlag.NoInternetReminder;
                case Common.Domain.FeatureFlags.FeatureFlag.DeprecateSms2fa:
                    return ServiceContracts.FeatureFlags.FeatureFlag.DeprecateSms2fa;
                // Reached for any domain value with no case above, including an integer cast to
                // the enum that matches no named member.
                default:
                    throw new System.NotImplementedException($"Got unknown VpnState {flag}.");
            }
        }
    }
}
