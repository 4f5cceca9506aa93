/*
 * View model for a dialog about organization setting changes that have not been acknowledged. It
 * splits the incoming change events into those that are now forced and those that are no longer
 * forced. Equality compares the two groups by event type and new value. The hash uses only the
 * group sizes, and ToString lists each event's type, value and online flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Analytics;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Settings.Acknowledgement;
using CalsaTra.General;
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs
{
    public class NotAcknowledgedOrganizationSettingsChangeDialogViewModel : B2BScreen, IOverrideToString, IEquatable<NotAcknowledgedOrganizationSettingsChangeDialogViewModel>
    {
        public NotAcknowledgedOrganizationSettingsChangeDialogViewModel(
            IEnumerable<IForceableSettingChangedEvent> settings,
            IEvents events,
            ILog log,
            IAnalytics analytics)
            : base(events, log, analytics)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // Both filters are deferred LINQ queries over the caller's sequence, so each
            // enumeration re-runs them against its current contents.
            ForcedSettings = settings.Where(s => s.IsForced);
            NoLongerForcedSettings = settings.Where(s => !s.IsForced);
        }

        public IEnumerable<IForceableSettingChangedEvent> ForcedSettings { get; }

        public IEnumerable<IForceableSettingChangedEvent> NoLongerForcedSettings { get; }

        public bool Equals(NotAcknowledgedOrganizationSettingsChangeDialogViewModel other) =>
            SettingsListsEqual(ForcedSettings, other.ForcedSettings)
            && SettingsListsEqual(NoLongerForcedSettings, other.NoLongerForcedSettings);

        public override bool Equals(object obj) =>
            obj is NotAcknowledgedOrganizationSettingsChangeDialogViewModel viewModel && Equals(viewModel);

        /// <summary>
        /// Equal instances always have equal group counts, which keeps this hash consistent with
        /// Equals; for example, two forced and one no-longer-forced gives 34 ^ 1 = 35.
        /// </summary>
        public override int GetHashCode() =>
            (17 * ForcedSettings.Count()) ^ NoLongerForcedSettings.Count();

        public override string ToString() =>
            "NotAcknowledgedOrganizationSettingsChangeDialogViewModel { ForcedSettings: " + SettingsListToString(ForcedSettings) + ", NoLongerForcedSettings: " + SettingsListToString(NoLongerForcedSettings) + "}";

        private string SettingsListToString(IEnumerable<IForceableSettingChangedEvent> items) =>
            $"[{string.Join(", ", items.Select(s => $"(Type: {s.GetType().Name}, NewValue: {s.NonGenericNewValue}, IsFetchedOnline: {s.IsFetchedOnline})"))}]";

        /// <summary>
        /// Each event in first only needs some event in second with the same runtime type and
        /// NewValue. IsFetchedOnline is ignored here.
        /// </summary>
        private bool SettingsListsEqual(IEnumerable<IForceableSettingChangedEvent> first, IEnumerable<IForceableSettingChangedEvent> second) =>
            first.Count() == second.Count() &&
            first.All(f => second.Any(s => f.GetType() == s.GetType() && object.Equals(f.NonGenericNewValue, s.NonGenericNewValue)));
    }
}
