/*
 * Converts the service's feature-flags-changed message into the app's own event, with the generic
 * arguments of EventMapperBase tying that service message to that app event. Make is the only
 * conversion step: it runs each service flag through Map, a one-to-one switch from the service
 * enum to the app's enum, and copies IsFetchedOnline unchanged. The event bus and messaging server
 * are only passed on to the base class.
 */
using System;
using System.Linq;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.FeatureFlags;
using CalsaTra.Infra.EventsFromService;
using DomainFlag = CalsaTra.Common.Domain.FeatureFlags.FeatureFlag;
using ServiceFlag = CalsaTra.ServiceContracts.FeatureFlags.FeatureFlag;
using ServiceEvent = CalsaTra.ServiceContracts.FeatureFlags.FeatureFlagsChangedEvent;
using DomainEvent = CalsaTra.Domain2.FeatureFlags.FeatureFlagsChangedEvent;

namespace CalsaTra.Infra.FeatureFlags
{
    /// <summary>
    /// Publishes the service's feature flag list as an app event and keeps the flag telling whether
    /// it was fetched online.
    /// </summary>
    public class FeatureFlagsChangedEventMapper : EventMapperBase<ServiceEvent, DomainEvent>
    {
        /// <summary>
        /// Both dependencies go straight to EventMapperBase; this class keeps no state of its own,
        /// so one instance can map any number of messages.
        /// </summary>
        public FeatureFlagsChangedEventMapper(IEvents events, IMessagingServer serviceEvents) :
            base(events, serviceEvents)
        {
        }

        /// <summary>
        /// Flag order and count follow the service list: with Flags [TosUpdated, PlanEditing] the
        /// event gets the two matching app flags in that order. Select is deferred, so Map runs
        /// only when that sequence is enumerated.
        /// </summary>
        protected override DomainEvent Make(ServiceEvent source) =>
            new DomainEvent(source.Flags.Select(Map), source.IsFetchedOnline);

        /// <summary>
        /// Each service flag needs its own case; a flag added to the contract but not here throws
        /// NotImplementedException, so that message is never published.
        /// </summary>
        private DomainFlag Map(ServiceFlag flag) => flag switch
        {
            ServiceFlag.F6R9T2JW8M3C1P7B => DomainFlag.F6R9T2JW8M3C1P7B,
            ServiceFlag.E2M6G9S4B1Y7Q3X5N => DomainFlag.E2M6G9S4B1Y7Q3X5N,
            ServiceFlag.F8J1L5P7Z2K4W9T6R => DomainFlag.F8J1L5P7Z2K4W9T6R,
            ServiceFlag.GD4ZHMT4PP741GFM => DomainFlag.GD4ZHMT4PP741GFM,
            ServiceFlag.TermsOfServicePopup => DomainFlag.TermsOfServicePopup,
            ServiceFlag.NcpValsaLia => DomainFlag.NcpValsaLia,
            ServiceFlag.ShowNewMeshnetFeatures => DomainFlag.ShowNewMeshnetFeatures,
            ServiceFlag.ShowNewApplicationUi => DomainFlag.ShowNewApplicationUi,
            ServiceFlag.ShowScannerInNewApplicationUi => DomainFlag.ShowScannerInNewApplicationUi,
            ServiceFlag.ProfiledThreatProtection => DomainFlag.ProfiledThreatProtection,
            ServiceFlag.DspFirewallPrecheck => DomainFlag.DspFirewallPrecheck,
            ServiceFlag.PlanEditing => DomainFlag.PlanEditing,
            ServiceFlag.SupportLevelBasedOnVersion => DomainFlag.SupportLevelBasedOnVersion,
            ServiceFlag.TosUpdated => DomainFlag.TosUpdated,
            ServiceFlag.ValidateCredentialsFirstOnLogin => DomainFlag.ValidateCredentialsFirstOnLogin,
            ServiceFlag.NoInternetReminder => DomainFlag.NoInternetReminder,
            ServiceFlag.DeprecateSms2fa => DomainFlag.DeprecateSms2fa,
            _ => throw new NotImplementedException($"Got unknown VpnState {flag}.")
        };
    }
}
